/*
 * Carries the clicked list item to event handlers; the item is set only at construction.
 */
using System;
using Vector.PopupList.Data;

namespace Vector.PopupList {
	public class PopupListItemClickedEventArgs : EventArgs {
		public PopupListItemClickedEventArgs(PopupListItem item) {
			mItem = item;
		}

		private PopupListItem mItem;
		public PopupListItem Item {
			get {
				return mItem;
			}
		}
	}	
}
