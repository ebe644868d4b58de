/*
 * Start-up and maintenance helpers for the add-in. They read flags and paths from its XML settings
 * files, refresh those files and the language and web resource folders from what ships beside
 * Jira.dll, and handle a few registry and window tasks. Four methods catch and log their own
 * errors through CLogger and isOAuth1_0A turns errors into false; the rest let exceptions reach
 * the caller. Several methods store their results in ThisAddIn's static fields for later code to
 * read.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Windows.Forms;
using Microsoft.Win32;
using static Jira.ThisAddIn;

namespace Jira.Utils
{
    public class Helpers
    {
        /// <summary>Folder of Jira.dll, null when unknown.</summary>
        public static string GetLocalAssemblyPath()
        {
            string location = typeof(Helpers).Assembly.Location;
            // Location is empty for an assembly loaded from bytes. Callers here pass the result to
            // Path.Combine, which throws on null, and that lands in their catch.
            return string.IsNullOrEmpty(location) ? null : Path.GetDirectoryName(location);
        }

        public static bool isOAuth1_0A()
        {
            try
            {
                // Only the exact text "1" enables it. A missing node gives "", and a missing or
                // unreadable file throws; both read as false.
                return XMLParser.ReadTextNode(docpath, "OAuth", false) == "1";
            }
            catch (Exception)
            {
                return false;
            }
        }

        public string GetOfficeVersion() => Globals.ThisAddIn.Application.Version;

        public void SetAddRemoveProgramsIcon()
        {
            try
            {
                // Walks every per-user uninstall entry and points the icon of each one whose
                // DisplayName is exactly "Outlook To JIRA" at Jira.dll. A missing Uninstall key
                // makes uninstall null, and the loop then throws into the catch.
                using (RegistryKey uninstall = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\CurrentVersion\Uninstall", true))
                    foreach (string name in uninstall.GetSubKeyNames())
                        using (RegistryKey app = uninstall.OpenSubKey(name, true))
                            if ((app.GetValue("DisplayName") as string) == "Outlook To JIRA")
                                app.SetValue("DisplayIcon", Path.Combine(GetLocalAssemblyPath(), "Jira.dll"));
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "Helpers --> SetAddRemoveProgramsIcon : error:" + ex.Message);
            }
        }

        public static void GetOutlookVersionAtFirstRun() => XMLParser.CreateXMLOutlookVersion();

        public static void UpdateWebResourceDirectory()
        {
            // The old folder is removed first because ZipFile.ExtractToDirectory throws when a
            // file it would write already exists.
            if (Directory.Exists(WebResourcePath))
                Directory.Delete(WebResourcePath, true);
            CopyAndExtractWebResourceFolder();
        }

        public static void CopyAndExtractWebResourceFolder()
        {
            try
            {
                Directory.CreateDirectory(WebResourcePath);
                string zip = Path.Combine(GetLocalAssemblyPath(), "OTJResources.zip");
                // Without the zip beside Jira.dll, the folder is left present but empty.
                if (File.Exists(zip))
                    ZipFile.ExtractToDirectory(zip, WebResourcePath);
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "Helpers --> CopyAndExtractWebResourceFolder : error:" + ex.Message);
            }
        }

        // Each adds the defaults its file lacks, keeping what the file holds.
        public static void UpdateXMlDocs() => XMLParser.Write(docpath, true, XMLParser.ConfigNodes);
        public static void UpdateXMlConfig() => XMLParser.Write(Configpath, true, XMLParser.AdvConfigNodes);
        public static void UpdateXMlProfile() => XMLParser.Write(Profilespath, true, XMLParser.ProfileNodes);

        // Rewrites each language file whose recorded version is not ThisAddIn.version, then records it.
        public void UpdateLanguageResources()
        {
            try
            {
                // A language whose node is missing from the versions file reads as "" and so is
                // rewritten too; the versions file itself must exist, or the read throws and ends
                // the loop.
                foreach (string name in XMLParser.Languages.Where(n => XMLParser.ReadTextNode(LanguageVersionsPath, n, false) != version))
                {
                    File.WriteAllText(langpath + name + ".resx", Properties.Resources.ResourceManager.GetString(name));
                    // Recorded after each file, so a failure midway leaves the finished languages
                    // marked and the rest retried on the next run.
                    XMLParser.ChangeXmlNode(LanguageVersionsPath, name, version, false);
                }
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "Helpers --> UpdateLanguageResources : error:" + ex.Message);
            }
        }

        /// <summary>
        /// The address alone decides: any URL containing atlassian.net, in any letter case, gives
        /// Cloud, and every other address gives Server. A null url throws.
        /// </summary>
        public static void SetInstanceType(string url) => InstanceType = url.ToLower().Contains("atlassian.net") ? "Cloud" : "Server";

        public static void checkNewResourcesFolderAvailability() => newResourcesFolderExists = Directory.Exists(WebResourcePath);

        public static void GetAutoUpdateConfiguration()
        {
            try
            {
                Func<string, string> read = node => XMLParser.ReadTextNode(Configpath, node, false);
                // Each value is "" when its node is absent. A failing read stops at that field and
                // leaves the later fields unchanged.
                AutoUpdateEnabled = read("AutoUpdateEnabled");
                ViaHTTP = read("ViaHTTP");
                HttpUrl = read("HttpUrl");
                ViaFTP = read("ViaFTP");
                ftpurl = read("ftpurl");
                ftpuser = read("ftpuser");
                ftppass = read("ftppass");
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "Helpers --> GetAutoUpdateConfiguration : error:" + ex.Message);
            }
        }

        public static string GetSelectProfileNum() => XMLParser.ReadTextNode(Profilespath, "SelectedProfile", false);

        /// <summary>Shows the form, or brings the open form of its type to the front.</summary>
        public static void OpenForm(Form form)
        {
            // Matching is by exact type only. When a form of that type is already open, the passed
            // form is not shown, and it is not disposed here either.
            Form open = System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.GetType() == form.GetType());
            if (open == null)
                form.Show();
            else
                open.BringToFront();
        }
    }
}
