/*
 * Builds a fixed, centred about box in code, with one label and a Close button that serves as both
 * accept and cancel button, so Enter and Esc also close it.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Jira
{
    /// <summary>The add-in's caption, its version and Outlook's.</summary>
    public class About : Form
    {
        public About()
        {
            Text = "About Outlook To JIRA";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = MinimizeBox = false;
            StartPosition = FormStartPosition.CenterScreen;
            ClientSize = new Size(280, 120);
            // Prefers the version ThisAddIn recorded and falls back to the running Outlook
            // application's own version string.
            string outlook = string.IsNullOrEmpty(ThisAddIn.OutlookVersion) ? Globals.ThisAddIn.Application.Version : ThisAddIn.OutlookVersion;
            Controls.Add(new Label
            {
                Text = "Outlook To JIRA" + Environment.NewLine + "Version " + ThisAddIn.version + Environment.NewLine + "Outlook " + outlook,
                Location = new Point(12, 12),
                AutoSize = true
            });
            Button btnClose = new Button { Name = "btnClose", Text = "Close", Location = new Point(190, 85) };
            btnClose.Click += (sender, e) => Close();
            Controls.Add(btnClose);
            AcceptButton = CancelButton = btnClose;
        }
    }
}
