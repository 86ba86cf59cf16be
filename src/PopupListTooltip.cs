using System;
using System.Windows.Forms;
using System.Drawing;
using Vector.Common.DevExpress;
using DevExpress.Utils;

namespace Vector.PopupList
{
    /// <summary>
    /// PopupList tooltips
    /// </summary>
    class PopupListTooltip
    {
        private XtraToolTipController mTooltipController = new XtraToolTipController();
        private Control mParent;
        private System.Drawing.Point mTooltipPosition;

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="parent">PopupList control, where tooltips would be shown</param>
        public PopupListTooltip(Control parent)
        {
            mParent = parent;
            mTooltipController.MaxWidth = 500;
            mTooltipController.InitialDelay = 0;
            mTooltipController.AllowHtmlText = false;

            // Note: toolTip view is recreated less frequently with this value
            // setting it large value for working by default and hiding explicitly when it is needed
            mTooltipController.AutoPopDelay = Int32.MaxValue;
            mTooltipController.CalcSize += new ToolTipControllerCalcSizeEventHandler(mTooltipController_CalcSize);
        }

        /// <summary>
        /// Hides tooltip
        /// </summary>
        public void Hide()
        {
            // HideHint is skipped when the controller is inactive, so hiding an already hidden
            // tooltip does nothing.
            if (!mTooltipController.Active)
                return;

            mTooltipController.HideHint();
            mTooltipController.Active = false;
        }

        /// <summary>
        /// Shows tooltip under control
        /// </summary>
        /// <param name="tooltipText">Tooltip text</param>
        /// <param name="position">Tooltip position</param>
        public void Show(string tooltipText, Point position)
        {
            // Null or empty text hides the current tooltip rather than showing an empty one.
            if (string.IsNullOrEmpty(tooltipText))
            {
                Hide();
                return;
            }

            if (!mTooltipController.Active)
                mTooltipController.Active = true;

            // Stored because CalcSize runs during ShowHint and reads this position to set the
            // final placement.
            mTooltipPosition = position;
            mTooltipController.ShowHint(tooltipText, mTooltipPosition);
        }

        public bool IsShown
        {
            get
            {
                return mTooltipController.Active;
            }
        }

        void mTooltipController_CalcSize(object sender, ToolTipControllerCalcSizeEventArgs e)
        {
            // The tooltip is placed relative to the list's screen rectangle, which needs
            // mParent.Parent; a list with no parent control would throw here.
            System.Drawing.Rectangle rect = mParent.Parent.RectangleToScreen(mParent.Bounds);
            int x;
            int width = e.Size.Width;

            // Only the vertical position of the requested point is kept; the horizontal position
            // always comes from the list bounds.
            int y = mTooltipPosition.Y;

            // If the tooltip would reach past the right edge of the screen (with a 14 pixel
            // margin), it goes to the left of the list instead. For example, with the list's right
            // edge at 1800, a 300 wide tooltip on a 1920 screen: 1800+300+14 > 1920, so it is
            // placed at Left-302.
            if (rect.Right + width + 14 > Screen.FromControl(mParent).Bounds.Right)
                x = rect.Left - width - 2;
            else
                x = rect.Right + 1;

            if (!mTooltipController.Active)
                mTooltipController.Active = true;

            e.Position = new Point(x, y);
        }

        /// <summary>
        /// Enables/disables support of HTML in tooltips
        /// </summary>
        public bool AllowHtmlTooltips
        {
            get
            {
                return mTooltipController.AllowHtmlText;
            }
            set
            {
                if (value == mTooltipController.AllowHtmlText)
                    return;
                mTooltipController.AllowHtmlText = value;
            }
        }

        /// <summary>
        /// Enables/disables support of hotkeys in tooltips
        /// </summary>
        public bool ShowHotkeyPrefix
        {
            get
            {
                return mTooltipController.ShowPrefix;
            }
            set
            {
                mTooltipController.ShowPrefix = value;
            }
        } 
    }
}
