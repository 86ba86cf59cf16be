using System;
using System.Drawing;
using System.Windows.Forms;

namespace Vector.PopupList {
	/// <summary>
	/// Owner-drawn virtual list of the reduced display rows (group headers and items). Follows the
	/// display data, tells the popup the size it needs, moves the selection for the navigation
	/// keys and reports clicks, mouse events and hovering with the provider item under the mouse.
	/// </summary>
	internal class PopupListView : ListView {
		public delegate void ListSizeChangedHandler(Size size);
		public event ListSizeChangedHandler ListSizeChanged;

		public delegate void ListDataChangingHandler();
		public event ListDataChangingHandler ListDataChanging;

		public delegate void ListItemClickedHandler(Data.PopupListItem item);
		public event ListItemClickedHandler ListItemClicked;
		public event ListItemClickedHandler ListItemDoubleClicked;

		public delegate void ListItemMouseEventHandler(Data.PopupListItem item);
		public event ListItemMouseEventHandler ListItemMouseDown;
		public event ListItemMouseEventHandler ListItemMouseUp;
		public event ListItemMouseEventHandler ListItemMouseHover;

		public PopupListView() {
			mTooltip = new PopupListTooltip(this);
			mBoldFont = new Font(this.Font, FontStyle.Bold);
			mHoverTimer.Interval = SystemInformation.MouseHoverTime;
			mHoverTimer.Tick += new EventHandler(mHoverTimer_Tick);
			this.Columns.Add(string.Empty);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				mHoverTimer.Dispose();
				mBoldFont.Dispose();
			}
			base.Dispose(disposing);
		}

		public PopupListDisplayData DisplayData {
			set {
				if (mDisplayData != null) {
					mDisplayData.ReducedDisplayDataChanging -= new PopupListDisplayData.ReducedDisplayDataChangingHandler(mDisplayData_ReducedDisplayDataChanging);
					mDisplayData.ReducedDisplayItemsChanged -= new PopupListDisplayData.ReducedDisplayItemsChangedHandler(mDisplayData_ReducedDisplayItemsChanged);
				}

				mDisplayData = value;

				if (mDisplayData != null) {
					mDisplayData.ReducedDisplayDataChanging += new PopupListDisplayData.ReducedDisplayDataChangingHandler(mDisplayData_ReducedDisplayDataChanging);
					mDisplayData.ReducedDisplayItemsChanged += new PopupListDisplayData.ReducedDisplayItemsChangedHandler(mDisplayData_ReducedDisplayItemsChanged);
				}
			}
		}

		/// <summary>
		/// Draws a focus rectangle around the selected row.
		/// </summary>
		public bool ShowFocusCuesForSelection { get; set; }

		/// <summary>
		/// Selects the item under the moving mouse.
		/// </summary>
		public bool FastHoverSelection { get; set; }

		/// <summary>
		/// Shows '&amp;' in the texts as hotkey prefixes (underlining the next letter) rather than
		/// as they are, in the list and in its tooltips.
		/// </summary>
		public bool ShowHotkeyPrefix {
			get {
				return mShowHotkeyPrefix;
			}
			set {
				mShowHotkeyPrefix = value;
				mTooltip.ShowHotkeyPrefix = value;
				Invalidate();
			}
		}

		/// <summary>
		/// The selected row's provider item; null for a group header or no selection.
		/// </summary>
		public Data.PopupListItem SelectedItem {
			get {
				return GetProviderItem(GetSelectedIndex());
			}
		}

		public void EnsureVisibleSelectedItem() {
			int index = GetSelectedIndex();
			if (index >= 0) {
				EnsureVisible(index);
			}
		}

		public bool IsNavigationKey(Keys keyData) {
			switch (keyData) {
				case Keys.Up:
				case Keys.Down:
				case Keys.PageUp:
				case Keys.PageDown:
					return true;
			}
			return false;
		}

		/// <summary>
		/// Moves the selection by a row or a page for the navigation keys, over group headers to
		/// the next item and no further than the ends.
		/// </summary>
		public bool NotifyKeyDown(Keys keyData) {
			if (!IsNavigationKey(keyData)) {
				return false;
			}

			int count = this.VirtualListSize;
			int page = GetVisibleRowCount();
			int step = keyData == Keys.Up ? -1 : keyData == Keys.Down ? 1 : keyData == Keys.PageUp ? -page : page;
			int direction = Math.Sign(step);

			int target = Math.Max(0, Math.Min(count - 1, GetSelectedIndex() + step));
			int index = FindItemRow(target, direction);
			// No item left in that direction: the nearest one back towards the start point.
			if (index < 0 || index >= count) {
				index = FindItemRow(target, -direction);
			}

			if (GetProviderItem(index) != null) {
				SelectRow(index);
				EnsureVisible(index);
			}
			return true;
		}

		/// <summary>
		/// The first item row from index on in direction, passing over headers; out of range when
		/// there is none.
		/// </summary>
		private int FindItemRow(int index, int direction) {
			while (index >= 0 && index < this.VirtualListSize && GetProviderItem(index) == null) {
				index += direction;
			}
			return index;
		}

		/// <summary>
		/// Scrolls the list by the system's wheel lines for each wheel notch of delta.
		/// </summary>
		public bool NotifyMouseWheel(int delta) {
			int count = this.VirtualListSize;
			if (count > 0) {
				int top = this.TopItem == null ? 0 : this.TopItem.Index;
				int newTop = Math.Max(0, Math.Min(count - 1, top - delta * SystemInformation.MouseWheelScrollLines / SystemInformation.MouseWheelScrollDelta));
				// A row above the view scrolls to the top, one below it to the bottom.
				EnsureVisible(newTop < top ? newTop : Math.Min(count - 1, newTop + GetVisibleRowCount() - 1));
			}
			return true;
		}

		public void SetVisibleChanged(bool visible) {
			if (visible) {
				EnsureVisibleSelectedItem();
			} else {
				mHoverTimer.Stop();
				mHoverIndex = -1;
				mTooltip.Hide();
			}
		}

		public void RecalculateColumnWidth() {
			this.Columns[0].Width = this.ClientSize.Width;
		}

		private void mDisplayData_ReducedDisplayDataChanging() {
			if (ListDataChanging != null) {
				ListDataChanging();
			}
		}

		private void mDisplayData_ReducedDisplayItemsChanged(int selectedItemIndex) {
			int count = mDisplayData.ReducedDisplayItems.Count;

			// The selection and the row height are kept by the native list.
			if (!this.IsHandleCreated) {
				CreateHandle();
			}
			this.SelectedIndices.Clear();
			this.VirtualListSize = count;
			if (selectedItemIndex >= 0 && selectedItemIndex < count) {
				SelectRow(selectedItemIndex);
			}
			mTooltip.AllowHtmlTooltips = mDisplayData.AllowHtmlTooltips;
			Invalidate();

			if (ListSizeChanged != null) {
				ListSizeChanged(CalculateListSize());
			}
		}

		/// <summary>
		/// Wide enough for the widest row, high enough for the rows up to mMaxVisibleRows.
		/// </summary>
		private Size CalculateListSize() {
			int count = this.VirtualListSize;
			int width = 0;
			for (int i = 0; i < count; ++i) {
				width = Math.Max(width, GetTextLeft(GetRow(i), 0) + DrawRowText(null, GetRow(i), Rectangle.Empty, Color.Empty) + mTextMargin);
			}
			if (count > mMaxVisibleRows) {
				width += SystemInformation.VerticalScrollBarWidth;
			}

			// The list's border, and the popup form's, which Mono gives even a form without one.
			Size border = SizeFromClientSize(Size.Empty) + (this.Parent.Size - this.Parent.ClientSize);
			return new Size(width + border.Width, Math.Min(count, mMaxVisibleRows) * GetRowHeight() + border.Height);
		}

		private int GetRowHeight() {
			return this.VirtualListSize > 0 ? GetItemRect(0).Height : this.Font.Height;
		}

		private int GetVisibleRowCount() {
			return Math.Max(1, this.ClientSize.Height / GetRowHeight());
		}

		protected override void OnRetrieveVirtualItem(RetrieveVirtualItemEventArgs e) {
			PopupListDisplayItemBase row = GetRow(e.ItemIndex);
			e.Item = new ListViewItem(row == null ? string.Empty : GetRowText(row));
			base.OnRetrieveVirtualItem(e);
		}

		protected override void OnDrawItem(DrawListViewItemEventArgs e) {
			PopupListDisplayItemBase row = GetRow(e.ItemIndex);
			if (row == null) {
				return;
			}

			Rectangle bounds = e.Bounds;
			bool selected = GetSelectedIndex() == e.ItemIndex;
			Color textColor = SystemColors.WindowText;
			Brush background = SystemBrushes.Window;
			if (selected) {
				textColor = SystemColors.HighlightText;
				background = SystemBrushes.Highlight;
			} else if (row.Type == PopupListDisplayItemType.eGroup) {
				textColor = SystemColors.ControlText;
				background = SystemBrushes.Control;
			}
			e.Graphics.FillRectangle(background, bounds);

			Data.PopupListItem item = GetProviderItem(e.ItemIndex);
			if (item != null && this.SmallImageList != null && item.ImageIndex >= 0 && item.ImageIndex < this.SmallImageList.Images.Count) {
				this.SmallImageList.Draw(e.Graphics, bounds.X + mTextMargin, bounds.Y + (bounds.Height - this.SmallImageList.ImageSize.Height) / 2, item.ImageIndex);
			}

			int textLeft = GetTextLeft(row, bounds.X);
			DrawRowText(e.Graphics, row, new Rectangle(textLeft, bounds.Y, bounds.Right - textLeft, bounds.Height), textColor);

			if (selected && this.ShowFocusCuesForSelection) {
				ControlPaint.DrawFocusRectangle(e.Graphics, bounds);
			}
		}

		/// <summary>
		/// Items leave room for an image when the list has images; headers do not.
		/// </summary>
		private int GetTextLeft(PopupListDisplayItemBase row, int rowLeft) {
			if (row.Type == PopupListDisplayItemType.eItem && this.SmallImageList != null) {
				return rowLeft + 2 * mTextMargin + this.SmallImageList.ImageSize.Width;
			}
			return rowLeft + mTextMargin;
		}

		/// <summary>
		/// Draws the row's text, a header's in bold and the part of an item's that Preprocess found
		/// in bold, or only measures it when graphics is null. Returns the text's width.
		/// </summary>
		private int DrawRowText(Graphics graphics, PopupListDisplayItemBase row, Rectangle bounds, Color color) {
			string text = GetRowText(row);
			string[] parts = new string[] { text };
			if (row.Type == PopupListDisplayItemType.eItem) {
				Data.PopupListItem item = ((PopupListDisplayItem)row).ProviderItem;
				if (item.HighlightStart >= 0 && item.HighlightStart + item.HighlightLength <= text.Length) {
					parts = new string[] {
						text.Substring(0, item.HighlightStart),
						text.Substring(item.HighlightStart, item.HighlightLength),
						text.Substring(item.HighlightStart + item.HighlightLength) };
				}
			}

			TextFormatFlags flags = TextFormatFlags.SingleLine | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPadding |
				(mShowHotkeyPrefix ? TextFormatFlags.Default : TextFormatFlags.NoPrefix);
			int width = 0;
			for (int i = 0; i < parts.Length; ++i) {
				Font font = (row.Type == PopupListDisplayItemType.eGroup || i == 1) ? mBoldFont : this.Font;
				if (parts[i].Length == 0) {
					continue;
				}
				int partWidth = TextRenderer.MeasureText(parts[i], font, Size.Empty, flags).Width;
				if (graphics != null) {
					TextRenderer.DrawText(graphics, parts[i], font, new Rectangle(bounds.X + width, bounds.Y, partWidth, bounds.Height), color, flags);
				}
				width += partWidth;
			}
			return width;
		}

		protected override void OnFontChanged(EventArgs e) {
			base.OnFontChanged(e);
			mBoldFont.Dispose();
			mBoldFont = new Font(this.Font, FontStyle.Bold);
		}

		protected override void OnMouseDown(MouseEventArgs e) {
			base.OnMouseDown(e);
			Data.PopupListItem item = GetProviderItem(GetRowIndexAt(e.Location));
			if (item != null && ListItemMouseDown != null) {
				ListItemMouseDown(item);
			}
		}

		protected override void OnMouseUp(MouseEventArgs e) {
			base.OnMouseUp(e);
			Data.PopupListItem item = GetProviderItem(GetRowIndexAt(e.Location));
			if (item != null && ListItemMouseUp != null) {
				ListItemMouseUp(item);
			}
		}

		protected override void OnMouseClick(MouseEventArgs e) {
			base.OnMouseClick(e);
			int index = GetRowIndexAt(e.Location);
			Data.PopupListItem item = GetProviderItem(index);
			if (item != null) {
				SelectRow(index);
				if (ListItemClicked != null) {
					ListItemClicked(item);
				}
			}
		}

		protected override void OnMouseDoubleClick(MouseEventArgs e) {
			base.OnMouseDoubleClick(e);
			Data.PopupListItem item = GetProviderItem(GetRowIndexAt(e.Location));
			if (item != null && ListItemDoubleClicked != null) {
				ListItemDoubleClicked(item);
			}
		}

		/// <summary>
		/// A new row under the mouse hides the tooltip and starts the wait for hovering; with
		/// FastHoverSelection an item is selected at once.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e) {
			base.OnMouseMove(e);
			int index = GetRowIndexAt(e.Location);
			if (index == mHoverIndex) {
				return;
			}

			mHoverIndex = index;
			mHoverTimer.Stop();
			mTooltip.Hide();
			if (GetProviderItem(index) != null) {
				if (this.FastHoverSelection) {
					SelectRow(index);
				}
				mHoverTimer.Start();
			}
		}

		protected override void OnMouseLeave(EventArgs e) {
			base.OnMouseLeave(e);
			mHoverTimer.Stop();
			mHoverIndex = -1;
			mTooltip.Hide();
		}

		/// <summary>
		/// The mouse rested on an item: reports it and shows its tooltip beside the list at the
		/// row's height.
		/// </summary>
		private void mHoverTimer_Tick(object sender, EventArgs e) {
			mHoverTimer.Stop();
			Data.PopupListItem item = GetProviderItem(mHoverIndex);
			if (item == null) {
				return;
			}

			if (ListItemMouseHover != null) {
				ListItemMouseHover(item);
			}
			mTooltip.Show(item.ToolTipText, PointToScreen(GetItemRect(mHoverIndex).Location));
		}

		private void SelectRow(int index) {
			this.SelectedIndices.Clear();
			this.SelectedIndices.Add(index);
			Invalidate();
		}

		private int GetSelectedIndex() {
			return this.SelectedIndices.Count > 0 ? this.SelectedIndices[0] : -1;
		}

		private int GetRowIndexAt(Point location) {
			ListViewItem listViewItem = GetItemAt(location.X, location.Y);
			return listViewItem == null ? -1 : listViewItem.Index;
		}

		private PopupListDisplayItemBase GetRow(int index) {
			if (mDisplayData == null || index < 0 || index >= mDisplayData.ReducedDisplayItems.Count) {
				return null;
			}
			return mDisplayData.ReducedDisplayItems[index];
		}

		private Data.PopupListItem GetProviderItem(int index) {
			PopupListDisplayItem row = GetRow(index) as PopupListDisplayItem;
			return row == null ? null : row.ProviderItem;
		}

		private static string GetRowText(PopupListDisplayItemBase row) {
			if (row.Type == PopupListDisplayItemType.eGroup) {
				return ((PopupListDisplayGroupItem)row).ProviderGroup.Caption;
			}
			return ((PopupListDisplayItem)row).ProviderItem.DisplayText;
		}

		private PopupListDisplayData mDisplayData;
		private PopupListTooltip mTooltip;
		private Font mBoldFont;
		private bool mShowHotkeyPrefix;
		private Timer mHoverTimer = new Timer();
		private int mHoverIndex = -1;

		private const int mMaxVisibleRows = 10;
		private const int mTextMargin = 2;
	}
}
