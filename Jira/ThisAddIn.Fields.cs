/*
 * Holds the add-in's shared state: static paths to XML files and folders, login and license
 * values, feature flags, the startup and update timers and workers, and the COM menu objects.
 * ThisAddIn_Startup subscribes to Outlook events and starts StartUpTimer, whose ticks launch
 * BGworker, which runs ThisAddInStartup; when that run completes, the menu bar is rebuilt on the
 * UI thread. The path defaults point at a fixed folder until ThisAddInStartup replaces most of
 * them with paths under the local assembly folder, so code that reads them before that run ends
 * sees the defaults.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Outlook = Microsoft.Office.Interop.Outlook;
using Office = Microsoft.Office.Core;
using System.Diagnostics;
using System.Linq.Expressions;

using System.Timers;
using System.Net.Http;
using Jira.Properties;
using Jira.Utils;

namespace Jira
{
    public partial class ThisAddIn
    {

        /// <summary>
        /// Default location of the main settings XML; ThisAddInStartup reassigns it, and the
        /// "Lang", "Url", "State" and login nodes are all read through it.
        /// </summary>
        static public  string docpath = @"C:\Jira-outlook\path.xml";
        static public  string Configpath = @"C:\Jira-outlook\config.xml";
        static public  string UserRoleXmlPath = @"C:\Jira-outlook\userRole.xml";
        static public  string Profilespath = @"C:\Jira-outlook\profiles.xml";
        static public  string CreateXmlPath = @"C:\Jira-outlook\createXml.xml";
        static public  string LogWorkXmlPath = @"C:\Jira-outlook\createXml.xml";
        static public  string EditXmlPath = @"C:\Jira-outlook\editXml.xml";
        static public  string CommentXmlPath = @"C:\Jira-outlook\commentXml.xml";
        static public  string MyTasksXmlPath = @"C:\Jira-outlook\myTasksXml.xml";
        

        /// <summary>
        /// Folder values end in a backslash because callers append file names directly, as in
        /// langpath + "English.resx".
        /// </summary>
        static public  string savepath = @"C:\Jira-outlook\";
        static public  string langpath = @"C:\Jira-outlook\languages\";
        static public  string saveMeeting = @"C:\Jira-outlook\Meeting\";
       
        // attachments
        static public  string saveAttachments = @"C:\Jira-outlook\Attachments\";
        static public  string doclang = @"C:\Jira-outlook\lang.xml";
        static public  string logfile = @"C:\Jira-outlook\Logger\loger.log";
        static public  string inline = @"C:\Jira-outlook\inline\";
        static public  string screens = @"C:\Jira-outlook\screenshots\";
        static public  string forms = @"C:\Jira-outlook\forms\";
        /// <summary>
        /// Empty until ThisAddInStartup sets it to "500KB".
        /// </summary>
        static public  string size = string.Empty;
        static public  string temporary = @"C:\Jira-outlook\temp\";
        static public  string temporaryEmails = @"C:\Jira-outlook\tempEmails\";
        
        static public string LanguageVersionsPath = @"C:\Jira-outlook\languageversions.xml";
        /// <summary>
        /// ThisAddInStartup fills userPath, DataFilePath and OutlookVerPath from the assembly path;
        /// until then they are empty strings.
        /// </summary>
        static public  string userPath = string.Empty;
        static public  string DataFilePath = string.Empty;
        static public  string SetupPath = string.Empty;
        static public  string OutlookVerPath = string.Empty;
       
        static public  string WebResourcePath = @"C:\Jira-outlook\OTJResources";
        static public  string proxyconfig = @"C:\Jira-outlook\proxy-config.xml";
        static public string DebuggerFolderPath = @"C:\Jira-outlook\debugger\";
        static public string logFolderpath = @"C:\Jira-outlook\Logger\";

        /// <summary>
        /// uname and upass are read from the "userkey" and "userpass" nodes of docpath during
        /// startup; if that read throws, both nodes are cleared instead and these keep their
        /// previous values.
        /// </summary>
        static public  string uname = string.Empty;
        static public  string ProfileName = string.Empty;
        static public  string upass = string.Empty;
        /// <summary>
        /// Read from the "Url" node of docpath; startup drops its last character before
        /// URL-encoding it for Helpers.SetInstanceType.
        /// </summary>
        static public  string jiraUrl = string.Empty;
        static public  bool isJiraCloud = false;
        static public  bool isOAuth1_0a = false;

        /// <summary>
        /// Fixed value that ThisAddInStartup does not rebase along with the paths.
        /// </summary>
        static public  string oauthServer = "https://oauth-server.example:505/";

        static public  string license = string.Empty;
        static public  string ftpurl = string.Empty;
        static public string ftpuser = string.Empty;
        static public  string ftppass = string.Empty;

        static public  int isfirsttime = 1;
        /// <summary>
        /// Tag of the top-level popup; AddMenuBar sets it and RemoveMenubar searches for it, so
        /// both depend on this one value.
        /// </summary>
        static public  string menuTag = "WorldAddIn";
        static public  string lang = "English";
        static public  string state = "1";
        static public  string update = "no";
        static public  string version = "5.1.2";

        static public  bool isInLangAdminGroup = false;
        static public  string isAdminResult = "false";

        public string JsonOfCheckLicense = string.Empty;
        public string isAdmin = string.Empty;
        public string LangAdminGroup = String.Empty;

        // option should be turned on/off
        static public string AutoUpdateEnabled = "off";

        static public  string ViaFTP = "off";
        static public  string ViaHTTP = "off";

        static public  string HttpUrl = String.Empty;
        static public string InstanceType = "Server";

        static public bool isJiraAddonLicenced = false;
        static public string ApiKey = String.Empty;
        static public string OTJServerVersion = String.Empty;
        static public string OutlookVersion = String.Empty;
        static public bool newResourcesFolderExists = false;

        /// <summary>
        /// Type.Missing, passed for the optional COM parameters of CommandBar calls that take no
        /// value.
        /// </summary>
        public object missing = Type.Missing;
        public Outlook.Application m_Application;
        /// <summary>
        /// StartUpTimer is created in ThisAddIn_Startup and drives BGworker; AutoUpdatetimer and
        /// AutoUpdateworker are created in ThisAddInStartup.
        /// </summary>
        System.Timers.Timer StartUpTimer;
        System.Timers.Timer AutoUpdatetimer;
        BackgroundWorker AutoUpdateworker;
        /// <summary>
        /// Set by the ribbon's onLoad callback.
        /// </summary>
        static public Office.IRibbonUI ribbon;

        /// <summary>
        /// menuBar is the explorer's active menu bar and newMenuBar the popup AddMenuBar adds to
        /// it.
        /// </summary>
        static Office.CommandBar menuBar;
        static Office.CommandBarPopup newMenuBar;
        /// <summary>
        /// Kept in static fields so the COM button objects, and the Click handlers attached to
        /// them, stay referenced after AddMenuBar or the context-menu handler returns.
        /// </summary>
        static Office.CommandBarButton btncreatenew, btncreatefromEmail, btnCreateSubTask, btnComment, btnupdate, btnOpenIssue,
            btnRemoveLinkIssue, btnsetup, btnpreferences, btncheckupdates, btngotojira, btnAbout;
        /// <summary>
        /// The RC buttons are reassigned each time a mail item's context menu is shown.
        /// </summary>
        static Office.CommandBarButton RCbtnCreateFromEmail, RCbtnComment, RCbtnUpdate, RCbtnOpenIssue, RCbtnRemoveLinkIssue;

        Helpers helpers = new Helpers();

       

        /// <summary>
        /// Runs on a thread-pool thread, so the whole of ThisAddInStartup runs off the UI thread.
        /// </summary>
        void BGworker_DoWork(object s, DoWorkEventArgs o)
        {
            ThisAddInStartup();
        }
        BackgroundWorker BGworker = new BackgroundWorker();
        /// <summary>
        /// Held in a field so the explorer whose SelectionChange event is subscribed stays
        /// referenced.
        /// </summary>
        Outlook.Explorer currentExplorer = null;

        /// <summary>
        /// Starts the startup run on BGworker shortly after Outlook starts, follows the explorer's
        /// selection and the item context menu. The menu bar needs docpath and its Lang node, so it
        /// is built on the UI thread once the startup run has finished.
        /// </summary>
        private void ThisAddIn_Startup(object sender, System.EventArgs e)
        {
            // Startup runs on the UI thread, so its context is captured here; BGworker is started
            // from a timer thread that has no synchronization context, so RunWorkerCompleted would
            // not return to the UI thread by itself, and the Post below brings the menu rebuild
            // there.
            System.Threading.SynchronizationContext uiContext = System.Threading.SynchronizationContext.Current;
            BGworker.DoWork += BGworker_DoWork;
            BGworker.RunWorkerCompleted += (object s, RunWorkerCompletedEventArgs o) => uiContext.Post(state =>
            {
                // Deleting any popup carrying menuTag before adding keeps a single copy of the
                // menu.
                RemoveMenubar();
                AddMenuBar();
            }, null);
            // Fires every 1000 ms until ThisAddInStartup stops it; StartUpTimer_Elapsed skips
            // ticks while BGworker is still busy.
            StartUpTimer = new System.Timers.Timer(1000);
            StartUpTimer.Elapsed += new ElapsedEventHandler(StartUpTimer_Elapsed);
            StartUpTimer.Start();

            // Only this explorer's SelectionChange is subscribed, so explorer windows opened later
            // do not refresh the ribbon on selection.
            currentExplorer = Application.ActiveExplorer();
            currentExplorer.SelectionChange += new Outlook.ExplorerEvents_10_SelectionChangeEventHandler(CurrentExplorer_Event);
            // Raised each time Outlook shows an item context menu; the handler adds the JIRA popup
            // when the first selected item is a mail item.
            Application.ItemContextMenuDisplay += new Outlook.ApplicationEvents_11_ItemContextMenuDisplayEventHandler(Application_ItemContextMenuDisplay);
        }

        //INITIALIZE
        [DebuggerNonUserCode]
        [EditorBrowsable(EditorBrowsableState.Never)]
        public ThisAddIn(Microsoft.Office.Tools.Outlook.Factory factory, IServiceProvider serviceProvider)
            : base(factory, serviceProvider, "AddIn", "ThisAddIn")
        {
            // Initialize in the designer part calls InitializeControls, which builds
            // CustomTaskPanes through Globals.Factory, so the factory has to be stored here first.
            Globals.Factory = factory;
        }
    }
}
