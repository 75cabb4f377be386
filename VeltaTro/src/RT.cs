using Bios;
using Unity;

namespace VeltaTro
{
    /// <summary>
    /// The program's run-time state, set while it starts.
    /// </summary>
    internal static class RT
    {
        public static IUnityContainer UnityContainer { get; set; }

        /// <summary>
        /// The Rfs folder in the program folder, which holds the profiles.
        /// </summary>
        public static string RfsRootDirectory { get; set; }

        public static BiosRuntimeInformation BiosRuntimeInformation { get; set; }

        public static VeltaTroProfile ToolProfile { get; set; }

        /// <summary>
        /// The folder given by -efwd, which holds the firmware images; null for the program folder.
        /// </summary>
        public static string ExternalFwDirectory { get; set; }

        public static bool IsSilent { get; set; }

        public static bool NoReboot { get; set; }
    }
}
