// Stand-in for Outlook's object model (Microsoft.Office.Interop.Outlook): an application with one
// explorer, its selection, inspectors, and mail and meeting items held in memory.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Office.Core;

namespace Microsoft.Office.Interop.Outlook
{
    public delegate void ApplicationEvents_11_ItemContextMenuDisplayEventHandler(CommandBar CommandBar, Selection Selection);
    public delegate void ExplorerEvents_10_SelectionChangeEventHandler();
    public enum OlSaveAsType { olTXT = 0, olMSG = 3 }
    public enum OlUserPropertyType { olText = 1 }

    public class Application
    {
        /// <summary>
        /// This is a fixed value, whereas Outlook reports the version actually installed.
        /// </summary>
        public string Version = "16.0.0.0";
        public Explorer Explorer = new Explorer();
        public Inspector Inspector;
        public event ApplicationEvents_11_ItemContextMenuDisplayEventHandler ItemContextMenuDisplay;
        public Explorer ActiveExplorer() => Explorer;
        public Inspector ActiveInspector() => Inspector;

        /// <summary>What a right click on the selection does: raises ItemContextMenuDisplay on a new menu.</summary>
        public CommandBar ShowContextMenu()
        {
            CommandBar menu = new CommandBar { Name = "Context Menu" };
            ItemContextMenuDisplay?.Invoke(menu, Explorer.Selection);
            return menu;
        }
    }

    public class Explorer
    {
        public CommandBars CommandBars = new CommandBars();
        public Selection Selection = new Selection();
        public event ExplorerEvents_10_SelectionChangeEventHandler SelectionChange;

        public void Select(params object[] items)
        {
            Selection = new Selection(items);
            SelectionChange?.Invoke();
        }
    }

    public class Inspector
    {
        public object CurrentItem;
    }

    /// <summary>The selected items; 1-based, as in Outlook.</summary>
    public class Selection : IEnumerable
    {
        readonly List<object> items;
        public Selection(params object[] items) { this.items = items.ToList(); }
        public int Count => items.Count;
        public object this[object index] => items[(int)index - 1];
        public IEnumerator GetEnumerator() => items.GetEnumerator();
    }

    /// <summary>The fields a mail or meeting item has. Save() hands the item to the host's Saved handler.</summary>
    public abstract class OutlookItem
    {
        public string Subject = string.Empty, Body = string.Empty, HTMLBody = string.Empty, SenderName = string.Empty,
            SenderEmailAddress = string.Empty, To = string.Empty, CC = string.Empty;
        public DateTime ReceivedTime;
        public Attachments Attachments = new Attachments();
        public UserProperties UserProperties = new UserProperties();
        public Action<OutlookItem> Saved;

        public void Save() { Saved?.Invoke(this); }

        /// <summary>Writes the item as text: its headers, then its body.</summary>
        public void SaveAs(string Path, object Type)
        {
            File.WriteAllText(Path, "From: " + SenderName + " <" + SenderEmailAddress + ">\r\nTo: " + To + "\r\nCc: " + CC
                + "\r\nSubject: " + Subject + "\r\nDate: " + ReceivedTime.ToString("R") + "\r\n\r\n" + Body);
        }
    }

    public class MailItem : OutlookItem { }
    public class MeetingItem : OutlookItem { }

    public class Attachment
    {
        public string FileName, PathName;
        public void SaveAsFile(string Path) { File.Copy(PathName, Path, true); }
    }

    public class Attachments : IEnumerable<Attachment>
    {
        readonly List<Attachment> items = new List<Attachment>();
        public int Count => items.Count;
        public Attachment this[object index] => items[(int)index - 1];

        public Attachment Add(object Source)
        {
            // Source is kept only as a path, so the file must still exist when SaveAsFile copies
            // it, whereas Outlook copies the file's content into the item when it is added.
            Attachment attachment = new Attachment { PathName = (string)Source, FileName = System.IO.Path.GetFileName((string)Source) };
            items.Add(attachment);
            return attachment;
        }

        public IEnumerator<Attachment> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class UserProperty
    {
        public UserProperties Owner;
        public string Name;
        public object Value;
        public void Delete() { Owner.Items.Remove(this); }
    }

    public class UserProperties : IEnumerable<UserProperty>
    {
        internal readonly List<UserProperty> Items = new List<UserProperty>();
        public int Count => Items.Count;
        /// <summary>
        /// Custom is ignored, so only custom properties added here are ever found, whereas Outlook
        /// uses Custom to decide whether built-in properties are searched as well.
        /// </summary>
        public UserProperty Find(string Name, object Custom = null) => Items.FirstOrDefault(p => p.Name == Name);

        public UserProperty Add(string Name, OlUserPropertyType Type, object AddToFolderFields = null, object DisplayFormat = null)
        {
            UserProperty property = Find(Name) ?? new UserProperty { Owner = this, Name = Name };
            if (!Items.Contains(property)) Items.Add(property);
            return property;
        }

        public IEnumerator<UserProperty> GetEnumerator() => Items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => Items.GetEnumerator();
    }
}
