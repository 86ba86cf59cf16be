// Stand-in for the DevExpress tooltip controller's CalcSize event (not to be had here).
using System;
using System.Drawing;

namespace DevExpress.Utils
{
    public delegate void ToolTipControllerCalcSizeEventHandler(object sender, ToolTipControllerCalcSizeEventArgs e);

    /// <summary>
    /// The measured size of a hint and the position it is shown at; a handler may move it.
    /// </summary>
    public class ToolTipControllerCalcSizeEventArgs : EventArgs
    {
        public ToolTipControllerCalcSizeEventArgs(Size size, Point position)
        {
            Size = size;
            Position = position;
        }

        public Size Size { get; private set; }

        public Point Position { get; set; }
    }
}
