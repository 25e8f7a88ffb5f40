using System;
using System.IO;

namespace RenlaNia
{
    /// <summary>
    /// Writes the exchange with RenlaNia MTPS to the configured log file, at the configured level
    /// </summary>
    internal class Log
    {
        /// <summary>Errors only</summary>
        internal const int QUIET = 1;
        /// <summary>The outcome of each exchange</summary>
        internal const int NORMAL = 2;
        /// <summary>Everything, the XML sent and received included</summary>
        internal const int DEBUG = 5;

        private Config config;

        /// <summary>
        /// Creates a log that writes nothing until it has a configuration
        /// </summary>
        internal Log()
        {
        }

        /// <summary>
        /// Creates a log that writes to the configuration's log file
        /// </summary>
        /// <param name="config">The configuration giving the log file and level</param>
        internal Log(Config config)
        {
            setConfig(config);
        }

        /// <summary>
        /// Sets the configuration giving the log file and level
        /// </summary>
        /// <param name="config">The configuration</param>
        internal void setConfig(Config config)
        {
            this.config = config;
        }

        /// <summary>
        /// Logs a time-stamped entry of the request
        /// </summary>
        internal void log(int level, string message)
        {
            log(level, message, true, true);
        }

        /// <summary>
        /// Logs an entry of the request
        /// </summary>
        internal void log(int level, string message, bool stamp)
        {
            log(level, message, stamp, true);
        }

        /// <summary>
        /// Appends an entry to the log file when its level is at or below the configured level
        /// </summary>
        /// <param name="level">The entry's level, QUIET to DEBUG</param>
        /// <param name="message">The entry</param>
        /// <param name="stamp">Whether the entry begins with the date and time</param>
        /// <param name="request">Whether the entry belongs to the request (>>) or the response (&lt;&lt;)</param>
        internal void log(int level, string message, bool stamp, bool request)
        {
            if (config == null)
            {
                return;
            }
            string logfile = config.getLogfile();
            if (logfile == null || logfile == "" || level > config.getLogLevel())
            {
                return;
            }
            string line = (stamp ? DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " : "") + (request ? ">> " : "<< ") + message;
            File.AppendAllText(logfile, line + Environment.NewLine);
        }
    }
}
