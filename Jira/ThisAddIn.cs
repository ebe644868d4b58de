/*
 * Builds the add-in's classic Outlook menu and the mail-item context menu, routes their buttons to
 * Managementribbon actions and forms, and runs the background startup that prepares files and
 * state. ThisAddIn_Startup schedules ThisAddInStartup on a worker; when it finishes, RemoveMenubar
 * then AddMenuBar rebuild the menu on the UI thread. ThisAddInStartup rebases the static paths
 * under the local assembly folder, creates or updates the XML configuration files and folders,
 * moves data out of the old fixed folder, reads the stored login and marks progress through the
 * "State" node of docpath and the "OTJStatus" node of Configpath. Timers drive a one-time
 * auto-update check and a one-time language resource refresh.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Xml.Linq;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Timers;
using System.Text;
using Jira.Properties;
using System.Security.Cryptography.X509Certificates;
using System.Runtime.Remoting.Contexts;
using System.Resources;
using System.Threading;
using System.Web;
using Jira.Utils;


namespace Jira
{
    public partial class ThisAddIn
    {

        /// <summary>
        /// Finds the popup by menuTag in the active explorer's menu bar and deletes it; when no
        /// popup carries that tag nothing is deleted, and any COM error is shown in a message box
        /// rather than thrown.
        /// </summary>
        public static void RemoveMenubar()
        {
            try
            {
                // ActiveExplorer returns null when Outlook has no explorer window, in which case
                // this line throws and the catch shows the message.
                Office.CommandBar activeExplorerMenuBar = Globals.ThisAddIn.Application.ActiveExplorer().CommandBars.ActiveMenuBar;

                // FindControl takes type, id, tag, visible-only and recursive; the id is passed as
                // missing, so the match is by tag alone, searched through nested controls too.
                Office.CommandBarPopup menuPopup = (Office.CommandBarPopup)activeExplorerMenuBar.FindControl(
                                    Office.MsoControlType.msoControlPopup, Globals.ThisAddIn.missing, menuTag, true, true);

                if (menuPopup != null)
                {
                    menuPopup.Delete(true);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Returns the picture for a key such as "addissue" or "OpenIssue", or null for an unknown
        /// key or a failed conversion. Each case wraps an embedded bitmap in a throwaway ImageList,
        /// converts its first image through ConvertImage and disposes the list. Only the context
        /// menu uses these icons; the main menu buttons set no Picture.
        /// </summary>
        public static stdole.IPictureDisp getImage(string btn)
        {
            stdole.IPictureDisp image = null;
            try
            {
                // Keys are compared exactly: "Comment" matches, while "comment" falls through and
                // the method returns null.
                switch (btn)
                {
                    case "upload":
                        Bitmap bmpupload = Jira.Properties.Resources.EditHD;
                        ImageList imagesUpload = new ImageList();
                        imagesUpload.Images.Add(bmpupload);
                        // The using block disposes the ImageList right after its single image has
                        // been converted.
                        using (imagesUpload) image = ConvertImage.Convert(imagesUpload.Images[0]);
                        break;
                    case "setup":
                        Bitmap bmpsetup = Jira.Properties.Resources.SetupHD;
                        ImageList imagesSetup = new ImageList();
                        imagesSetup.Images.Add(bmpsetup);
                        using (imagesSetup) image = ConvertImage.Convert(imagesSetup.Images[0]);
                        break;
                    case "jira":
                        Bitmap bmpjira = Jira.Properties.Resources.JS3;
                        ImageList imagesJira = new ImageList();
                        imagesJira.Images.Add(bmpjira);
                        using (imagesJira) image = ConvertImage.Convert(imagesJira.Images[0]);
                        break;
                    case "adv":
                        Bitmap bmpadv = Jira.Properties.Resources.SettingsHD;
                        ImageList imagesAdv = new ImageList();
                        imagesAdv.Images.Add(bmpadv);
                        using (imagesAdv) image = ConvertImage.Convert(imagesAdv.Images[0]);
                        break;
                    case "addissue":
                        Bitmap bmpAddIssue = Jira.Properties.Resources.CreateNewHD;
                        ImageList imagesAdd = new ImageList();
                        imagesAdd.Images.Add(bmpAddIssue);
                        using (imagesAdd) image = ConvertImage.Convert(imagesAdd.Images[0]);
                        break;
                    case "Comment":
                        Bitmap bmpComment = Jira.Properties.Resources.AddCommentIcon;
                        ImageList imagesComment = new ImageList();
                        imagesComment.Images.Add(bmpComment);
                        using (imagesComment) image = ConvertImage.Convert(imagesComment.Images[0]);
                        break;
                    case "about":
                        Bitmap bmpabout = Jira.Properties.Resources.AboutHD;
                        ImageList imageabout = new ImageList();
                        imageabout.Images.Add(bmpabout);
                        using (imageabout) image = ConvertImage.Convert(imageabout.Images[0]);
                        break;

                    case "eventLog":
                        Bitmap bmplog = Jira.Properties.Resources.SendEmail;
                        ImageList imagelog = new ImageList();
                        imagelog.Images.Add(bmplog);
                        using (imagelog) image = ConvertImage.Convert(imagelog.Images[0]);
                        break;

                    case "gotojira":
                        Bitmap bmpgotojira = Jira.Properties.Resources.GoToJiraHD;
                        ImageList imageGotojira = new ImageList();
                        imageGotojira.Images.Add(bmpgotojira);
                        using (imageGotojira) image = ConvertImage.Convert(imageGotojira.Images[0]);
                        break;

                    case "updates":
                        Bitmap bmpupdates = Jira.Properties.Resources.AutoUpdateHD;
                        ImageList imageupdates = new ImageList();
                        imageupdates.Images.Add(bmpupdates);
                        using (imageupdates) image = ConvertImage.Convert(imageupdates.Images[0]);
                        break;

                    case "CreateFromEmailHD":
                        Bitmap bmpCrEmail = Jira.Properties.Resources.CreateFromEmailHD;
                        ImageList imageCrEmail = new ImageList();
                        imageCrEmail.Images.Add(bmpCrEmail);
                        using (imageCrEmail) image = ConvertImage.Convert(imageCrEmail.Images[0]);
                        break;


                    case "OpenIssue":                        
                        Bitmap bmpopenIssue = Jira.Properties.Resources.openIssue;
                        ImageList imageOpenIssue = new ImageList();
                        imageOpenIssue.Images.Add(bmpopenIssue);
                        using (imageOpenIssue) image = ConvertImage.Convert(imageOpenIssue.Images[0]);
                        break;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            return image;
        }
        /// <summary>
        /// Subclasses AxHost only to reach its protected static GetIPictureDispFromPicture; the
        /// private constructor is never called, so no ActiveX control is ever created.
        /// </summary>
        public sealed class ConvertImage : AxHost
        {
            private ConvertImage() : base(null)
            {
            }
            public static stdole.IPictureDisp Convert(Image image)
            {
                return (stdole.IPictureDisp)GetIPictureDispFromPicture(image);
            }
        }
        /// <summary>
        /// Adds the "Outlook To JIRA" popup to the active explorer's menu bar with twelve buttons
        /// at positions 1 to 12, captions taken from the language file named by docpath's "Lang"
        /// node, and the Click handlers below. Call it after RemoveMenubar: the popup is added as
        /// non-temporary, so a second call without removal adds another copy. Any failure shows a
        /// warning box and leaves whatever buttons were already added.
        /// </summary>
        public static void AddMenuBar()
        {
            try
            {
                // The language is read once per call, so a language change shows up the next time
                // the menu is rebuilt.
                Language lang = new Language(XMLParser.ReadTextNode(docpath, "Lang", false));
                menuBar = Globals.ThisAddIn.Application.ActiveExplorer().CommandBars.ActiveMenuBar;
                // The last Add argument, Temporary, is false for the popup while every button
                // below passes true.
                newMenuBar = (Office.CommandBarPopup)menuBar.Controls.Add(
                                 Office.MsoControlType.msoControlPopup,
                                     Globals.ThisAddIn.missing,
                                         Globals.ThisAddIn.missing, Globals.ThisAddIn.missing, false);

                // Configure the menu bar behaviors
                if (newMenuBar != null)
                {
                    // Configure the behavior of the root custom menu bar item
                    newMenuBar.Caption = "Outlook To JIRA";
                    // This tag is how RemoveMenubar finds the popup on the next rebuild.
                    newMenuBar.Tag = menuTag;
                    
                    //add new issue
                    btncreatenew = (Office.CommandBarButton)
                    newMenuBar.Controls.Add(
                        Office.MsoControlType.msoControlButton,
                            Globals.ThisAddIn.missing,
                                Globals.ThisAddIn.missing, 1, true);
                    // The 1 passed to Add above is the button's position; each following button
                    // takes the next number, up to 12 for About.
                    btncreatenew.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btncreatenew.Caption = lang.get("addissuenew");
                    btncreatenew.Tag = "addissuenew";
                    btncreatenew.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btncreatenew_Click);
                    btncreatenew.TooltipText = lang.get("addissuenew");
                    // GetEnabled always returns true, so this and the other buttons that use it
                    // start enabled.
                    btncreatenew.Enabled = GetEnabled();

                    //btn add issue from email 
                    btncreatefromEmail = (Office.CommandBarButton)
                                     newMenuBar.Controls.Add(
                                         Office.MsoControlType.msoControlButton,
                                             Globals.ThisAddIn.missing,
                                                 Globals.ThisAddIn.missing, 2, true);
                    btncreatefromEmail.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btncreatefromEmail.Caption = lang.get("btnAddissuefromeamil");

                    btncreatefromEmail.Tag = "addissuefromemail";

                    btncreatefromEmail.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btncreatefromEmail_Click);
                    btncreatefromEmail.TooltipText = lang.get("btnAddissuefromeamil");
                    btncreatefromEmail.Enabled = GetEnabled();

                    // Falls back to fixed English text when the language file gives null or an
                    // empty string for "lblcreatesubtask"; the check-updates and Go to Jira
                    // captions below follow the same pattern.
                    string subTaskCaption = String.Empty;
                    if (!String.IsNullOrEmpty(lang.get("lblcreatesubtask")))
                        subTaskCaption = lang.get("lblcreatesubtask");
                    else
                        subTaskCaption = "Create Sub-Task";
                    btnCreateSubTask = (Office.CommandBarButton)
                                     newMenuBar.Controls.Add(
                                         Office.MsoControlType.msoControlButton,
                                             Globals.ThisAddIn.missing,
                                                 Globals.ThisAddIn.missing, 3, true);
                    btnCreateSubTask.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btnCreateSubTask.Caption = subTaskCaption;

                    btnCreateSubTask.Tag = "SubTask";

                    btnCreateSubTask.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnCreateSubTask_Click);
                    btnCreateSubTask.TooltipText = subTaskCaption;
                    btnCreateSubTask.Enabled = GetEnabled();

                    //btn comment
                    btnComment = (Office.CommandBarButton)
                    newMenuBar.Controls.Add(
                        Office.MsoControlType.msoControlButton,
                            Globals.ThisAddIn.missing,
                                Globals.ThisAddIn.missing, 4, true);
                    btnComment.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                    // Comment, update and Open Issue take their captions straight from the
                    // language file with no fallback, so a missing key leaves whatever lang.get
                    // returns.
                    btnComment.Caption = lang.get("lblCommentMenu");

                    btnComment.Tag = "Comment";

                    btnComment.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnComment_Click);
                    btnComment.TooltipText = lang.get("lblCommentMenu");
                    btnComment.Enabled = GetEnabled();

                    // Update issue

                    btnupdate = (Office.CommandBarButton)
                                     newMenuBar.Controls.Add(
                                         Office.MsoControlType.msoControlButton,
                                             Globals.ThisAddIn.missing,
                                                 Globals.ThisAddIn.missing, 5, true);
                    btnupdate.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btnupdate.Caption = lang.get("UpdateIssue");

                    btnupdate.Tag = "upload";

                    btnupdate.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnupdate_Click);
                    btnupdate.TooltipText = lang.get("UpdateIssue");
                    btnupdate.Enabled = GetEnabled();

                    //add open issue

                    btnOpenIssue = (Office.CommandBarButton)
                                         newMenuBar.Controls.Add(
                                             Office.MsoControlType.msoControlButton,
                                                 Globals.ThisAddIn.missing,
                                                     Globals.ThisAddIn.missing, 6, true);
                    btnOpenIssue.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;

                    // Caption and tooltip use two different keys, "lblOpenIssue" and
                    // "TipOpenIssue".
                    btnOpenIssue.Caption = lang.get("lblOpenIssue");
                    btnOpenIssue.TooltipText = lang.get("TipOpenIssue");
                    btnOpenIssue.Tag = "OpenIssue";
                    btnOpenIssue.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnOpenIssue_Click);
                    btnOpenIssue.Enabled = GetEnabled();

                    //Remove Link Issue


                    btnRemoveLinkIssue = (Office.CommandBarButton)
                    newMenuBar.Controls.Add(
                        Office.MsoControlType.msoControlButton,
                            Globals.ThisAddIn.missing,
                                Globals.ThisAddIn.missing, 7, true);
                    btnRemoveLinkIssue.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                    // Caption and tooltip are fixed English text, not taken from the language
                    // file.
                    btnRemoveLinkIssue.Caption = "Remove Link Issue";
                    btnRemoveLinkIssue.TooltipText = "Remove link issue";
                    btnRemoveLinkIssue.Tag = "Removeprop";
                    // Shares the context menu's handler, which calls
                    // Managementribbon.RemoveIcon(false).
                    btnRemoveLinkIssue.Click += new Office._CommandBarButtonEvents_ClickEventHandler(RCbtnRemoveLinkIssue_Click);
                    btnRemoveLinkIssue.Enabled = GetEnabled();

                    //Setup

                    btnsetup = (Office.CommandBarButton)
                                     newMenuBar.Controls.Add(
                                         Office.MsoControlType.msoControlButton,
                                             Globals.ThisAddIn.missing,
                                                 Globals.ThisAddIn.missing, 8, true);
                    btnsetup.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btnsetup.Caption = lang.get("setupCred");
                    btnsetup.TooltipText = lang.get("setupCred");
                    btnsetup.Tag = "setupCred";
                    // No Enabled assignment here, nor for check-updates and About, so these three
                    // keep the state Office gives a new button.
                    btnsetup.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnsetup_Click);

                    //new btn
                    btnpreferences = (Office.CommandBarButton)
                    newMenuBar.Controls.Add(
                        Office.MsoControlType.msoControlButton,
                            Globals.ThisAddIn.missing,
                                Globals.ThisAddIn.missing, 9, true);
                    btnpreferences.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                     btnpreferences.Caption = lang.get("MenuSettings");
                    btnpreferences.Tag = "Preferences";
                    btnpreferences.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnpreferences_Click);
                    btnpreferences.TooltipText = lang.get("MenuSettings");
                    btnpreferences.Enabled = GetEnabled();



                    //btn check updates
                    

                    string checkUpdatesCaption = String.Empty;
                    if (!String.IsNullOrEmpty(lang.get("btnCheckUpdates")))
                        checkUpdatesCaption = lang.get("btnCheckUpdates");
                    else
                        checkUpdatesCaption = "Check for Updates";

                    btncheckupdates = (Office.CommandBarButton)
                                     newMenuBar.Controls.Add(
                                         Office.MsoControlType.msoControlButton,
                                             Globals.ThisAddIn.missing,
                                                 Globals.ThisAddIn.missing, 10, true);
                    btncheckupdates.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btncheckupdates.Caption = checkUpdatesCaption;
                    btncheckupdates.TooltipText = checkUpdatesCaption;

                    btncheckupdates.Tag = "updates";

                    btncheckupdates.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btncheckupdates_Click);


                    //btn gotojira


                    string goToJiraCaption = String.Empty;
                    if (!String.IsNullOrEmpty(lang.get("lblgotojira")))
                        goToJiraCaption = lang.get("lblgotojira");
                    else
                        goToJiraCaption = "Go to Jira";

                    btngotojira = (Office.CommandBarButton)
                                     newMenuBar.Controls.Add(
                                         Office.MsoControlType.msoControlButton,
                                             Globals.ThisAddIn.missing,
                                                 Globals.ThisAddIn.missing, 11, true);
                    btngotojira.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btngotojira.Caption = goToJiraCaption;

                    btngotojira.Tag = "gotojira";

                    btngotojira.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btngotojira_Click);
                    btngotojira.TooltipText = goToJiraCaption;
                    btngotojira.Enabled = GetEnabled();

                    btnAbout = (Office.CommandBarButton)
                                   newMenuBar.Controls.Add(
                                       Office.MsoControlType.msoControlButton,
                                           Globals.ThisAddIn.missing,
                                               Globals.ThisAddIn.missing, 12, true);
                    btnAbout.Style =
                        Office.MsoButtonStyle.msoButtonIconAndCaption;
                    btnAbout.Caption = lang.get("About");
                    btnAbout.TooltipText = lang.get("About");
                    btnAbout.Tag = "About";
                    btnAbout.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnAbout_Click);


                    // Make the new Outlook-menu visible

                    newMenuBar.Visible = true;

                }
            }
            catch (Exception ex)
            {
                // Errors surface as a warning box; the method never throws to its caller.
                System.Windows.Forms.MessageBox.Show("Error: " + ex.Message, "Error Message Box", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }
        }
        /// <summary>
        /// Each Click handler forwards to one Managementribbon entry point or opens a form, and
        /// leaves cancel unchanged; the same handlers serve the main menu and the context menu.
        /// </summary>
        public static void btncreatefromEmail_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            Managementribbon.add_issue(false);
        }
        public static void btnCreateSubTask_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            Managementribbon.CreateSubTask_click(false);
        }
        public static void btnComment_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            Managementribbon.CommentIssue_click(false);
        }
        public static void btncreatenew_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            // Unlike the email-based create, this entry point takes no argument.
            Managementribbon.add_issueP();
        }
        public static void RCbtnRemoveLinkIssue_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            Managementribbon.RemoveIcon(false);
        }
        public static void btnupdate_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            Managementribbon.UpdateIssue_click(false);
        }
        public static void btnsetup_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            // Opens NewLoginForm through Helpers.OpenForm, while btnpreferences_Click shows the
            // same form type modally with ShowDialog, which blocks Outlook's UI thread until it
            // closes.
            NewLoginForm frm = new NewLoginForm();
            Helpers.OpenForm(frm);
        }
        public static void btnOpenIssue_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            Managementribbon.GoToIssue2007();
        }
        public static void btnpreferences_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            NewLoginForm frm = new NewLoginForm();
            frm.ShowDialog();
        }
        public static void btncheckupdates_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            Managementribbon.openAC();
        }
        public static void btngotojira_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
             // Process.Start hands the stored "Url" value to the shell, which opens it with the
             // default handler for that scheme; an empty value throws and nothing here catches it.
             System.Diagnostics.Process.Start(XMLParser.ReadTextNode(docpath, "Url", false));
        }
        public static void btnAbout_Click(Microsoft.Office.Core.CommandBarButton ctrl, ref bool cancel)
        {
            // Shown modally, so Outlook's window waits until the About dialog is closed.
            About abt = new About();
            abt.ShowDialog();
        }

        /// <summary>
        /// Returns true unconditionally, so every button that uses it starts enabled.
        /// </summary>
        public static bool GetEnabled()
        {
            return true;
        }

        /// <summary>
        /// Only the context menu's Open Issue and Remove Link Issue buttons use this; the decision
        /// is made in Managementribbon.GetOpenIssueEnable.
        /// </summary>
        public static bool GetEnabledOpenIssue()
        {
            return Managementribbon.GetOpenIssueEnable();
        }

        /// <summary>
        /// Invalidate makes Office query the ribbon's callbacks again, so button states follow the
        /// new selection; ribbon stays null until the ribbon's onLoad callback has run, and any COM
        /// error is ignored.
        /// </summary>
        private void CurrentExplorer_Event()
        {
            try
            {
                if (ribbon != null)
                    ribbon.Invalidate();
            }
            catch (Exception)
            { }
        }

        

        /// <summary>
        /// Runs on BGworker. In order it rebases paths, creates or updates config files, creates
        /// folders and language files, moves data from the old folder, starts logging and the
        /// auto-update timer, reads the stored login, schedules the language refresh and loads the
        /// profile and URL. docpath "State" is set to "no" early and to "yes" at the end unless the
        /// login could not be read; Configpath "OTJStatus" goes to "0" and then back to "1" on both
        /// success and failure. It ends by stopping StartUpTimer.
        /// </summary>
        public void ThisAddInStartup()
        {
            try
            {
                m_Application = this.Application;

                try
                {
                    // When this returns null, every path keeps its default under the fixed folder.
                    var assemblyPath = Helpers.GetLocalAssemblyPath();
                    if (assemblyPath != null)
                    {
                        userPath = assemblyPath;
                        // Each file and folder moves under assemblyPath + "\OutlookToJIRA\", so
                        // docpath becomes that folder plus "path.xml".
                        docpath = assemblyPath + "\\OutlookToJIRA\\path.xml";
                        Configpath = assemblyPath + "\\OutlookToJIRA\\config.xml";
                        UserRoleXmlPath = assemblyPath + "\\OutlookToJIRA\\userRole.xml";
                        Profilespath = assemblyPath + "\\OutlookToJIRA\\profiles.xml";
                        CreateXmlPath = assemblyPath + "\\OutlookToJIRA\\createXml.xml";
                        LogWorkXmlPath = assemblyPath + "\\OutlookToJIRA\\logworkXml.xml";
                        EditXmlPath = assemblyPath + "\\OutlookToJIRA\\editXml.xml";
                        CommentXmlPath = assemblyPath + "\\OutlookToJIRA\\commentXml.xml";
                        MyTasksXmlPath = assemblyPath + "\\OutlookToJIRA\\myTasksXml.xml";
                        savepath = assemblyPath + "\\OutlookToJIRA\\";
                        langpath = assemblyPath + "\\OutlookToJIRA\\languages\\";
                        saveMeeting = assemblyPath + "\\OutlookToJIRA\\Meeting\\";
                        saveAttachments = assemblyPath + "\\OutlookToJIRA\\Attachments\\";
                        doclang = assemblyPath + "\\OutlookToJIRA\\lang.xml";
                        logfile = assemblyPath + "\\OutlookToJIRA\\Logger\\loger.log";
                        inline = assemblyPath + "\\OutlookToJIRA\\inline\\";
                        screens = assemblyPath + "\\OutlookToJIRA\\screenshots\\";
                        forms = assemblyPath + "\\OutlookToJIRA\\forms\\";
                        size = String.Empty;
                        temporary = assemblyPath + "\\OutlookToJIRA\\temp\\";
                        temporaryEmails = assemblyPath + "\\OutlookToJIRA\\tempEmails\\";
                        LanguageVersionsPath = assemblyPath + "\\OutlookToJIRA\\languageversions.xml";
                        update = "no";
                        // These later assignments win: size ends as "500KB" and temporary ends
                        // without a trailing backslash.
                        size = "500KB";
                        temporary = assemblyPath + "\\OutlookToJIRA\\temp";
                        DataFilePath = assemblyPath + "\\OutlookToJIRA\\Data";

                        OutlookVerPath = assemblyPath + "\\OutlookToJIRA\\OutlookVersion.xml";
                        WebResourcePath = assemblyPath + "\\OutlookToJIRA\\OTJResources";
                        proxyconfig = assemblyPath + "\\OutlookToJIRA\\proxy-config.xml";
                        DebuggerFolderPath = assemblyPath + "\\OutlookToJIRA\\debugger\\";
                        logFolderpath = assemblyPath + "\\OutlookToJIRA\\Logger\\"; 
                    }
                }
                catch (Exception)
                {
                    // Only these three values are set on failure; the paths keep whatever they
                    // held before.
                    update = "no";
                    size = "500KB";
                    temporary = "C:\\Jira-outlook\\temp";
                }

                isOAuth1_0a = Helpers.isOAuth1_0A();

                // Setup
                try
                {
                    // CurrentDeployment throws when the add-in was not installed through
                    // ClickOnce; the empty catch lets startup continue without the first-run
                    // steps.
                    if (System.Deployment.Application.ApplicationDeployment.CurrentDeployment.IsFirstRun)
                    {
                        XMLParser.ReSaveCredentials();
                        helpers.SetAddRemoveProgramsIcon();
                        Helpers.GetOutlookVersionAtFirstRun();
                        Helpers.UpdateWebResourceDirectory();
                    }
                }
                catch (Exception ex) { }

                // Each config file is created when missing; docpath, Configpath and Profilespath
                // are instead updated in place when they already exist.
                if (!File.Exists(OutlookVerPath))
                {
                    XMLParser.CreateXMLOutlookVersion();
                }
                if (!File.Exists(proxyconfig))
                {
                    XMLParser.CreateXMLProxyConfig();
                }

                if (!File.Exists(docpath ))
                {
                    XMLParser.CreateXMLConfig();
                }
                else
                {
                    Helpers.UpdateXMlDocs();
                    // "State" is held at "no" while startup runs and becomes "yes" at the end only
                    // if the stored login was read.
                    XMLParser.ChangeXmlNode(docpath, "State", "no", false);
                }
                if (!File.Exists(Configpath))
                {
                    XMLParser.CreateXMLAdvConfigurations();   
                }
                else
                {
                    Helpers.UpdateXMlConfig();
                    // "OTJStatus" "0" marks startup as in progress; both the normal end and the
                    // outer catch set it back to "1".
                    XMLParser.ChangeXmlNode(Configpath, "OTJStatus", "0", false);
                }
                
                if (!File.Exists(UserRoleXmlPath))
                {
                    XMLParser.CreateUserRoleXml();
                }

                if (!File.Exists(Profilespath))
	            {
                    XMLParser.CreateXMLProfiles();
                }
                else
                {
                   Helpers.UpdateXMlProfile();
                }
                if (!File.Exists(CreateXmlPath))
                {
                    XMLParser.CreateXmlCreate();
                }

                if (!File.Exists(LogWorkXmlPath))
                {
                    XMLParser.CreateXmlLogWork();
                }

                if (!File.Exists(EditXmlPath))
                {
                    XMLParser.CreateXmlEdit();
                }

                if (!File.Exists(CommentXmlPath))
                {
                    XMLParser.CreateXmlComment();
                }

                if (!File.Exists(MyTasksXmlPath))
                {
                    XMLParser.CreateXmlMyTasks();
                }
                
                // Each working folder is created only if missing, so existing contents are left
                // alone.
                if (!Directory.Exists(saveMeeting))
                {
                    Directory.CreateDirectory(saveMeeting);
                }
                if (!Directory.Exists(saveAttachments))
                {
                    Directory.CreateDirectory(saveAttachments);
                }
                if (!Directory.Exists(temporary))
                {
                    Directory.CreateDirectory(temporary);
                }
                if (!Directory.Exists(temporaryEmails))
                {
                    Directory.CreateDirectory(temporaryEmails);
                }
                if (!Directory.Exists(inline))
                {
                    Directory.CreateDirectory(inline);
                }
                if (!Directory.Exists(DebuggerFolderPath))
                {
                    Directory.CreateDirectory(DebuggerFolderPath);
                }
                if (!Directory.Exists(screens))
                {
                    Directory.CreateDirectory(screens);
                }
                if (!Directory.Exists(forms))
                {
                    Directory.CreateDirectory(forms);
                }
                // The five language files are written from embedded resources only when the folder
                // is new, so existing files are kept unless update is "yes".
                if (!Directory.Exists(langpath))
                {
                    Directory.CreateDirectory(langpath);
                    File.WriteAllText((langpath + "English.resx"), Jira.Properties.Resources.English);
                    File.WriteAllText((langpath + "German.resx"), Jira.Properties.Resources.German);
                    File.WriteAllText((langpath + "Arabic.resx"), Jira.Properties.Resources.Arabic);
                    File.WriteAllText((langpath + "French.resx"), Jira.Properties.Resources.French);
                    File.WriteAllText((langpath + "Spanish.resx"), Jira.Properties.Resources.Spanish);
                }

                // Rewrites the same five files over any existing copies whenever update holds
                // "yes".
                if (update == "yes")
                {
                    File.WriteAllText((langpath + "English.resx"), Jira.Properties.Resources.English);
                    File.WriteAllText((langpath + "German.resx"), Jira.Properties.Resources.German);
                    File.WriteAllText((langpath + "Arabic.resx"), Jira.Properties.Resources.Arabic);
                    File.WriteAllText((langpath + "French.resx"), Jira.Properties.Resources.French);
                    File.WriteAllText((langpath + "Spanish.resx"), Jira.Properties.Resources.Spanish);

                }

                // A missing language versions file is created with defaults and also resets the
                // selected language in docpath to English.
                if (!File.Exists(LanguageVersionsPath))
                {
                    XMLParser.CreateXMLDefaultLanguagesVersions();
                    XMLParser.ChangeXmlNode(docpath, "Lang", "English", false);
                }

                // Moving data from old folder to new folder
                try
                {
                    CLogger.WriteLog(ELogLevel.INFO, "Move the Old Credentials & Configurations from the old jira-outlook folder -- Begin");
                    // When the old fixed folder exists, its path, config and profile XML overwrite
                    // the new copies, the whole old folder is deleted recursively, and docpath's
                    // "Path" and "Logfile" are pointed at the new temp folder and log file. A
                    // failure partway leaves the remaining steps undone and is only logged.
                    if (Directory.Exists("C:\\Jira-outlook\\"))
                    {

                        string oldPath = "C:\\Jira-outlook\\path.xml";
                        if (File.Exists(oldPath))
                        {
                            File.Copy(oldPath, docpath, overwrite: true);
                        }
                        string oldConfigPath = "C:\\Jira-outlook\\config.xml";
                        if (File.Exists(oldConfigPath))
                        {
                            File.Copy(oldConfigPath, Configpath, overwrite: true);
                        }
                        string oldProfilesPath = "C:\\Jira-outlook\\profiles.xml";
                        if (File.Exists(oldProfilesPath))
                        {
                            File.Copy(oldProfilesPath, Profilespath, overwrite: true);
                        }

                        Directory.Delete("C:\\Jira-outlook\\", true);
                        XMLParser.ChangeXmlNode(docpath, "Path", temporary, false);
                        XMLParser.ChangeXmlNode(docpath, "Logfile", logfile, false);

                    }
                    // Runs whether or not the old folder existed, so "pathEmail" always points at
                    // the current temporaryEmails folder.
                    XMLParser.ChangeXmlNode(docpath, "pathEmail", temporaryEmails, false);
                }
                catch (Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.ERROR, "Error : " + ex.Message);
                }
                CLogger.WriteLog(ELogLevel.INFO, "Move the Old Credentials & Configurations from the old jira-outlook folder -- End");

                // Logger is configured from docpath only here, after the migration messages above
                // have already been written through CLogger.
                Logger.setup(docpath);
                CLogger.WriteLog(ELogLevel.INFO, "ThisAddIn_Startup -- Begin");

                CloudHelpers.GetJiraConfiguration();

                AutoUpdateworker = new System.ComponentModel.BackgroundWorker();

                AutoUpdateworker.DoWork += new System.ComponentModel.DoWorkEventHandler(AutoUpdateworker_DoWork);
                // The interval is in milliseconds, so 86400 gives a first tick about 86 seconds
                // later; AutoUpdateworker_DoWork stops the timer on that first run, so the update
                // check runs once per session.
                AutoUpdatetimer = new System.Timers.Timer(86400);
                AutoUpdatetimer.Elapsed += new System.Timers.ElapsedEventHandler(AutoUpdatetimer_Elapsed);
                AutoUpdatetimer.Start();
                // Web resources are extracted only when their folder is missing.
                if (!Directory.Exists(WebResourcePath))
                {
                    Helpers.CopyAndExtractWebResourceFolder();
                }

                
                // Set in the catch below after the stored login nodes have been cleared, and then
                // keeps "State" at "no" at the end of startup.
                bool credentialsLost = false;
                try
                {
                    uname = XMLParser.ReadTextNode(docpath, "userkey", false);
                    upass = XMLParser.ReadTextNode(docpath, "userpass", false);
                }
                catch (Exception ex)
                {
                    // On a read failure the FTP visibility, state, login and two-factor nodes in
                    // docpath are all reset.
                    XMLParser.ChangeXmlNode(docpath, "visibleFTP", "0", false);
                    XMLParser.ChangeXmlNode(docpath, "State", "no", false);
                    XMLParser.ChangeXmlNode(docpath, "userkey", String.Empty, false);
                    XMLParser.ChangeXmlNode(docpath, "userpass", String.Empty, false);
                    XMLParser.ChangeXmlNode(docpath, "TwoFactorAuthentication", "0", false);
                    credentialsLost = true;
                }
                OutlookVersion = helpers.GetOfficeVersion();

                // Update Language Resource
                try
                {
                    BackgroundWorker languageWorker = new System.ComponentModel.BackgroundWorker();
                    System.Timers.Timer languageTimer = new System.Timers.Timer();
                    // The lambda captures the variable languageTimer, not the first Timer object.
                    // The reassignment below means languageTimer.Stop() stops the 10-second timer
                    // that actually fires, so the language update runs once.
                    languageWorker.DoWork += new DoWorkEventHandler((object s, DoWorkEventArgs o) =>
                    {
                        languageTimer.Stop();
                        helpers.UpdateLanguageResources();
                    });

                    languageTimer = new System.Timers.Timer(10000);
                    languageTimer.Elapsed += new System.Timers.ElapsedEventHandler((object s, ElapsedEventArgs o) =>
                    {
                        if (!languageWorker.IsBusy)
                            languageWorker.RunWorkerAsync();
                    });
                    languageTimer.Start();

                }
                catch (Exception ex) { }

                // Sets ProfileName from profiles.xml for the currently selected profile number.
                GetProfileName();

                jiraUrl = XMLParser.ReadTextNode(docpath, "Url", false);
                // Remove drops the last character, so a Url saved with a trailing slash loses it
                // before encoding; an empty Url makes Remove throw, which lands in the outer catch
                // and skips the rest of the normal path.
                String encodedUrl = HttpUtility.UrlEncode(jiraUrl.Remove(jiraUrl.Length - 1));

                Helpers.SetInstanceType(encodedUrl);

                jiraClient j = new jiraClient(uname, upass, jiraUrl);
                
                try
                {
                }
                catch (Exception ex)
                {
                    CLogger.WriteLog(ELogLevel.ERROR, "Error Jira login" + ex.Message);
                    if ((JsonOfCheckLicense.Contains("ERROR") && JsonOfCheckLicense.Contains("401")) || (JsonOfCheckLicense.Contains("ERROR") && JsonOfCheckLicense.Contains("403")))
                    {

                        XMLParser.ChangeXmlNode(docpath, "State", "no", false);

                    }
                    else
                    {
                        string license = j.CheckLicense();
                        if ((license.Contains("404") && license.Contains("ERROR")) || license.Contains("Unable to connect to the remote server"))
                        {

                            XMLParser.ChangeXmlNode(docpath, "State", "no", false);

                        }
                    }

                    
                }

                CLogger.WriteLog(ELogLevel.INFO, "start Up   - End - DateTime: " + DateTime.Now.ToString());
                if (!credentialsLost)
                    XMLParser.ChangeXmlNode(docpath, "State", "yes", false);
                // Marks startup finished; the same value is written by the outer catch.
                XMLParser.ChangeXmlNode(Configpath, "OTJStatus", "1", false);

            }
            catch (Exception ex)
            {
                // Stops further ticks from restarting the startup run, and sets "OTJStatus" to "1"
                // so a failed run is not left marked as in progress; "State" keeps whatever value
                // was last written.
                StartUpTimer.Stop();
                CLogger.WriteLog(ELogLevel.ERROR, "Error in ThisAddIn_Startup" + ex.Message);
                XMLParser.ChangeXmlNode(Configpath, "OTJStatus", "1", false);
            }

            // These steps run after both the normal path and the catch.
            InternetExplorerBrowserEmulation.SetBrowserEmulationVersion(BrowserEmulationVersion.Version11);
            Helpers.checkNewResourcesFolderAvailability();
            CLogger.WriteLog(ELogLevel.INFO, "ThisAddIn_Startup -- End");
            // Once BGworker completes, IsBusy is false again, so without this stop the next tick
            // would run ThisAddInStartup a second time.
            StartUpTimer.Stop();

        }

        /// <summary>
        /// Called on a timer thread each interval; the IsBusy check keeps a second run from
        /// starting while one is still in progress.
        /// </summary>
        void AutoUpdatetimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!AutoUpdateworker.IsBusy)
                AutoUpdateworker.RunWorkerAsync();
        }

        /// <summary>
        /// Same guard for the startup run: ticks that arrive while BGworker is busy are dropped.
        /// </summary>
        void StartUpTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (!BGworker.IsBusy)
                BGworker.RunWorkerAsync();
        }

        /// <summary>
        /// Stops its timer first, so the timer does not fire it again however long the check takes.
        /// When the "EnterpriseEdition" resource equals "true" nothing runs; cloud instances call
        /// CloudHelpers.UpdateNewVersion(false); others load the auto-update configuration and then
        /// run the ribbon's updater. Exceptions are swallowed.
        /// </summary>
        void AutoUpdateworker_DoWork(object sender, DoWorkEventArgs e)
        {
            AutoUpdatetimer.Stop();
            try
            {
                // Equals is an exact, case-sensitive comparison, so only the lowercase text "true"
                // selects the enterprise branch.
                if (Jira.Properties.Resources.EnterpriseEdition.Equals("true"))
                {
                    // Manual Update -- Enterprise Version
                }
                else
                {
                    if (Properties.Settings.Default.isCloudInstance)
                    {
                        CloudHelpers.UpdateNewVersion(false);
                    }
                    else
                    {
                        Helpers.GetAutoUpdateConfiguration();
                        Managementribbon.OnLoadAutoUpdater();
                    }
                }
            }
            catch (Exception ex)
            {
                
            }

        }


        /// <summary>
        /// When Helpers.GetSelectProfileNum returns a non-empty number, reads "Profilename" plus
        /// that number from profiles.xml, so "2" gives node "Profilename2"; an empty number leaves
        /// ProfileName unchanged. Errors show a message box, which during startup appears from the
        /// worker thread.
        /// </summary>
        public static void GetProfileName()
        {
            try
            {
                if (Helpers.GetSelectProfileNum() != "")
                {
                    ProfileName = XMLParser.ReadTextNode(Profilespath, "Profilename" + Helpers.GetSelectProfileNum(), false);
                }
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show("Error :" + ex.Message);
            }
        }


        /// <summary>
        /// Outlook calls this each time an item's context menu opens. Selection is 1-based, so
        /// Selection[1] is the first selected item, and the JIRA popup with its five buttons is
        /// added only when that item is a mail item; other item types get no popup.
        /// </summary>
        private void Application_ItemContextMenuDisplay(Office.CommandBar CommandBar, Outlook.Selection Selection)
        {
            if (Selection[1] is Outlook.MailItem)

            {
                Office.CommandBarPopup ppPopup = (Office.CommandBarPopup)CommandBar.Controls.Add(

                                   Office.MsoControlType.msoControlPopup,

                                   Globals.ThisAddIn.missing,

                                   Globals.ThisAddIn.missing, Globals.ThisAddIn.missing, false);
                // Read each time the menu opens, so a language change shows up on the next
                // right-click.
                Language lang = new Language(XMLParser.ReadTextNode(docpath, "Lang", false));
                if (ppPopup != null)
                {
                    ppPopup.Caption = "JIRA";

                    //btn add issue from email 
                    RCbtnCreateFromEmail = (Office.CommandBarButton)
                     ppPopup.Controls.Add(
                         Office.MsoControlType.msoControlButton,
                           Globals.ThisAddIn.missing,
                             Globals.ThisAddIn.missing, 1, true);
                    RCbtnCreateFromEmail.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                    RCbtnCreateFromEmail.Caption = lang.get("issue");
                    // Unlike the main menu, these buttons get icons from getImage; a null result
                    // from an unknown key leaves the button without a picture.
                    RCbtnCreateFromEmail.Picture = getImage("addissue");
                    RCbtnCreateFromEmail.Tag = "addissuefromemail";
                    RCbtnCreateFromEmail.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btncreatefromEmail_Click);
                    RCbtnCreateFromEmail.Enabled = GetEnabled();

                    RCbtnComment = (Office.CommandBarButton)
                    ppPopup.Controls.Add(
                        Office.MsoControlType.msoControlButton,
                          Globals.ThisAddIn.missing,
                            Globals.ThisAddIn.missing, 2, true);
                    RCbtnComment.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                    RCbtnComment.Caption = lang.get("lblCommentMenu");
                    RCbtnComment.Picture = getImage("Comment");
                    RCbtnComment.Tag = "Comment";
                    RCbtnComment.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnComment_Click);
                    RCbtnComment.TooltipText = lang.get("lblCommentMenu");
                    RCbtnComment.Enabled = GetEnabled();

                    // Update issue

                    RCbtnUpdate = (Office.CommandBarButton)
                     ppPopup.Controls.Add(
                         Office.MsoControlType.msoControlButton,
                            Globals.ThisAddIn.missing,
                                 Globals.ThisAddIn.missing, 3, true);
                    RCbtnUpdate.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                    RCbtnUpdate.Caption = lang.get("UpdateIssue");
                    RCbtnUpdate.Picture = getImage("upload");
                    RCbtnUpdate.Tag = "upload";
                    RCbtnUpdate.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnupdate_Click);
                    RCbtnUpdate.Enabled = GetEnabled();

                    RCbtnOpenIssue = (Office.CommandBarButton)
                      ppPopup.Controls.Add(
                           Office.MsoControlType.msoControlButton,
                            Globals.ThisAddIn.missing,
                                 Globals.ThisAddIn.missing, 4, true);
                    RCbtnOpenIssue.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;

                    RCbtnOpenIssue.Caption = lang.get("lblOpenIssue");
                    RCbtnOpenIssue.Picture = getImage("OpenIssue");
                    RCbtnOpenIssue.TooltipText = lang.get("TipOpenIssue");
                    RCbtnOpenIssue.Tag = "OpenIssue";
                    RCbtnOpenIssue.Click += new Office._CommandBarButtonEvents_ClickEventHandler(btnOpenIssue_Click);
                    // Open Issue and Remove Link Issue take their state from GetEnabledOpenIssue,
                    // the other three from GetEnabled.
                    RCbtnOpenIssue.Enabled = GetEnabledOpenIssue();


                    //Remove Link Issue


                    RCbtnRemoveLinkIssue = (Office.CommandBarButton)
                   ppPopup.Controls.Add(
                       Office.MsoControlType.msoControlButton,
                           Globals.ThisAddIn.missing,
                               Globals.ThisAddIn.missing, 5, true);
                    RCbtnRemoveLinkIssue.Style =
                       Office.MsoButtonStyle.msoButtonIconAndCaption;
                    RCbtnRemoveLinkIssue.Caption = "Remove Link Issue";
                    // Remove Link Issue reuses the "OpenIssue" icon.
                    RCbtnRemoveLinkIssue.Picture = getImage("OpenIssue");
                    RCbtnRemoveLinkIssue.TooltipText = "Remove link issue";
                    RCbtnRemoveLinkIssue.Tag = "Removeprop";
                    RCbtnRemoveLinkIssue.Click += new Office._CommandBarButtonEvents_ClickEventHandler(RCbtnRemoveLinkIssue_Click);
                    RCbtnRemoveLinkIssue.Enabled = GetEnabledOpenIssue();


                }

                ppPopup.Visible = true;

            }

        }

        private void customContextMenuTag_Click(Office.CommandBarButton Ctrl, ref bool CancelDefault)
        {
            MessageBox.Show("Hello !!! Happy Programming. ");
        }



        private void ThisAddIn_Shutdown(object sender, System.EventArgs e)
        {
        }

        /// <summary>
        /// Office calls this override to obtain the object that supplies the ribbon and its
        /// callbacks.
        /// </summary>
        protected override Microsoft.Office.Core.IRibbonExtensibility CreateRibbonExtensibilityObject()
        {
            return new Managementribbon();
        }



        #region VSTO generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InternalStartup()
        {
            // FinishInitialization in the designer part calls InternalStartup before OnStartup, so
            // these handlers are attached before the Startup event is raised.
            this.Startup += new System.EventHandler(ThisAddIn_Startup);
            this.Shutdown += new System.EventHandler(ThisAddIn_Shutdown);
        }

        #endregion
    }
}
