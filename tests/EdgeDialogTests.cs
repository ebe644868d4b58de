/*
 * Runs the sub-task dialog and its attachment upload without the add-in, against a Jira server of
 * its own for each test. The constructor empties the dialog's folders and creates a parent issue
 * over REST. Open then writes the files the dialog reads at start-up and shows it on the UI
 * thread. The tests wait on the server's request log and on the texts Ui recorded.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using EdgeDialog.Forms;
using EdgeDialog.Framework;
using Jira.Utils;
using Microsoft.Web.WebView2.WinForms;
using Newtonsoft.Json.Linq;
using Xunit;

public class EdgeDialogTests : IDisposable
{
    /// <summary>
    /// A new server for each test, so the constructor's issue is its first and has the key DEMO-1.
    /// </summary>
    private readonly JiraServer.Server _jira = new JiraServer.Server(0, new[] { "alice:secret" }, new[] { "DEMO" });
    private readonly string _parentId;

    public EdgeDialogTests()
    {
        _jira.Start();
        foreach (string dir in new[] { Constants.UserPath, Constants.IssuePath, Constants.EmailPath, Constants.EmailInlineImagesPath, Constants.EmailAttachmentPath })
        {
            if (Directory.Exists(dir))
                Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
        }
        // The parent's numeric id, which the dialog's sub-task page request names.
        _parentId = (string)Post("rest/api/2/issue", "{'fields':{'project':{'key':'DEMO'},'summary':'Printer','issuetype':{'name':'Task'}}}")["id"];
        Ui.Run(() => Ui.Seen.Clear());
    }

    public void Dispose() => _jira.Stop();

    private static string Basic(string user) => "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user));

    private JObject Post(string path, string json)
    {
        using (WebClient web = new WebClient())
        {
            web.Headers["Authorization"] = Basic("alice:secret");
            web.Headers["Content-Type"] = "application/json";
            // Single quotes keep the JSON literals readable and are turned into double quotes
            // before posting.
            return JObject.Parse(web.UploadString(_jira.Url + path, json.Replace('\'', '"')));
        }
    }

    // Writes what the add-in leaves for the dialog, then opens it as the add-in does.
    private CreateSubTaskIssueView2 Open(string cookies)
    {
        string xml = Path.Combine(Constants.UserPath, "path.xml");
        // path.xml holds the URL, the credentials and the stored cookie string; user.json points
        // to it, issue.json names the parent and emailParts.json describes a non-calendar email.
        File.WriteAllText(xml, "<root><Url>" + _jira.Url + "</Url><userkey>alice</userkey><userpass>secret</userpass><cookies>" + cookies + "</cookies></root>");
        File.WriteAllText(Path.Combine(Constants.UserPath, "user.json"), new JObject { ["userPath"] = xml }.ToString());
        File.WriteAllText(Path.Combine(Constants.IssuePath, "issue.json"), "{\"issueId\":\"" + _parentId + "\"}");
        File.WriteAllText(Path.Combine(Constants.EmailPath, "emailParts.json"), "{\"subject\":\"Jam\",\"body\":\"It jams\",\"header\":\"From: bob\",\"timeStamp\":\"\",\"isCalendar\":false}");
        CreateSubTaskIssueView2 form = null;
        Ui.Run(() => { form = new CreateSubTaskIssueView2(); form.Show(); });
        return form;
    }

    /// <summary>
    /// Reads the log under a lock on it, since the server keeps running while the test polls.
    /// </summary>
    private bool Requested(string line) => Ui.WaitFor(() => { lock (_jira.Log) return _jira.Log.Contains(line); });

    [Fact]
    public void OpensTheSubTaskPageThenAlertsTheIssueItLandsOn()
    {
        CreateSubTaskIssueView2 form = Open("");
        // With no stored cookies, the page is requested with basic authentication.
        Assert.True(Requested("GET /secure/CreateSubTaskIssue.jspa?parentIssueId=" + _parentId + " basic:alice"));

        string key = (string)Post("rest/api/2/issue", "{'fields':{'project':{'key':'DEMO'},'parent':{'id':'" + _parentId + "'},'summary':'Jam','issuetype':{'name':'Sub-task'}}}")["key"];
        // Landing on the new sub-task's browse page is what the dialog treats as success: it
        // reports the key, closes and uploads the email files to that issue.
        Ui.Run(() => form.Controls.OfType<WebView2>().Single().CoreWebView2.Navigate(_jira.Url + "browse/" + key));

        Assert.True(Ui.WaitFor(() => form.IsDisposed && Ui.Seen.Contains("Success: Issue " + key + " has been created " + key)));
        Assert.True(Requested("POST /rest/api/2/issue/" + key + "/attachments basic:alice"));
    }

    [Fact]
    public void SignsInWithTheStoredSessionCookieSetForTheUrlsHost()
    {
        string session = (string)Post("rest/auth/1/session", "{'username':'alice','password':'secret'}")["session"]["value"];
        // The session cookie sits among other cookies, and the page request authenticates by it
        // instead of by password.
        Open("atlassian.xsrf.token=B1; JSESSIONID=" + session + "; seraph=x");
        Assert.True(Requested("GET /secure/CreateSubTaskIssue.jspa?parentIssueId=" + _parentId + " cookie:alice"));
    }

    [Fact]
    public void ClosesWhenTheStoredCookiesHoldNoSession()
    {
        // Cookies without a JSESSIONID make the dialog report it and close.
        CreateSubTaskIssueView2 form = Open("atlassian.xsrf.token=B1");
        Assert.True(Ui.WaitFor(() => form.IsDisposed && Ui.Seen.Contains("Create SubTask: Cookie session does not exist. Try to login again")));
    }

    [Fact]
    public void UploadsTheFilesInOneRequestJirasAttachmentResourceTakes()
    {
        string text = Path.Combine(Constants.EmailAttachmentPath, "notes.txt"), image = Path.Combine(Constants.EmailInlineImagesPath, "image001.png");
        File.WriteAllText(text, "hello");
        File.WriteAllBytes(image, new byte[] { 137, 80, 13, 10, 0, 255 });
        // The upload takes its Authorization header value from this setting.
        EdgeDialog.Properties.Settings.Default.JiraAuthorizationBasic = Basic("alice:secret");

        // Both files go up in a single request, kept in order, with the image's bytes unchanged.
        Assert.True(AttachmentClass.UploadAttachments(_jira.Url + "rest/api/2/issue/DEMO-1/attachments", new[] { text, image }));
        Assert.Equal(new[] { "notes.txt", "image001.png" }, _jira.Issues[0].Attachments.Select(a => a.Key));
        Assert.Equal(File.ReadAllBytes(image), _jira.Issues[0].Attachments[1].Value);
        Assert.Single(_jira.Log, l => l.StartsWith("POST /rest/api/2/issue/DEMO-1/attachments"));
    }

    [Fact]
    public void UploadRefusedByJiraReportsFailure()
    {
        File.WriteAllText(Path.Combine(Constants.EmailAttachmentPath, "notes.txt"), "hello");
        // A wrong password in the basic header makes the server refuse the upload.
        EdgeDialog.Properties.Settings.Default.JiraAuthorizationBasic = Basic("alice:wrong");

        // The folder holds only notes.txt, because the constructor emptied it.
        Assert.False(AttachmentClass.UploadAttachments(_jira.Url + "rest/api/2/issue/DEMO-1/attachments", Directory.GetFiles(Constants.EmailAttachmentPath)));
        Assert.Empty(_jira.Issues[0].Attachments);
    }
}
