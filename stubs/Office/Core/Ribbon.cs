// Stand-in for the Office ribbon (Microsoft.Office.Core IRibbonExtensibility, IRibbonUI,
// IRibbonControl, see README): a mail window asks the add-in for its ribbon XML by the window's
// ribbon id and shows it as tool strips; the controls call the add-in's callbacks named in the
// XML (onLoad, onAction, getLabel, getContent, getText, onChange) by reflection, as Office calls
// them by name.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using System.Xml;

namespace Microsoft.Office.Core
{
    /// <summary>Implemented by an add-in that adds to the ribbon.</summary>
    public interface IRibbonExtensibility
    {
        string GetCustomUI(string RibbonID);
    }

    /// <summary>The ribbon as the add-in sees it (given to its onLoad callback).</summary>
    public interface IRibbonUI
    {
        void InvalidateControl(string ControlID);
    }

    /// <summary>The ribbon control a callback is called for.</summary>
    public interface IRibbonControl
    {
        string Id { get; }
    }

    /// <summary>The add-in's ribbon: invalidating a control makes every open window read it again.</summary>
    internal sealed class RibbonUI : IRibbonUI
    {
        private readonly List<Ribbon> m_Ribbons = new List<Ribbon>();

        internal void Add(Ribbon ribbon)
        {
            m_Ribbons.Add(ribbon);
        }

        internal void Remove(Ribbon ribbon)
        {
            m_Ribbons.Remove(ribbon);
        }

        public void InvalidateControl(string ControlID)
        {
            foreach (Ribbon ribbon in m_Ribbons.ToArray())
                ribbon.Invalidate(ControlID);
        }
    }

    internal sealed class RibbonControl : IRibbonControl
    {
        private readonly string m_Id;

        internal RibbonControl(string id)
        {
            m_Id = id;
        }

        public string Id { get { return m_Id; } }
    }

    /// <summary>
    /// One window's ribbon built from the add-in's customUI XML: a tool strip per tab that starts
    /// with the tab's name and shows its groups; every tool strip item is named by its control's id.
    /// </summary>
    internal sealed class Ribbon
    {
        private readonly object m_AddIn;
        private readonly Panel m_Tabs = new Panel();
        private readonly Dictionary<string, List<Action>> m_Refresh = new Dictionary<string, List<Action>>(StringComparer.Ordinal);

        internal Ribbon(XmlElement customUI, object addIn)
        {
            m_AddIn = addIn;
            m_Tabs.Dock = DockStyle.Top;
            m_Tabs.AutoSize = true;
            foreach (XmlElement tab in customUI.SelectNodes("//*[local-name()='tab']"))
            {
                ToolStrip strip = new ToolStrip();
                strip.Dock = DockStyle.Top;
                strip.LayoutStyle = ToolStripLayoutStyle.Flow;
                strip.GripStyle = ToolStripGripStyle.Hidden;
                // A built-in tab (idMso) of a mail window is its Message tab.
                ToolStripLabel name = new ToolStripLabel((Attr(tab, "label") ?? "Message") + ":");
                name.Font = new Font(strip.Font, FontStyle.Bold);
                strip.Items.Add(name);
                foreach (XmlElement group in tab.SelectNodes("*[local-name()='group']"))
                {
                    if (strip.Items.Count > 1)
                        strip.Items.Add(new ToolStripSeparator());
                    ToolStripLabel label = new ToolStripLabel(Attr(group, "label") ?? string.Empty);
                    label.ForeColor = SystemColors.GrayText;
                    strip.Items.Add(label);
                    AddControls(group, strip.Items, false);
                }
                m_Tabs.Controls.Add(strip);
                strip.BringToFront();
            }
        }

        internal Control Control { get { return m_Tabs; } }

        /// <summary>
        /// Calls the add-in's public method of that name. As Office does, an exception the add-in
        /// throws is not let into the host: it is written to the error output and null returned.
        /// </summary>
        internal static object Call(object addIn, string callback, params object[] args)
        {
            MethodInfo method = addIn.GetType().GetMethod(callback);
            if (method == null)
                throw new MissingMethodException(addIn.GetType().FullName, callback);
            object result = null;
            Host(delegate { result = method.Invoke(addIn, args); });
            return result;
        }

        /// <summary>Runs an add-in's handler; its exception is written to the error output, as Office ignores it.</summary>
        internal static void Host(Action handler)
        {
            try
            {
                handler();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Add-in error: " + (ex is TargetInvocationException ? ex.InnerException : ex));
            }
        }

        /// <summary>Reads the control's label, text and menu content again when they are next needed.</summary>
        internal void Invalidate(string id)
        {
            List<Action> actions;
            if (m_Refresh.TryGetValue(id, out actions))
            {
                foreach (Action action in actions)
                    action();
            }
        }

        private void AddControls(XmlElement parent, ToolStripItemCollection items, bool inMenu)
        {
            foreach (XmlNode node in parent.ChildNodes)
            {
                XmlElement e = node as XmlElement;
                if (e == null)
                    continue;
                switch (e.LocalName)
                {
                    case "button":
                        items.Add(Button(e, inMenu ? (ToolStripItem)new ToolStripMenuItem() : new ToolStripButton()));
                        break;
                    case "separator":
                    case "menuSeparator":
                        items.Add(new ToolStripSeparator());
                        break;
                    case "editBox":
                        if (Attr(e, "label") != null)
                            items.Add(new ToolStripLabel(Attr(e, "label")));
                        items.Add(EditBox(e));
                        break;
                    case "dynamicMenu":
                        items.Add(DynamicMenu(e, inMenu ? (ToolStripDropDownItem)new ToolStripMenuItem() : new ToolStripDropDownButton()));
                        break;
                }
            }
        }

        private ToolStripItem Button(XmlElement e, ToolStripItem item)
        {
            Labelled(e, item);
            string onAction = Attr(e, "onAction");
            if (onAction != null)
                item.Click += delegate { Call(m_AddIn, onAction, new RibbonControl(Id(e))); };
            return item;
        }

        /// <summary>
        /// A dynamic menu asks getContent for its menu XML when it first drops down, and again after
        /// it was invalidated.
        /// </summary>
        private ToolStripItem DynamicMenu(XmlElement e, ToolStripDropDownItem item)
        {
            Labelled(e, item);
            string getContent = Attr(e, "getContent");
            bool stale = true;
            item.DropDownItems.Add(Empty());
            item.DropDownOpening += delegate
            {
                if (!stale)
                    return;
                XmlDocument content = new XmlDocument();
                content.LoadXml((string)Call(m_AddIn, getContent, new RibbonControl(Id(e))));
                item.DropDownItems.Clear();
                AddControls(content.DocumentElement, item.DropDownItems, true);
                if (item.DropDownItems.Count == 0)
                    item.DropDownItems.Add(Empty());
                stale = false;
            };
            OnInvalidate(Id(e), delegate { stale = true; });
            return item;
        }

        private static ToolStripItem Empty()
        {
            ToolStripMenuItem empty = new ToolStripMenuItem("(empty)");
            empty.Enabled = false;
            return empty;
        }

        private ToolStripItem EditBox(XmlElement e)
        {
            ToolStripComboBox box = new ToolStripComboBox(Id(e));
            box.DropDownStyle = ComboBoxStyle.Simple;
            bool typed = false;
            string getText = Attr(e, "getText");
            string onChange = Attr(e, "onChange");
            if (getText != null)
            {
                Action read = delegate
                {
                    box.Text = (string)Call(m_AddIn, getText, new RibbonControl(Id(e)));
                    typed = false;
                };
                read();
                OnInvalidate(Id(e), read);
            }
            box.ComboBox.TextChanged += delegate { typed |= box.Focused; };
            Action change = delegate
            {
                if (typed && (onChange != null))
                {
                    typed = false;
                    Call(m_AddIn, onChange, new RibbonControl(Id(e)), box.Text);
                }
            };
            box.KeyDown += delegate(object sender, KeyEventArgs args)
            {
                if (args.KeyCode == Keys.Enter)
                {
                    args.SuppressKeyPress = true;
                    typed = true;
                    change();
                }
            };
            box.Leave += delegate { change(); };
            return box;
        }

        /// <summary>Names the item by the control's id and shows its label (from getLabel, read again when invalidated).</summary>
        private void Labelled(XmlElement e, ToolStripItem item)
        {
            item.Name = Id(e);
            string getLabel = Attr(e, "getLabel");
            if (getLabel == null)
            {
                item.Text = Attr(e, "label") ?? string.Empty;
                return;
            }
            Action read = delegate { item.Text = (string)Call(m_AddIn, getLabel, new RibbonControl(Id(e))); };
            read();
            OnInvalidate(Id(e), read);
        }

        private void OnInvalidate(string id, Action action)
        {
            List<Action> actions;
            if (!m_Refresh.TryGetValue(id, out actions))
            {
                actions = new List<Action>();
                m_Refresh.Add(id, actions);
            }
            actions.Add(action);
        }

        private static string Id(XmlElement e)
        {
            return Attr(e, "id") ?? string.Empty;
        }

        private static string Attr(XmlElement e, string name)
        {
            return e.HasAttribute(name) ? e.GetAttribute(name) : null;
        }
    }
}
