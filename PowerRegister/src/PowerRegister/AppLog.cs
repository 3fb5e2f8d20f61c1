using System;
using System.Collections.Generic;
using System.IO;

namespace PowerRegister
{
    /// <summary>
    /// The application's log: every message is kept in LogMessages (read back by the page) and,
    /// once OpenLogFile has been called, also written to that file.
    /// </summary>
    public class AppLog
    {
        private static readonly AppLog logger = new AppLog();
        private readonly List<string> logMessages = new List<string>();
        private StreamWriter logFile = null;

        public static AppLog Logger
        {
            get { return logger; }
        }

        public List<string> LogMessages
        {
            get { lock (logMessages) { return new List<string>(logMessages); } }
        }

        public void Trace(string format, params object[] args)
        {
            string message = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + (args.Length == 0 ? format : String.Format(format, args));
            lock (logMessages)
            {
                logMessages.Add(message);
                if (logFile != null)
                {
                    logFile.WriteLine(message);
                }
            }
        }

        /// <summary>
        /// Goes on logging to the given file, appending to it. Errors opening the file are
        /// thrown to the caller and leave the current log file in place.
        /// </summary>
        public void OpenLogFile(string path)
        {
            StreamWriter newFile = new StreamWriter(path, true);
            newFile.AutoFlush = true;
            lock (logMessages)
            {
                if (logFile != null)
                {
                    logFile.Dispose();
                }
                logFile = newFile;
            }
            Trace("Logging to {0}", path);
        }
    }
}
