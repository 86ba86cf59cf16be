using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace Vector.PopupList.Data {
	/// <summary>
	/// The items of a popup list: its groups, the MRU items and their images. Subclasses may
	/// change how items are matched and sorted.
	/// </summary>
	public class PopupListDataProvider {
		public event EventHandler<EventArgs> DataChanged;
		public event EventHandler<EventArgs> MRUItemsChanged;

		private List<PopupListGroup> mGroups = new List<PopupListGroup>();
		public List<PopupListGroup> Groups {
			get {
				return mGroups;
			}
		}

		private PopupListMRUItems mMRUItems = new PopupListMRUItems();
		public PopupListMRUItems MRUItems {
			get {
				return mMRUItems;
			}
		}

		private ImageList mImageList = new ImageList();
		public ImageList ImageList {
			get {
				return mImageList;
			}
		}

		public bool ShowGroupHeaders { get; set; }

		public bool AllowHtmlTooltips { get; set; }

		/// <summary>
		/// To be called after the groups changed, so the lists that show them reload.
		/// </summary>
		public void RaiseDataChanged() {
			if (DataChanged != null) {
				DataChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Puts a picked item at the front of the MRU items; an equal item already there moves to
		/// the front.
		/// </summary>
		public void AddMRUItem(PopupListItem item) {
			mMRUItems.RemoveAll(delegate(PopupListItem mruItem) { return mruItem != null && Equals(mruItem, item); });
			mMRUItems.Insert(0, item);

			if (MRUItemsChanged != null) {
				MRUItemsChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Items are equal when their texts are, whatever the case.
		/// </summary>
		public virtual bool Equals(PopupListItem item1, PopupListItem item2) {
			return string.Equals(item1.DisplayText, item2.DisplayText, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>
		/// Items whose text starts with the input come first, then the order is by text, whatever
		/// the case.
		/// </summary>
		public virtual int CompareItems(PopupListItem item1, PopupListItem item2, string inputText) {
			bool prefix1 = item1.DisplayText.StartsWith(inputText, StringComparison.OrdinalIgnoreCase);
			bool prefix2 = item2.DisplayText.StartsWith(inputText, StringComparison.OrdinalIgnoreCase);
			if (prefix1 != prefix2) {
				return prefix1 ? -1 : 1;
			}
			return string.Compare(item1.DisplayText, item2.DisplayText, StringComparison.OrdinalIgnoreCase);
		}
	}
}
