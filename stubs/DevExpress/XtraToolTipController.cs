// Stand-in for the shared library's XtraToolTipController (not to be had here): the tooltip
// controller PopupListTooltip creates, with no behaviour of its own beyond ToolTipController's.
using DevExpress.Utils;

namespace Vector.Common.DevExpress
{
    public class XtraToolTipController : ToolTipController
    {
    }
}
