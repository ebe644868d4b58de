/*
 * Appends timestamped lines to EdgeDialog.log in the add-in's local data folder, creating the
 * folder first if needed.
 */
using System;
using System.IO;
using EdgeDialog.Framework;

namespace EdgeDialog.Helpers
{
    public enum ELogLevel
    {
        INFO,
        ERROR
    }

    public static class EdgeLogger
    {
        /// <summary>
        /// One lock shared by every caller, so lines written from different threads of this process
        /// don't interleave.
        /// </summary>
        private static readonly object _lock = new object();

        public static void WriteLog(ELogLevel level, string message)
        {
            // Any I/O failure is swallowed, so logging never throws into the caller.
            try
            {
                lock (_lock)
                {
                    Directory.CreateDirectory(Constants.Folder);
                    File.AppendAllText(Path.Combine(Constants.Folder, "EdgeDialog.log"), DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + level + " " + message + Environment.NewLine);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
