/*
 * Collects small helpers for the dialog side: XML and folder lookups, a WebView2 runtime check,
 * regex and cookie parsing, and the success alert. The alert is a two-step hand-off through static
 * state. saveAlertData stores the action, key, message and Jira URL, and openAlertDialog then
 * builds the text and shows a Form_Alert. The two calls must come in that order, and a later save
 * overwrites an earlier one.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using EdgeDialog.Forms;
using Microsoft.Web.WebView2.Core;

namespace EdgeDialog.Helpers
{
    public static class EdgeHelpers
    {
        private static string _alertAction = string.Empty;
        private static string _alertIssueKey = string.Empty;
        /// <summary>
        /// Null means the text is built from action and key; a non-null message is shown as given.
        /// </summary>
        private static string _alertMessage;

        public static bool IsDirectoryExist(string path)
        {
            return Directory.Exists(path);
        }

        /// <summary>Text of the first element named node, "" when there is none.</summary>
        public static string ReadTextNode(string xmlPath, string node, bool encrypted)
        {
            XmlDocument doc = new XmlDocument();
            // A missing file or malformed XML throws here; only a missing element gives the empty
            // string.
            doc.Load(xmlPath);
            XmlNodeList nodes = doc.GetElementsByTagName(node);
            return nodes.Count > 0 ? nodes[0].InnerText : string.Empty;
        }

        public static bool CheckEdgeRuntimeInstalled(string folder)
        {
            try
            {
                // Any non-empty version string counts as installed; if the lookup throws, the
                // error is logged and control falls through to the notice below.
                if (!string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString()))
                    return true;
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(ELogLevel.ERROR, "EdgeHelpers --> CheckEdgeRuntimeInstalled : error:" + ex);
            }
            EdgeLogger.WriteLog(ELogLevel.ERROR, "EdgeHelpers --> CheckEdgeRuntimeInstalled : no WebView2 runtime, profile " + folder);
            // The message box is modal, so the caller waits until the user closes it before false
            // is returned.
            MessageBox.Show("The Microsoft Edge WebView2 Runtime is not installed. Please install it and try again.", "WebView2 Runtime");
            return false;
        }

        public static Match ReturnMatchedRegex(string pattern, string input)
        {
            Match match = Regex.Match(input, pattern);
            // Callers get null instead of a failed Match, so they must check for null before
            // reading groups.
            return match.Success ? match : null;
        }

        /// <summary>Name and value of the JSESSIONID cookie in "name=value; ...", empty when absent.</summary>
        public static string[] ReturnJsessionId(string cookies)
        {
            // E.g. "a=1; JSESSIONID=AB=C; b=2" yields "JSESSIONID=AB=C", which is split at the
            // first '=' only into ["JSESSIONID", "AB=C"]. The name match is case-sensitive.
            string cookie = cookies.Split(';').Select(c => c.Trim()).FirstOrDefault(c => c.StartsWith("JSESSIONID="));
            return cookie == null ? new string[0] : cookie.Split(new[] { '=' }, 2);
        }

        public static void saveAlertData(string action, string issueKey, string jiraUrl, string message)
        {
            _alertAction = action;
            _alertIssueKey = issueKey;
            _alertMessage = message;
            // This is the user setting that Form_Alert's link reads, so the alert opens the issue
            // on this Jira.
            Properties.Settings.Default.JiraInstanceURL = jiraUrl;
        }

        public static void openAlertDialog()
        {
            try
            {
                // e.g. "create" gives "Issue KEY has been created".
                string message = _alertMessage ?? "Issue " + _alertIssueKey + " has been " + _alertAction + (_alertAction.EndsWith("e") ? "d" : "ed");
                // Show is non-modal, so this returns at once and the form closes itself on its
                // timer. Other verbs follow the same rule as the example above, e.g. "update"
                // gives "updated" and "comment" gives "commented".
                new Form_Alert().ShowAlert(message, _alertIssueKey, Form_Alert.EnmType.Success);
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(ELogLevel.ERROR, "EdgeHelpers --> openAlertDialog : error:" + ex);
            }
        }
    }
}
