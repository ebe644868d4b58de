/*
 * Reads the Jira server's deployment type and version from its serverInfo resource. It also
 * compares the installed version with the one published at the configured update address and
 * offers to download a newer one. Both methods log any failure through CLogger and return without
 * throwing; a manual update check also shows the failure to the user.
 */
using System;
using System.Diagnostics;
using System.Net;
using System.Windows.Forms;
using Newtonsoft.Json.Linq;

namespace Jira.Utils
{
    public static class CloudHelpers
    {
        public static void GetJiraConfiguration()
        {
            try
            {
                Func<string, string> read = node => XMLParser.ReadTextNode(ThisAddIn.docpath, node, false);
                // Credentials and address come from the settings file at ThisAddIn.docpath. A
                // refused or unreachable call throws into the catch, leaving isCloudInstance and
                // OTJServerVersion as they were.
                JObject info = new jiraClient(read("userkey"), read("userpass"), read("Url")).GetServerInfo();
                // Any deploymentType other than exactly "Cloud", a missing one included, counts as
                // not cloud.
                Properties.Settings.Default.isCloudInstance = (string)info["deploymentType"] == "Cloud";
                ThisAddIn.OTJServerVersion = (string)info["version"] ?? string.Empty;
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "CloudHelpers --> GetJiraConfiguration : error:" + ex.Message);
            }
        }

        /// <summary>The update check: HttpUrl's text holds the newest version, then its download address.</summary>
        public static void UpdateNewVersion(bool isManual)
        {
            try
            {
                string url = XMLParser.ReadTextNode(ThisAddIn.Configpath, "HttpUrl", false);
                if (url == string.Empty)
                    throw new Exception("no update address (HttpUrl) is set");
                // Blank lines are dropped, so empty lines before or between the two values are
                // ignored.
                string[] lines = new WebClient().DownloadString(url).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                string newest = lines[0].Trim();
                // Compared as System.Version, so "1.10" counts as newer than "1.9"; a text that is
                // not a version throws into the catch.
                if (new Version(newest) > new Version(ThisAddIn.version))
                {
                    if (MessageBox.Show("Version " + newest + " is available (you have " + ThisAddIn.version + "). Download it now?",
                        "Outlook To JIRA", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        Process.Start(lines[1].Trim());
                }
                else if (isManual)
                    MessageBox.Show("Version " + ThisAddIn.version + " is up to date.", "Outlook To JIRA");
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "CloudHelpers --> UpdateNewVersion : error:" + ex.Message);
                // Automatic checks fail silently apart from the log entry.
                if (isManual)
                    MessageBox.Show("The update check failed: " + ex.Message, "Outlook To JIRA");
            }
        }
    }
}
