/*
 * Drives the add-in's email actions and update checks through its menu buttons on the shared UI
 * thread, against the Jira server the harness starts once for all tests. Each test starts the
 * add-in and selects a mail built by the harness. It queues any dialog answer before the click
 * that opens the dialog, then checks the server's issues, the mail's JIRA-ID property and the
 * texts Ui recorded. Because that server is shared, Issues.Last() is the newest issue of the whole
 * run.
 */
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using EdgeDialog.Framework;
using Jira;
using Jira.Utils;
using Microsoft.Office.Core;
using Xunit;
using Outlook = Microsoft.Office.Interop.Outlook;

/// <summary>The email actions and the update checks, through the buttons the add-in wires.</summary>
public class ActionTests
{
    static string TempFile(string name, string text)
    {
        // A later call with the same name overwrites the file, so a reused name such as
        // version.txt holds only the latest text.
        string path = Path.Combine(Path.GetTempPath(), name);
        File.WriteAllText(path, text);
        return path;
    }

    static Outlook.MailItem Selected(string subject, params string[] attachments)
    {
        Outlook.MailItem mail = AddIn.Mail(subject, attachments);
        AddIn.App.Explorer.Select(mail);
        return mail;
    }

    /// <summary>Starts signed in with DEMO as the project and creates an issue from a selected mail.</summary>
    static JiraServer.Issue StartWithIssue(string subject, params string[] attachments)
    {
        AddIn.StartSignedIn();
        // Storing the project first means the create action has one and asks nothing, so no answer
        // needs queuing.
        AddIn.Write("Project", "DEMO", "createXml.xml");
        Selected(subject, attachments);
        AddIn.Click("addissuefromemail");
        return AddIn.Server.Issues.Last();
    }

    /// <summary>
    /// Null when the mail has no JIRA-ID property, which is how these tests tell an unlinked mail.
    /// </summary>
    static string Link(Outlook.MailItem mail) => (string)mail.UserProperties.Find("JIRA-ID")?.Value;

    [Fact]
    public void CreateIssueAsksTheProjectOnceAndLinksTheMail()
    {
        AddIn.StartSignedIn();
        Outlook.MailItem mail = Selected("Printer jam");
        // Queued before the click: Ui's watcher types it into the modal project prompt's text box
        // and presses the accept button.
        AddIn.Answer("DEMO");
        AddIn.Click("addissuefromemail");

        JiraServer.Issue issue = AddIn.Server.Issues.Last();
        Assert.Equal("Printer jam", issue.Summary);
        Assert.Equal("Task", issue.IssueType);
        Assert.StartsWith("From: Bob <bob@example.com>", issue.Description);
        Assert.EndsWith("Body of Printer jam", issue.Description);
        Assert.Equal(issue.Key, Link(mail));
        // The answer is saved, which is why the second click below creates an issue without a
        // queued answer.
        Assert.Equal("DEMO", AddIn.Read("Project", "createXml.xml"));
        Assert.True(AddIn.Saw("Issue " + issue.Key + " has been created"));

        Outlook.MailItem second = Selected("Toner");
        AddIn.Click("addissuefromemail");
        Assert.Equal("Toner", AddIn.Server.Issues.Last().Summary);
        Assert.Equal(AddIn.Server.Issues.Last().Key, Link(second));
    }

    [Fact]
    public void JiraErrorsAreShownAndLinkNothing()
    {
        AddIn.StartSignedIn();
        // NOPE is not among the projects the server was started with, so Jira rejects the create
        // and its error text is shown.
        AddIn.Write("Project", "NOPE", "createXml.xml");
        Outlook.MailItem mail = Selected("Unknown project");
        AddIn.Click("addissuefromemail");
        Assert.True(AddIn.Saw("valid project is required"));
        Assert.Null(Link(mail));

        // The unlinked mail makes Comment ask for a key, here one that names no issue.
        AddIn.Answer("NOPE-9");
        AddIn.Click("Comment");
        Assert.True(AddIn.Saw("Issue Does Not Exist"));
    }

    [Fact]
    public void CommentAndUpdateGoToTheLinkedIssue()
    {
        JiraServer.Issue issue = StartWithIssue("Broken screen", TempFile("notes.txt", "notes"));

        AddIn.Click("Comment");
        Assert.StartsWith("From: Bob", Assert.Single(issue.Comments));
        Assert.EndsWith("Body of Broken screen", issue.Comments[0]);

        AddIn.Click("upload");
        // The mail itself goes first, named subject plus .msg, then its own attachments in order;
        // each attachment pairs a file name with its bytes.
        Assert.Equal(new[] { "Broken screen.msg", "notes.txt" }, issue.Attachments.Select(a => a.Key));
        Assert.Equal("notes", System.Text.Encoding.UTF8.GetString(issue.Attachments[1].Value));
    }

    [Fact]
    public void AnUnlinkedMailAsksTheKeyAndAnEmptyAnswerDoesNothing()
    {
        JiraServer.Issue issue = StartWithIssue("Source");
        Outlook.MailItem mail = Selected("Follow-up");
        int requests = AddIn.Server.Log.Count;

        // With no queued answer the watcher leaves the key box empty and presses the default
        // button, and the unchanged request count shows nothing was sent.
        AddIn.Click("upload");
        Assert.Equal(requests, AddIn.Server.Log.Count);
        Assert.Null(Link(mail));

        AddIn.Answer(issue.Key);
        AddIn.Click("upload");
        Assert.Equal("Follow-up.msg", Assert.Single(issue.Attachments).Key);
        Assert.Equal(issue.Key, Link(mail));
    }

    [Fact]
    public void SubTaskHandsTheMeetingToTheDialogForItsParent()
    {
        JiraServer.Issue parent = StartWithIssue("Parent");
        // The cid reference in the HTML body makes logo.png an inline image, unlike agenda.txt;
        // the JIRA-ID property names the parent.
        Outlook.MeetingItem meeting = new Outlook.MeetingItem { Subject = "Review", HTMLBody = "<img src=\"cid:logo.png\">" };
        meeting.Attachments.Add(TempFile("logo.png", "png"));
        meeting.Attachments.Add(TempFile("agenda.txt", "agenda"));
        meeting.UserProperties.Add("JIRA-ID", Outlook.OlUserPropertyType.olText).Value = parent.Key;
        AddIn.App.Inspector = new Outlook.Inspector { CurrentItem = meeting };
        // A read inspector whose current item is the meeting, so the sub-task click works on the
        // meeting.
        Ribbon ribbon = new Ribbon(AddIn.Instance.Ribbon(), "Microsoft.Outlook.Mail.Read", AddIn.App.Inspector);

        Ui.Run(() => ribbon.Click("lblcreatesubtask"));

        // The dialog requests the sub-task page by the parent's numeric id with basic
        // authentication, after the add-in has written the meeting's parts checked below.
        Assert.True(Ui.WaitFor(() => AddIn.Server.Log.Contains("GET /secure/CreateSubTaskIssue.jspa?parentIssueId=" + parent.Id + " basic:alice")));
        Assert.Contains("\"isCalendar\":true", File.ReadAllText(Path.Combine(Constants.EmailPath, "emailParts.json")));
        Assert.True(File.Exists(Path.Combine(Constants.EmailInlineImagesPath, "logo.png")));
        Assert.True(File.Exists(Path.Combine(Constants.EmailAttachmentPath, "agenda.txt")));
        Assert.True(File.Exists(Path.Combine(Constants.EmailPath, "emails", "Review.msg")));
        // Otherwise the dialog would stay open on the shared UI thread into later tests.
        Ui.Run(() => Application.OpenForms.OfType<EdgeDialog.Forms.CreateSubTaskIssueView2>().ToList().ForEach(form => form.Close()));
    }

    [Fact]
    public void ManualUpdateCheckOffersANewerVersionAndReportsTheRest()
    {
        AddIn.Start();
        // The first line is the offered version, the second a download address; HttpUrl reaches
        // the file through a file URI.
        string file = TempFile("version.txt", "9.9.9\r\nhttp://127.0.0.1/download");
        AddIn.Write("HttpUrl", new System.Uri(file).AbsoluteUri, "config.xml");
        // No declines the offer of the newer version.
        AddIn.Answer("No");
        AddIn.Click("updates");
        Assert.True(AddIn.Saw("Version 9.9.9 is available"));

        File.WriteAllText(file, ThisAddIn.version);
        AddIn.Click("updates");
        Assert.True(AddIn.Saw("is up to date"));

        // A path on the Jira server, which this test expects to make the check fail.
        AddIn.Write("HttpUrl", AddIn.Server.Url + "version.txt", "config.xml");
        AddIn.Click("updates");
        Assert.True(AddIn.Saw("The update check failed"));
    }

    [Fact]
    public void AutomaticUpdateCheckRunsOnlyWhenEnabled()
    {
        AddIn.Start();
        AddIn.Write("HttpUrl", new System.Uri(TempFile("version.txt", "9.9.9\r\nhttp://127.0.0.1/download")).AbsoluteUri, "config.xml");
        // The private timer handler is invoked directly with null sender and arguments instead of
        // waiting for the timer.
        MethodInfo tick = typeof(ThisAddIn).GetMethod("AutoUpdatetimer_Elapsed", BindingFlags.Instance | BindingFlags.NonPublic);

        // AutoUpdateEnabled is still off from the fresh start, so nothing is offered within two
        // seconds.
        tick.Invoke(AddIn.Instance, new object[] { null, null });
        Assert.False(AddIn.Saw("is available", 2000));

        AddIn.Write("AutoUpdateEnabled", "on", "config.xml");
        AddIn.Answer("No");
        tick.Invoke(AddIn.Instance, new object[] { null, null });
        Assert.True(AddIn.Saw("Version 9.9.9 is available"));
    }

    [Fact]
    public void LanguageUpdateRewritesOnlyOutdatedFiles()
    {
        AddIn.Start();
        File.WriteAllText(ThisAddIn.langpath + "German.resx", "<root/>");
        File.WriteAllText(ThisAddIn.langpath + "English.resx", "<root/>");
        // Only German's recorded version is older than the add-in's, so only its file should be
        // rewritten.
        AddIn.Write("German", "1.0", "languageversions.xml");

        new Helpers().UpdateLanguageResources();

        Assert.Equal("Vorgang erstellen", new Language("German").get("issue"));
        Assert.Equal(ThisAddIn.version, AddIn.Read("German", "languageversions.xml"));
        // English's file kept the empty root written above, so any key reads as empty.
        Assert.Equal(string.Empty, new Language("English").get("issue"));
    }
}
