// Stand-in for Office's command bars (Microsoft.Office.Core CommandBars, CommandBar, its controls,
// see README): each command bar of the stand-in Outlook's explorer window is a ToolStrip; a button
// is a ToolStripButton that raises Click, an edit box a simple ToolStripComboBox that raises Change when
// the user presses Enter or leaves it after typing, as Office's edit control does.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.Office.Core
{
    public enum MsoBarPosition
    {
        msoBarTop = 1
    }

    public enum MsoControlType
    {
        msoControlButton = 1,
        msoControlEdit = 2
    }

    public enum MsoButtonStyle
    {
        msoButtonCaption = 2,
        msoButtonIconAndCaption = 3
    }

    public enum MsoComboStyle
    {
        msoComboNormal = 0
    }

    public delegate void _CommandBarButtonEvents_ClickEventHandler(CommandBarButton Ctrl, ref bool CancelDefault);

    public delegate void _CommandBarComboBoxEvents_ChangeEventHandler(CommandBarComboBox Ctrl);

    /// <summary>The command bars of a window; each is a ToolStrip in the window's bar panel.</summary>
    public class CommandBars
    {
        private readonly List<CommandBar> m_Bars = new List<CommandBar>();
        private readonly Control m_Panel;

        internal CommandBars(Control panel)
        {
            m_Panel = panel;
        }

        /// <summary>The bar of that name; a name with no bar throws ArgumentException, as Office's does.</summary>
        public CommandBar this[object Index]
        {
            get
            {
                foreach (CommandBar bar in m_Bars)
                {
                    if (string.Equals(bar.Name, Convert.ToString(Index), StringComparison.OrdinalIgnoreCase))
                        return bar;
                }
                throw new ArgumentException("No command bar named " + Index + ".", "Index");
            }
        }

        /// <summary>Adds a bar at the top, below the others; like Office's it stays hidden until made Visible.</summary>
        public CommandBar Add(object Name, object Position, object MenuBar, object Temporary)
        {
            CommandBar bar = new CommandBar(Convert.ToString(Name), this);
            m_Bars.Add(bar);
            m_Panel.Controls.Add(bar.Strip);
            bar.Strip.BringToFront();
            return bar;
        }

        internal void Remove(CommandBar bar)
        {
            m_Bars.Remove(bar);
            m_Panel.Controls.Remove(bar.Strip);
        }
    }

    /// <summary>A command bar: a ToolStrip of controls.</summary>
    public class CommandBar
    {
        private readonly string m_Name;
        private readonly CommandBars m_Owner;
        private readonly ToolStrip m_Strip = new ToolStrip();
        private readonly CommandBarControls m_Controls;
        private bool m_Visible;

        internal CommandBar(string name, CommandBars owner)
        {
            m_Name = name;
            m_Owner = owner;
            m_Strip.Name = name;
            m_Strip.Dock = DockStyle.Top;
            m_Strip.GripStyle = ToolStripGripStyle.Visible;
            // Like Office's bars, a bar wider than the window wraps onto another row.
            m_Strip.LayoutStyle = ToolStripLayoutStyle.Flow;
            m_Strip.Visible = false;
            m_Controls = new CommandBarControls(this);
        }

        internal ToolStrip Strip { get { return m_Strip; } }

        internal string Name { get { return m_Name; } }

        public CommandBarControls Controls { get { return m_Controls; } }

        public bool Visible
        {
            get { return m_Visible; }
            set
            {
                m_Visible = value;
                m_Strip.Visible = value;
            }
        }

        public void Delete()
        {
            m_Owner.Remove(this);
        }
    }

    /// <summary>The controls of a command bar, in their order on the bar.</summary>
    public class CommandBarControls
    {
        private readonly CommandBar m_Bar;

        internal CommandBarControls(CommandBar bar)
        {
            m_Bar = bar;
        }

        /// <summary>Adds a button or an edit box at the end of the bar.</summary>
        public CommandBarControl Add(object Type, object Id, object Parameter, object Before, object Temporary)
        {
            CommandBarControl control;
            switch ((MsoControlType)Type)
            {
                case MsoControlType.msoControlButton:
                    control = new CommandBarButton();
                    break;
                case MsoControlType.msoControlEdit:
                    control = new CommandBarComboBox();
                    break;
                default:
                    throw new ArgumentException("Control type not offered by the stand-in: " + Type, "Type");
            }
            m_Bar.Strip.Items.Add(control.Separator);
            m_Bar.Strip.Items.Add(control.Item);
            return control;
        }
    }

    /// <summary>A control of a command bar, shown as its ToolStrip item (after a separator when it begins a group).</summary>
    public abstract class CommandBarControl
    {
        private readonly ToolStripSeparator m_Separator = new ToolStripSeparator();
        private string m_Caption = string.Empty;
        private string m_DescriptionText = string.Empty;

        internal CommandBarControl()
        {
            m_Separator.Visible = false;
        }

        internal abstract ToolStripItem Item { get; }

        internal ToolStripSeparator Separator { get { return m_Separator; } }

        public string Caption
        {
            get { return m_Caption; }
            set
            {
                m_Caption = value ?? string.Empty;
                ShowCaption(m_Caption);
            }
        }

        internal virtual void ShowCaption(string caption)
        {
            Item.Text = caption;
        }

        /// <summary>Office shows it in the status bar; the stand-in keeps it.</summary>
        public string DescriptionText
        {
            get { return m_DescriptionText; }
            set { m_DescriptionText = value ?? string.Empty; }
        }

        public string TooltipText
        {
            get { return Item.ToolTipText; }
            set { Item.ToolTipText = value; }
        }

        public bool BeginGroup
        {
            get { return m_Separator.Available; }
            set { m_Separator.Available = value; }
        }

        public bool Visible
        {
            get { return Item.Available; }
            set { Item.Available = value; }
        }

        /// <summary>Screen coordinates of the control, in pixels, as Office gives them.</summary>
        public int Left { get { return ScreenBounds().Left; } }

        public int Top { get { return ScreenBounds().Top; } }

        public int Height { get { return Item.Height; } }

        private Rectangle ScreenBounds()
        {
            ToolStrip strip = Item.Owner;
            return (strip == null) ? Item.Bounds : strip.RectangleToScreen(Item.Bounds);
        }
    }

    /// <summary>A command bar button: raises Click when the user clicks it.</summary>
    public class CommandBarButton : CommandBarControl
    {
        private readonly ToolStripButton m_Button = new ToolStripButton();
        private MsoButtonStyle m_Style = MsoButtonStyle.msoButtonCaption;
        private int m_FaceId;

        internal CommandBarButton()
        {
            m_Button.DisplayStyle = ToolStripItemDisplayStyle.Text;
            m_Button.Click += delegate
            {
                _CommandBarButtonEvents_ClickEventHandler handler = Click;
                bool cancelDefault = false;
                if (handler != null)
                    Ribbon.Host(delegate { handler(this, ref cancelDefault); });
            };
        }

        public event _CommandBarButtonEvents_ClickEventHandler Click;

        internal override ToolStripItem Item { get { return m_Button; } }

        /// <summary>Number of an Office built-in icon; the stand-in has no icons and shows none.</summary>
        public int FaceId
        {
            get { return m_FaceId; }
            set { m_FaceId = value; }
        }

        public MsoButtonStyle Style
        {
            get { return m_Style; }
            set { m_Style = value; }
        }
    }

    /// <summary>A command bar edit box: raises Change when the user has changed its text.</summary>
    public class CommandBarComboBox : CommandBarControl
    {
        private readonly ToolStripComboBox m_Box = new ToolStripComboBox();
        private MsoComboStyle m_Style = MsoComboStyle.msoComboNormal;
        private bool m_Typed;

        internal CommandBarComboBox()
        {
            // A simple combo box is a plain edit box (Mono lays out a ToolStripTextBox with no width).
            m_Box.DropDownStyle = ComboBoxStyle.Simple;
            m_Box.ComboBox.TextChanged += delegate { m_Typed |= m_Box.Focused; };
            m_Box.KeyDown += delegate(object sender, KeyEventArgs e)
            {
                if (e.KeyCode == Keys.Enter)
                {
                    e.SuppressKeyPress = true;
                    m_Typed = true;
                    RaiseChange();
                }
            };
            m_Box.Leave += delegate { RaiseChange(); };
        }

        public event _CommandBarComboBoxEvents_ChangeEventHandler Change;

        internal override ToolStripItem Item { get { return m_Box; } }

        /// <summary>A normal edit box shows no caption, only its text.</summary>
        internal override void ShowCaption(string caption)
        {
        }

        /// <summary>Setting the text from code raises no Change.</summary>
        public string Text
        {
            get { return m_Box.Text; }
            set
            {
                m_Box.Text = value;
                m_Typed = false;
            }
        }

        public MsoComboStyle Style
        {
            get { return m_Style; }
            set { m_Style = value; }
        }

        private void RaiseChange()
        {
            if (!m_Typed)
                return;
            m_Typed = false;
            _CommandBarComboBoxEvents_ChangeEventHandler handler = Change;
            if (handler != null)
                Ribbon.Host(delegate { handler(this); });
        }
    }
}
