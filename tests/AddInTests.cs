/*
 * Starts the add-in through the harness as Outlook would. It then checks what start-up writes to
 * its XML files, the menu bar, context menu and ribbon it builds, the login form and the About
 * box. Start deletes the add-in's folder and makes a new Outlook application, while Start(false)
 * keeps both. A test can therefore edit a file and restart over it.
 */
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Jira;
using Jira.Utils;
using Microsoft.Office.Core;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>Start-up, the menu bar, the context menu, the ribbon, set-up and About, as Outlook runs them.</summary>
public class AddInTests
{
    [Fact]
    public void FreshStartWritesTheDefaultsAndStopsWithoutAUrl()
    {
        AddIn.Start();

        // Without a URL, start-up leaves State at no; the other values are the defaults a fresh
        // folder gets.
        Assert.Equal("no", AddIn.Read("State"));
        Assert.Equal("English", AddIn.Read("Lang"));
        Assert.Equal("1", AddIn.Read("OTJStatus", "config.xml"));
        Assert.Equal("off", AddIn.Read("AutoUpdateEnabled", "config.xml"));
        Assert.Equal("Default", AddIn.Read("Profilename1", "profiles.xml"));
        Assert.Equal("Task", AddIn.Read("IssueType", "createXml.xml"));
        Assert.Equal(ThisAddIn.version, AddIn.Read("Spanish", "languageversions.xml"));
        Assert.Equal("Vorgang erstellen", new Language("German").get("issue"));
        // A key missing from the resources reads as an empty string.
        Assert.Equal(string.Empty, new Language("German").get("nokey"));
    }

    [Fact]
    public void SignedInStartEndsYesAndARestartKeepsWhatItWrote()
    {
        AddIn.StartSignedIn();
        Assert.Equal("yes", AddIn.Read("State"));
        // Start-up checks the stored login by requesting serverInfo with basic authentication.
        Assert.Contains("GET /rest/api/2/serverInfo basic:alice", AddIn.Server.Log);

        AddIn.Write("Lang", "German");
        string path = Path.Combine(AddIn.Folder, "path.xml");
        XDocument doc = XDocument.Load(path);
        // The OAuth node is removed so the restart below has to write it back, as 0.
        doc.Root.Element("OAuth").Remove();
        doc.Save(path);
        AddIn.Start(false);

        Assert.Equal("0", AddIn.Read("OAuth"));
        Assert.Equal("alice", AddIn.Read("userkey"));
        Assert.Equal("yes", AddIn.Read("State"));
        // Start(false) keeps the same application and its menu bar, so this proves a restart does
        // not add a second menu.
        Assert.Single(AddIn.App.ActiveExplorer().CommandBars.ActiveMenuBar.Controls, c => c.Tag == ThisAddIn.menuTag);
        Assert.Equal("Outlook To JIRA", AddIn.Menu.Caption);
        Assert.Equal(new[] { "addissuenew", "addissuefromemail", "SubTask", "Comment", "upload", "OpenIssue", "Removeprop", "setupCred", "Preferences", "updates", "gotojira", "About" },
            AddIn.Menu.Controls.Select(c => c.Tag));
        // Office control collections index from 1: these are the first button and the updates
        // button, now captioned in German from Lang.
        Assert.Equal("Neues Vorgang erstellen", AddIn.Menu.Controls[1].Caption);
        Assert.Equal("Nach Updates suchen", AddIn.Menu.Controls[10].Caption);
    }

    [Fact]
    public void ContextMenuIsForMailItemsAndEnablesOpenOnlyWhenLinked()
    {
        AddIn.Start();
        Outlook.MailItem mail = AddIn.Mail("Printer");
        CommandBar menu = null;

        AddIn.App.Explorer.Select(new Outlook.MeetingItem());
        Ui.Run(() => menu = AddIn.App.ShowContextMenu());
        // A meeting gets nothing added to the context menu.
        Assert.Equal(0, menu.Controls.Count);

        AddIn.App.Explorer.Select(mail);
        Ui.Run(() => menu = AddIn.App.ShowContextMenu());
        // Index 1 is the first control, the add-in's popup.
        CommandBarPopup popup = (CommandBarPopup)menu.Controls[1];
        Assert.Equal(new[] { "addissuefromemail", "Comment", "upload", "OpenIssue", "Removeprop" }, popup.Controls.Select(c => c.Tag));
        Assert.False(AddIn.Button(popup, "OpenIssue").Enabled);
        Assert.False(AddIn.Button(popup, "Removeprop").Enabled);

        // The menu is shown again after linking because its enabled states are set each time it is
        // shown.
        mail.UserProperties.Add("JIRA-ID", Outlook.OlUserPropertyType.olText).Value = "DEMO-1";
        Ui.Run(() => menu = AddIn.App.ShowContextMenu());
        popup = (CommandBarPopup)menu.Controls[1];
        Assert.True(AddIn.Button(popup, "OpenIssue").Enabled);
        Ui.Run(() => AddIn.Button(popup, "Removeprop").Execute());
        Assert.Null(mail.UserProperties.Find("JIRA-ID"));
    }

    [Fact]
    public void RibbonFollowsTheSelection()
    {
        AddIn.Start();
        Ribbon ribbon = new Ribbon(AddIn.Instance.Ribbon(), "Microsoft.Outlook.Explorer", AddIn.App.Explorer);
        Outlook.MailItem linked = AddIn.Mail("Linked");
        linked.UserProperties.Add("JIRA-ID", Outlook.OlUserPropertyType.olText).Value = "DEMO-1";

        Assert.Equal(12, ribbon.Ids.Count());
        Assert.Equal("Create Issue from Email", ribbon.Label("btnAddissuefromeamil"));
        AddIn.App.Explorer.Select(AddIn.Mail("Plain"));
        // Changing the selection invalidates the ribbon once, so its callbacks are asked again for
        // labels and enabled states.
        Assert.Equal(1, ribbon.Invalidations);
        Assert.False(ribbon.Enabled("lblOpenIssue"));
        AddIn.App.Explorer.Select(linked);
        Assert.True(ribbon.Enabled("RemoveLinkIssue"));
        Assert.True(ribbon.Enabled("UpdateIssue"));
    }

    [Fact]
    public void SetupRefusesAnEmptyFieldAndSavesOnlyAGoodLogin()
    {
        AddIn.Start();
        AddIn.Click("setupCred");
        NewLoginForm form = null;
        Ui.Run(() => form = Application.OpenForms.OfType<NewLoginForm>().Single());
        // Fills the form's fields and presses its login button on the UI thread; the login form is
        // not modal, so Ui's watcher answers only the message boxes it raises.
        void Login(string url, string user, string password) => Ui.Run(() =>
        {
            form.Controls.Find("txtUrl", true)[0].Text = url;
            form.Controls.Find("txtUser", true)[0].Text = user;
            form.Controls.Find("txtPassword", true)[0].Text = password;
            ((Button)form.Controls.Find("btnLogin", true)[0]).PerformClick();
        });

        Login(AddIn.Server.Url, string.Empty, "secret");
        Assert.True(AddIn.Saw("Please enter"));
        Login(AddIn.Server.Url, "alice", "wrong");
        Assert.True(AddIn.Saw("Login failed"));
        // A failed login saves neither the user nor a signed-in state.
        Assert.Equal(string.Empty, AddIn.Read("userkey"));
        Assert.Equal("no", AddIn.Read("State"));

        // The URL is given without its trailing slash and saved with one.
        Login(AddIn.Server.Url.TrimEnd('/'), "alice", "secret");
        Assert.Equal(AddIn.Server.Url, AddIn.Read("Url"));
        Assert.Equal("secret", AddIn.Read("userpass"));
        Assert.StartsWith("JSESSIONID=", AddIn.Read("cookies"));
        Assert.Equal("yes", AddIn.Read("State"));
        Assert.Equal("alice", ThisAddIn.uname);
    }

    [Fact]
    public void AboutShowsTheVersions()
    {
        AddIn.Start();
        AddIn.Click("About");
        // The About text holds both the add-in's version and Outlook's.
        Assert.True(Ui.WaitFor(() => Ui.Seen.Any(s => s.Contains(ThisAddIn.version) && s.Contains(AddIn.App.Version))));
    }
}
