// Stand-in for a Jira Server: a small in-memory HTTP server on 127.0.0.1 serving the resources the add-in calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JiraServer
{
    public class Issue
    {
        public string Id, Key, Project, Summary, Description, IssueType, Parent;
        public List<string> Comments = new List<string>();
        public List<KeyValuePair<string, byte[]>> Attachments = new List<KeyValuePair<string, byte[]>>();
    }

    public class Server
    {
        private readonly HttpListener _listener = new HttpListener();
        private readonly Dictionary<string, string> _users, _sessions = new Dictionary<string, string>();
        private readonly HashSet<string> _projects;

        public string Url { get; }
        public List<string> Log { get; } = new List<string>();
        public List<Issue> Issues { get; } = new List<Issue>();

        public Server(int port, IEnumerable<string> users, IEnumerable<string> projects)
        {
            if (port == 0)
            {
                TcpListener free = new TcpListener(IPAddress.Loopback, 0);
                free.Start();
                port = ((IPEndPoint)free.LocalEndpoint).Port;
                free.Stop();
            }
            Url = "http://127.0.0.1:" + port + "/";
            _users = users.Select(u => u.Split(new[] { ':' }, 2)).ToDictionary(u => u[0], u => u[1]);
            _projects = new HashSet<string>(projects);
            _listener.Prefixes.Add(Url);
        }

        public void Start()
        {
            _listener.Start();
            // Requests are served one at a time on this thread, so the in-memory state needs no locks.
            new Thread(() =>
            {
                try
                {
                    while (true)
                        Handle(_listener.GetContext());
                }
                catch (Exception) { }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _listener.Close();
        }

        private void Handle(HttpListenerContext context)
        {
            HttpListenerRequest req = context.Request;
            string path = req.Url.AbsolutePath.Substring(1), user = Authenticate(req), type = "application/json", body;
            string line = req.HttpMethod + " " + req.RawUrl + " " + (user ?? "none");
            lock (Log) Log.Add(line);
            Console.WriteLine(line);

            int status = 200;
            string Fail(int code, string message, string field = null, string error = null)
            {
                status = code;
                type = "application/json";
                return new JObject { ["errorMessages"] = new JArray(new[] { message }.Where(m => m != null)), ["errors"] = field == null ? new JObject() : new JObject { [field] = error } }.ToString(Formatting.None);
            }
            MemoryStream data = new MemoryStream();
            req.InputStream.CopyTo(data);
            Func<JObject> json = () => JObject.Parse(Encoding.UTF8.GetString(data.ToArray()));
            bool post = req.HttpMethod == "POST", get = req.HttpMethod == "GET";
            Match issuePath = Regex.Match(path, "^rest/api/2/issue/([^/]+)(/comment|/attachments)?$");
            string action = issuePath.Groups[2].Value, key = path.StartsWith("browse/") ? path.Substring(7) : issuePath.Groups[1].Value;
            Issue issue = Issues.FirstOrDefault(i => i.Key == key);
            try
            {
                // This stub refuses every add-on licence with 403, unlike Jira, which answers with
                // the licence details when the add-on is licensed.
                if (Regex.IsMatch(path, "^rest/plugins/1\\.0/.+/license$"))
                    body = Fail(403, "No valid licence for this add-on");
                else if (post && path == "rest/auth/1/session")
                {
                    JObject login = json();
                    string name = (string)login["username"], session = Guid.NewGuid().ToString("N").ToUpperInvariant();
                    if (name == null || !_users.TryGetValue(name, out string password) || password != (string)login["password"])
                        body = Fail(401, "Login failed");
                    else
                    {
                        // Sessions here never expire and cannot be ended, unlike Jira, whose login
                        // sessions time out and can be logged out.
                        _sessions[session] = name;
                        context.Response.AppendHeader("Set-Cookie", "JSESSIONID=" + session + "; Path=/");
                        body = JsonConvert.SerializeObject(new { session = new { name = "JSESSIONID", value = session } });
                    }
                }
                else if (user == null && (path.StartsWith("rest/api/") || path.StartsWith("secure/")))
                    body = Fail(401, "You are not authenticated. Authentication required to perform this operation.");
                else if (get && path == "rest/api/2/serverInfo")
                    body = JsonConvert.SerializeObject(new { baseUrl = Url.TrimEnd('/'), version = "9.12.0", deploymentType = "Server", serverTitle = "Jira" });
                else if (post && path == "rest/api/2/issue")
                {
                    JToken fields = json()["fields"];
                    string project = (string)fields.SelectToken("project.key"), parent = (string)fields.SelectToken("parent.key");
                    // Only project and parent are checked here; Jira also rejects a missing
                    // summary or an unknown issue type with 400.
                    if (!_projects.Contains(project ?? ""))
                        body = Fail(400, null, "project", "valid project is required");
                    else if (parent != null && Issues.All(i => i.Key != parent))
                        body = Fail(400, null, "parent", "Could not find issue by id or key.");
                    else
                    {
                        issue = new Issue
                        {
                            Id = (10001 + Issues.Count).ToString(),
                            Key = project + "-" + (Issues.Count(i => i.Project == project) + 1),
                            Project = project,
                            Summary = (string)fields["summary"],
                            Description = (string)fields["description"],
                            IssueType = (string)fields.SelectToken("issuetype.name"),
                            Parent = parent
                        };
                        Issues.Add(issue);
                        status = 201;
                        body = JsonConvert.SerializeObject(new { id = issue.Id, key = issue.Key, self = Url + "rest/api/2/issue/" + issue.Id });
                    }
                }
                // GET of an issue, or POST of a comment or attachments, for a key that does not exist.
                else if (issuePath.Success && issue == null && get == (action == ""))
                    body = Fail(404, "Issue Does Not Exist");
                else if (get && issuePath.Success && action == "")
                {
                    // This stub always returns these same fields whatever fields query is sent,
                    // whereas Jira limits the reply to the fields asked for.
                    JObject fields = JObject.FromObject(new
                    {
                        summary = issue.Summary,
                        description = issue.Description,
                        issuetype = new { name = issue.IssueType },
                        project = new { key = issue.Project },
                        comment = new { comments = issue.Comments.Select((c, n) => new { id = SubId(issue, n), body = c }), total = issue.Comments.Count },
                        attachment = issue.Attachments.Select((a, n) => Attachment(issue, n))
                    });
                    if (issue.Parent != null)
                        fields["parent"] = JObject.FromObject(new { key = issue.Parent });
                    body = new JObject { ["id"] = issue.Id, ["key"] = issue.Key, ["fields"] = fields }.ToString(Formatting.None);
                }
                else if (post && action == "/comment")
                {
                    issue.Comments.Add((string)json()["body"]);
                    status = 201;
                    body = JsonConvert.SerializeObject(new { id = SubId(issue, issue.Comments.Count - 1), body = issue.Comments.Last() });
                }
                else if (post && action == "/attachments" && req.Headers["X-Atlassian-Token"] != "no-check")
                {
                    status = 403;
                    type = "text/plain";
                    body = "XSRF check failed";
                }
                else if (post && action == "/attachments")
                {
                    int first = issue.Attachments.Count;
                    issue.Attachments.AddRange(Files(data.ToArray(), Regex.Match(req.ContentType ?? "", "boundary=\"?([^\";]+)").Groups[1].Value));
                    body = JsonConvert.SerializeObject(issue.Attachments.Skip(first).Select((a, n) => Attachment(issue, first + n)));
                }
                else if (get && path == "browse/" + key)
                {
                    type = "text/html";
                    status = issue == null ? 404 : 200;
                    body = issue == null ? Page("Issue Does Not Exist", "") : Page("[" + issue.Key + "] " + issue.Summary, WebUtility.HtmlEncode(issue.Summary));
                }
                else if (get && path == "secure/CreateSubTaskIssue.jspa")
                {
                    Issue parent = Issues.FirstOrDefault(i => i.Id == req.QueryString["parentIssueId"]);
                    type = "text/html";
                    status = parent == null ? 404 : 200;
                    body = parent == null ? Page("Issue Does Not Exist", "") : Page("Create Sub-Task : " + parent.Key,
                        "<form action=\"CreateSubTaskIssueDetails.jspa\" method=\"post\"><select id=\"subtask-create-details-issue-type\" name=\"issuetype\"><option>Sub-task</option></select>"
                        + "<input id=\"summary\" name=\"summary\"><textarea id=\"description\" name=\"description\"></textarea><input type=\"submit\" id=\"subtask-create-details-submit\"></form>");
                }
                else
                    body = Fail(404, "Not found");
            }
            catch (Exception ex)
            {
                body = Fail(400, ex.Message);
            }

            byte[] output = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = type + ";charset=UTF-8";
            context.Response.OutputStream.Write(output, 0, output.Length);
            context.Response.Close();
        }

        /// <summary>"basic:name" or "cookie:name" for a known user, null otherwise.</summary>
        private string Authenticate(HttpListenerRequest req)
        {
            string header = req.Headers["Authorization"] ?? "", user = null;
            try
            {
                string[] pair = Encoding.UTF8.GetString(Convert.FromBase64String(header.Substring(6))).Split(new[] { ':' }, 2);
                // Wrong Basic credentials are ignored here and fall back to the session cookie or
                // to anonymous access, whereas Jira answers such a request with 401.
                if (header.StartsWith("Basic ") && _users.TryGetValue(pair[0], out string password) && password == pair.ElementAtOrDefault(1))
                    return "basic:" + pair[0];
            }
            catch (Exception) { }
            Cookie cookie = req.Cookies["JSESSIONID"];
            return cookie != null && _sessions.TryGetValue(cookie.Value, out user) ? "cookie:" + user : null;
        }

        /// <summary>Id of the n-th comment or attachment of an issue, unique across issues.</summary>
        private static string SubId(Issue issue, int n)
        {
            return (long.Parse(issue.Id) * 1000 + n + 1).ToString();
        }

        private static object Attachment(Issue issue, int n)
        {
            return new { id = SubId(issue, n), filename = issue.Attachments[n].Key, size = issue.Attachments[n].Value.Length };
        }

        /// <summary>The parts named "file" with a file name in a multipart/form-data body.</summary>
        private static IEnumerable<KeyValuePair<string, byte[]>> Files(byte[] data, string boundary)
        {
            // Latin-1 maps every byte to one char and back, so the binary body can be split as text.
            Encoding latin1 = Encoding.GetEncoding(28591);
            return latin1.GetString(data).Split(new[] { "--" + boundary }, StringSplitOptions.None)
                .Select(part => part.Split(new[] { "\r\n\r\n" }, 2, StringSplitOptions.None))
                .Where(part => part.Length == 2 && Regex.IsMatch(part[0], "[; ]name=\"?file[\";\r]") && part[0].Contains("filename="))
                .Select(part => new KeyValuePair<string, byte[]>(
                    Encoding.UTF8.GetString(latin1.GetBytes(Regex.Match(part[0], "[; ]filename=\"?([^\";\r\n]*)").Groups[1].Value)),
                    latin1.GetBytes(part[1].Substring(0, part[1].Length - 2)))).ToList();
        }

        private static string Page(string title, string content)
        {
            return "<!DOCTYPE html><html><head><title>" + WebUtility.HtmlEncode(title) + "</title></head><body>" + content + "</body></html>";
        }
    }
}
