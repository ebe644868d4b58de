/*
 * Holds the log file path read from the settings file's Logfile node; the path stays "" until
 * setup runs, and also when the read fails.
 */
using System;

namespace Jira.Utils
{
    public static class Logger
    {
        internal static string LogFile = string.Empty;

        public static void setup(string docpath)
        {
            try
            {
                LogFile = XMLParser.ReadTextNode(docpath, "Logfile", false);
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "Logger --> setup : error:" + ex.Message);
            }
        }
    }
}
