/*
 * Writes log lines to a per-day file in a configured directory through one shared instance. The
 * Logger property or SetDebugLoggerInstance creates that instance under a lock, and
 * SetDebugLoggerInstance fills its program name, directory and level once. The Append overloads
 * pass exceptions and messages into the three-argument Append, which filters by level and hands
 * the text to a new thread running writeLogAsync. That method takes a file lock, creates the
 * directory and file as needed, and appends one timestamped line.
 */
using System;
using System.Linq;
using System.IO;
using System.Threading;

namespace ElneVo
{
    /// <summary>
    /// Process-wide logger; the first instance created is kept for the life of the process and
    /// later configuration calls cannot replace it. An instance read before any configuration
    /// takes the first configuration made after it.
    /// </summary>
    public sealed class DebugLogger : ILogging
    {
        /// <summary>
        /// Guards creation and first configuration of the shared instance.
        /// </summary>
        private static readonly Object syncRoot = new Object();

        /// <summary>
        /// Static, so every writer thread of every instance waits on it before touching the log
        /// file.
        /// </summary>
        private static readonly Object fileLock = new Object();

        /// <summary>
        /// Volatile so the unlocked null check in Logger sees the latest reference.
        /// </summary>
        private static volatile DebugLogger _DebugLoggerInstance;

        /// <summary>
        /// Set after the first SetDebugLoggerInstance call; checked before and again inside the
        /// lock.
        /// </summary>
        private static volatile bool _isConfigured;

        private DebugLogger(string loggingProgram, string logDirectory, LogLevel logLevel)
        {
            this.LoggingProgram = loggingProgram;
            this.LogDirectory = logDirectory;
            this.LogLevel = logLevel;
        }

        public static DebugLogger Logger
        {
            get
            {
                if (_DebugLoggerInstance == null)
                {
                    lock (syncRoot)
                    {
                        // Reading Logger before configuration makes an instance with level Off and
                        // an empty directory, which SetDebugLoggerInstance configures later.
                        if (_DebugLoggerInstance == null)
                            _DebugLoggerInstance = new DebugLogger(string.Empty, string.Empty, LogLevel.Off);
                    }
                }

                return _DebugLoggerInstance;
            }
        }

        /// <summary>
        /// If Logger was read first, the Off instance gets its three properties overwritten here. A
        /// second call with other values finds the flag set and returns the same instance
        /// unchanged.
        /// </summary>
        public static DebugLogger SetDebugLoggerInstance(string loggingProgram, string logDirectory, LogLevel logLevel)
        {
            if (!_isConfigured)
            {
                lock (syncRoot)
                {
                    if (_DebugLoggerInstance == null)
                        _DebugLoggerInstance = new DebugLogger(loggingProgram, logDirectory, logLevel);
                    else if (!_isConfigured)
                    {
                        _DebugLoggerInstance.LoggingProgram = loggingProgram;
                        _DebugLoggerInstance.LogDirectory = logDirectory;
                        _DebugLoggerInstance.LogLevel = logLevel;
                    }
                    _isConfigured = true;
                }
            }

            return _DebugLoggerInstance;
        }

        public string LoggingProgram { get; set; }
        public string LogDirectory { get; set; }

        public LogLevel LogLevel { get; set; }

        public void Append(Exception ex)
        {
            this.Append(string.Empty, ex);
        }

        public void Append(string LoggingProgramName, Exception ex)
        {
            if (ex == null)
                return;
            string strMessage = "";

            // An exception "A" with inner "B" gives "A InnerException:B", followed directly by the
            // stack trace with no separator, always at Error.
            strMessage = ex.Message + (ex.InnerException != null ? " InnerException:" + ex.InnerException.Message : string.Empty);
            this.Append(LoggingProgramName, strMessage + ex.StackTrace, LogLevel.Error);
        }

        public void Append(string message, LogLevel level)
        {
            this.Append(string.Empty, message, level);
        }

        public void Append(string LoggingProgramName, string message, LogLevel level)
        {
            // While the level is Off or the directory is empty, nothing is written, so an
            // unconfigured logger stays silent.
            if (LogLevel == LogLevel.Off || LogDirectory == string.Empty)
                return;
            // A message passes when its level is at or below the configured one: with Info (75),
            // Error (50) passes and Debug (90) does not.
            if (LogLevel >= level)
            {
                // Each message gets its own thread, so lines from close calls can reach the file
                // out of order; writes to the file are serialized.
                Thread thread = new Thread(new ParameterizedThreadStart(writeLogAsync));
                thread.Start(new Object[] { LoggingProgramName, message });
            }
        }

        private void writeLogAsync(Object parameters)
        {
            Object[] arrparam = (Object[])parameters;
            if (arrparam == null || arrparam.Length < 2)
                return;
            // A null or empty program name falls back to the LoggingProgram property.
            if (arrparam[0] == null || arrparam[0].ToString() == string.Empty)
                arrparam[0] = LoggingProgram;
            try
            {
                lock (fileLock)
                {
                    if (!Directory.Exists(LogDirectory))
                        Directory.CreateDirectory(LogDirectory);
                    DateTime dtNow = DateTime.Now;
                    // The file name is the local date as day-month-year, so each day starts a new
                    // file.
                    string path = Path.Combine(LogDirectory, dtNow.ToString("dd-MM-yyyy") + ".log");

                    if (!File.Exists(path))
                        File.Create(path).Close();

                    StreamWriter writer;
                    writer = File.AppendText(path);
                    // Each line is the time, then "|Log From <program>:", then the message.
                    writer.WriteLine(dtNow.ToString("hh:mm:ss") + string.Format("|Log From {0}:", arrparam[0]) + arrparam[1].ToString());
                    writer.Flush();
                    writer.Close();
                }
            }
            catch(Exception ex)
            {
                // Failures are only printed to the console; the caller never sees them.
                Console.WriteLine(ex.Message.ToString());
            }
        }
    }
}
