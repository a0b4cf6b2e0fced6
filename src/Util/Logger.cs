/*
 * Static, process-wide logging: Configure sets shared fields that every later log call reads, and
 * each Debug/Info/Warning/Error overload passes its text, or the exception's ToString(), to Write.
 * Write drops messages below the level, adds a timestamp and the level name, and then prints the
 * line or appends it to the file while holding one lock.
 */
using System;
using System.IO;

namespace ObdaDor.OutlookAddin.Util
{
    /// <summary>
    /// Writes messages at or above the configured level to the log file, or to the console only.
    /// Nothing is written until Configure turns logging on.
    /// </summary>
    public static class Logger
    {
        /// <summary>
        /// Write compares levels by declaration order, Debug lowest and Error highest, so
        /// reordering these members changes which messages pass.
        /// </summary>
        public enum MessageType
        {
            Debug,
            Info,
            Warning,
            Error
        }

        private static readonly object Padlock = new object();
        private static bool _isEnabled;
        private static bool _consoleOnly;
        private static string _logPath;
        private static MessageType _level = MessageType.Error;

        public static void Configure(bool isEnabled, bool consoleOnly, string logPath, MessageType level)
        {
            _isEnabled = isEnabled;
            _consoleOnly = consoleOnly;
            // A null, empty or whitespace path gives a file in the user's temp folder.
            _logPath = string.IsNullOrWhiteSpace(logPath)
                ? Path.Combine(Path.GetTempPath(), "ObdaDor.OutlookAddin.log")
                : logPath;
            _level = level;
        }

        public static void Debug(string message) { Write(MessageType.Debug, message); }
        public static void Debug(Exception ex) { Write(MessageType.Debug, ex.ToString()); }
        public static void Info(string message) { Write(MessageType.Info, message); }
        public static void Info(Exception ex) { Write(MessageType.Info, ex.ToString()); }
        public static void Warning(string message) { Write(MessageType.Warning, message); }
        public static void Warning(Exception ex) { Write(MessageType.Warning, ex.ToString()); }
        public static void Error(string message) { Write(MessageType.Error, message); }
        public static void Error(Exception ex) { Write(MessageType.Error, ex.ToString()); }

        private static void Write(MessageType type, string message)
        {
            // Example: with the level set to Warning, Warning and Error messages pass and Debug
            // and Info return here.
            if (!_isEnabled || type < _level)
            {
                return;
            }

            var line = string.Format("{0:yyyy-MM-dd HH:mm:ss.fff} [{1}] {2}", DateTime.Now, type, message);
            // The line is formatted outside the lock, so only the console or file output is
            // serialized across threads.
            lock (Padlock)
            {
                if (_consoleOnly)
                {
                    Console.WriteLine(line);
                    return;
                }
                // AppendAllText creates the file when it is missing, and any IO exception goes
                // back to the caller.
                File.AppendAllText(_logPath, line + Environment.NewLine);
            }
        }
    }
}
