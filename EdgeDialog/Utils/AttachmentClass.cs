/*
 * Sends files to a Jira attachments URL as one multipart POST, authenticating with the Basic
 * header held in the dialog settings. Each file is read fully into memory and added as a part
 * named file under its own file name. Non-success replies and exceptions are logged and become
 * false.
 */
using System;
using System.IO;
using System.Net.Http;
using EdgeDialog.Helpers;

namespace Jira.Utils
{
    public static class AttachmentClass
    {
        /// <summary>Posts the files in one multipart request to an issue's attachments resource; true when Jira took them.</summary>
        public static bool UploadAttachments(string url, string[] files)
        {
            try
            {
                using (HttpClient client = new HttpClient())
                using (MultipartFormDataContent content = new MultipartFormDataContent())
                {
                    foreach (string file in files)
                        content.Add(new ByteArrayContent(File.ReadAllBytes(file)), "file", Path.GetFileName(file));
                    // Jira refuses attachment posts that lack this header, as part of its XSRF
                    // check.
                    client.DefaultRequestHeaders.Add("X-Atlassian-Token", "no-check");
                    client.DefaultRequestHeaders.TryAddWithoutValidation("Authorization", EdgeDialog.Properties.Settings.Default.JiraAuthorizationBasic);
                    // Result blocks the calling thread until the reply arrives.
                    HttpResponseMessage response = client.PostAsync(url, content).Result;
                    if (response.IsSuccessStatusCode)
                        return true;
                    EdgeLogger.WriteLog(ELogLevel.ERROR, "AttachmentClass --> UploadAttachments : " + (int)response.StatusCode + " " + response.Content.ReadAsStringAsync().Result);
                }
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(ELogLevel.ERROR, "AttachmentClass --> UploadAttachments : error:" + ex);
            }
            return false;
        }
    }
}
