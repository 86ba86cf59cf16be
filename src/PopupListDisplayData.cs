/*
 * Turns a data provider's MRU items and groups into one flat display list, then reduces that list
 * to the entries that suit the typed text. The full list, mDisplayItems, starts with the MRU block
 * (mFirstItemIndexAfterMRU entries, its header included) and is followed by each unfiltered group
 * with its header; provider events rebuild it and set mDisplayDataChanged. SetInputText filters it
 * into mReducedDisplayItems, drops empty groups, sorts non-MRU groups and picks the row to select.
 * The reduced list is rebuilt only when the text, the explicit-open flag or the data change, but
 * ReducedDisplayItemsChanged is raised on every call.
 */
using System;
using System.Collections.Generic;

namespace Vector.PopupList {
	internal class PopupListDisplayData {

		public PopupListDisplayData() {		
		}

		/// <summary>
		/// Without a provider, HTML tooltips stay off.
		/// </summary>
		public bool AllowHtmlTooltips {
			get {
				if (mDataProvider == null) {
					return false;
				}
				return mDataProvider.AllowHtmlTooltips;
			}
		} 

		public Data.PopupListDataProvider DataProvider {
			
			// Setting the same provider again does nothing; otherwise handlers move from the old
			// provider to the new one, so only one provider drives reloads. The full list is then
			// rebuilt at once, and a null value clears it.
			set {
				if (mDataProvider == value) {
					return;
				}

				if (mDataProvider != null) {
					mDataProvider.DataChanged -= new EventHandler<EventArgs>(mDataProvider_DataChanged);
					mDataProvider.MRUItemsChanged -= new EventHandler<EventArgs>(mDataProvider_MRUItemsChanged);
				}

				mDataProvider = value;

				if (mDataProvider != null) {
					mDataProvider.DataChanged += new EventHandler<EventArgs>(mDataProvider_DataChanged);
					mDataProvider.MRUItemsChanged += new EventHandler<EventArgs>(mDataProvider_MRUItemsChanged);
				}

				ReloadDisplayData();
			}
		}
		
		/// <summary>
		/// With an empty list the reported selection index is still 0.
		/// </summary>
		public void SetInputText(string inputText, Data.PopupListItem itemToSelect, bool openExplicit) {
			ReduceDisplayData(inputText, itemToSelect, openExplicit);
		}

		internal string GetInputText() {
			if (string.IsNullOrEmpty(mInputText)) {
				return string.Empty;
			}

			return mInputText;
		}

		public delegate void ReducedDisplayDataChangingHandler();
		public event ReducedDisplayDataChangingHandler ReducedDisplayDataChanging;

		/// <summary>
		/// Raised before mReducedDisplayItems is replaced, so handlers still see the old list.
		/// </summary>
		private void RaiseReducedDisplayDataChanging() {
			if (ReducedDisplayDataChanging != null) {
				ReducedDisplayDataChanging();
			}
		}
		
		public delegate void ReducedDisplayItemsChangedHandler(int selectedItemIndex);
		public event ReducedDisplayItemsChangedHandler ReducedDisplayItemsChanged;

		/// <summary>
		/// The index counts group headers, so it points into ReducedDisplayItems as it stands.
		/// </summary>
		private void RaiseReducedDisplayItemsChanged(int selectedItemIndex) {
			if (ReducedDisplayItemsChanged != null) {
				ReducedDisplayItemsChanged(selectedItemIndex);
			}
		}
		
		public IList<PopupListDisplayItemBase> ReducedDisplayItems {
			get {
				// The wrapper shows the list assigned at the time of the call; after a rebuild
				// assigns a new list, an earlier wrapper keeps showing the old one.
				return mReducedDisplayItems.AsReadOnly();
			}
		}

		private void mDataProvider_DataChanged(object sender, EventArgs e) {
			// A change of data rebuilds the whole list, while a change of MRU items only replaces
			// its front block.
			ReloadDisplayData();
		}

		private void mDataProvider_MRUItemsChanged(object sender, EventArgs e) {
			ReloadMRUItems();
		}

		/// <summary>
		/// Reloads MRU items
		/// </summary>
		private void ReloadMRUItems() {
			// Without a provider the current list is kept.
			if (mDataProvider == null) {
				return;
			}

			// Drops the old MRU block from the front, and Math.Min keeps the range inside the
			// list. For example, a header plus three MRU entries gives 4, so entries 0 to 3 go and
			// the groups after them stay.
			if (mFirstItemIndexAfterMRU > 0) {
				mDisplayItems.RemoveRange(0, Math.Min(mFirstItemIndexAfterMRU, mDisplayItems.Count));
			}

			mFirstItemIndexAfterMRU = 0;

			List<PopupListDisplayItemBase> newDisplayItems = new List<PopupListDisplayItemBase>();
			
			// This group only supplies the header caption for the MRU block.
			Data.PopupListGroup MRUGroup = new Data.PopupListGroup(mDataProvider.MRUItems.GroupCaption);

			if (mDataProvider.ShowGroupHeaders) {
				newDisplayItems.Add(new PopupListDisplayGroupItem(MRUGroup));
			}
			
			// All unfiltered MRU items are kept here; the visible cap is applied during reduction.
			foreach (Data.PopupListItem MRUItem in mDataProvider.MRUItems) {
				if (MRUItem == null) {
					continue;
				}
				
				if (!MRUItem.IsFiltered) {
					newDisplayItems.Add(new PopupListDisplayItem(MRUItem));
				}
			}

			mDisplayItems.InsertRange(0, newDisplayItems);
			
			// The count includes the header when one is shown, so it marks where the regular
			// groups start; the flag makes the next SetInputText rebuild.
			mFirstItemIndexAfterMRU = newDisplayItems.Count;			
			mDisplayDataChanged = true;
		}

		/// <summary>
		/// Reloads all display data
		/// </summary>
		private void ReloadDisplayData() {
			// Resetting the boundary first means ReloadMRUItems removes nothing and inserts into
			// an empty list.
			mDisplayItems.Clear();
			mFirstItemIndexAfterMRU = 0;

			if (mDataProvider == null) {
				return;
			}

			ReloadMRUItems();

			foreach (Data.PopupListGroup group in mDataProvider.Groups) {
				if (group == null) {
					continue;
				}
				if (group.IsFiltered) {
					continue;
				}

				// A header is added even if all of its items are filtered; reduction later removes
				// such empty headers.
				if (mDataProvider.ShowGroupHeaders) {
					mDisplayItems.Add(new PopupListDisplayGroupItem(group));
				}
				
				foreach (Data.PopupListItem item in group.Items) {
					if (item == null) {
						continue;
					}

					if (!item.IsFiltered) {
						mDisplayItems.Add(new PopupListDisplayItem(item));
					}
				}
			}

			mDisplayDataChanged = true;
		}

		private void ReduceDisplayData(string inputText, Data.PopupListItem itemToSelect, bool openExplicit) {
			if (inputText == null) {
				inputText = string.Empty;
			}

			// The text is compared ignoring case, so "Ab" after "ab" causes no rebuild, yet
			// mInputText still takes the new casing, which the sort and the selection match then
			// use.
			bool reload = mOpenExplicit != openExplicit || mDisplayDataChanged;
			if (!reload && string.Compare(inputText, mInputText, true) != 0) {
				reload = true;
			}

			mInputText = inputText;
			mOpenExplicit = openExplicit;
			if (reload) {
				List<PopupListDisplayItemBase> prevItems = mDisplayItems;
				List<PopupListDisplayItemBase> newItems = new List<PopupListDisplayItemBase>();
				
				// groupIndex and groupEndItemIndex hold the positions in newItems of the current
				// group's header and of its last kept item.
				int mruItemCounter = 0;
				int groupIndex = -1;
				int groupEndItemIndex = -1;
				bool isMRUGroup = false;
				
				for (int i = 0; i < prevItems.Count; ++i) {
					PopupListDisplayItemBase item = prevItems[i];
					
					bool isMRUItem = false;

					// isMRUGroup is set for every MRU entry, including the header, where the
					// eGroup case resets it. When the first regular header arrives, the finished
					// MRU block is therefore closed as an MRU group and left unsorted.
					if (i < mFirstItemIndexAfterMRU) {
						// this is an MRU item
						isMRUItem = true;
						isMRUGroup = true;
						
						// This check runs before the type switch, so the MRU header never counts
						// toward the cap; once 4 MRU items are kept, the rest are skipped.
						if (mruItemCounter == mMaxVisibleMRUItems) {
							continue;
						}
					}

					switch (item.Type) {
						case PopupListDisplayItemType.eGroup: {
							// Closes the previous group before starting a new one; the header
							// stands as both start and end until one of its items is kept.
							DeleteOrSortGroup(newItems, groupIndex, groupEndItemIndex, isMRUGroup);
							isMRUGroup = false;

							newItems.Add(item);
							groupIndex = newItems.Count - 1;
							groupEndItemIndex = newItems.Count - 1;
						} break;

						case PopupListDisplayItemType.eItem: {
							PopupListDisplayItem listViewItem = (PopupListDisplayItem)item;
							if (listViewItem.ProviderItem.ShowItem(inputText, openExplicit)) {
								// Preprocess runs only on kept items, before any sorting.
								listViewItem.ProviderItem.Preprocess(inputText);
								
								newItems.Add(item);
								groupEndItemIndex = newItems.Count - 1;
								
								if (isMRUItem) {
									mruItemCounter++;
								}
							}
						} break;
					}
				}
				// Closes the last group, which no following header would close.
				DeleteOrSortGroup(newItems, groupIndex, groupEndItemIndex, isMRUGroup);
				isMRUGroup = false;

				RaiseReducedDisplayDataChanging();
				mReducedDisplayItems = newItems;
			}

			// The selection is worked out against the reduced list even when no rebuild happened;
			// -1 becomes row 0, which may be a header.
			int selectedIndex = FindBestMatchItem(mInputText, itemToSelect, mReducedDisplayItems);
			if (-1 == selectedIndex) {
				selectedIndex = 0;
			}

			RaiseReducedDisplayItemsChanged(selectedIndex);
			// Cleared so that a later call with the same text and flag skips the rebuild.
			mDisplayDataChanged = false;
		}

		/// <summary>
		/// Deletes groups that has no items, or sorts them otherwise.
		/// </summary>
		private void DeleteOrSortGroup(List<PopupListDisplayItemBase> items, int groupIndex, int groupEndItemIndex, bool isMRUGroup) {
			if (items.Count == 0) {
				return;
			}
			// Out-of-range indices mean there is no open group, as before the first header or when
			// ShowGroupHeaders is off; in that case nothing is removed or sorted.
			if (groupIndex < 0 || groupIndex >= items.Count || groupEndItemIndex < 0 || groupEndItemIndex >= items.Count) {
				return;
			}
			
			// A header with no kept item is the last entry of the list, so removing it shifts no
			// other index.
			if (groupIndex == groupEndItemIndex) {
				items.RemoveAt(groupIndex);
				return;
			}			
			
			// Sorts only the group's items. For example, with the header at 2 and the last item at
			// 5, the offset is 3 and the count is 3. MRU items keep the order the provider gave.
			if (!isMRUGroup) {
				int offset = groupIndex + 1;
				int count = groupEndItemIndex - offset + 1;
				items.Sort(offset, count, new PopupListDisplayItemComparer(mInputText, mDataProvider));
			}
		}

		/// <summary>
		/// The first item that equals itemToMatch, or whose text equals the input ignoring case,
		/// wins at once; failing that, the first prefix match is used; -1 means no match. The index
		/// counts headers.
		/// </summary>
		private int FindBestMatchItem(string textToMatch, Data.PopupListItem itemToMatch, List<PopupListDisplayItemBase> listToSearchIn) {
			int idx = -1;

			bool checkText = !string.IsNullOrEmpty(textToMatch);
			bool checkValue = (null != itemToMatch);

			int visibleListItemIdx = 0;
			
			foreach (PopupListDisplayItemBase displayItem in listToSearchIn) {
				if (displayItem.Type == PopupListDisplayItemType.eGroup) {
					visibleListItemIdx++;
					continue;
				}
				
				if (!(displayItem is PopupListDisplayItem)) {
					visibleListItemIdx++;
					continue;
				}
				
				PopupListDisplayItem displayListItem = (PopupListDisplayItem)displayItem;
				
				if (checkValue && CheckItemEquality(displayListItem.ProviderItem, itemToMatch)) {
					idx = visibleListItemIdx;
					break;
				}

				if (checkText && string.Equals(textToMatch, displayListItem.ProviderItem.DisplayText, StringComparison.OrdinalIgnoreCase)) {
					idx = visibleListItemIdx;
					break;
				}

				if (idx == -1) {
					// Only the first prefix match is recorded, and the loop goes on, so a later
					// exact match still wins. For text "ab" and items "abc", "ab", the result is
					// 1.
					if (checkText &&displayListItem.ProviderItem.DisplayText.StartsWith(textToMatch, StringComparison.OrdinalIgnoreCase)) {
						idx = visibleListItemIdx;
					}
				}

				visibleListItemIdx++;
			}
			
			return idx;
		}

		private bool CheckItemEquality(Data.PopupListItem item, Data.PopupListItem itemToSelect) {
			// Equality is decided by the provider's two-argument Equals.
			if (mDataProvider.Equals(item, itemToSelect)) {
				return true;
			}
			return false;
		}
		
		public Data.PopupListItem FindMatchingItem(Data.PopupListItem templateItem) {
			// Passing empty text turns off text matching, so only equality counts; the full list
			// is searched rather than the reduced one.
			int idx = FindBestMatchItem("", templateItem, mDisplayItems);

			if (idx == -1 || idx >= mDisplayItems.Count) {
				return null;
			}

			// An index that lands on a header yields null through the as cast.
			PopupListDisplayItem displayItem = mDisplayItems[idx] as PopupListDisplayItem;
			
			if (displayItem != null) {
				return displayItem.ProviderItem;
			}

			return null;
		}

		/// <summary>
		/// Headers and other entries that are not items sort before items; items are ordered by the
		/// provider with the current input text.
		/// </summary>
		private class PopupListDisplayItemComparer : IComparer<PopupListDisplayItemBase> {
			private Data.PopupListDataProvider mDataProvider;
			private string mInputText = string.Empty;

			public PopupListDisplayItemComparer(string inputText, Data.PopupListDataProvider dataProvider) {
				mInputText = inputText;
				mDataProvider = dataProvider;
			}

            public int Compare(PopupListDisplayItemBase item1, PopupListDisplayItemBase item2) {
				PopupListDisplayItem listViewItem1 = item1 as PopupListDisplayItem;
				PopupListDisplayItem listViewItem2 = item2 as PopupListDisplayItem;
				
				if (listViewItem1 == null && listViewItem2 == null) {
					return 0;
				}

				if (listViewItem1 == null && listViewItem2 != null) {
					return -1;
				}

				if (listViewItem1 != null && listViewItem2 == null) {
					return 1;
				}

				return mDataProvider.CompareItems(listViewItem1.ProviderItem, listViewItem2.ProviderItem, mInputText);
			}
		}

		private Data.PopupListDataProvider mDataProvider;
		
		/// <summary>
		/// The full list; its first mFirstItemIndexAfterMRU entries are the MRU block.
		/// </summary>
		private List<PopupListDisplayItemBase> mDisplayItems = new List<PopupListDisplayItemBase>();
		/// <summary>
		/// Replaced by a new list on each rebuild, never changed in place.
		/// </summary>
		private List<PopupListDisplayItemBase> mReducedDisplayItems = new List<PopupListDisplayItemBase>();

		private bool mOpenExplicit = false;
		private string mInputText = String.Empty;
		/// <summary>
		/// Set by reloads and cleared after each reduction.
		/// </summary>
		private bool mDisplayDataChanged = false;

		/// <summary>
		/// Cap on the MRU items kept in the reduced list; the MRU header is not counted.
		/// </summary>
		private const int mMaxVisibleMRUItems = 4;
		private int mFirstItemIndexAfterMRU = 0;
	}
}
