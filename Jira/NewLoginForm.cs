/*
 * Builds a three-field sign-in dialog in code, prefilled from docpath, and saves the settings only
 * after jiraClient.Login returns. After a successful login, the Url, user, password, returned
 * cookies and a State of yes are written to docpath and copied into ThisAddIn's static fields, and
 * then the form closes. On an error, the message is logged and shown, and the form stays open for
 * another try.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Jira.Utils;

namespace Jira
{
    /// <summary>Signs in to Jira and keeps the Url, credentials and session cookie in docpath.</summary>
    public class NewLoginForm : Form
    {
        private readonly TextBox txtUrl, txtUser, txtPassword;
        private readonly Button btnLogin;

        public NewLoginForm()
        {
            Text = "Outlook To JIRA";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(360, 140);
            // Rows are 30 pixels apart: row 0's box sits at y 12 and row 2's at y 72, with each
            // label 3 pixels lower.
            txtUrl = AddField("txtUrl", "Jira URL", 0);
            txtUser = AddField("txtUser", "User name", 1);
            txtPassword = AddField("txtPassword", "Password", 2);
            txtPassword.UseSystemPasswordChar = true;
            btnLogin = new Button { Name = "btnLogin", Text = "Login", Location = new Point(265, 105) };
            btnLogin.Click += new EventHandler(btnLogin_Click);
            Controls.Add(btnLogin);
            AcceptButton = btnLogin;
            // A missing or unreadable docpath leaves the fields blank and is only logged.
            try
            {
                txtUrl.Text = XMLParser.ReadTextNode(ThisAddIn.docpath, "Url", false);
                txtUser.Text = XMLParser.ReadTextNode(ThisAddIn.docpath, "userkey", false);
                txtPassword.Text = XMLParser.ReadTextNode(ThisAddIn.docpath, "userpass", false);
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "NewLoginForm --> NewLoginForm : error:" + ex.Message);
            }
        }

        private TextBox AddField(string name, string caption, int row)
        {
            TextBox box = new TextBox { Name = name, Location = new Point(100, 12 + row * 30), Width = 240 };
            Controls.Add(new Label { Text = caption, Location = new Point(12, 15 + row * 30), AutoSize = true });
            Controls.Add(box);
            return box;
        }

        private void btnLogin_Click(object sender, EventArgs e)
        {
            string url = txtUrl.Text.Trim();
            // Only the URL is trimmed; the user name and password are checked and sent exactly as
            // typed.
            if (url == string.Empty || txtUser.Text == string.Empty || txtPassword.Text == string.Empty)
            {
                MessageBox.Show("Please enter the Jira URL, user name and password.", Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // E.g. a URL ending in /jira becomes .../jira/, and other code relies on that slash
            // when it appends paths such as browse/.
            if (!url.EndsWith("/"))
                url += "/";
            try
            {
                // If Login throws, none of the values below are written.
                string cookies = new jiraClient(txtUser.Text, txtPassword.Text, url).Login();
                XMLParser.ChangeXmlNode(ThisAddIn.docpath, "Url", url, false);
                XMLParser.ChangeXmlNode(ThisAddIn.docpath, "userkey", txtUser.Text, false);
                XMLParser.ChangeXmlNode(ThisAddIn.docpath, "userpass", txtPassword.Text, false);
                XMLParser.ChangeXmlNode(ThisAddIn.docpath, "cookies", cookies, false);
                XMLParser.ChangeXmlNode(ThisAddIn.docpath, "State", "yes", false);
                // The statics let the rest of this session use the new values without rereading
                // docpath.
                ThisAddIn.jiraUrl = url;
                ThisAddIn.uname = txtUser.Text;
                ThisAddIn.upass = txtPassword.Text;
                Close();
            }
            catch (Exception ex)
            {
                CLogger.WriteLog(ELogLevel.ERROR, "NewLoginForm --> btnLogin_Click : error:" + ex.Message);
                MessageBox.Show(ex.Message, Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
            }
        }
    }
}
