/*
 * Serves Outlook's ribbon callbacks and the issue actions they trigger. Each action first copies
 * the selected mail or meeting into an Item, then finds the linked issue key or asks the user for
 * one. It then talks to Jira through jiraClient or AttachmentClass, using the Url, userkey and
 * userpass read from docpath, and finally updates the item's link and shows a success alert. Any
 * exception ends in Fail, which logs it and shows a message box. Linking and unlinking save the
 * item and invalidate the ribbon, so GetEnabled is asked again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using EdgeDialog.Framework;
using Jira.DialogModel.Dto;
using Jira.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Office = Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

namespace Jira
{
    /// <summary>
    /// The ribbon of the explorer and of the mail read inspector, and the actions the ribbon, the menu
    /// bar and the context menu share. The item is the inspector's current item or the explorer's first
    /// selected one; the user property "JIRA-ID" links it to an issue.
    /// </summary>
    [ComVisible(true)]
    public class Managementribbon : Office.IRibbonExtensibility
    {
        private const string LinkProperty = "JIRA-ID";

        public string GetCustomUI(string ribbonID)
        {
            // Only the explorer and mail read ribbons get the custom XML; null tells Outlook there
            // is none for any other ribbon type.
            return ribbonID == "Microsoft.Outlook.Explorer" || ribbonID == "Microsoft.Outlook.Mail.Read" ? Properties.Resources.Ribbon : null;
        }

        public void Ribbon_Load(Office.IRibbonUI ribbonUI)
        {
            // Kept so Link can invalidate the ribbon after an item's link changes.
            ThisAddIn.ribbon = ribbonUI;
        }

        /// <summary>A button's id is its label's key in the language files.</summary>
        public string GetLabel(Office.IRibbonControl control)
        {
            // The language code is reread from docpath on each call, so a changed language shows
            // up after the next invalidate.
            return new Language(XMLParser.ReadTextNode(ThisAddIn.docpath, "Lang", false)).get(control.Id);
        }

        public bool GetEnabled(Office.IRibbonControl control)
        {
            // Every control using this callback is enabled only when the item carries a link. A
            // selection that is not a mail or meeting item makes GetItem throw, which gives false.
            return GetOpenIssueEnable(control.Context is Outlook.Inspector);
        }

        /// <summary>Runs the action of the button's Tag, as the menu button of that Tag does.</summary>
        public void OnAction(Office.IRibbonControl control)
        {
            bool isInspector = control.Context is Outlook.Inspector;
            // The ThisAddIn handlers take a ref cancel flag like command-bar button handlers; its
            // value is not read here.
            bool cancel = false;
            // A Tag not listed here does nothing.
            switch (control.Tag)
            {
                case "addissuenew": add_issueP(); break;
                case "addissuefromemail": add_issue(isInspector); break;
                case "SubTask": CreateSubTask_click(isInspector); break;
                case "Comment": CommentIssue_click(isInspector); break;
                case "upload": UpdateIssue_click(isInspector); break;
                case "OpenIssue": GoToIssue2007(isInspector); break;
                case "Removeprop": RemoveIcon(isInspector); break;
                case "setupCred": ThisAddIn.btnsetup_Click(null, ref cancel); break;
                case "Preferences": ThisAddIn.btnpreferences_Click(null, ref cancel); break;
                case "updates": openAC(); break;
                case "gotojira": ThisAddIn.btngotojira_Click(null, ref cancel); break;
                case "About": ThisAddIn.btnAbout_Click(null, ref cancel); break;
            }
        }

        /// <summary>Creates an issue in createXml.xml's Project (asked when empty, kept once Jira took it) from the item, and links the item.</summary>
        public static void add_issue(bool isInspector)
        {
            try
            {
                Item item = GetItem(isInspector);
                string project = XMLParser.ReadTextNode(ThisAddIn.CreateXmlPath, "Project", false);
                // Records whether the key came from the user, so only a typed key is written back,
                // and only after Jira accepted the issue.
                bool asked = project == string.Empty;
                if (asked)
                    project = Microsoft.VisualBasic.Interaction.InputBox("Key of the Jira project for new issues:", "Outlook To JIRA", string.Empty);
                // A cancelled or blank input box gives the empty string, which stops here without
                // an error.
                if (project == string.Empty)
                    return;
                // The description is the built header followed by the plain-text body. The issue
                // type comes from createXml.xml and is empty when that element is missing.
                JObject issue = Client().CreateIssue(project, XMLParser.ReadTextNode(ThisAddIn.CreateXmlPath, "IssueType", false), item.Subject, item.Header + item.Body);
                if (asked)
                    XMLParser.ChangeXmlNode(ThisAddIn.CreateXmlPath, "Project", project, false);
                string key = (string)issue["key"];
                // Storing the new key on the item lets Comment, Upload and Open use it later
                // without asking.
                Link(item, key);
                // A null message lets the alert build "Issue KEY has been created" itself.
                Alert("create", key, null);
            }
            catch (Exception ex)
            {
                Fail("add_issue", ex);
            }
        }

        /// <summary>Hands the item, its attachments and the linked issue's id to the sub-task dialog.</summary>
        public static void CreateSubTask_click(bool isInspector)
        {
            try
            {
                Item item = GetItem(isInspector);
                string key = IssueKey(item);
                if (string.IsNullOrEmpty(key))
                    return;
                // The .msg copy goes into an emails folder under EmailPath, beside
                // emailParts.json.
                string emails = Constants.EmailPath + "\\emails";
                WriteJson(Constants.UserPath, "user.json", new UserData { userPath = ThisAddIn.docpath });
                // GetIssueId asks Jira for the key's numeric id; if it throws, no folder has been
                // cleared yet.
                WriteJson(Constants.IssuePath, "issue.json", new IssueData { issueId = Client().GetIssueId(key) });
                // Each folder is deleted with its contents and recreated, so files from an earlier
                // sub-task never mix with this item's.
                foreach (string folder in new[] { Constants.EmailAttachmentPath, Constants.EmailInlineImagesPath, emails })
                {
                    if (Directory.Exists(folder))
                        Directory.Delete(folder, true);
                    Directory.CreateDirectory(folder);
                }
                WriteJson(Constants.EmailPath, "emailParts.json", new EmailParts
                {
                    subject = item.Subject,
                    header = item.Header,
                    body = item.Body,
                    timeStamp = Environment.NewLine + item.ReceivedTime,
                    isCalendar = item.IsCalendar
                });
                string html = item.HTMLBody;
                // An attachment whose file name appears after "cid:" in the HTML body counts as an
                // inline image. E.g. src="cid:logo.png" sends logo.png to EmailInlineImagesPath,
                // and every other attachment goes to EmailAttachmentPath.
                foreach (Outlook.Attachment attachment in item.Attachments)
                    attachment.SaveAsFile((html.Contains("cid:" + attachment.FileName) ? Constants.EmailInlineImagesPath : Constants.EmailAttachmentPath) + "\\" + attachment.FileName);
                // FileName removes the characters Windows forbids in file names, so the subject
                // can name the .msg.
                item.SaveAs(emails + "\\" + FileName(item.Subject) + ".msg");
                // The dialog opens only after every file above has been written.
                new EdgeDialog.Forms.CreateSubTaskIssueView2().Show();
            }
            catch (Exception ex)
            {
                Fail("CreateSubTask_click", ex);
            }
        }

        /// <summary>Adds the item's header and body as a comment to the linked issue.</summary>
        public static void CommentIssue_click(bool isInspector)
        {
            try
            {
                Item item = GetItem(isInspector);
                string key = IssueKey(item);
                if (string.IsNullOrEmpty(key))
                    return;
                // The comment text is the same header plus body that add_issue uses as a new
                // issue's description.
                Client().AddComment(key, item.Header + item.Body);
                // A non-null message replaces the built alert text.
                Alert("comment", key, "The email has been added as a comment to issue " + key);
            }
            catch (Exception ex)
            {
                Fail("CommentIssue_click", ex);
            }
        }

        /// <summary>Uploads the item as .msg and its attachments to the linked issue, and links the item.</summary>
        public static void UpdateIssue_click(bool isInspector)
        {
            try
            {
                Item item = GetItem(isInspector);
                string key = IssueKey(item);
                if (string.IsNullOrEmpty(key))
                    return;
                // temporaryEmails is used directly as a prefix, so it has to end with a path
                // separator.
                List<string> files = new List<string> { ThisAddIn.temporaryEmails + FileName(item.Subject) + ".msg" };
                item.SaveAs(files[0]);
                // Attachments are saved beside the .msg under their own names. Two attachments
                // with the same name write to the same path, so the later one replaces the earlier
                // file while both paths stay in the list.
                foreach (Outlook.Attachment attachment in item.Attachments)
                {
                    files.Add(ThisAddIn.temporaryEmails + attachment.FileName);
                    attachment.SaveAsFile(files[files.Count - 1]);
                }
                // AttachmentClass reads the Basic header from the dialog settings, so it is
                // rebuilt from docpath's credentials before each upload. E.g. user u and password
                // p give "Basic dTpw".
                EdgeDialog.Properties.Settings.Default.JiraAuthorizationBasic = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(Setting("userkey") + ":" + Setting("userpass")));
                // A false result becomes an exception so Fail reports it, and the item is linked
                // only after a successful upload.
                if (!AttachmentClass.UploadAttachments(Setting("Url") + "rest/api/2/issue/" + key + "/attachments", files.ToArray()))
                    throw new Exception("The email could not be uploaded to issue " + key + ".");
                Link(item, key);
                Alert("update", key, "The email has been uploaded to issue " + key);
            }
            catch (Exception ex)
            {
                Fail("UpdateIssue_click", ex);
            }
        }

        /// <summary>Removes the item's link.</summary>
        public static void RemoveIcon(bool isInspector)
        {
            try
            {
                // Unlinking an item that has no link returns without saving it.
                Link(GetItem(isInspector), null);
            }
            catch (Exception ex)
            {
                Fail("RemoveIcon", ex);
            }
        }

        /// <summary>Whether the item is linked to an issue.</summary>
        public static bool GetOpenIssueEnable(bool isInspector = false)
        {
            try
            {
                // Any failure, such as an empty selection, counts as not linked.
                return LinkedKey(GetItem(isInspector)) != null;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>Opens the item's issue in the browser.</summary>
        public static void GoToIssue2007(bool isInspector = false)
        {
            try
            {
                // With no link the user is asked for a key, and an empty answer opens nothing.
                string key = IssueKey(GetItem(isInspector));
                if (!string.IsNullOrEmpty(key))
                    System.Diagnostics.Process.Start(Setting("Url") + "browse/" + key);
            }
            catch (Exception ex)
            {
                Fail("GoToIssue2007", ex);
            }
        }

        /// <summary>Opens Jira's create-issue page in the browser.</summary>
        public static void add_issueP()
        {
            // The login form saves Url with a trailing slash, so the page path is appended
            // directly.
            System.Diagnostics.Process.Start(Setting("Url") + "secure/CreateIssue!default.jspa");
        }

        public static void openAC()
        {
            // Passes true here, where the start-up check in OnLoadAutoUpdater passes false.
            CloudHelpers.UpdateNewVersion(true);
        }

        public static void OnLoadAutoUpdater()
        {
            // Only the exact string "on" turns on the start-up check.
            if (ThisAddIn.AutoUpdateEnabled == "on")
                CloudHelpers.UpdateNewVersion(false);
        }

        /// <summary>What the actions use of a MailItem or a MeetingItem, which share no interface.</summary>
        private class Item
        {
            public string Subject, Body, HTMLBody, Header;
            public bool IsCalendar;
            public DateTime ReceivedTime;
            public Outlook.Attachments Attachments;
            public Outlook.UserProperties UserProperties;
            /// <summary>
            /// Save and SaveAs are bound to the mail or meeting the Item was built from, so they
            /// act on that Outlook item. SaveAs always writes the .msg format.
            /// </summary>
            public Action Save;
            public Action<string> SaveAs;
        }

        private static Item GetItem(bool isInspector)
        {
            Outlook.Application application = Globals.ThisAddIn.Application;
            // Outlook's Selection is 1-based. An empty selection, or no active inspector, throws
            // here, and callers turn that into a message or a disabled button.
            object selected = isInspector ? application.ActiveInspector().CurrentItem : application.ActiveExplorer().Selection[1];
            Item item;
            string from, to, cc;
            // Meeting items are checked first and anything else is cast to MailItem, so a contact
            // or a task selection throws InvalidCastException.
            if (selected is Outlook.MeetingItem meeting)
            {
                item = new Item { Subject = meeting.Subject, Body = meeting.Body, HTMLBody = meeting.HTMLBody, IsCalendar = true, ReceivedTime = meeting.ReceivedTime,
                    Attachments = meeting.Attachments, UserProperties = meeting.UserProperties, Save = meeting.Save, SaveAs = path => meeting.SaveAs(path, Outlook.OlSaveAsType.olMSG) };
                from = meeting.SenderName + " <" + meeting.SenderEmailAddress + ">";
                to = meeting.To;
                cc = meeting.CC;
            }
            else
            {
                Outlook.MailItem mail = (Outlook.MailItem)selected;
                item = new Item { Subject = mail.Subject, Body = mail.Body, HTMLBody = mail.HTMLBody, ReceivedTime = mail.ReceivedTime,
                    Attachments = mail.Attachments, UserProperties = mail.UserProperties, Save = mail.Save, SaveAs = path => mail.SaveAs(path, Outlook.OlSaveAsType.olMSG) };
                from = mail.SenderName + " <" + mail.SenderEmailAddress + ">";
                to = mail.To;
                cc = mail.CC;
            }
            // Builds five lines, each ending in CRLF: From as "SenderName <SenderEmailAddress>",
            // then Sent, To, Cc and Subject. ReceivedTime is formatted with the current culture.
            item.Header = "From: " + from + "\r\nSent: " + item.ReceivedTime + "\r\nTo: " + to + "\r\nCc: " + cc + "\r\nSubject: " + item.Subject + "\r\n";
            return item;
        }

        private static string LinkedKey(Item item)
        {
            Outlook.UserProperty property = item.UserProperties.Find(LinkProperty);
            // A property whose value is null converts to "" rather than null, so the item still
            // counts as linked and IssueKey returns "" without asking.
            return property == null ? null : Convert.ToString(property.Value);
        }

        /// <summary>The linked issue's key, or the key the user types in; empty when the user gives none.</summary>
        private static string IssueKey(Item item)
        {
            // InputBox returns "" on Cancel, so callers test for empty rather than null.
            return LinkedKey(item) ?? Microsoft.VisualBasic.Interaction.InputBox("Key of the Jira issue (e.g. DEMO-1):", "Outlook To JIRA", string.Empty).Trim();
        }

        /// <summary>Links the item to the issue key, or unlinks it when key is null, and refreshes the ribbon.</summary>
        private static void Link(Item item, string key)
        {
            // A key writes the link value; unlinking deletes the property only when it exists.
            if (key != null)
                item.UserProperties.Add(LinkProperty, Outlook.OlUserPropertyType.olText).Value = key;
            else if (item.UserProperties.Find(LinkProperty) != null)
                item.UserProperties.Find(LinkProperty).Delete();
            else
                return;
            item.Save();
            // The ribbon stays null until Ribbon_Load has run.
            if (ThisAddIn.ribbon != null)
                ThisAddIn.ribbon.Invalidate();
        }

        private static string FileName(string subject)
        {
            // E.g. "Re: Q1/Q2?" becomes "Re Q1Q2"; a subject made only of invalid characters or
            // spaces gives "email".
            string name = string.Concat(subject.Split(Path.GetInvalidFileNameChars())).Trim();
            return name == string.Empty ? "email" : name;
        }

        private static void WriteJson(string folder, string file, object data)
        {
            Directory.CreateDirectory(folder);
            // Overwrites any earlier file of that name. Newtonsoft keeps the property names as
            // declared, e.g. issueId.
            File.WriteAllText(folder + "\\" + file, JsonConvert.SerializeObject(data));
        }

        private static string Setting(string node)
        {
            // docpath is reread on every call, so values the login form saves are seen at once.
            return XMLParser.ReadTextNode(ThisAddIn.docpath, node, false);
        }

        private static jiraClient Client()
        {
            // Each action gets a new client built from the credentials stored at that moment.
            return new jiraClient(Setting("userkey"), Setting("userpass"), Setting("Url"));
        }

        private static void Alert(string action, string key, string message)
        {
            // The Url is passed so the alert's link opens the issue on the same Jira.
            EdgeDialog.Helpers.EdgeHelpers.saveAlertData(action, key, Setting("Url"), message);
            EdgeDialog.Helpers.EdgeHelpers.openAlertDialog();
        }

        private static void Fail(string action, Exception ex)
        {
            // Only the exception message is logged, without the stack trace.
            CLogger.WriteLog(ELogLevel.ERROR, "Managementribbon --> " + action + " : error:" + ex.Message);
            MessageBox.Show(ex.Message, "Outlook To JIRA", MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }
    }
}
