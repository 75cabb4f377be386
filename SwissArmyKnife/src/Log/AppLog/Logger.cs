using System;
using System.IO;
using System.Xml.Serialization;
using SwissArmyKnife.Xml;

namespace SwissArmyKnife.Log.AppLog
{
    /// <summary>
    /// Declaration order sets the comparison in Write: Information is lowest and Error highest, so
    /// a Warning setting keeps only Warning and Error.
    /// </summary>
    public enum LogLevel
    {
        Information,
        Notice,
        Warning,
        Error,
    }

    /// <summary>
    /// The content of AppLog.xml: the log file, relative to the configuration file, and the lowest
    /// level that is written.
    /// </summary>
    [XmlRoot("AppLog")]
    public sealed class AppLogSettings
    {
        [XmlAttribute]
        public string File { get; set; }

        [XmlAttribute]
        public LogLevel Level { get; set; }
    }

    /// <summary>
    /// Appends one timestamped line per call to the file that AppLog.xml names.
    /// </summary>
    public sealed class Logger : ILog
    {
        /// <summary>
        /// Serializes appends from threads sharing this logger.
        /// </summary>
        private readonly object _lock = new object();
        private readonly string _fileName;
        private readonly LogLevel _level;

        public Logger(string configFile)
        {
            var settings = XmlUtils.DeserializeFromFile<AppLogSettings>(configFile);
            // The log file is resolved against the configuration file's folder. For
            // Rfs\Profiles\AppLog.xml and File="app.log" it is Rfs\Profiles\app.log; an absolute
            // File is used as it is.
            _fileName = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(configFile)), settings.File);
            _level = settings.Level;
        }

        public void N(string message) => Write(LogLevel.Notice, message);

        public void I(string message) => Write(LogLevel.Information, message);

        public void W(string message) => Write(LogLevel.Warning, message);

        /// <summary>
        /// The exception's ToString, with its stack trace, is appended after the message.
        /// </summary>
        public void W(string source, string message, Exception exception) => Write(LogLevel.Warning, $"[{source}] {message} {exception}");

        public void E(string message, Exception exception) => Write(LogLevel.Error, $"{message} {exception}");

        private void Write(LogLevel level, string message)
        {
            if (level < _level)
            {
                return;
            }

            lock (_lock)
            {
                // Opens, appends and closes the file on each call, creating the file when missing;
                // its folder must already exist.
                System.IO.File.AppendAllText(_fileName, $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} [{level}] {message}{Environment.NewLine}");
            }
        }
    }
}
