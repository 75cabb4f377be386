/*
 * Starts an executable from a fixed directory on a thread-pool thread, waits for it to end, logs
 * its exit code and hands that code back through the task.
 */
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using SwissArmyKnife.Log;

namespace BiosUpdateTool.BiosImpl.Japan
{
    /// <summary>
    /// Runs the vendor tools that lie in the program folder, with no window.
    /// </summary>
    internal sealed class ExternalTool
    {
        private readonly string _directory;
        private readonly ILog _log;

        public ExternalTool(string directory, ILog log)
        {
            _directory = directory;
            _log = log;
        }

        /// <summary>
        /// Runs <c>&lt;toolName&gt;&lt;toolNameSuffix&gt;.exe</c> and returns its exit code.
        /// </summary>
        public Task<int> Execute(string toolName, string toolNameSuffix, string arguments)
        {
            // Task.Run keeps the blocking WaitForExit off the caller's thread; the exit code is
            // read before the using block disposes the process.
            return Task.Run(() =>
            {
                using (var process = new Process())
                {
                    var startInfo = process.StartInfo;
                    // For example toolName "abc" with suffix "64" runs abc64.exe in the directory
                    // given to the constructor.
                    startInfo.FileName = Path.Combine(_directory, toolName + toolNameSuffix + ".exe");
                    startInfo.Arguments = arguments;
                    startInfo.UseShellExecute = false;
                    startInfo.CreateNoWindow = true;
                    process.Start();
                    process.WaitForExit();
                    _log.I($"{toolName}{toolNameSuffix}: {process.ExitCode}");
                    return process.ExitCode;
                }
            });
        }
    }
}
