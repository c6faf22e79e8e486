// Stand-in for Microsoft.TeamFoundation.Client.BorderPanel and InformationBar (see README): a
// plain panel that draws a border on the chosen sides, and on it a bar that shows a line of text
// (wrapped when asked) on its inner colour, with a progress line when its value is above 0.
using System;
using System.Drawing;
using System.Windows.Forms;

namespace Microsoft.TeamFoundation.Client
{
    /// <summary>
    /// Draws a one-pixel border on each chosen side of a panel, and ContentRectangle gives the area
    /// inside those borders and the padding. Inside that area InformationBar paints its inner
    /// colour when asked, then its text inset 3 pixels on each side, then a 3-pixel progress strip
    /// whose width is that percentage of the content width (at 50 on a 200-pixel area, 100 pixels).
    /// Setting Text or AutoGrowMaxHeight resizes the bar, while it has a parent, to the measured
    /// text height plus border, padding and 6 pixels, kept between MinimumSize.Height and
    /// AutoGrowMaxHeight.
    /// </summary>
    public class BorderPanel : Panel
    {
        [Flags]
        public enum Sides
        {
            Left = 1,
            Top = 2,
            Right = 4,
            Bottom = 8
        }

        private Color m_BorderColor = SystemColors.ControlDark;
        private Padding m_BorderPadding;
        private Sides m_BorderSides = Sides.Left | Sides.Top | Sides.Right | Sides.Bottom;
        private ButtonBorderStyle m_BorderStyle = ButtonBorderStyle.Solid;

        public BorderPanel()
        {
            SetStyle(ControlStyles.ResizeRedraw | ControlStyles.OptimizedDoubleBuffer, true);
        }

        public Color BorderColor
        {
            get { return m_BorderColor; }
            set { m_BorderColor = value; Invalidate(); }
        }

        /// <summary>Space between the border and the content.</summary>
        public Padding BorderPadding
        {
            get { return m_BorderPadding; }
            set { m_BorderPadding = value; Invalidate(); }
        }

        public Sides BorderSides
        {
            get { return m_BorderSides; }
            set { m_BorderSides = value; Invalidate(); }
        }

        public new ButtonBorderStyle BorderStyle
        {
            get { return m_BorderStyle; }
            set { m_BorderStyle = value; Invalidate(); }
        }

        /// <summary>The client area inside the border and its padding.</summary>
        protected Rectangle ContentRectangle
        {
            get
            {
                Rectangle r = ClientRectangle;
                int left = (m_BorderSides & Sides.Left) != 0 ? 1 : 0;
                int top = (m_BorderSides & Sides.Top) != 0 ? 1 : 0;
                int right = (m_BorderSides & Sides.Right) != 0 ? 1 : 0;
                int bottom = (m_BorderSides & Sides.Bottom) != 0 ? 1 : 0;
                return new Rectangle(r.Left + left + m_BorderPadding.Left, r.Top + top + m_BorderPadding.Top,
                    Math.Max(0, r.Width - left - right - m_BorderPadding.Horizontal),
                    Math.Max(0, r.Height - top - bottom - m_BorderPadding.Vertical));
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            Rectangle r = ClientRectangle;
            ControlPaint.DrawBorder(e.Graphics, r,
                m_BorderColor, (m_BorderSides & Sides.Left) != 0 ? 1 : 0, m_BorderStyle,
                m_BorderColor, (m_BorderSides & Sides.Top) != 0 ? 1 : 0, m_BorderStyle,
                m_BorderColor, (m_BorderSides & Sides.Right) != 0 ? 1 : 0, m_BorderStyle,
                m_BorderColor, (m_BorderSides & Sides.Bottom) != 0 ? 1 : 0, m_BorderStyle);
        }
    }

    public class InformationBar : BorderPanel
    {
        /// <summary>The icon shown before the text; the stand-in knows only None.</summary>
        public enum IconType
        {
            None
        }

        private int m_AutoGrowMaxHeight;
        private IconType m_Icon = IconType.None;
        private Color m_InnerColor = SystemColors.Info;
        private bool m_UseInnerColor;
        private bool m_WrapText;
        private int m_ProgressBarValue;

        /// <summary>When above 0, the bar grows up to this height to show all of its text.</summary>
        public int AutoGrowMaxHeight
        {
            get { return m_AutoGrowMaxHeight; }
            set { m_AutoGrowMaxHeight = value; Grow(); }
        }

        public IconType Icon
        {
            get { return m_Icon; }
            set { m_Icon = value; Invalidate(); }
        }

        public Color InnerColor
        {
            get { return m_InnerColor; }
            set { m_InnerColor = value; Invalidate(); }
        }

        public bool UseInnerColor
        {
            get { return m_UseInnerColor; }
            set { m_UseInnerColor = value; Invalidate(); }
        }

        public bool WrapText
        {
            get { return m_WrapText; }
            set { m_WrapText = value; Invalidate(); }
        }

        /// <summary>0 to 100; above 0 a progress bar is drawn along the bottom.</summary>
        public int ProgressBarValue
        {
            get { return m_ProgressBarValue; }
            set { m_ProgressBarValue = Math.Max(0, Math.Min(100, value)); Invalidate(); }
        }

        [System.ComponentModel.Browsable(true)]
        public override string Text
        {
            get { return base.Text; }
            set { base.Text = value; Grow(); Invalidate(); }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            Rectangle r = ContentRectangle;
            if (m_UseInnerColor)
            {
                using (Brush brush = new SolidBrush(m_InnerColor))
                    e.Graphics.FillRectangle(brush, r);
            }
            base.OnPaint(e);
            TextFormatFlags flags = TextFormatFlags.Left | TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis;
            if (m_WrapText) flags |= TextFormatFlags.WordBreak;
            TextRenderer.DrawText(e.Graphics, Text, Font, new Rectangle(r.Left + 3, r.Top, Math.Max(0, r.Width - 6), r.Height), ForeColor, flags);
            if (m_ProgressBarValue > 0)
            {
                Rectangle bar = new Rectangle(r.Left, r.Bottom - 3, r.Width * m_ProgressBarValue / 100, 3);
                e.Graphics.FillRectangle(SystemBrushes.Highlight, bar);
            }
        }

        private void Grow()
        {
            if (m_AutoGrowMaxHeight <= 0 || Parent == null) return;
            TextFormatFlags flags = m_WrapText ? TextFormatFlags.WordBreak : TextFormatFlags.SingleLine;
            Size needed = TextRenderer.MeasureText(Text, Font, new Size(Math.Max(1, ContentRectangle.Width - 6), int.MaxValue), flags);
            int height = needed.Height + (Height - ContentRectangle.Height) + 6;
            Height = Math.Max(MinimumSize.Height, Math.Min(m_AutoGrowMaxHeight, height));
        }
    }
}
