using System;
using System.IO;

namespace EdgeDialog.Framework
{
    /// <summary>Folders the add-in fills for the dialog, beside the dialog's browser profile.</summary>
    public static class Constants
    {
        /// <summary>
        /// Every folder sits under LocalApplicationData\OTJJiraForOutlook, and EdgeLogger writes
        /// its log file there too.
        /// </summary>
        internal static readonly string Folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "OTJJiraForOutlook");
        public static readonly string UserPath = Path.Combine(Folder, "User");
        public static readonly string IssuePath = Path.Combine(Folder, "Issue");
        public static readonly string EmailPath = Path.Combine(Folder, "Email");
        /// <summary>
        /// Attachments whose file name the HTML body cites as "cid:" go here; all others go to
        /// EmailAttachmentPath.
        /// </summary>
        public static readonly string EmailInlineImagesPath = Path.Combine(Folder, "EmailInlineImages");
        public static readonly string EmailAttachmentPath = Path.Combine(Folder, "EmailAttachments");
    }
}
