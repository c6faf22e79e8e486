using System;
using System.IO;
using System.Configuration;

namespace RALLAZO.Infrastructures {
    public static class LogHelper {
        #region constants
        /// <summary>
        /// Levels match the Severity values: error 1, warning 2, information 4.
        /// </summary>
        const int INT_LOG_ERRORS = 1;      // log only errors
        const int INT_LOG_ALL = 4;      // log all
        #endregion constants

        #region fields
        private static StreamWriter sw;
        private static bool m_LoggingEnabled;
        /// <summary>
        /// An entry is written when its level is at or below this value. The default writes errors
        /// only.
        /// </summary>
        private static int m_LogLevel = INT_LOG_ERRORS;
        #endregion fields

        #region properties
        /// <summary>
        /// Static public property for LoggingEnabled.
        /// Determines if logging is to be used.
        /// </summary>
        public static bool LoggingEnabled {
            get { return m_LoggingEnabled; }
            set { m_LoggingEnabled = value; }
        }
        #endregion properties

        #region construction
        /// <summary>
        /// Static default constructor.
        /// Reads config values and attempts to produce log file.
        /// </summary>
        static LogHelper() {
            // Logging stays off unless enableLogging parses as a boolean true.
            string enableLogging = ConfigurationManager.AppSettings["enableLogging"];

            if (string.IsNullOrEmpty(enableLogging)) {
                return;
            }

            if (!Boolean.TryParse(enableLogging, out m_LoggingEnabled)) {
                return;
            }

            if (!m_LoggingEnabled) {
                return;
            }

            string logLevel = ConfigurationManager.AppSettings["logLevel"];
            int level;

            // A missing or non-numeric logLevel keeps the errors-only default.
            if (int.TryParse(logLevel, out level)) {
                m_LogLevel = level;
            }
            // Runs once per AppDomain. A file that can't be made leaves logging without a writer,
            // so Log writes nothing, instead of making the type unusable for the rest of the process.
            try {
                createLogFile();
            } catch {
                //we do nothing because we don't want to mess up anyone's app
            }
        }

        #endregion construction

        #region private methods

        /// <summary>
        /// called if a new log file is needed (only if another log file is to be appended to current)
        /// </summary>
        public static void StartNewLogging() {
            // Any failure is swallowed, so logging may be left closed afterwards; Log then writes
            // nothing.
            try {
                string fileName = ConfigurationManager.AppSettings["logFileName"];
                if (string.IsNullOrEmpty(fileName)) {
                    fileName = "tfsutilslog.txt";
                }
                Close();
                // Deletes the log file before recreating it.
                File.Delete(fileName);
                createLogFile();
            } catch {
                //we do nothing because we don't want to mess up anyone's app
            }
        }

        /// <summary>
        /// Closes and releases the streamwriter
        /// </summary>
        private static void Close() {
            if (sw != null) {
                sw.Close();
                sw.Dispose();
                sw = null;
            }
        }

        /// <summary>
        /// Create log file.
        /// </summary>
        private static void createLogFile() {
            // Reuses an already open writer, so one file stays open for the process.
            if (sw != null) return;
            string fileName = ConfigurationManager.AppSettings["logFileName"];

            if (string.IsNullOrEmpty(fileName)) {
                fileName = "tfsutilslog.txt";
            }

            // CreateText truncates an existing file, so each process start begins a new log. The
            // relative name resolves against the current directory.
            sw = File.CreateText(fileName);
            // Each write goes straight to disk, so entries survive an abrupt exit.
            sw.AutoFlush = true;
        }

        /// <summary>
        /// Appends message to log file.
        /// </summary>
        /// <param name="message">Message to append to file.</param>
        private static void writeMessage(string message) {
            // Callers must ensure sw is open; the public Log methods check loggingEnabled first.
            sw.Write(message);
        }

        /// <summary>
        /// Appends info about date to log file.
        /// </summary>
        private static void writeEnvironment() {
            sw.Write(": ");
            // Each entry ends with ": " and the local time, then a line break.
            sw.WriteLine(DateTime.Now);
        }

        private static int getLevel(Severity sev) {
            switch (sev) {
                case Severity.error:
                    return INT_LOG_ERRORS;
                case Severity.warning:
                    return 2;
                case Severity.information:
                    return INT_LOG_ALL;
                default:
                    return INT_LOG_ALL;
            }
        }

        private static bool loggingEnabled(int level) {
            //if no logging not allowed, or no log file is open
            if (!m_LoggingEnabled || (level > m_LogLevel) || sw == null)
                return false;
            return true;
        }

        private static void writeEntry(params object[] messages) {
            foreach (object message in messages) {
                // Messages are written back to back with no separator. A null element writes nothing.
                writeMessage(Convert.ToString(message));
            }
            writeEnvironment();
        }
        #endregion private methods

        #region public methods
        /// <summary>
        /// log an exception and any number of objects into log file.
        /// </summary>
        /// <param name="exc">exception to log.</param>
        /// <param name="messages">message to log.</param>
        public static void Log(Exception exc, params object[] messages) {
            // The exception message is written without a separator before the other messages.
            if (!loggingEnabled(INT_LOG_ERRORS))
                return;
            if (exc == null)
                return;
            writeMessage(exc.Message);
            writeEntry(messages);
        }

        /// <summary>
        /// log any number of objects into log file.
        /// </summary>
        /// <param name="messages">message to log.</param>
        public static void Log(params object[] messages) {
            if (!loggingEnabled(INT_LOG_ALL))
                return;
            writeEntry(messages);
        }

        /// <summary>
        /// log any number of objects into log file.
        /// </summary>
        /// <param name="message">message to log.</param>
        /// <param name="sev">log level.</param>
        public static void Log(string message, Severity sev) {
            // A Severity outside the defined values logs at the information level.
            Log(message, getLevel(sev));
        }

        /// <summary>
        /// log any number of objects into log file.
        /// </summary>
        /// <param name="message">message to log.</param>
        /// <param name="level">log level.</param>
        public static void Log(string message, int level) {
            // Writing needs both the enabled flag and the file. Setting LoggingEnabled to true
            // when no file was created writes nothing until StartNewLogging makes one.
            if (!loggingEnabled(level))
                return;
            writeEntry(message);
        }

        /// <summary>
        /// log any number of objects into log file.
        /// </summary>
        /// <param name="message">message to log.</param>
        public static void Log(string message) {
            Log(message, INT_LOG_ALL);
        }
        #endregion //methods
    }
}
