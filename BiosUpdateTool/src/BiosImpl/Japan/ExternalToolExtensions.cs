/*
 * Runs a set of command-line tools through ExternalTool.Execute and works with the integer exit
 * code it returns. The query helpers read a machine value straight from that exit code,
 * reinterpreted as unsigned. The check, fix and update helpers hand the raw signed code back to
 * the caller. Free-text arguments, an image path or a password, are quoted by QuoteArgument using
 * the Windows command-line escaping rules. The ROM update arguments are passed through untouched.
 */
using System;
using System.Text;
using System.Threading.Tasks;

namespace BiosUpdateTool.BiosImpl.Japan
{
    internal static class ExternalToolExtensions
    {
        public static Task<uint> GetMachineTypeAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "wininfo", "", "/t");
        }

        public static Task<uint> GetBiosBuildIdAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "wininfo", "", "/b");
        }

        public static Task<uint> GetEcBuildIdAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "wininfo", "", "/w");
        }

        public static Task<uint> GetBiosVersionAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "wininfo", "", "/v");
        }

        public static Task<uint> GetMrcVersionAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "WinFlash", "s", "/mrcver");
        }

        public static Task<uint> GetEcVersionAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "wininfo", "", "/f");
        }

        public static Task<uint> GetCompatibilityFlagsAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "wininfo", "", "/c");
        }

        public static Task<uint> GetComputraceSettingAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "WinFlash", "s", "/cs");
        }

        /// <summary>
        /// The tool runs with no arguments at all, so its exit code is the only result.
        /// </summary>
        public static Task<uint> GetCustomizedlogoAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "chkcmos", "", "");
        }

        public static Task<uint> GetEcFdlaAsync(this ExternalTool shell)
        {
            return GetAsync(shell, "pwdchk", "", "/ecfwregion");
        }

        /// <summary>
        /// Only exit code 1 counts as true; 0 and every other code, including a failing tool, give
        /// false. Because the method is async, a null shell surfaces as a faulted task rather than
        /// a synchronous throw.
        /// </summary>
        public async static Task<bool> CheckAMTConfigAsync(this ExternalTool shell)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(nameof(shell));
            }

            return (await shell.Execute("WinFlash", "s", "/amt").ConfigureAwait(false) == 1);
        }

        public async static Task<bool> GetSupervisorPasswordState(this ExternalTool shell)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(nameof(shell));
            }

            // The sense is inverted here: exit code 0 means installed, so any nonzero code,
            // including a tool failure, reads as not installed.
            return (await shell.Execute("pwdchk", "", "/installed").ConfigureAwait(false) == 0 /* Installed */);
        }

        /// <summary>
        /// Shared by all the uint getters; the flag argument alone selects which value the tool
        /// reports. The signed exit code is cast unchecked, so a negative code wraps: -1 comes back
        /// as 4294967295. Being async, the null check faults the returned task instead of throwing
        /// at the call site.
        /// </summary>
        private async static Task<uint> GetAsync(ExternalTool shell, string toolName, string toolNameSuffix, string arguments)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(nameof(shell));
            }

            int exitCode = await shell.Execute(toolName, toolNameSuffix, arguments).ConfigureAwait(false);
            return (uint)exitCode;
        }

        public static Task<int> FixBiosConfigAsync(this ExternalTool shell, bool isSilent)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(nameof(shell));
            }

            // With isSilent this uses the same "s" suffix the query helpers use. Unlike the async
            // helpers, a null shell throws synchronously here.
            return shell.Execute("WinFlash", isSilent ? "s" : "", "/fbc /exit");
        }

        public static Task<int> CheckStartupImageAsync(this ExternalTool shell, string imagePath)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(nameof(shell));
            }

            // Whitespace-only paths are rejected too, so this caller never hands QuoteArgument
            // empty text.
            if (string.IsNullOrWhiteSpace(imagePath))
            {
                throw new ArgumentException($"The '{nameof(imagePath)}' argument cannot be null, empty, or consists only of white-space characters.", nameof(imagePath));
            }

            return shell.Execute("chklogo", "", QuoteArgument(imagePath));
        }

        public static Task<int> CheckSupervisorPasswordAsync(this ExternalTool shell, string password, bool needTranslation)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(nameof(shell));
            }

            // Only null and empty are rejected; a whitespace-only password is accepted and gets
            // quoted.
            if (string.IsNullOrEmpty(password))
            {
                throw new ArgumentException($"{nameof(String)} cannot be empty or null.", nameof(password));
            }

            // The tool receives "/p", the quoted password, then 1 or 0 for needTranslation. For
            // example, the password ab c with translation becomes: /p "ab c" 1
            return shell.Execute("pwdchk", "", $"/p {QuoteArgument(password)} {(needTranslation ? "1" : "0")}");
        }

        /// <summary>
        /// Quotes one argument so the Windows argument parser recovers it unchanged. Text with no
        /// space, tab, newline, vertical tab or double quote is returned as is, and that includes
        /// the empty string.
        /// </summary>
        private static string QuoteArgument(string argument)
        {
            if (argument.IndexOfAny(new[] { ' ', '\t', '\n', '\v', '"' }) < 0)
            {
                return argument;
            }

            StringBuilder quoted = new StringBuilder("\"");
            int backslashes = 0;
            foreach (char c in argument)
            {
                // Backslashes are only counted here, because how many to emit depends on the
                // character that follows them.
                if (c == '\\')
                {
                    backslashes++;
                    continue;
                }

                // A backslash run before a quote is doubled plus one, so the quote stays literal:
                // say "hi" becomes "say \"hi\"". Before any other character the run is copied
                // unchanged, so C:\My Dir keeps its single backslash.
                quoted.Append('\\', c == '"' ? backslashes * 2 + 1 : backslashes);
                quoted.Append(c);
                backslashes = 0;
            }

            // Trailing backslashes are doubled so they cannot escape the closing quote: C:\My Dir\
            // becomes "C:\My Dir\\".
            quoted.Append('\\', backslashes * 2);
            quoted.Append('"');
            return quoted.ToString();
        }

        public static Task<int> UpdateRomAsync(this ExternalTool shell, string arguments, bool isSilent)
        {
            if (shell == null)
            {
                throw new ArgumentNullException(nameof(shell));
            }

            // The arguments reach the tool exactly as given, without QuoteArgument, so the caller
            // must supply an already quoted command line.
            return shell.Execute("WinFlash", isSilent ? "s" : "", arguments);
        }
    }
}
