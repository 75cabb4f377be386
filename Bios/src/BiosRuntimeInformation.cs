using Bios.Enums;
using Bios.Smbios;

using System;
using System.Runtime.InteropServices;

using WindowsHelper;

namespace Bios
{
    /// <summary>
    /// A class that contains basic BIOS information.
    /// </summary>
    public class BiosRuntimeInformation
    {
        #region Properties
        /// <summary>
        /// Gets the architecture identifier of the operating system.
        /// </summary>
        public Architecture OSArchitecture { get; }

        /// <summary>
        /// Gets the architecture identifier of the processor.
        /// </summary>
        public Architecture ProcessorArchitecture { get; }

        /// <summary>
        /// Gets the CPU manufacturer.
        /// </summary>
        public CpuManufacturer CpuManufacturer { get; set; }

        /// <summary>
        /// Gets the operating system name.
        /// </summary>
        public string OSName { get; }

        /// <summary>
        /// Gets the manufacturer name.
        /// </summary>
        public string Manufacturer { get; protected set; }

        /// <summary>
        /// Gets the nation in which the developer is located.
        /// </summary>
        public string DeveloperNation { get; protected set; }

        /// <summary>
        /// Gets the brand name.
        /// </summary>
        public string BrandName { get; protected set; }

        /// <summary>
        /// Determines whether the machine has a built-in battery.
        /// </summary>
        public bool HasBuiltInBattery { get; protected set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Initializes a new instance of the <see cref="BiosRuntimeInformation"/> class.
        /// </summary>
        protected BiosRuntimeInformation()
        {
            // The OS architecture is read first so it can stand in for the processor architecture
            // when the Windows query fails.
            OSArchitecture = System.Runtime.InteropServices.RuntimeInformation.OSArchitecture;
            try
            {
                ProcessorArchitecture = Windows.GetProcessorArchitecture();
            }
            catch
            {
                // Any failure of the processor query is swallowed, so on that path the processor
                // architecture always equals the OS architecture.
                ProcessorArchitecture = OSArchitecture;
            }
            OSName = "Windows";
        }
        #endregion

        #region Methods
        /// <summary>
        /// Checks the <see cref="BiosRuntimeInformation"/>.
        /// </summary>
        public virtual void Check()
        {
            // Derived classes must fill these three strings before calling Check; an empty string
            // fails the same as null.
            if (string.IsNullOrEmpty(Manufacturer))
            {
                throw new ArgumentException("String cannot be empty or null.", nameof(Manufacturer));
            }
            if (string.IsNullOrEmpty(DeveloperNation))
            {
                throw new ArgumentException("String cannot be empty or null.", nameof(DeveloperNation));
            }
            if (string.IsNullOrEmpty(BrandName))
            {
                throw new ArgumentException("String cannot be empty or null.", nameof(BrandName));
            }
        }

        /// <summary>
        /// Returns a human-readable string that represents the current object.
        /// </summary>
        public override string ToString() => $@"OSArchitecture: {OSArchitecture}, ProcessorArchitecture: {ProcessorArchitecture}, CpuManufacturer: {CpuManufacturer}, OSName: {OSName}, Manufacturer: {Manufacturer}, DeveloperNation: {DeveloperNation}, BrandName: {BrandName}, Built-in Battery: {HasBuiltInBattery}";
        #endregion
    }
}
