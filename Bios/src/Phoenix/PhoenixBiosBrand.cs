using Bios.Enums;

using System;
using System.Xml.Serialization;

namespace Bios.Phoenix
{
    /// <summary>
    /// The PhoenixBiosBrand class.
    /// </summary>
    public sealed class PhoenixBiosBrand
    {
        #region Attribute
        /// <summary>
        /// Gets or sets the value of the <c>Name</c> XML attribute.
        /// </summary>
        [XmlAttribute]
        public string Name { get; set; }

        /// <summary>
        /// Gets or sets the value of the <c>Manufacturer</c> XML attribute.
        /// </summary>
        [XmlAttribute]
        public string Manufacturer { get; set; }

        /// <summary>
        /// Maps to the DeveloperNation XML attribute; it must be non-empty, as
        /// CheckAfterDeserialization requires.
        /// </summary>
        [XmlAttribute]
        public string DeveloperNation { get; set; }

        /// <summary>
        /// The attribute text must be a CpuManufacturer member name, or deserialization fails.
        /// </summary>
        [XmlAttribute]
        public CpuManufacturer CpuManufacturer { get; set; }

        /// <summary>
        /// Gets or sets a value whether the machine has a built-in battery.
        /// </summary>
        [XmlAttribute]
        public bool HasBuiltInBattery { get; set; }
        #endregion

        #region Property
        // Brand probe
        #region
        /// <summary>
        /// Gets or sets value of the <c>Type</c> SMBIOS structure.
        /// </summary>
        public byte BrandProbeType { get; set; }

        /// <summary>
        /// Gets or sets the probe field.
        /// </summary>
        public string BrandProbeField { get; set; }

        /// <summary>
        /// Gets or sets machine SystemProductName keyword.
        /// </summary>
        public string BrandKeyword { get; set; }
        #endregion
        #endregion

        #region Method
        /// <summary>
        /// Validates the deserialized values.
        /// </summary>
        /// <exception cref="FormatException"></exception>
        public void CheckAfterDeserialization()
        {
            // Called per brand, just before that brand is probed.
            if (string.IsNullOrEmpty(Name))
            {
                throw new FormatException("The 'Name' attribute cannot be empty or null.");
            }
            if (string.IsNullOrEmpty(Manufacturer))
            {
                throw new FormatException("The 'Manufacturer' attribute cannot be empty or null.");
            }
            if (string.IsNullOrEmpty(DeveloperNation))
            {
                throw new FormatException("The 'DeveloperNation' attribute cannot be empty or null.");
            }
            if (string.IsNullOrEmpty(BrandProbeField))
            {
                throw new FormatException("The 'BrandProbeField' property cannot be empty or null.");
            }
            if (string.IsNullOrEmpty(BrandKeyword))
            {
                throw new FormatException("The 'BrandKeyword' property cannot be empty or null.");
            }
        }
        #endregion
    }
}
