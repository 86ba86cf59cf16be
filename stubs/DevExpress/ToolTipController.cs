// Stand-in for the DevExpress tooltip controller (not to be had here): only the members that
// PopupListTooltip calls. ShowHint measures the text, lets CalcSize place it and shows it in a
// small borderless window that takes no focus; no HTML is rendered. The delays are kept but the
// hint shows at once, as its caller asks (no initial delay, no automatic hiding).
using System;
using System.Drawing;
using System.Windows.Forms;

namespace DevExpress.Utils
{
    public class ToolTipController
    {
        private HintWindow mHintWindow;

        public int MaxWidth { get; set; }

        public int InitialDelay { get; set; }

        public int AutoPopDelay { get; set; }

        public bool AllowHtmlText { get; set; }

        public bool ShowPrefix { get; set; }

        public bool Active { get; set; }

        public event ToolTipControllerCalcSizeEventHandler CalcSize;

        public void ShowHint(string text, Point position)
        {
            if (mHintWindow == null)
                mHintWindow = new HintWindow();

            TextFormatFlags flags = TextFormatFlags.WordBreak | (ShowPrefix ? TextFormatFlags.Default : TextFormatFlags.NoPrefix);
            Size size = TextRenderer.MeasureText(text, mHintWindow.Font, new Size(MaxWidth, int.MaxValue), flags);
            size += new Size(2 * HintWindow.TextMargin, 2 * HintWindow.TextMargin);

            ToolTipControllerCalcSizeEventArgs e = new ToolTipControllerCalcSizeEventArgs(size, position);
            if (CalcSize != null)
                CalcSize(this, e);

            mHintWindow.Text = text;
            mHintWindow.TextFlags = flags;
            mHintWindow.Bounds = new Rectangle(e.Position, e.Size);
            mHintWindow.Show();
            mHintWindow.Invalidate();
        }

        public void HideHint()
        {
            if (mHintWindow != null)
                mHintWindow.Hide();
        }

        private class HintWindow : Form
        {
            public const int TextMargin = 3;

            public TextFormatFlags TextFlags;

            public HintWindow()
            {
                FormBorderStyle = FormBorderStyle.None;
                ShowInTaskbar = false;
                StartPosition = FormStartPosition.Manual;
                TopMost = true;
                BackColor = SystemColors.Info;
                ForeColor = SystemColors.InfoText;
            }

            protected override bool ShowWithoutActivation
            {
                get { return true; }
            }

            protected override void OnPaint(PaintEventArgs e)
            {
                Rectangle textBounds = Rectangle.Inflate(ClientRectangle, -TextMargin, -TextMargin);
                TextRenderer.DrawText(e.Graphics, Text, Font, textBounds, ForeColor, TextFlags);
                ControlPaint.DrawBorder(e.Graphics, ClientRectangle, SystemColors.WindowFrame, ButtonBorderStyle.Solid);
            }
        }
    }
}
