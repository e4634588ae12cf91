// Stand-in for the maker's logging and telemetry library, which can't be had: crash reports and
// usage events go to one local log file instead of the maker's servers.
using System;
using System.IO;

namespace Logging
{
    public static class Debugging
    {
        private static readonly object _lock = new object();
        private static string _logFile;

        /// <summary>
        /// Starts the log LocalApplicationData/Quabevel/Logs/appName.log.
        /// </summary>
        public static void InitLogging(EventTracker.Product product, string appName)
        {
            var folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "Quabevel", "Logs");
            Directory.CreateDirectory(folder);
            _logFile = Path.Combine(folder, appName + ".log");
            Write($"Logging started for {product} ({appName})");
        }

        /// <summary>
        /// Appends one line to the log; nothing is written before InitLogging.
        /// </summary>
        internal static void Write(string text)
        {
            lock (_lock)
            {
                if (_logFile != null)
                    File.AppendAllText(_logFile, $"{DateTime.Now:O} {text}{Environment.NewLine}");
            }
        }
    }
}
