using System.Collections.Generic;

namespace Vector.PopupList.Data {
	/// <summary>
	/// The most recently used items, most recent first, listed before the groups.
	/// </summary>
	public class PopupListMRUItems : List<PopupListItem> {
		/// <summary>
		/// Caption of the header over the MRU items.
		/// </summary>
		public string GroupCaption { get; set; }
	}
}
