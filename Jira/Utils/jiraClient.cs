/*
 * Each public method builds one REST request. Send runs it through Call, turns an error status
 * into an exception carrying ErrorText's message, and parses a successful body as a JSON object.
 * Call attaches Basic credentials to every request, writes any body as UTF-8 JSON, and returns the
 * status and text of any HTTP answer, error statuses included. CheckLicense is the one call that
 * returns an error as text instead of throwing.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Jira.Utils
{
    /// <summary>
    /// Jira's REST resources under url (ending in "/"), with Basic authentication and JSON. A call
    /// Jira refuses throws an Exception whose Message is Jira's error text.
    /// </summary>
    public class jiraClient
    {
        /// <summary>
        /// Combined into the licence resource path as outlook-to-jira-key.
        /// </summary>
        private const string AddonKey = "outlook-to-jira";
        private readonly string user, password, url;

        public jiraClient(string user, string password, string url)
        {
            this.user = user;
            this.password = password;
            this.url = url;
        }

        /// <summary>Opens a session: "JSESSIONID=value".</summary>
        public string Login()
        {
            // A 401 for bad credentials throws from Send. The cast fails if the answer holds no
            // session object, and the result has the form of a cookie pair, such as
            // "JSESSIONID=ABC123".
            JObject session = (JObject)Send("POST", "rest/auth/1/session", new JObject { ["username"] = user, ["password"] = password })["session"];
            return session["name"] + "=" + session["value"];
        }

        public JObject GetServerInfo()
        {
            return Send("GET", "rest/api/2/serverInfo", null);
        }

        public JObject CreateIssue(string project, string issueType, string summary, string description)
        {
            // The project is given by key and the issue type by name; Jira's reply, carrying the
            // new id and key, is returned as parsed.
            return Send("POST", "rest/api/2/issue", new JObject
            {
                ["fields"] = new JObject
                {
                    ["project"] = new JObject { ["key"] = project },
                    ["issuetype"] = new JObject { ["name"] = issueType },
                    ["summary"] = summary,
                    ["description"] = description
                }
            });
        }

        public void AddComment(string key, string body)
        {
            Send("POST", "rest/api/2/issue/" + key + "/comment", new JObject { ["body"] = body });
        }

        /// <summary>The numeric id of the issue with that key.</summary>
        public string GetIssueId(string key)
        {
            // Only summary is requested; "id" is read from the top level of the reply, not from
            // fields.
            return (string)Send("GET", "rest/api/2/issue/" + key + "?fields=summary", null)["id"];
        }

        /// <summary>The add-on's licence: its body, "ERROR code body" when refused, the error's message when unreachable.</summary>
        public string CheckLicense()
        {
            try
            {
                string body = Call("GET", "rest/plugins/1.0/" + AddonKey + "-key/license", null, out int status);
                // A status of 400 or above comes back as text such as "ERROR 403 {...}" instead of
                // throwing. Failures with no HTTP answer reach the catch.
                return status >= 400 ? "ERROR " + status + " " + body : body;
            }
            catch (Exception ex)
            {
                return ex.Message;
            }
        }

        private JObject Send(string method, string resource, JObject data)
        {
            string body = Call(method, resource, data, out int status);
            // Any status below 400 is treated as success.
            if (status >= 400)
                throw new Exception(ErrorText(body, status));
            // An empty or whitespace body, as in a 204 reply, gives an empty object. A body that
            // is JSON but not an object throws here.
            return body.Trim() == string.Empty ? new JObject() : JObject.Parse(body);
        }

        /// <summary>One request; the status and body of any answer, an exception only when there is none.</summary>
        private string Call(string method, string resource, JObject data, out int status)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url + resource);
            request.Method = method;
            request.Accept = "application/json";
            // Credentials are sent on every request without waiting for a challenge; for example,
            // user "a" with password "b" gives "Basic YTpi".
            request.Headers[HttpRequestHeader.Authorization] = "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + password));
            if (data != null)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(data.ToString());
                request.ContentType = "application/json";
                // GetRequestStream starts sending the request, so ContentType must be set before
                // it.
                using (Stream stream = request.GetRequestStream())
                    stream.Write(bytes, 0, bytes.Length);
            }
            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response != null)
            {
                // A WebException that carries a response is an HTTP error status, and its response
                // is read like a success so Send can build the message. Without a response, such
                // as on a refused connection or a timeout, the exception propagates.
                response = (HttpWebResponse)ex.Response;
            }
            // The reader is disposed before the response, and disposing the response releases the
            // connection.
            using (response)
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                status = (int)response.StatusCode;
                return reader.ReadToEnd();
            }
        }

        /// <summary>Jira's errorMessages and errors joined, or the body itself when it holds neither.</summary>
        private static string ErrorText(string body, int status)
        {
            try
            {
                JObject error = JObject.Parse(body);
                // For example, {"errorMessages":["Login failed"],"errors":{"project":"valid
                // project is required"}} gives two lines: "Login failed" and "project: valid
                // project is required".
                string text = string.Join(Environment.NewLine, (error["errorMessages"] ?? new JArray()).Values<string>()
                    .Concat(((JObject)error["errors"] ?? new JObject()).Properties().Select(p => p.Name + ": " + p.Value)));
                if (text != string.Empty)
                    return text;
            }
            catch (Exception)
            {
            }
            // Used for non-JSON bodies such as an HTML error page, for JSON with both parts empty,
            // and for errors that is not an object; the result looks like "404 <html>...".
            return status + " " + body;
        }
    }
}
