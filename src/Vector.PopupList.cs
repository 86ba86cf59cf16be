/*
 * Wraps a popup form that holds a list view in a disposable object for an editor control. The
 * constructor creates display data, gives that same instance to the form's list view, and
 * subscribes to the view's list and mouse events and to the form's deactivation. Those events are
 * raised again as this class's own events, with the item wrapped in event args. The popup opens
 * only when it is hidden and the reduced display list has at least one entry, and key and wheel
 * input reach the view only while it is shown. Before input text or a template item reaches the
 * display data, QueryDataProvider is raised. The display item classes tag each entry as an item or
 * a group.
 */
using System;
using System.Windows.Forms;
using System.Drawing;

namespace Vector.PopupList
{
	/// <summary>
	/// Creates and owns its PopupListForm, so whoever creates this object must dispose it to detach
	/// the handlers and dispose the form.
	/// </summary>
	public class PopupList : IDisposable
	{
		// Use C# destructor syntax for finalization code.
		~PopupList()
		{
			// Simply call Dispose(false).
			Dispose(false);
		}

		public delegate void ParentFormDeactivatedHandler(object sender, EventArgs args);
		public event ParentFormDeactivatedHandler ParentFormDeactivated;

		/// <summary>
		/// Raises the form's deactivation again with this object as the sender instead of the form.
		/// </summary>
		void mPopupForm_ParentFormDeactivated(object sender, EventArgs e)
		{
			OnParentFormDeactivated(e);
		}

		public event EventHandler<PopupListQueryDataProviderEventArgs> QueryDataProvider;

		protected virtual void OnQueryDataProvider(PopupListQueryDataProviderEventArgs e)
		{
			if (QueryDataProvider != null)
				QueryDataProvider(this, e);
		}

		protected virtual void OnParentFormDeactivated(EventArgs e)
		{
			if (ParentFormDeactivated != null)
				ParentFormDeactivated(this, e);
		}

		/// <summary>
		/// Set by the first Dispose call so that later calls skip the cleanup block.
		/// </summary>
		bool mDisposed;

		PopupListForm mPopupForm;

		public PopupList(Control editorControl)
		{
			// Created before the form so it can be assigned to the list view; the DataProvider
			// setter and SetInputText later change this same instance, so the view sees those
			// changes.
			mDisplayData = new PopupListDisplayData();
			mPopupForm = new PopupListForm(editorControl);

			mPopupForm.PopupListView.DisplayData = mDisplayData;

			#region EventHandlers
			// Every subscription added here has a matching removal in Dispose(true); a new one
			// must be added in both places.
			this.mPopupForm.PopupListView.ListSizeChanged += new PopupListView.ListSizeChangedHandler(PopupListView_ListSizeChanged);
			this.mPopupForm.PopupListView.ListDataChanging += new PopupListView.ListDataChangingHandler(PopupListView_ListDataChanging);

			this.mPopupForm.PopupListView.ListItemClicked += new PopupListView.ListItemClickedHandler(PopupListView_ListItemClicked);
			this.mPopupForm.PopupListView.ListItemDoubleClicked += new PopupListView.ListItemClickedHandler(PopupListView_ListItemDoubleClicked);

			this.mPopupForm.PopupListView.ListItemMouseDown += new PopupListView.ListItemMouseEventHandler(PopupListView_ListItemMouseDown);
			this.mPopupForm.PopupListView.ListItemMouseUp += new PopupListView.ListItemMouseEventHandler(PopupListView_ListItemMouseUp);
			this.mPopupForm.PopupListView.ListItemMouseHover += new PopupListView.ListItemMouseEventHandler(PopupListView_ListItemMouseHover);

			this.mPopupForm.ParentFormDeactivated += new PopupListForm.ParentFormDeactivatedHandler(mPopupForm_ParentFormDeactivated);
			#endregion
		}

		// The right way to create a disposable class in C#
		protected virtual void Dispose(bool disposing)
		{
			// On the finalizer path, disposing is false, so the form and its view are not touched
			// and only the flag below is set.
			if (!this.mDisposed)
			{
				if (disposing)
				{
					#region Event-Unhandlers
					// Removing a newly constructed delegate works because delegates compare equal
					// when their target and method match.
					this.mPopupForm.PopupListView.ListSizeChanged -= new PopupListView.ListSizeChangedHandler(PopupListView_ListSizeChanged);
					this.mPopupForm.PopupListView.ListDataChanging -= new PopupListView.ListDataChangingHandler(PopupListView_ListDataChanging);

					this.mPopupForm.PopupListView.ListItemClicked -= new PopupListView.ListItemClickedHandler(PopupListView_ListItemClicked);
					this.mPopupForm.PopupListView.ListItemDoubleClicked -= new PopupListView.ListItemClickedHandler(PopupListView_ListItemDoubleClicked);

					this.mPopupForm.PopupListView.ListItemMouseDown -= new PopupListView.ListItemMouseEventHandler(PopupListView_ListItemMouseDown);
					this.mPopupForm.PopupListView.ListItemMouseUp -= new PopupListView.ListItemMouseEventHandler(PopupListView_ListItemMouseUp);
					this.mPopupForm.PopupListView.ListItemMouseHover -= new PopupListView.ListItemMouseEventHandler(PopupListView_ListItemMouseHover);

					this.mPopupForm.ParentFormDeactivated -= new PopupListForm.ParentFormDeactivatedHandler(mPopupForm_ParentFormDeactivated);
					#endregion

					// Dispose all other owned resources.
					this.mPopupForm.Dispose();
				}
			}

			// Set outside the check, so both the explicit and finalizer paths mark the object as
			// disposed.
			mDisposed = true;
		}

		public void Dispose()
		{
			// This object will be cleaned up by the Dispose method.
			// Therefore, you should call GC.SupressFinalize to
			// take this object off the finalization queue
			// and prevent finalization code for this object
			// from executing a second time.
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		/// <summary>
		/// When the popup is already visible, nothing happens and editorBounds is ignored; an empty
		/// reduced list also leaves it closed.
		/// </summary>
		public void Show(Rectangle editorBounds)
		{
			if (IsShown)
				return;

			if (mDisplayData.ReducedDisplayItems.Count == 0)
				return;

			mPopupForm.ShowPopup(editorBounds);
		}

		/// <summary>
		/// Does nothing unless the form is visible, so it is safe to call repeatedly from the list
		/// handlers below.
		/// </summary>
		public void Hide()
		{
			if (!IsShown)
				return;

			mPopupForm.HidePopup();
		}

		public Control GetPopupWindow()
		{
			return mPopupForm;
		}

		public bool IsShown
		{
			get
			{
				// Visibility of the form is the only record of shown state; this class keeps no
				// separate flag.
				return (mPopupForm.Visible);
			}
		}

		/// <summary>
		/// When the reduced list becomes empty the popup is hidden, but the bounds are still
		/// adjusted to the new size afterwards.
		/// </summary>
		void PopupListView_ListSizeChanged(Size size)
		{
			if (mDisplayData.ReducedDisplayItems.Count == 0)
				Hide();

			mPopupForm.AdjustAndSetPopupBounds(size);
		}

		/// <summary>
		/// Any pending data change closes the popup; it reopens only when Show is called again.
		/// </summary>
		void PopupListView_ListDataChanging()
		{
			Hide();
		}

		public bool ShowFocusCuesForSelection
		{
			get
			{
				return this.mPopupForm.PopupListView.ShowFocusCuesForSelection;
			}
			set
			{
				this.mPopupForm.PopupListView.ShowFocusCuesForSelection = value;
			}
		}

		public bool HoverSelection
		{
			get
			{
				// Maps directly to the view's FastHoverSelection flag.
				return (this.mPopupForm.PopupListView.FastHoverSelection);
			}
			set
			{
				this.mPopupForm.PopupListView.FastHoverSelection = value;
			}
		}

		public bool ShowHotkeyPrefix
		{
			get
			{
				return (this.mPopupForm.PopupListView.ShowHotkeyPrefix);
			}
			set
			{
				this.mPopupForm.PopupListView.ShowHotkeyPrefix = value;
			}
		}

		/// <summary>
		/// Returns false without forwarding while hidden, so the caller can treat the key as
		/// unhandled.
		/// </summary>
		public bool NotifyKeyDown(Keys keyData)
		{
			if (!IsShown)
				return false;

			return this.mPopupForm.PopupListView.NotifyKeyDown(keyData);
		}

		public bool NotifyMouseWheel(int delta)
		{
			if (!IsShown)
				return false;

			return this.mPopupForm.PopupListView.NotifyMouseWheel(delta);
		}

		/// <summary>
		/// Unlike the Notify methods, this is answered by the view whether or not the popup is
		/// shown.
		/// </summary>
		public bool IsNavigationKey(Keys keyData)
		{
			return this.mPopupForm.PopupListView.IsNavigationKey(keyData);
		}

		public Data.PopupListItem SelectedItem
		{
			get
			{
				return this.mPopupForm.PopupListView.SelectedItem;
			}
		}

		public void EnsureVisibleSelectedItem()
		{
			this.mPopupForm.PopupListView.EnsureVisibleSelectedItem();
		}

		Data.PopupListDataProvider mDataProvider;

		PopupListDisplayData mDisplayData;

		public Data.PopupListDataProvider DataProvider
		{
			get
			{
				return (mDataProvider);
			}
			set
			{
				// Assigning the same reference returns early, so the display data is not given it
				// again.
				if (mDataProvider == value)
					return;
				
				mDataProvider = value;
				// The image list is applied only for a non-null provider whose list holds images;
				// assigning null or such a provider keeps the previous SmallImageList.
				if (mDataProvider != null && !mDataProvider.ImageList.Images.Empty)
					this.mPopupForm.PopupListView.SmallImageList = mDataProvider.ImageList;
				// The display data receives the provider even when it is null.
				mDisplayData.DataProvider = mDataProvider;
			}
		}

		public void SetInputText(string inputText, Data.PopupListItem itemToSelect, bool openExplicit)
		{
			// If the data provider is a XmlDataProvicer that uses a large XmlDocument to filter the items
			// the load of the DataModel could be time consuming and so we shouldn't do this until
			// neccessary - that is when a user clicks the up/down key
			OnQueryDataProvider(new PopupListQueryDataProviderEventArgs());

			// The event is raised first, so if a handler assigns DataProvider, the setter has
			// already passed it to the display data before the text is applied.
			mDisplayData.SetInputText(inputText, itemToSelect, openExplicit);
		}

		/// <summary>
		/// Trys to find a matching item in the current PopupListData based on the templateItem
		/// </summary>
		/// <param name="templateItem">The template item.</param>
		/// <returns>Null if no item was matched otherwise the matched PopupListItem.</returns>
		public Data.PopupListItem FindMatchingItem(Data.PopupListItem templateItem)
		{
			// Raised before matching for the same reason as in SetInputText, so a provider
			// assigned by a handler is used for the search.
			OnQueryDataProvider(new PopupListQueryDataProviderEventArgs());

			return mDisplayData.FindMatchingItem(templateItem);
		}

		public delegate void PopupListItemMouseEventHandler(object sender, PopupListItemMouseEventArgs e);
		public event PopupListItemMouseEventHandler ItemMouseDown;

		protected virtual void OnItemMouseDown(PopupListItemMouseEventArgs e)
		{
			if (ItemMouseDown != null)
				ItemMouseDown(this, e);
		}

		public event PopupListItemMouseEventHandler ItemMouseUp;

		protected virtual void OnItemMouseUp(PopupListItemMouseEventArgs e)
		{
			if (ItemMouseUp != null)
				ItemMouseUp(this, e);
		}

		public event PopupListItemMouseEventHandler ItemMouseHover;

		protected virtual void OnItemMouseHover(PopupListItemMouseEventArgs e)
		{
			if (ItemMouseHover != null)
				ItemMouseHover(this, e);
		}

		public delegate void ItemClickedHandler(object sender, PopupListItemClickedEventArgs e);
		public event ItemClickedHandler ItemClicked;

		protected virtual void OnItemClicked(PopupListItemClickedEventArgs e)
		{
			if (ItemClicked != null)
				ItemClicked(this, e);
		}

		public delegate void ItemDoubleClickedHandler(object sender, PopupListItemClickedEventArgs e);
		public event ItemDoubleClickedHandler ItemDoubleClicked;

		protected virtual void OnItemDoubleClicked(PopupListItemClickedEventArgs e)
		{
			if (ItemDoubleClicked != null)
				this.ItemDoubleClicked(this, e);
		}

		/// <summary>
		/// Each view handler wraps the item it receives in new event args and raises the matching
		/// public event.
		/// </summary>
		void PopupListView_ListItemClicked(Data.PopupListItem item)
		{
			OnItemClicked(new PopupListItemClickedEventArgs(item));
		}

		void PopupListView_ListItemDoubleClicked(Data.PopupListItem item)
		{
			OnItemDoubleClicked(new PopupListItemClickedEventArgs(item));
		}

		void PopupListView_ListItemMouseDown(Data.PopupListItem item)
		{
			OnItemMouseDown(new PopupListItemMouseEventArgs(item));
		}

		void PopupListView_ListItemMouseUp(Data.PopupListItem item)
		{
			OnItemMouseUp(new PopupListItemMouseEventArgs(item));
		}

		void PopupListView_ListItemMouseHover(Data.PopupListItem item)
		{
			OnItemMouseHover(new PopupListItemMouseEventArgs(item));
		}
	}

	/// <summary>
	/// Holds a kind tag that is fixed at construction, so code can tell items from groups without
	/// type checks.
	/// </summary>
	internal abstract class PopupListDisplayItemBase
	{
		public PopupListDisplayItemBase(PopupListDisplayItemType type)
		{
			this.mType = type;
		}

		PopupListDisplayItemType mType;

		public PopupListDisplayItemType Type
		{
			get
			{
				return this.mType;
			}
		}
	}

	/// <summary>
	/// Always tagged eItem and wraps one provider item.
	/// </summary>
	internal class PopupListDisplayItem : PopupListDisplayItemBase
	{
		public PopupListDisplayItem(Data.PopupListItem providerItem)
			:
			base(PopupListDisplayItemType.eItem)
		{
			mProviderItem = providerItem;
		}

		Data.PopupListItem mProviderItem;

		public Data.PopupListItem ProviderItem
		{
			get
			{
				return mProviderItem;
			}
		}
	}

	/// <summary>
	/// Always tagged eGroup and wraps one provider group.
	/// </summary>
	internal class PopupListDisplayGroupItem : PopupListDisplayItemBase
	{
		public PopupListDisplayGroupItem(Data.PopupListGroup providerGroup)
			:
			base(PopupListDisplayItemType.eGroup)
		{
			mProviderGroup = providerGroup;
		}

		Data.PopupListGroup mProviderGroup;

		public Data.PopupListGroup ProviderGroup
		{
			get
			{
				return mProviderGroup;
			}
		}
	}
}
