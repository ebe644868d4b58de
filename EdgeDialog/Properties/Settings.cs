/*
 * Holds the dialog side's settings through ApplicationSettingsBase. The Jira base URL and the
 * Basic authorization header are per-user and writable, and the API path is application-wide and
 * read-only.
 */
using System.Configuration;

namespace EdgeDialog.Properties
{
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized wraps the single instance so its values can be read and set from several
        /// threads.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string JiraInstanceURL
        {
            get { return (string)this["JiraInstanceURL"]; }
            set { this["JiraInstanceURL"] = value; }
        }

        [UserScopedSetting]
        [DefaultSettingValue("")]
        public string JiraAuthorizationBasic
        {
            // Holds the whole header value, "Basic " plus the base64 of user:password, as
            // UpdateIssue_click sets it.
            get { return (string)this["JiraAuthorizationBasic"]; }
            set { this["JiraAuthorizationBasic"] = value; }
        }

        [ApplicationScopedSetting]
        [DefaultSettingValue("rest/api/2/")]
        public string JiraAPI2
        {
            get { return (string)this["JiraAPI2"]; }
        }
    }
}
