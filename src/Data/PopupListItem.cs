using System;

namespace Vector.PopupList.Data {
	/// <summary>
	/// An entry of the popup list; subclasses may change how it is matched against the input.
	/// </summary>
	public class PopupListItem {
		public PopupListItem(string displayText) {
			mDisplayText = displayText;
		}

		private string mDisplayText;
		public string DisplayText {
			get {
				return mDisplayText;
			}
		}

		/// <summary>
		/// A filtered item is never listed.
		/// </summary>
		public bool IsFiltered { get; set; }

		/// <summary>
		/// Index into the provider's ImageList; -1 shows no image.
		/// </summary>
		public int ImageIndex { get; set; } = -1;

		/// <summary>
		/// Shown beside the list while the mouse rests on the item; null or empty shows none.
		/// </summary>
		public string ToolTipText { get; set; }

		/// <summary>
		/// Where the last Preprocess found the input in DisplayText (-1: nowhere), and its length;
		/// the list draws that part highlighted.
		/// </summary>
		public int HighlightStart { get; private set; } = -1;
		public int HighlightLength { get; private set; }

		/// <summary>
		/// An explicitly opened list shows every item; otherwise the item is shown when its text
		/// contains the input, whatever the case.
		/// </summary>
		public virtual bool ShowItem(string inputText, bool openExplicit) {
			if (openExplicit || string.IsNullOrEmpty(inputText)) {
				return true;
			}
			return mDisplayText.IndexOf(inputText, StringComparison.OrdinalIgnoreCase) >= 0;
		}

		/// <summary>
		/// Called before the item is listed for inputText: records where the input stands in
		/// DisplayText.
		/// </summary>
		public virtual void Preprocess(string inputText) {
			HighlightStart = string.IsNullOrEmpty(inputText) ? -1 : mDisplayText.IndexOf(inputText, StringComparison.OrdinalIgnoreCase);
			HighlightLength = HighlightStart < 0 ? 0 : inputText.Length;
		}
	}
}
