// Stand-in for the maker's logging library (SelsaRen.Common.Logging.Logger): a plain log file writer
// with levels and one roll-over file.
using System;
using System.Globalization;
using System.IO;
using System.Text;

namespace SelsaRen.Common.Logging
{
    /// <summary>
    /// Severity of a log line; a line below <see cref="Logger.Level"/> is not written.
    /// </summary>
    public enum LoggingLevel
    {
        Trace = 0,
        Info = 1,
        Error = 2,
        Fatal = 3
    }

    /// <summary>
    /// Appends timestamped lines to Path.Combine(LogFolder, LogFileName). When a line would make the
    /// file larger than MaxLogSize, the file is moved to "&lt;name&gt;.1" and a new one is started.
    /// A log call never throws.
    /// </summary>
    public static class Logger
    {
        private static readonly object s_sync = new object();

        static Logger()
        {
            LogFileName = "SelsaRenMonitor.log";
            MaxLogSize = 5000000;
            Level = LoggingLevel.Trace;
        }

        public static string LogFileName { get; set; }

        /// <summary>
        /// Folder of the log file; when unset the current directory is used.
        /// </summary>
        public static string LogFolder { get; set; }

        /// <summary>
        /// Largest size of the log file in bytes; zero or less means no limit.
        /// </summary>
        public static int MaxLogSize { get; set; }

        public static LoggingLevel Level { get; set; }

        public static void Info(string format, params object[] args)
        {
            Write(LoggingLevel.Info, format, args);
        }

        public static void Error(string format, params object[] args)
        {
            Write(LoggingLevel.Error, format, args);
        }

        public static void Fatal(string message)
        {
            Write(LoggingLevel.Fatal, message, null);
        }

        public static void Exception(Exception exception)
        {
            Write(LoggingLevel.Error, "{0}", new object[] { exception });
        }

        private static void Write(LoggingLevel level, string format, object[] args)
        {
            try
            {
                if (level < Level)
                {
                    return;
                }

                string message = Format(format, args);
                string line = string.Format(CultureInfo.InvariantCulture, "{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] [{2}] {3}{4}",
                    DateTime.Now, level.ToString().ToUpperInvariant(), System.Threading.Thread.CurrentThread.ManagedThreadId,
                    message, Environment.NewLine);
                byte[] bytes = Encoding.UTF8.GetBytes(line);

                lock (s_sync)
                {
                    string folder = string.IsNullOrEmpty(LogFolder) ? Directory.GetCurrentDirectory() : LogFolder;
                    Directory.CreateDirectory(folder);
                    string path = Path.Combine(folder, string.IsNullOrEmpty(LogFileName) ? "SelsaRenMonitor.log" : LogFileName);

                    if (MaxLogSize > 0 && File.Exists(path) && new FileInfo(path).Length + bytes.Length > MaxLogSize)
                    {
                        string rolled = path + ".1";
                        if (File.Exists(rolled))
                        {
                            File.Delete(rolled);
                        }
                        File.Move(path, rolled);
                    }

                    using (var stream = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite))
                    {
                        stream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
            catch
            {
                // Logging must never break the caller.
            }
        }

        private static string Format(string format, object[] args)
        {
            if (format == null)
            {
                format = string.Empty;
            }
            if (args == null || args.Length == 0)
            {
                return format;
            }
            try
            {
                return string.Format(CultureInfo.InvariantCulture, format, args);
            }
            catch (FormatException)
            {
                return format + " " + string.Join(" ", args);
            }
        }
    }
}
