// Stand-in for Office's command bars and ribbon (Microsoft.Office.Core): plain classes holding what the
// add-in sets, so that a host program can show, find and click them.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Microsoft.Office.Core
{
    public enum MsoControlType { msoControlButton = 1, msoControlPopup = 10 }
    public enum MsoButtonStyle { msoButtonIconAndCaption = 3 }
    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public class CommandBarControl
    {
        public CommandBarControls Owner;
        public string Caption, Tag, TooltipText;
        public bool Enabled = true, Visible, Temporary;
        /// <summary>
        /// The Temporary argument is ignored, and the control only leaves its owner's list. Office
        /// uses that argument to choose between deleting the control for the session only and
        /// deleting it for good.
        /// </summary>
        public void Delete(object Temporary) { Owner.Remove(this); }
    }

    public class CommandBarButton : CommandBarControl
    {
        public MsoButtonStyle Style;
        public stdole.IPictureDisp Picture;
        public event _CommandBarButtonEvents_ClickEventHandler Click;
        /// <summary>What a user's click does: raises Click.</summary>
        public void Execute() { bool cancel = false; Click?.Invoke(this, ref cancel); }
    }

    public class CommandBarPopup : CommandBarControl
    {
        public CommandBarControls Controls;
        public CommandBarPopup() { Controls = new CommandBarControls(); }
    }

    /// <summary>Controls of a bar or popup; Before is 1-based, as in Office.</summary>
    public class CommandBarControls : IEnumerable<CommandBarControl>
    {
        readonly List<CommandBarControl> items = new List<CommandBarControl>();
        public int Count => items.Count;
        public CommandBarControl this[int index] => items[index - 1];

        /// <summary>
        /// Id and Parameter are ignored, so each control added is a new blank button or popup.
        /// Office uses Id to add a built-in control.
        /// </summary>
        public CommandBarControl Add(MsoControlType Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control = Type == MsoControlType.msoControlPopup ? new CommandBarPopup() : (CommandBarControl)new CommandBarButton();
            control.Owner = this;
            control.Temporary = Temporary is bool t && t;
            items.Insert(Before is int i ? Math.Min(i - 1, items.Count) : items.Count, control);
            return control;
        }

        internal void Remove(CommandBarControl control) { items.Remove(control); }
        public IEnumerator<CommandBarControl> GetEnumerator() => items.GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => items.GetEnumerator();
    }

    public class CommandBar
    {
        public string Name;
        public CommandBarControls Controls = new CommandBarControls();

        /// <summary>Finds the first control with that Tag, in popups too when Recursive is true.</summary>
        public CommandBarControl FindControl(object Type, object Id, object Tag, object Visible, object Recursive)
        {
            // Type, Id and Visible are ignored, so only the Tag decides the match, whereas Office
            // applies every criterion given.
            return Find(Controls, Tag as string, Recursive is bool r && r);
        }

        static CommandBarControl Find(CommandBarControls controls, string tag, bool recursive)
        {
            foreach (CommandBarControl control in controls)
            {
                if (control.Tag == tag) return control;
                CommandBarControl found = recursive && control is CommandBarPopup popup ? Find(popup.Controls, tag, true) : null;
                if (found != null) return found;
            }
            return null;
        }
    }

    public class CommandBars
    {
        public CommandBar ActiveMenuBar = new CommandBar { Name = "Menu Bar" };
    }

    public interface IRibbonExtensibility { string GetCustomUI(string RibbonID); }
    public interface IRibbonUI { void Invalidate(); void InvalidateControl(string ControlID); }
    public interface IRibbonControl { string Id { get; } string Tag { get; } object Context { get; } }

    /// <summary>
    /// Stand-in for the ribbon Office builds from an add-in's ribbon XML: loads the XML for one ribbon
    /// id, calls its onLoad, and answers labels, enabled states and clicks through the named callbacks.
    /// </summary>
    public class Ribbon : IRibbonUI
    {
        class Control : IRibbonControl
        {
            public string Id { get; set; }
            public string Tag { get; set; }
            public object Context { get; set; }
            public XElement Element;
        }

        readonly object callbacks;
        readonly List<Control> buttons;
        public int Invalidations;

        public Ribbon(IRibbonExtensibility extensibility, string ribbonId, object context)
        {
            callbacks = extensibility;
            XDocument xml = XDocument.Parse(extensibility.GetCustomUI(ribbonId));
            buttons = xml.Descendants().Where(e => e.Name.LocalName == "button")
                .Select(e => new Control { Id = (string)e.Attribute("id"), Tag = (string)e.Attribute("tag"), Context = context, Element = e }).ToList();
            string onLoad = (string)xml.Root.Attribute("onLoad");
            if (onLoad != null) Call(onLoad, this);
        }

        /// <summary>
        /// This only counts calls. Label and Enabled ask the callbacks again on every query, so
        /// nothing is cached, whereas Office keeps the values until they are invalidated.
        /// </summary>
        public void Invalidate() { Invalidations++; }
        public void InvalidateControl(string ControlID) { Invalidations++; }
        public IEnumerable<string> Ids => buttons.Select(b => b.Id);

        public string Label(string id) => (string)Get(id, "label") ?? (string)Get(id, "getLabel", true);
        public bool Enabled(string id) => Get(id, "getEnabled", true) as bool? ?? (string)Get(id, "enabled") != "false";
        public void Click(string id) { Get(id, "onAction", true); }

        object Get(string id, string attribute, bool callback = false)
        {
            Control control = buttons.First(b => b.Id == id);
            string value = (string)control.Element.Attribute(attribute);
            return callback && value != null ? Call(value, control) : value;
        }

        object Call(string name, object argument)
        {
            try
            {
                return callbacks.GetType().GetMethod(name).Invoke(callbacks, new[] { argument });
            }
            catch (TargetInvocationException ex)
            {
                throw ex.InnerException;
            }
        }
    }
}
