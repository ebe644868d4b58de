// Plays Outlook's part for the add-in: loads mail items from the JSON files given on the command line, starts
// ThisAddIn on a WinForms UI thread and runs the commands read from standard input there, printing what it sees.
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Office.Core;
using Microsoft.Office.Interop.Outlook;
using Newtonsoft.Json.Linq;
using Application = Microsoft.Office.Interop.Outlook.Application;
using WinForms = System.Windows.Forms.Application;

namespace OutlookHost
{
    static class Program
    {
        /// <summary>
        /// Public fields of OutlookItem copied by reflection from the JSON file in Load and written
        /// back on save; each name must match both the JSON key and the field name exactly.
        /// </summary>
        static readonly string[] Fields = { "Subject", "Body", "HTMLBody", "SenderName", "SenderEmailAddress", "To", "CC", "ReceivedTime" };
        /// <summary>
        /// Items in command-line order. select and inspect take a 1-based index into this list, so
        /// "select 2" picks the second file.
        /// </summary>
        static readonly List<OutlookItem> items = new List<OutlookItem>();
        /// <summary>
        /// Forms WatchForms has already printed; these are also the forms disposed on quit.
        /// </summary>
        static readonly HashSet<Form> seen = new HashSet<Form>();
        /// <summary>
        /// The single Outlook Application handed to the add-in through the service container, so
        /// commands here change what the add-in sees.
        /// </summary>
        static readonly Application app = new Application();
        static Jira.ThisAddIn addin;
        static IRibbonExtensibility extensibility;
        static CommandBar contextMenu;

        [STAThread]
        static void Main(string[] args)
        {
            foreach (string file in args) items.Add(Load(Path.GetFullPath(file)));
            ServiceContainer provider = new ServiceContainer();
            provider.AddService(typeof(Application), app);
            addin = new Jira.ThisAddIn(new Microsoft.Office.Tools.Outlook.Factory(), provider);

            // Installed before Current is read, because Current is null on a fresh thread. Posts
            // then queue to this thread's message loop, which starts running at WinForms.Run.
            SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
            SynchronizationContext ui = SynchronizationContext.Current;
            // Queued first, so Start and Ribbon run inside the message loop before any command
            // posted later.
            ui.Post(state => Run(() => { addin.Start(); extensibility = addin.Ribbon(); }), null);
            // Ticks in modal loops too, so that dialogs opened by a command are seen while it waits.
            System.Windows.Forms.Timer watcher = new System.Windows.Forms.Timer { Interval = 200 };
            watcher.Tick += (s, e) => Run(WatchForms);
            watcher.Start();
            // Commands are read on a background thread so the UI thread keeps pumping messages,
            // and each command is posted to the UI thread in input order.
            new Thread(() =>
            {
                for (string line = null; line != "quit";)
                {
                    // End of input counts as quit, and the loop stops once quit has been posted.
                    string command = line = (Console.ReadLine() ?? "quit").Trim();
                    ui.Post(state => Run(() => Execute(command)), null);
                }
            }) { IsBackground = true }.Start();
            // Runs the message loop with no main form; it ends only through Environment.Exit in
            // the quit command.
            WinForms.Run(new ApplicationContext());
        }

        static void Execute(string line)
        {
            // Splits once, so the first word is the command and the rest, spaces included, is its
            // argument; "set summary Fix login" gives "set" and "summary Fix login".
            string[] words = line.Split(new[] { ' ' }, 2);
            string arg = words.Length > 1 ? words[1] : string.Empty;
            // set and press act on the most recently opened visible form. With none open, they
            // throw a NullReferenceException, which Run prints.
            Form form = WinForms.OpenForms.Cast<Form>().LastOrDefault(f => f.Visible);
            switch (words[0])
            {
                // A bad or out-of-range number makes int.Parse or the list index throw, and Run
                // prints the error.
                case "select": app.Explorer.Select(items[int.Parse(arg) - 1]); break;
                // Once an inspector is set, CurrentRibbon uses the read-mail ribbon from then on.
                case "inspect": app.Inspector = new Inspector { CurrentItem = items[int.Parse(arg) - 1] }; break;
                case "menu": Print(app.Explorer.CommandBars.ActiveMenuBar.Controls.OfType<CommandBarPopup>().Where(p => p.Caption == "Outlook To JIRA")); break;
                case "click": Click(app.Explorer.CommandBars.ActiveMenuBar, arg); break;
                case "context": contextMenu = app.ShowContextMenu(); Print(contextMenu.Controls.OfType<CommandBarPopup>()); break;
                case "context-click": Click(contextMenu, arg); break;
                case "ribbon":
                    Ribbon ribbon = CurrentRibbon();
                    foreach (string id in ribbon.Ids) Console.WriteLine("  " + id + ": " + ribbon.Label(id) + (ribbon.Enabled(id) ? " enabled" : " disabled"));
                    break;
                case "ribbon-click": CurrentRibbon().Click(arg); break;
                case "set":
                    string[] pair = arg.Split(new[] { ' ' }, 2);
                    // Finds the control by Name anywhere in the form, and [0] throws when nothing
                    // matches; "set text hello" fills an unnamed text box that WatchForms has
                    // named "text".
                    form.Controls.Find(pair[0], true)[0].Text = pair.Length > 1 ? pair[1] : string.Empty;
                    break;
                // Button text is matched with & access-key markers removed, so "press OK" reaches
                // a button labelled "&OK".
                case "press": All(form).OfType<Button>().First(b => b.Text.Replace("&", string.Empty) == arg).PerformClick(); break;
                case "quit":
                    // Stops the add-in before exiting; Environment.Exit ends the process without
                    // returning to the message loop.
                    Run(addin.Stop);
                    foreach (Form open in seen) open.Dispose(); // Mono crashes at exit finalizing a form left undisposed
                    Environment.Exit(0);
                    break;
                default: Console.WriteLine("unknown command: " + line); break;
            }
        }

        /// <summary>Runs an action as Outlook runs an add-in's handler: an exception is dropped, here after printing it.</summary>
        static void Run(Action action)
        {
            try
            {
                action();
            }
            catch (Exception ex)
            {
                Console.WriteLine("error: " + ex.GetType().Name + ": " + ex.Message);
            }
        }

        /// <summary>
        /// Once an inspector is set, this gives the Mail.Read ribbon of that inspector; before
        /// that, it gives the Explorer ribbon.
        /// </summary>
        static Ribbon CurrentRibbon() => app.Inspector != null
            ? new Ribbon(extensibility, "Microsoft.Outlook.Mail.Read", app.Inspector) : new Ribbon(extensibility, "Microsoft.Outlook.Explorer", app.Explorer);

        static void Print(IEnumerable<CommandBarPopup> popups)
        {
            foreach (CommandBarPopup popup in popups)
            {
                Console.WriteLine(popup.Caption + ":");
                foreach (CommandBarControl control in popup.Controls)
                    Console.WriteLine("  " + control.Caption + " [" + control.Tag + "]" + (control.Enabled ? " enabled" : " disabled"));
            }
        }

        /// <summary>
        /// Searches recursively by Tag. A missing tag gives null, and the Execute call then throws.
        /// </summary>
        static void Click(CommandBar bar, string tag) => ((CommandBarButton)bar.FindControl(null, null, tag, null, true)).Execute();

        /// <summary>
        /// Depth first, each parent before its children, covering every nested control.
        /// </summary>
        static IEnumerable<Control> All(Control parent) => parent.Controls.Cast<Control>().SelectMany(c => new[] { c }.Concat(All(c)));

        /// <summary>Prints each form or message box once, when it is first seen open.</summary>
        static void WatchForms()
        {
            foreach (Form form in WinForms.OpenForms.Cast<Form>().Where(f => f.Visible).ToList())
            {
                // HashSet.Add is false for a form already printed, so each form is printed once.
                if (!seen.Add(form)) continue;
                foreach (TextBoxBase box in All(form).OfType<TextBoxBase>().Where(b => b.Name == string.Empty)) box.Name = "text"; // as in an InputBox, so that set can reach it
                // Mono's message box draws its text itself, keeping it in this field.
                string message = form.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance)?.GetValue(form) as string;
                // Labels give their text, text boxes give name=text, and buttons give [text].
                // Other controls give null, which is filtered out below.
                IEnumerable<string> parts = All(form).Select(c => c is Label ? c.Text : c is TextBoxBase ? c.Name + "=" + c.Text : c is ButtonBase ? "[" + c.Text + "]" : null);
                // The message-box text comes first, and newlines are flattened so each form prints
                // as one console line, such as "form: Error: Login failed | [OK]".
                Console.WriteLine("form: " + form.Text + ": " + string.Join(" | ", new[] { message }.Concat(parts).Where(p => !string.IsNullOrEmpty(p))).Replace("\r\n", " ").Replace('\n', ' '));
            }
        }

        /// <summary>Reads a mail or meeting item; its Save() writes the fields and user properties back to the file.</summary>
        static OutlookItem Load(string path)
        {
            JObject json = JObject.Parse(File.ReadAllText(path));
            // "Meeting": true gives a MeetingItem; a missing or false value gives a MailItem.
            OutlookItem item = (bool?)json["Meeting"] == true ? new MeetingItem() : (OutlookItem)new MailItem();
            foreach (string name in Fields.Where(f => json[f] != null))
            {
                FieldInfo field = typeof(OutlookItem).GetField(name);
                // ToObject converts the JSON value to the field's declared type.
                field.SetValue(item, json[name].ToObject(field.FieldType));
            }
            foreach (JToken attachment in json["Attachments"] ?? new JArray())
                item.Attachments.Add(Path.Combine(Path.GetDirectoryName(path), (string)attachment));
            foreach (JProperty property in ((JObject)json["UserProperties"] ?? new JObject()).Properties())
                item.UserProperties.Add(property.Name, OlUserPropertyType.olText).Value = ((JValue)property.Value).Value;
            // Saving rewrites all of Fields, including those absent from the file, and replaces
            // UserProperties; other keys such as Attachments and Meeting stay as they were read.
            item.Saved = saved =>
            {
                foreach (string name in Fields) json[name] = JToken.FromObject(typeof(OutlookItem).GetField(name).GetValue(saved));
                json["UserProperties"] = new JObject(saved.UserProperties.Select(p => new JProperty(p.Name, p.Value)));
                File.WriteAllText(path, json.ToString());
            };
            return item;
        }
    }
}
