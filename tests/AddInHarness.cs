using System;
using System.IO;
using System.Linq;
using Jira;
using Microsoft.Office.Core;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>Starts the add-in as Outlook does, in Outlook's stand-in, against the Jira stand-in.</summary>
public static class AddIn
{
    class Host : IServiceProvider
    {
        public object GetService(Type serviceType) => App;
    }

    public static readonly JiraServer.Server Server = StartJira();
    public static Outlook.Application App = new Outlook.Application();
    public static ThisAddIn Instance;

    static JiraServer.Server StartJira()
    {
        JiraServer.Server server = new JiraServer.Server(0, new[] { "alice:secret" }, new[] { "DEMO" });
        server.Start();
        return server;
    }

    public static string Folder => Path.Combine(global::Jira.Utils.Helpers.GetLocalAssemblyPath(), "OutlookToJIRA");

    public static CommandBarPopup Menu => (CommandBarPopup)App.ActiveExplorer().CommandBars.ActiveMenuBar.FindControl(null, null, ThisAddIn.menuTag, true, true);

    /// <summary>Starts the add-in and waits until its startup run has built the menu bar.</summary>
    public static void Start(bool fresh = true)
    {
        if (fresh && Directory.Exists(Folder))
            Directory.Delete(Folder, true);
        if (fresh)
            App = new Outlook.Application();
        CommandBarPopup before = Menu;
        Ui.Run(() =>
        {
            Ui.Seen.Clear();
            Ui.Answers.Clear();
            Instance = new ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), new Host());
            Instance.Start();
        });
        if (!Ui.WaitFor(() => Menu != null && Menu != before, 30000))
            throw new TimeoutException("the add-in's startup did not build its menu");
    }

    /// <summary>Starts the add-in signed in to the Jira stand-in.</summary>
    public static void StartSignedIn()
    {
        Start();
        Write("Url", Server.Url);
        Write("userkey", "alice");
        Write("userpass", "secret");
        Start(false);
    }

    public static string Read(string node, string file = "path.xml") => global::Jira.Utils.XMLParser.ReadTextNode(Path.Combine(Folder, file), node, false);
    public static void Write(string node, string value, string file = "path.xml") => global::Jira.Utils.XMLParser.ChangeXmlNode(Path.Combine(Folder, file), node, value, false);

    public static Outlook.MailItem Mail(string subject, params string[] attachments)
    {
        Outlook.MailItem mail = new Outlook.MailItem { Subject = subject, Body = "Body of " + subject, SenderName = "Bob", SenderEmailAddress = "bob@example.com", To = "alice@example.com", ReceivedTime = new DateTime(2026, 12, 1, 9, 30, 0) };
        foreach (string attachment in attachments)
            mail.Attachments.Add(attachment);
        return mail;
    }

    /// <summary>Queues the answer to the next dialog.</summary>
    public static void Answer(string text) => Ui.Run(() => Ui.Answers.Enqueue(text));

    /// <summary>Whether a form or message box holding that text has been shown.</summary>
    public static bool Saw(string text, int ms = 5000) => Ui.WaitFor(() => Ui.Seen.Any(s => s.Contains(text)), ms);

    public static CommandBarButton Button(CommandBarPopup popup, string tag) => popup.Controls.OfType<CommandBarButton>().First(b => b.Tag == tag);

    /// <summary>Clicks a menu button on the UI thread, as a user does.</summary>
    public static void Click(string tag) => Ui.Run(() => Button(Menu, tag).Execute());
}
