/*
 * Carries the list item that a mouse event concerns; the item is set only at construction.
 */
using System;
using Vector.PopupList.Data;

namespace Vector.PopupList {
	public class PopupListItemMouseEventArgs : EventArgs {
		public PopupListItemMouseEventArgs(PopupListItem item) {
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
