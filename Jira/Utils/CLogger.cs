/*
 * Appends timestamped lines to the add-in's log file, using Logger.LogFile when it is set and
 * ThisAddIn.logfile otherwise. The file's folder is created first if needed.
 */
using System;
using System.IO;

namespace Jira.Utils
{
    public static class CLogger
    {
        /// <summary>
        /// Serialises writers within the process so that their lines don't interleave.
        /// </summary>
        private static readonly object _lock = new object();

        /// <summary>Appends a dated line to the log file; never throws.</summary>
        public static void WriteLog(ELogLevel level, string message)
        {
            try
            {
                lock (_lock)
                {
                    string file = string.IsNullOrEmpty(Logger.LogFile) ? ThisAddIn.logfile : Logger.LogFile;
                    Directory.CreateDirectory(Path.GetDirectoryName(file));
                    File.AppendAllText(file, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
