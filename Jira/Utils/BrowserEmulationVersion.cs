/*
 * Names a single browser emulation value, Version11, as 11001.
 */
namespace Jira.Utils
{
    public enum BrowserEmulationVersion
    {
        Version11 = 11001
    }
}
