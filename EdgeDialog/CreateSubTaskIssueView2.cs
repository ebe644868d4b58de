/*
 * Hosts a Jira sub-task creation page in a WebView2 control, fills it from a stored email, and
 * uploads the email files the user picks once the issue exists. At startup it reads user and
 * parent-issue data from JSON files, signs in with either a session cookie or a Basic
 * Authorization header, and navigates to the create page. When the DOM loads, injected scripts
 * restyle the page, fill the summary and description, and can add checkbox lists of email files;
 * clicking those checkboxes posts messages back to the form. The message handler and the
 * navigation handler rebuild lists of the checked files. When navigation reaches a browse URL,
 * those lists are merged and uploaded, and the form closes. One shared timer drives both the
 * scroll-to-top and the hiding of the white loading panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using System.Text;
using System.Web;
using System.Drawing;
using EdgeDialog.Helpers;
using Jira.Utils;
using Jira.DialogModel.Dto;
using EdgeDialog.Framework;
using System.Security.Cryptography;
using EdgeDialog;
using Microsoft.Web.WebView2;
using Microsoft.Web.WebView2.Core;
using System.Threading.Tasks;

namespace EdgeDialog.Forms
{
    public partial class CreateSubTaskIssueView2 : System.Windows.Forms.Form
    {
        private string _jiraInstanceUrl = string.Empty;
        /// <summary>
        /// Combined upload list that FillEmailAttachmentList builds from the three lists below. The
        /// "createClick" message replaces it with an empty list.
        /// </summary>
        private List<string> _emailAttachmentsToUpload = new List<string>();
        /// <summary>
        /// Controls whether the three checkbox lists are drawn, and whether the page's root element
        /// keeps overflow hidden. Nothing in this class assigns it.
        /// </summary>
        private bool _showAttachments = false;
        /// <summary>
        /// Full paths of inline image files whose checkboxes were checked when UploadInlineImages
        /// last ran.
        /// </summary>
        private List<string> _inlineImages = new List<string>();
        /// <summary>
        /// Full paths of saved email files whose checkboxes were checked when
        /// UploadEmailsAsAttachments last ran.
        /// </summary>
        private List<string> _emailAsAttachment = new List<string>();
        /// <summary>
        /// Full paths of email attachment files whose checkboxes were checked when
        /// UploadEmailAttachments last ran.
        /// </summary>
        private List<string> _emails = new List<string>();    

        //Add Timer
        System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
        /// <summary>
        /// The designer controls must exist before InitializeAsync runs, because it uses webView1.
        /// InitializeAsync is async void and is not awaited, so the constructor returns before the
        /// browser is ready.
        /// </summary>
        public  CreateSubTaskIssueView2()
        {
            InitializeComponent();
            InitializeAsync();
        }
        /// <summary>
        /// Sets up the WebView2 runtime, then loads the page and wires the page events. Any failure
        /// here is not caught in this method.
        /// </summary>
        async void InitializeAsync()
        {
            string appFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
            // Browser profile data such as cookies is kept in this folder under the local
            // application data folder, so it persists between openings of the form.
            string userDataFolder = Path.Combine(appFolder, "OTJJiraForOutlook");

            // Passing null as the browser folder lets WebView2 use the installed Evergreen
            // runtime. Only the user data folder is customized.
            var env = await CoreWebView2Environment.CreateAsync(null, userDataFolder);
            await webView1.EnsureCoreWebView2Async(env);
            // This runs only after EnsureCoreWebView2Async has completed, so CoreWebView2 is not
            // null when the load code uses CookieManager and Navigate.
            CreateSubTaskIssue_Load();

            // Navigate in the load step only starts the navigation. These handlers are attached on
            // the same UI-thread continuation, before that navigation can raise its events.
            webView1.CoreWebView2.DOMContentLoaded += webView1_DOMContentLoaded;
            webView1.CoreWebView2.WebMessageReceived += webView1_WebMessageReceived;
        }

        /// <summary>
        /// Reads the stored user and issue data, then opens the sub-task page for that parent issue
        /// using either the saved session cookie or basic credentials. A read failure is logged
        /// and shown, and the form closes.
        /// </summary>
        private void CreateSubTaskIssue_Load( )
        {
            // Shows the white cover panel with the loading picture while the Jira page loads. The
            // timer handlers or the navigation handler hide it later.
            CenterizedPicBx();
            panel1.Visible = true;

            // These stay empty when a folder or file is missing. An empty cookie value sends the
            // code down the Basic authentication branch.
            string jiraUser = string.Empty;
            string jiraPass = string.Empty;
            string parentIssueId = string.Empty;

            string cookiesValue = string.Empty;
            try
            {
                // The user settings are two-level. user.json names a file (userPath), and
                // ReadTextNode pulls each value out of that file by key.
                if (EdgeHelpers.IsDirectoryExist(Constants.UserPath))
                {
                    string filePath = Constants.UserPath + "\\user.json";
                    string jsondata = System.IO.File.ReadAllText(filePath);
                    UserData userData = Newtonsoft.Json.JsonConvert.DeserializeObject<UserData>(jsondata);

                    if (userData != null)
                    {
                        _jiraInstanceUrl = EdgeHelpers.ReadTextNode(userData.userPath, "Url", false);
                        jiraUser = EdgeHelpers.ReadTextNode(userData.userPath, "userkey", false);
                        jiraPass = EdgeHelpers.ReadTextNode(userData.userPath, "userpass", false);
                        cookiesValue = EdgeHelpers.ReadTextNode(userData.userPath, "cookies", false);
                    }

                }

                // The parent issue id comes from issue.json. If it is absent, the URL ends with an
                // empty parentIssueId value.
                if (EdgeHelpers.IsDirectoryExist(Constants.IssuePath))
                {
                    string issueJson = System.IO.File.ReadAllText(Constants.IssuePath + "\\issue.json");
                    IssueData issueData = Newtonsoft.Json.JsonConvert.DeserializeObject<IssueData>(issueJson);

                    if (issueData != null)
                        parentIssueId = issueData.issueId;
                }
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create SubTask  --> CreateSubTaskIssue_Load : error:" + ex);
                MessageBox.Show("The stored user or issue data could not be read. Try again", "Create SubTask");
                // The form closes and the method returns, so no navigation is attempted when the
                // stored data cannot be read.
                Close();
                return;
            }

            try
            {

                // A non-empty stored cookie means a saved session is used. In that case no
                // Authorization header is added.
                if (!string.IsNullOrEmpty(cookiesValue))
                {
                    // If the runtime check fails, neither branch navigates, and the page stays
                    // blank behind the loading panel.
                    if (EdgeHelpers.CheckEdgeRuntimeInstalled(Constants.UserPath))
                    {
                        // The shared setting is updated so that the post-creation alert code can
                        // read the instance URL.
                        Properties.Settings.Default.JiraInstanceURL = _jiraInstanceUrl;
                        string myRegex = "^(?:https?:)?(?:\\/\\/)?(?:[^@\\n]+@)?(?:www\\.)?([^:\\/\\n]+)";
                        System.Text.RegularExpressions.Match result = EdgeHelpers.ReturnMatchedRegex(myRegex, _jiraInstanceUrl);
                        // This falls back to the whole URL as the cookie domain when the pattern
                        // does not match or captures no group.
                        string domain = _jiraInstanceUrl;
                        if (result != null)
                        {
                            if (result.Groups.Count > 1)
                            {
                                domain = result.Groups[1].ToString();
                            }
                        }
                        EdgeLogger.WriteLog(Helpers.ELogLevel.INFO, "Create SubTask  --> CreateSubTaskIssue_Load :  Domain = " + domain);
                        // The stored cookie string is split into a name at index 0 and a value at
                        // index 1. A single cookie is then created for the host, with path "/".
                        string[] dataSplit = EdgeHelpers.ReturnJsessionId(cookiesValue);

                        if (dataSplit.Length > 0)
                        {
                            // The cookie is added before Navigate, so the first request for the
                            // create page already carries the session.
                            CoreWebView2Cookie cookie = webView1.CoreWebView2.CookieManager.CreateCookie(dataSplit[0], dataSplit[1], domain, "/");
                            webView1.CoreWebView2.CookieManager.AddOrUpdateCookie(cookie);

                            string connectionUrl = string.Format(_jiraInstanceUrl + "secure/CreateSubTaskIssue.jspa?parentIssueId=" + parentIssueId);
                            webView1.CoreWebView2.Navigate(connectionUrl);
                        }
                        else
                        {
                            // An empty split result means no session id was found. The user is
                            // told to log in again, and the form closes without navigating.
                            string message = "Cookie session does not exist. Try to login again";
                            string title = "Create SubTask";
                            MessageBox.Show(message, title);
                            Close();
                        }
                    }
                }
                else
                {
                    // Basic authentication is built from the stored user key and password.
                    Properties.Settings.Default.JiraInstanceURL = _jiraInstanceUrl;
                    // Encodes "user:pass" as Base64. For example, user "a" and password "b" give
                    // "a:b", which encodes to "YTpi", so the header becomes "Basic YTpi".
                    string encodedBasicAuth = Convert.ToBase64String(Encoding.Default.GetBytes(jiraUser + ":" + jiraPass));
                    string authHeader = "Basic " + encodedBasicAuth;
                    //Change Web settings
                    Properties.Settings.Default.JiraAuthorizationBasic = authHeader;
                    string connectionUrl = string.Format(_jiraInstanceUrl + "secure/CreateSubTaskIssue.jspa?parentIssueId=" + parentIssueId);
                    // All covers every resource type. The filter is the exact create URL, so the
                    // Authorization header is added only to requests for that URL.
                    webView1.CoreWebView2.AddWebResourceRequestedFilter(connectionUrl, CoreWebView2WebResourceContext.All);

                    // The handler fires only for requests that match the filter above. It
                    // overwrites any Authorization header already on that request.
                    webView1.CoreWebView2.WebResourceRequested += (object sender, CoreWebView2WebResourceRequestedEventArgs args) =>
                    {
                        args.Request.Headers.SetHeader("Authorization", authHeader);
                    };
                    webView1.CoreWebView2.Navigate(connectionUrl);
                }
            }
            catch(Exception ex)
            {
                // Failures during sign-in or navigation are only logged. The form stays open with
                // the loading panel showing.
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create SubTask  --> CreateSubTaskIssue_Load : error:" + ex);
            }
            EdgeLogger.WriteLog(Helpers.ELogLevel.INFO, " End of Create SubTask Load ");
        }

        /// <summary>
        /// Moves the loading picture so that its top-left corner sits at the middle of the panel's
        /// parent client area. With the designer size 716×181, that point is (358, 90). Any
        /// exception is ignored.
        /// </summary>
        private void CenterizedPicBx()
        {
            try
            {
                this.picBxLoading.Location = new System.Drawing.Point(this.panel1.Parent.ClientSize.Width / 2, this.panel1.Parent.ClientSize.Height / 2);
                this.picBxLoading.Refresh();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on each DOM load of the hosted page. It fills the Jira form from the stored email
        /// parts, then starts the timer that scrolls to the top and removes the cover panel.
        /// </summary>
        private void webView1_DOMContentLoaded(object sender, Microsoft.Web.WebView2.Core.CoreWebView2DOMContentLoadedEventArgs e)
        {

            CenterizedPicBx();
            // The panel is shown again, so that the DOM changes made below are hidden until
            // timer_HideLoader runs.
            panel1.Visible = true;

            string emailSubject = string.Empty;
            string emailBody = string.Empty;
            try
            {
                // emailParts.json holds the subject, header, body, timestamp and calendar flag of
                // the email being turned into a sub-task. If reading it fails, the form is still
                // filled, with empty strings.
                string jsondata = System.IO.File.ReadAllText(Constants.EmailPath + "\\emailParts.json");
                EmailParts emailParts = Newtonsoft.Json.JsonConvert.DeserializeObject<EmailParts>(jsondata);

                if (emailParts != null)
                {
                    emailSubject = emailParts.subject;
                    bool isCalendar = emailParts.isCalendar;

                    // Calendar items get a " Subject: …" line plus a newline in place of the email
                    // header. For example, subject "Sync" gives " Subject: Sync" followed by the
                    // body and then the timestamp.
                    if (isCalendar == true)
                    {
                        emailBody = " Subject: " + emailSubject + Environment.NewLine;
                        emailBody += emailParts.body;
                        emailBody += emailParts.timeStamp;
                    }
                    else
                    {
                        emailBody = emailParts.header;
                        emailBody += emailParts.body;
                        emailBody += emailParts.timeStamp;
                    }


                }
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create SubTask  --> CreateSubTaskIssue_Load : error:" + ex);
            }

            try
            {
                // The three lists are inserted one after another, each directly after the
                // issue-type field group. Each later list is placed above the earlier ones, so the
                // final order on the page is email-as-attachment, inline images, then email
                // attachments.
                if (_showAttachments)
                {
                    DrawEmailAttachments();
                    DrawImagesInline();
                    DrawEmailAsAttachments();
                }

                DisplayIssueContent(emailBody, emailSubject);
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create SubTask  --> CreateSubTaskIssue_Load : error:" + ex);
            }

            // timer is shared. HideLoader runs right after ScrollUp, so the interval ends up at 2000
            // ms and both tick handlers fire on the same tick.
            ScrollUp();
            HideLoader();
        }

        /// <summary>
        /// Receives the plain-string messages posted by the injected click handlers. Each known
        /// message clears the matching list of checked files and collects it again from the page;
        /// any other message is ignored.
        /// </summary>
        private async void webView1_WebMessageReceived(object sender,
            CoreWebView2WebMessageReceivedEventArgs args)
        {
            string message = args.TryGetWebMessageAsString();
            try
            {
                switch (message)
                {
                    case "createClick":
                        // Starting with an empty combined list means a later
                        // FillEmailAttachmentList does not keep entries from an earlier attempt.
                        _emailAttachmentsToUpload = new List<string>();
                        break;
                    case "emailAttachments":
                        _emails = new List<string>();
                        // UploadEmailAttachments is async void and returns at its first await. The
                        // list fills later on the UI thread, not before this case ends.
                        UploadEmailAttachments();
                        break;
                    case "inlineAttachments":
                        _inlineImages = new List<string>();
                        UploadInlineImages();
                        break;
                    case "emailAsAttachment":
                        _emailAsAttachment = new List<string>();
                        UploadEmailsAsAttachments();
                        break;
                }
            }
            catch (Exception ex)
            {
                // The prefix in this log message differs from this form's other log entries.
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create Issue  --> ScriptNotify : error:" + ex);
            }
        }

        /// <summary>
        /// mofify jira UI to remove extra icons
        /// </summary>
        /// <param name="emailBody"></param>
        /// <param name="emailSubject"></param>
        private void DisplayIssueContent(string emailBody, string emailSubject)
        {
            //remove header,footer,breadcrumbsPanels
            if (_showAttachments)
                webView1.ExecuteScriptAsync("document.getElementById(\"jira\").style = \"min-width:100%;height:100%;\";");
            else
                webView1.ExecuteScriptAsync("document.getElementById(\"jira\").style = \"min-width:100%;height:100%;overflow:hidden;\";");

            // These scripts are started without awaiting their results. Each call targets an
            // element id on the Jira create page; a missing element makes only that script fail
            // inside the page.
            webView1.ExecuteScriptAsync("document.getElementById(\"header\").style = \"display:none\";");
            webView1.ExecuteScriptAsync("document.getElementById(\"footer\").style = \"display:none\";");
            webView1.ExecuteScriptAsync("document.getElementById(\"issue-create-cancel\").style = \"display:none\";");

            //implement summery and description by id
            webView1.ExecuteScriptAsync("document.getElementById(\"summary\").value = \"" + HttpUtility.JavaScriptStringEncode(emailSubject) + "\";");
            // JavaScriptStringEncode escapes quotes and newlines so that the email text fits
            // inside a double-quoted JavaScript literal. The description is filled 3000 ms after
            // the jQuery ready event, so the value is written only once that delay has passed.
            webView1.ExecuteScriptAsync("function loadDescription() { $(\"#description\").val(\"" + HttpUtility.JavaScriptStringEncode(emailBody) + "\");}$(document).ready(function(){setTimeout(loadDescription, 3000);})");

            webView1.ExecuteScriptAsync("document.getElementsByTagName(\"html\")[0].style = \"height:100%\";");
            //hide span inside header for centerizing form
            webView1.ExecuteScriptAsync("var auiPageHeader = document.getElementsByClassName(\"aui-page-header\");for (var i = 0; i < auiPageHeader.length; i++){ auiPageHeader[i].style = \"display:none;\"}");

            // The header text is replaced with blanks rather than removed. The header block itself
            // was hidden by the previous script.
            webView1.ExecuteScriptAsync("var slides = document.getElementsByClassName(\"aui-page-header-main\");for (var i = 0; i < slides.length; i++){ slides[i].innerText = \"  \"}");
            webView1.ExecuteScriptAsync("document.getElementById(\"page\").style = \"background-color: white;height:100%\";");
            webView1.ExecuteScriptAsync("var slides = document.getElementsByClassName(\"aui-page-panel\");for (var i = 0; i < slides.length; i++){ slides[i].style = \"width:100%;border:none;\";}");

            //implement create and cancel button

            webView1.ExecuteScriptAsync("document.getElementById(\"subtask-create-details-submit\").style = \"background-color: #3b7fc4;color:white;font-weight: 600;border: none;\";");
            // Pins the container of the submit button to the bottom of the window as a fixed bar,
            // so the button stays visible while the form scrolls.
            webView1.ExecuteScriptAsync("document.getElementById(\"subtask-create-details-submit\").parentElement.parentElement.style = \"position: fixed;height: 42px;bottom: 0;width: 99.9%;z-index: 9999;background-color: #f5f5f5;border: none;border: 1px solid #ccc;margin-left:-3px;left:0;border-radius: 3.01px;margin:0;padding-top: 5px;\";");
            webView1.ExecuteScriptAsync("document.getElementById(\"subtask-create-details-submit\").parentElement.style = \"float:right;margin-right:22px;\";");

            // Clicking the first-step create button posts "createClick", which resets the combined
            // upload list. The listener code checks addEventListener and falls back to
            // attachEvent.
            webView1.ExecuteScriptAsync("var createButton =document.getElementById(\"subtask-create-start-submit\");if (createButton.addEventListener) {createButton.addEventListener(\"click\", createClickFunction, false);} else {createButton.attachEvent('onclick', createClickFunction);}  function createClickFunction(){ window.chrome.webview.postMessage('createClick');}");

            // The details submit button posts "createSubClick".
            webView1.ExecuteScriptAsync("var createSubTask =document.getElementById(\"subtask-create-details-submit\");if (createSubTask.addEventListener) {createSubTask.addEventListener(\"click\", createSubTaskClickFunction, false);} else {createSubTask.attachEvent('onclick', createSubTaskClickFunction);}  function createSubTaskClickFunction(){ window.chrome.webview.postMessage('createSubClick');}");
        }

        /// <summary>
        /// Adds a checked checkbox for each saved email file under EmailPath\emails. Each checkbox
        /// id is the file name, and UploadEmailsAsAttachments later looks the box up by that id.
        /// </summary>
        private void DrawEmailAsAttachments()
        {
            string emailsAsMsg = Constants.EmailPath + "\\emails";
            if (EdgeHelpers.IsDirectoryExist(emailsAsMsg))
            {
                // Only the file name goes into the page. The full path is recovered later by
                // iterating the same folder again.
                string[] files = Directory.GetFiles(emailsAsMsg);
                if (files.Length > 0)
                {
                    string html = string.Empty;
                    string emailAsAttachHtml = "<label>Emails as Attachments</label><div style=\"padding:2px;width:500px;max-height:100px;overflow: auto;border: 1px solid #ccc;border-radius: 3.01px;\" >";
                    for (int i = 0; i < files.Length; i++)
                    {

                        string fileName = Path.GetFileName(files[i]);
                        html += "<div class=\"checkbox\" style=\"display:flex;\"><input checked=\"\" class=\"checkbox\" onClick=\"ClickEmaiAsAttach()\" type=\"checkbox\" name=\"" + fileName + "\" id=\"" + fileName + "\"><label for=\"" + fileName + "\">" + fileName + "  </label><a class=\"lnkAddlinks\" name=\"" + fileName + "\" title=\"Insert as link\"><span style=\"color:black;cursor:pointer;display:none;\" class=\"aui-icon aui-icon-small aui-iconfont-link\">Attachment</span></a></div>";
                    }
                    emailAsAttachHtml += html;

                    // Defines the click callback, then inserts a new field group after the parent
                    // of the issue-type field. The HTML is encoded again for use as a JavaScript
                    // string literal.
                    webView1.ExecuteScriptAsync("function ClickEmaiAsAttach(){ window.chrome.webview.postMessage(\"emailAsAttachment\"); return true;}var firstFieldGroup = document.getElementById(\"subtask-create-details-issue-type\");var includeEmailAttachmentCheckbox = document.createElement(\"div\");includeEmailAttachmentCheckbox.setAttribute(\"class\",\"field-group\");includeEmailAttachmentCheckbox.innerHTML = \"" + HttpUtility.JavaScriptStringEncode(emailAsAttachHtml) + "\";firstFieldGroup.parentNode.parentNode.insertBefore(includeEmailAttachmentCheckbox, firstFieldGroup.parentNode.nextSibling); ");
                }
            }
        }

        /// <summary>
        /// Same pattern as DrawEmailAsAttachments, applied to the inline image folder. Its clicks
        /// post "inlineAttachments".
        /// </summary>
        private void DrawImagesInline()
        {
            if (EdgeHelpers.IsDirectoryExist(Constants.EmailInlineImagesPath))
            {
                string[] files = Directory.GetFiles(Constants.EmailInlineImagesPath);
                if (files.Length > 0)
                {
                    string inline = string.Empty;
                    string emailInlineHtml = "<label>Email Inline Images</label><div style=\"padding:2px;width:500px;max-height:100px;overflow: auto;border: 1px solid #ccc;border-radius: 3.01px;\" >";
                    for (int i = 0; i < files.Length; i++)
                    {

                        string fileName = Path.GetFileName(files[i]);
                        inline += "<div class=\"checkbox\" style=\"display:flex;\"> <input checked=\"\" class=\"checkbox\" type=\"checkbox\" onClick=\"ClickInlineAttachments()\" name=\"" + fileName + "\" id=\"" + fileName + "\"><label for=\"" + fileName + "\">" + fileName + "  </label><a class=\"lnkAddlinks\" name=\"" + fileName + "\" title=\"Insert as link\"><span style=\"color:black;cursor:pointer;display:none;\" class=\"aui-icon aui-icon-small aui-iconfont-link\">Attachment</span></a></div>";
                    }
                    emailInlineHtml = emailInlineHtml + inline + "</div>";

                    webView1.ExecuteScriptAsync("function ClickInlineAttachments(){ window.chrome.webview.postMessage(\"inlineAttachments\"); return true;}var firstFieldGroup = document.getElementById(\"subtask-create-details-issue-type\");var includeEmailAttachmentCheckbox = document.createElement(\"div\");includeEmailAttachmentCheckbox.setAttribute(\"class\",\"field-group\");includeEmailAttachmentCheckbox.innerHTML = \"" + HttpUtility.JavaScriptStringEncode(emailInlineHtml) + "\";firstFieldGroup.parentNode.parentNode.insertBefore(includeEmailAttachmentCheckbox, firstFieldGroup.parentNode.nextSibling); ");
                }

            }
        }

        /// <summary>
        /// Same pattern as DrawEmailAsAttachments, applied to the email attachment folder. Its
        /// clicks post "emailAttachments".
        /// </summary>
        private void DrawEmailAttachments()
        {
            if (EdgeHelpers.IsDirectoryExist(Constants.EmailAttachmentPath))
            {
                string[] files = Directory.GetFiles(Constants.EmailAttachmentPath);
                if (files.Length > 0)
                {
                    string html = string.Empty;
                    string emailAttachmentsHtml = "<label>Email Attachments</label><div style=\"padding:2px;width:500px;max-height:100px;overflow: auto;border: 1px solid #ccc;border-radius: 3.01px;\" >";
                    for (int i = 0; i < files.Length; i++)
                    {

                        string fileName = Path.GetFileName(files[i]);
                        html = html + "<div class=\"checkbox\" style=\"display:flex;\"> <input value=\"false\" checked=\"\" onClick=\"ClickEmailAttachments()\" class=\"checkbox\" type=\"checkbox\" name=\"" + fileName + "\" id=\"" + fileName + "\"><label for=\"" + fileName + "\">" + fileName + "  </label><a class=\"lnkAddlinks\" name=\"" + fileName + "\" title=\"Insert as link\"><span style=\"color:black;cursor:pointer;display:none;\" class=\"aui-icon aui-icon-small aui-iconfont-link\">Attachment</span></a></div>";
                    }
                    emailAttachmentsHtml = emailAttachmentsHtml + html + "</div>";

                    webView1.ExecuteScriptAsync("function ClickEmailAttachments(){ window.chrome.webview.postMessage(\"emailAttachments\"); return true;}var firstFieldGroup = document.getElementById(\"subtask-create-details-issue-type\");var includeEmailAttachmentCheckbox = document.createElement(\"div\");includeEmailAttachmentCheckbox.setAttribute(\"class\",\"field-group\");includeEmailAttachmentCheckbox.innerHTML = \"" + HttpUtility.JavaScriptStringEncode(emailAttachmentsHtml) + "\";firstFieldGroup.parentNode.parentNode.insertBefore(includeEmailAttachmentCheckbox, firstFieldGroup.parentNode.nextSibling); ");
                }
            }
        }

        /// <summary>
        /// Reads the checkbox state for each inline image file and adds the paths of checked files
        /// to _inlineImages. It does not clear the list itself; the message handler does that
        /// before calling it.
        /// </summary>
        public async void UploadInlineImages()
        {
            if (EdgeHelpers.IsDirectoryExist(Constants.EmailInlineImagesPath))
            {
                string[] files = Directory.GetFiles(Constants.EmailInlineImagesPath);
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        var attachName = Path.GetFileName(file);
                        // ExecuteScriptAsync returns the result as JSON. A checked box yields the
                        // quoted text "true" with its quotes, which the Contains test below
                        // matches.
                        var checkBoxValue = await webView1.ExecuteScriptAsync("document.getElementById('" + HttpUtility.JavaScriptStringEncode(attachName) + "').checked.toString();");
                        if (checkBoxValue.Contains("true"))
                        {
                            _inlineImages.Add(file);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Works like UploadInlineImages, but collects checked email attachment files into _emails.
        /// </summary>
        public async void UploadEmailAttachments()
        {
            if (EdgeHelpers.IsDirectoryExist(Constants.EmailAttachmentPath))
            {
                string[] files = Directory.GetFiles(Constants.EmailAttachmentPath);
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        var attachName = Path.GetFileName(file);
                        var checkBoxValue = await webView1.ExecuteScriptAsync("document.getElementById('" + HttpUtility.JavaScriptStringEncode(attachName) + "').checked.toString();");
                        if (checkBoxValue.Contains("true"))
                        {
                            _emails.Add(file);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Creates a Form_Alert and calls ShowAlert with the message, the issue key and the alert
        /// type. Nothing in this class calls it.
        /// </summary>
        public void Alert(string msg, string issueKey, Form_Alert.EnmType type)
        {
            Form_Alert frm = new Form_Alert();
            frm.ShowAlert(msg, issueKey, type);
        }

        /// <summary>
        /// Works like UploadInlineImages, but collects checked saved email files into
        /// _emailAsAttachment.
        /// </summary>
        public async void UploadEmailsAsAttachments()
        {
            string emailsAsMsg = Constants.EmailPath + "\\emails";
            if (EdgeHelpers.IsDirectoryExist(emailsAsMsg))
            {
                string[] files = Directory.GetFiles(emailsAsMsg);
                if (files.Length > 0)
                {
                    foreach (string file in files)
                    {
                        var attachName = Path.GetFileName(file);
                        var checkBoxValue = await webView1.ExecuteScriptAsync("document.getElementById('" + HttpUtility.JavaScriptStringEncode(attachName) + "').checked.toString();");
                        if (checkBoxValue.Contains("true"))
                        {
                            _emailAsAttachment.Add(file);
                        }
                    }

                }
            }
        }

        /// <summary>
        /// Appends the three selection lists in a fixed order: emails as attachments, inline
        /// images, then email attachments. Duplicate paths are not removed, and entries already in
        /// the combined list are kept.
        /// </summary>
        private void FillEmailAttachmentList()
        {
            foreach (string email in _emailAsAttachment)
            {
                _emailAttachmentsToUpload.Add(email);
            }
            foreach (string inlineImage in _inlineImages)
            {
                _emailAttachmentsToUpload.Add(inlineImage);
            }
            foreach (string email in _emails)
            {
                _emailAttachmentsToUpload.Add(email);
            }
        }

        /// <summary>
        /// Reacts to each completed navigation. It resizes the form for the details step, uploads
        /// files and closes the form once a browse URL shows the issue was created, and re-reads
        /// the checkbox state on blank or issue-type URLs.
        /// </summary>
        private async void webView1_NavigationCompletedAsync(object sender, Microsoft.Web.WebView2.Core.CoreWebView2NavigationCompletedEventArgs e)
        {
            try
            {
                string urlNavigated = webView1.Source.AbsoluteUri;
                // URLs containing "about:blank" or "issuetype" go to the else branch. Every other
                // URL is checked for the details step and for the created-issue page.
                if (!urlNavigated.Contains("about:blank") && !urlNavigated.Contains("issuetype"))
                {
                    if (urlNavigated.Contains("CreateSubTaskIssue.jspa") && !urlNavigated.Contains("parentIssueId"))
                    {
                        // The CreateSubTaskIssue.jspa URL without parentIssueId is treated as the
                        // details step. The form is enlarged to 790×516 and centered on the
                        // primary screen's working area; a 1920×1040 area puts it at (565, 262).
                        this.Size = new System.Drawing.Size(790, 516);
                        this.Location = new Point((Screen.PrimaryScreen.WorkingArea.Width - this.Width) / 2, (Screen.PrimaryScreen.WorkingArea.Height - this.Height) / 2);
                    }
                    if (urlNavigated.Contains("browse/"))
                    {
                        // The issue key is the last path segment, so ".../browse/ABC-12" gives
                        // "ABC-12".
                        string issueKey = urlNavigated.Split('/').Last();

                        FillEmailAttachmentList();
                        string[] filesToUpload = _emailAttachmentsToUpload.ToArray();

                        //wrapping attachment task into task branch
                        await TaskUploadAttachment(issueKey, filesToUpload);

                        // The alert data is saved before the form closes, and the alert dialog is
                        // opened after it, so the alert can show the new issue key.
                        EdgeHelpers.saveAlertData("create", issueKey, Properties.Settings.Default.JiraInstanceURL, null);
                        this.Close();
                        EdgeHelpers.openAlertDialog();
                    }
                }
                else
                {
                    // These three calls are async void and are not awaited. They append to the
                    // selection lists without clearing them first.
                    UploadEmailAttachments();
                    UploadInlineImages();
                    UploadEmailsAsAttachments();
                    panel1.Visible = false;
                }
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create SubTask  --> NavigationCompletedAsync : error:" + ex);
            }
            // This runs after every navigation, even after an error, so the cover panel is
            // scheduled to hide in every case.
            HideLoader();
        }

        /// <summary>
        /// Runs the attachment upload on a thread-pool thread, so the UI thread stays free while
        /// files are sent. It posts to the instance URL, then the JiraAPI2 setting path, then
        /// "issue/{key}/attachments".
        /// </summary>
        public async Task TaskUploadAttachment(string issueKey, string[] filesToUpload)
        {
            await Task.Run(() => AttachmentClass.UploadAttachments(_jiraInstanceUrl + Properties.Settings.Default.JiraAPI2 + "issue/" + issueKey + "/attachments", filesToUpload));
        }

        /// <summary>
        /// Schedules a single scroll to the top of the page on the shared timer.
        /// </summary>
        public void ScrollUp()
        {
            //Add Interval and Tick
            timer.Interval = 1000;
            // Removing the handler before adding it keeps exactly one timer_Tick subscription when
            // ScrollUp runs more than once.
            timer.Tick -= new EventHandler(timer_Tick);
            timer.Tick += new EventHandler(timer_Tick);
            timer.Start();
        }

        /// <summary>
        /// Schedules the cover panel to hide on the shared timer. The remove-then-add pair keeps a
        /// single timer_HideLoader subscription, as in ScrollUp.
        /// </summary>
        public void HideLoader()
        {
            timer.Interval = 2000;
            timer.Tick -= new EventHandler(timer_HideLoader);
            timer.Tick += new EventHandler(timer_HideLoader);
            timer.Start();
        }

        /// <summary>
        /// Hides the cover panel and stops the shared timer. Stopping it also prevents any later
        /// tick of timer_Tick until the timer is started again.
        /// </summary>
        private void timer_HideLoader(object sender, EventArgs e)
        {
            try
            {
                this.panel1.Visible = false;
                timer.Stop();
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create SubTask  --> timer_HideLoader : error:" + ex);
                timer.Stop();
            }
        }

        /// <summary>
        /// Scrolls the page to the top with jQuery. Because the handler awaits the script, the
        /// timer is stopped only after the script returns.
        /// </summary>
        private async void timer_Tick(object sender, EventArgs e)
        {
            try
            {
                await webView1.ExecuteScriptAsync("$(window).scrollTop(0);");
                timer.Stop();
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(Helpers.ELogLevel.ERROR, "Create SubTask  --> NavigationCompletedAsync : error:" + ex);
                timer.Stop();
            }
        }
    }
}
