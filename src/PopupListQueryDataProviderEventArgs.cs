using System;

namespace Vector.PopupList
{
    /// <summary>
    /// Additional event parameters for the query event
    /// </summary>
    public class PopupListQueryDataProviderEventArgs : System.EventArgs
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public PopupListQueryDataProviderEventArgs()
            : base()
        {
        }
    }
}
