/*
 * Severity levels passed with each CLogger.WriteLog message.
 */
namespace Jira.Utils
{
    public enum ELogLevel
    {
        INFO,
        ERROR
    }
}
