/*
 * Reads and writes the add-in's small XML settings files, each a root element holding one child
 * per setting. Every file access takes the same lock, so a load and a save of one file from
 * different threads do not interleave. The Create* methods write a fresh file of defaults, while
 * Helpers.UpdateXMl* call Write with addMissing to add new defaults to an existing file;
 * ReSaveCredentials combines both.
 */
using System;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using static Jira.ThisAddIn;

namespace Jira.Utils
{
    public static class XMLParser
    {
        private static readonly object _lock = new object();

        // Node/default pairs of each file, used by the Create* methods and by Helpers.UpdateXMl*.
        internal static (string, string)[] ConfigNodes => new[] { ("Url", ""), ("userkey", ""), ("userpass", ""), ("cookies", ""),
            ("Lang", "English"), ("State", "no"), ("Path", temporary), ("Logfile", logfile), ("pathEmail", temporaryEmails),
            ("visibleFTP", "0"), ("TwoFactorAuthentication", "0"), ("OAuth", "0") };
        /// <summary>
        /// Like ConfigNodes, this is a property built anew on each read, so values taken from
        /// ThisAddIn fields are current at call time.
        /// </summary>
        internal static (string, string)[] AdvConfigNodes => new[] { ("OTJStatus", "1"), ("AutoUpdateEnabled", "off"), ("ViaHTTP", "off"),
            ("HttpUrl", ""), ("ViaFTP", "off"), ("ftpurl", ""), ("ftpuser", ""), ("ftppass", "") };
        internal static (string, string)[] ProfileNodes => new[] { ("SelectedProfile", "1"), ("Profilename1", "Default") };
        /// <summary>
        /// These names also serve as the node names in the language versions file and as the
        /// resource names of each .resx text.
        /// </summary>
        internal static readonly string[] Languages = { "English", "German", "Arabic", "French", "Spanish" };

        /// <summary>Text of the first element named node, "" when absent; throws when the file can't be read.</summary>
        public static string ReadTextNode(string path, string node, bool encrypted)
        {
            // Descendants searches the whole tree, so a name used at two depths returns the first
            // match in document order.
            lock (_lock)
                return XDocument.Load(path).Descendants(node).FirstOrDefault()?.Value ?? string.Empty;
        }

        /// <summary>Sets the first element named node, adding it under the root when absent.</summary>
        public static void ChangeXmlNode(string path, string node, string value, bool encrypted)
        {
            lock (_lock)
            {
                XDocument doc = XDocument.Load(path);
                XElement e = doc.Descendants(node).FirstOrDefault();
                if (e == null)
                    doc.Root.Add(new XElement(node, value));
                else
                    e.Value = value;
                doc.Save(path);
            }
        }

        /// <summary>Writes the file with these nodes or, when addMissing, adds those the existing file lacks.</summary>
        internal static void Write(string path, bool addMissing, params (string node, string value)[] nodes)
        {
            lock (_lock)
            {
                // Without addMissing, the existing file is ignored and replaced. With it, the file
                // must already exist and have a root, or Load throws.
                XDocument doc = addMissing ? XDocument.Load(path) : new XDocument(new XElement("root"));
                // Only direct children of the root are checked, so an existing value is never
                // overwritten; for example, an old config holding only Url and Lang gains the ten
                // other default nodes.
                foreach (var n in nodes.Where(n => doc.Root.Element(n.node) == null))
                    doc.Root.Add(new XElement(n.node, n.value));
                // Creates the parent folder for a first-time file. Path.GetDirectoryName is null
                // for a bare file name, and this call then throws.
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                doc.Save(path);
            }
        }

        public static void CreateXMLConfig() => Write(docpath, false, ConfigNodes);
        public static void CreateXMLAdvConfigurations() => Write(Configpath, false, AdvConfigNodes);
        public static void CreateXMLProfiles() => Write(Profilespath, false, ProfileNodes);
        public static void CreateUserRoleXml() => Write(UserRoleXmlPath, false, ("isAdmin", "false"), ("LangAdminGroup", ""));
        public static void CreateXmlCreate() => Write(CreateXmlPath, false, ("Project", ""), ("IssueType", "Task"));
        /// <summary>
        /// With no nodes, the file is just an empty root element.
        /// </summary>
        public static void CreateXmlLogWork() => Write(ThisAddIn.LogWorkXmlPath, false);
        public static void CreateXmlEdit() => Write(EditXmlPath, false);
        public static void CreateXmlComment() => Write(CommentXmlPath, false);
        public static void CreateXmlMyTasks() => Write(MyTasksXmlPath, false);
        public static void CreateXMLOutlookVersion() => Write(OutlookVerPath, false, ("Version", new Helpers().GetOfficeVersion()));
        public static void CreateXMLProxyConfig() => Write(proxyconfig, false, ("ProxyEnabled", "0"));
        /// <summary>
        /// Every language is recorded at the current version, so UpdateLanguageResources rewrites
        /// none of them until the version changes.
        /// </summary>
        public static void CreateXMLDefaultLanguagesVersions() => Write(LanguageVersionsPath, false, Array.ConvertAll(Languages, l => (l, version)));

        /// <summary>ClickOnce first run: rewrites docpath with the current nodes, keeping its Url, userkey and userpass.</summary>
        public static void ReSaveCredentials()
        {
            try
            {
                string[] keep = { "Url", "userkey", "userpass" };
                // Read before CreateXMLConfig, because that call rewrites docpath with empty
                // credentials; a failed read aborts before anything is written.
                string[] values = Array.ConvertAll(keep, n => ReadTextNode(docpath, n, false));
                CreateXMLConfig();
                for (int i = 0; i < keep.Length; i++)
                    ChangeXmlNode(docpath, keep[i], values[i], false);
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "XMLParser --> ReSaveCredentials : error:" + ex.Message);
            }
        }
    }
}
