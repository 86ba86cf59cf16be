using System.Collections.Generic;

namespace Vector.PopupList.Data {
	/// <summary>
	/// A group of items, listed under a header with its caption.
	/// </summary>
	public class PopupListGroup {
		public PopupListGroup(string caption) {
			mCaption = caption;
		}

		private string mCaption;
		public string Caption {
			get {
				return mCaption;
			}
		}

		private List<PopupListItem> mItems = new List<PopupListItem>();
		public List<PopupListItem> Items {
			get {
				return mItems;
			}
		}

		/// <summary>
		/// A filtered group is never listed.
		/// </summary>
		public bool IsFiltered { get; set; }
	}
}
