/*
 * Base for manufacturer-specific WMI readers, which call the protected Query helper to fetch a
 * single property value as text. The constructor decides once whether queries go through the
 * System.Management library or through a PowerShell Get-CimInstance child process. Query
 * dispatches on that choice and turns any exception into a logged false. Subclasses supply the two
 * interface checks.
 */
using System;
using System.Diagnostics;
using System.Management;
using System.Runtime.InteropServices;
using ManufacturerWMI.Interfaces;
using SwissArmyKnife.Log;

namespace ManufacturerWMI
{
    public abstract class ManufacturerWMI : IManufacturerWMI
    {
        private readonly bool _usePowerShellExecute;

        protected ILog Log { get; }

        public ManufacturerWMI(ILog log = null)
        {
            Architecture osArchitecture = RuntimeInformation.OSArchitecture;
            // Only X64 and X86 use the library path; any other architecture, such as Arm64, goes
            // through PowerShell.
            _usePowerShellExecute = !(osArchitecture == Architecture.X64 | osArchitecture == Architecture.X86);
            Log = log;
        }

        /// <summary>Read the value of a WMI Class' property.</summary>
        /// <param name="scope">WMI Scope (namespace)</param> 
        /// <param name="className">The name of the property class</param> 
        /// <param name="property">The name of the property</param> 
        /// <param name="result">Returns result</param>
        /// <returns>True if operation success.</returns>
        protected bool Query(string scope, string className, string property, out string result)
        {
            result = null;
            try
            {
                // Both helpers log their own non-exception failures; this catch covers thrown
                // errors, including a process that cannot be started.
                return (_usePowerShellExecute) ? QueryUsingPowerShell(scope, className, property, out result) : QueryUsingLib(scope, className, property, out result);
            }
            catch(Exception e)
            {
                Log?.E($"WMI Query ({scope}.{className}.{property}):", e);
                return false;
            }
        }
        private bool QueryUsingPowerShell(string scope, string className, string property, out string result)
        {
            using (Process process = new Process())
            {
                var startInfo = process.StartInfo;
                startInfo.FileName = "PowerShell.exe";
                startInfo.CreateNoWindow = true;
                startInfo.UseShellExecute = false;
                startInfo.RedirectStandardOutput = true;
                startInfo.Arguments = $@"Get-CimInstance -Namespace {scope} -ClassName {className} -Property {property} | Select-Object -ExpandProperty {property}";

                process.Start();
                // Only the first line of output is kept, which suits properties that expand to a
                // single value.
                string line = process.StandardOutput.ReadLine();
                process.WaitForExit();

                int exitCode = process.ExitCode;
                // A zero exit code counts as success even if nothing was printed, in which case
                // result is null.
                if (exitCode == 0)
                {
                    result = line;
                    return true;
                }

                result = null;
                Log?.W($"WMI Query ({scope}.{className}.{property}): {exitCode}");
                return false;
            }
        }
        private bool QueryUsingLib(string scope, string className, string property, out string result)
        {
            // The \\.\ prefix targets the namespace on the local machine, and the WQL query
            // selects just the requested property.
            using (var searcher = new ManagementObjectSearcher(new ManagementScope(@"\\.\" + scope), new ObjectQuery($"select {property} from {className}")))
            using (var instances = searcher.Get())
            foreach (ManagementObject instance in instances)
            using (instance)
            foreach (PropertyData propertyData in instance.Properties)
            {
                // The first property of the first instance is returned; a null value makes
                // ToString throw, which Query turns into false.
                result = propertyData.Value.ToString();
                return true;
            }

            // An empty result set is logged as not implemented.
            result = null;
            Log?.W($"WMI Query ({scope}.{className}.{property}): Function not implemented");
            return false;
        }

        // Interface
        public abstract bool ReadSupervisorPasswordState(out bool isSvpInstalled);
        public abstract bool IsIntelvProPlatform(out bool isIntelvProPlatform);
    }
}
