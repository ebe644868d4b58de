/*
 * Shows a borderless, top-most notice whose colour follows the alert type and whose link opens the
 * issue in the browser. ShowAlert fills the label and link, places the form 10 pixels inside the
 * bottom right of the primary screen's working area, shows it and starts a five-second timer. The
 * timer's first tick stops the timer and closes the form. A click on the link builds the browse
 * URL from the saved Jira URL setting, and a failure there is logged, not thrown.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using EdgeDialog.Helpers;

namespace EdgeDialog.Forms
{
    /// <summary>A small top-most notice at the screen's bottom right that closes itself after a few seconds.</summary>
    public class Form_Alert : Form
    {
        public enum EnmType
        {
            Success,
            Warning,
            Error,
            Info
        }

        /// <summary>
        /// Indexed by the EnmType value, so the order must match the enum: Success is SeaGreen and
        /// Info is RoyalBlue. A new enum member without a colour here makes ShowAlert throw.
        /// </summary>
        private static readonly Color[] _colors = { Color.SeaGreen, Color.DarkOrange, Color.Firebrick, Color.RoyalBlue };
        private readonly Label lblMsg = new Label { Location = new Point(10, 10), Size = new Size(330, 36), ForeColor = Color.White };
        private readonly LinkLabel lnkIssue = new LinkLabel { Location = new Point(10, 50), AutoSize = true, LinkColor = Color.White };
        private readonly Timer timer = new Timer { Interval = 5000 };

        public Form_Alert()
        {
            FormBorderStyle = FormBorderStyle.None;
            StartPosition = FormStartPosition.Manual;
            ShowInTaskbar = false;
            TopMost = true;
            Size = new Size(350, 80);
            Controls.Add(lblMsg);
            Controls.Add(lnkIssue);
            lnkIssue.LinkClicked += lnkIssue_LinkClicked;
            // Stopping first keeps a tick from arriving again while the form closes.
            timer.Tick += (sender, e) => { timer.Stop(); Close(); };
        }

        public void ShowAlert(string msg, string issueKey, EnmType type)
        {
            Text = type.ToString();
            BackColor = _colors[(int)type];
            lblMsg.Text = msg;
            lnkIssue.Text = issueKey;
            Rectangle area = Screen.PrimaryScreen.WorkingArea;
            // E.g. a 1920 by 1040 working area at the origin puts the 350 by 80 form at (1560,
            // 950).
            Location = new Point(area.Right - Width - 10, area.Bottom - Height - 10);
            Show();
            timer.Start();
        }

        private void lnkIssue_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
        {
            try
            {
                // The setting is used as a prefix, so it must end with a slash, e.g. base/ plus
                // browse/ plus the key.
                Process.Start(Properties.Settings.Default.JiraInstanceURL + "browse/" + lnkIssue.Text);
            }
            catch (Exception ex)
            {
                EdgeLogger.WriteLog(ELogLevel.ERROR, "Form_Alert --> lnkIssue_LinkClicked : error:" + ex);
            }
        }
    }
}
