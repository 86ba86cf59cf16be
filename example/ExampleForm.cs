/*
 * Builds a window with one TextBox and a popup list under it, and wires the TextBox's text
 * changes, keys and wheel into the list and the list's clicks back into the TextBox. The list gets
 * its provider lazily, when it raises QueryDataProvider. Typing reopens the list for the new text,
 * and Ctrl+Space opens it explicitly. Enter, a click or a double-click takes an item: its text
 * goes into the TextBox, it moves to the front of the MRU items and the list hides. mTakingItem
 * keeps that write from reopening the list.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Vector.PopupList.Data;

namespace Vector.PopupList.Example {
	/// <summary>
	/// A TextBox with a PopupList under it, doing the caller's part: it hands in the provider,
	/// forwards the text, keys and wheel, and takes the picked item into the TextBox.
	/// </summary>
	public class ExampleForm : Form {
		public ExampleForm() {
			Text = "Vector.PopupList example";
			ClientSize = new Size(320, 240);
			StartPosition = FormStartPosition.Manual;
			Location = new Point(40, 40);

			mTextBox.Location = new Point(20, 20);
			mTextBox.Width = 200;
			mTextBox.TextChanged += new EventHandler(mTextBox_TextChanged);
			mTextBox.KeyDown += new KeyEventHandler(mTextBox_KeyDown);
			mTextBox.MouseWheel += new MouseEventHandler(mTextBox_MouseWheel);
			Controls.Add(mTextBox);

			mPopupList = new PopupList(mTextBox);
			mPopupList.HoverSelection = true;
			mPopupList.QueryDataProvider += new EventHandler<PopupListQueryDataProviderEventArgs>(mPopupList_QueryDataProvider);
			mPopupList.ItemClicked += new PopupList.ItemClickedHandler(mPopupList_ItemClicked);
			// A double-click is handled like a single click, so both take the item.
			mPopupList.ItemDoubleClicked += new PopupList.ItemDoubleClickedHandler(mPopupList_ItemClicked);
			mPopupList.ParentFormDeactivated += new PopupList.ParentFormDeactivatedHandler(mPopupList_ParentFormDeactivated);
		}

		protected override void Dispose(bool disposing) {
			if (disposing) {
				mPopupList.Dispose();
			}
			base.Dispose(disposing);
		}

		private void mPopupList_QueryDataProvider(object sender, PopupListQueryDataProviderEventArgs e) {
			// Only the first query builds a provider. Later ones keep it, so the MRU items
			// gathered by TakeItem last from one opening to the next.
			if (mPopupList.DataProvider == null) {
				mPopupList.DataProvider = CreateDataProvider();
			}
		}

		private static PopupListDataProvider CreateDataProvider() {
			PopupListDataProvider provider = new PopupListDataProvider();
			provider.ShowGroupHeaders = true;
			provider.MRUItems.GroupCaption = "Recently used";
			// The images are added in this order, so ImageIndex 0 draws the red circle and 1 the
			// green one.
			provider.ImageList.Images.Add(CreateImage(Color.Red));
			provider.ImageList.Images.Add(CreateImage(Color.Green));

			PopupListGroup fruit = new PopupListGroup("Fruit");
			fruit.Items.Add(new PopupListItem("Apple") { ImageIndex = 0, ToolTipText = "A red fruit" });
			fruit.Items.Add(new PopupListItem("Apricot") { ToolTipText = "An orange fruit" });
			fruit.Items.Add(new PopupListItem("Banana"));
			fruit.Items.Add(new PopupListItem("Grape") { ImageIndex = 1 });
			provider.Groups.Add(fruit);

			PopupListGroup vegetables = new PopupListGroup("Vegetables");
			vegetables.Items.Add(new PopupListItem("Asparagus") { ImageIndex = 1, ToolTipText = "Green spears" });
			vegetables.Items.Add(new PopupListItem("Carrot"));
			vegetables.Items.Add(new PopupListItem("Potato"));
			provider.Groups.Add(vegetables);
			return provider;
		}

		private static Image CreateImage(Color color) {
			Bitmap image = new Bitmap(16, 16);
			using (Graphics graphics = Graphics.FromImage(image)) {
				graphics.FillEllipse(new SolidBrush(color), 2, 2, 12, 12);
			}
			return image;
		}

		private void mTextBox_TextChanged(object sender, EventArgs e) {
			if (!mTakingItem) {
				OpenPopup(false);
			}
		}

		private void OpenPopup(bool openExplicit) {
			mPopupList.SetInputText(mTextBox.Text, null, openExplicit);
			// Bounds are relative to the TextBox's parent, so they are turned into screen
			// coordinates through that parent.
			mPopupList.Show(mTextBox.Parent.RectangleToScreen(mTextBox.Bounds));
		}

		private void mTextBox_KeyDown(object sender, KeyEventArgs e) {
			// Ctrl+Space is tested first and opens the list explicitly. SuppressKeyPress keeps the
			// space out of the TextBox.
			if (e.KeyData == (Keys.Control | Keys.Space)) {
				OpenPopup(true);
				e.SuppressKeyPress = true;
			} else if (mPopupList.IsNavigationKey(e.KeyData)) {
				// Handled takes the list's answer, so a key the list did not use still reaches the
				// TextBox.
				e.Handled = mPopupList.NotifyKeyDown(e.KeyData);
			} else if (e.KeyData == Keys.Enter) {
				PopupListItem item = mPopupList.SelectedItem;
				if (item == null) {
					// With no selection, Enter falls back to the provider item equal to the typed
					// text, so typing 'apple' finds Apple, since equality ignores case.
					item = mPopupList.FindMatchingItem(new PopupListItem(mTextBox.Text));
				}
				if (item == null) {
					Console.WriteLine("No item matches '{0}'", mTextBox.Text);
				} else {
					TakeItem(item);
				}
				// Enter is swallowed whether or not an item matched.
				e.SuppressKeyPress = true;
			} else if (e.KeyData == Keys.Escape) {
				mPopupList.Hide();
				e.SuppressKeyPress = true;
			}
		}

		private void mTextBox_MouseWheel(object sender, MouseEventArgs e) {
			mPopupList.NotifyMouseWheel(e.Delta);
		}

		private void mPopupList_ItemClicked(object sender, PopupListItemClickedEventArgs e) {
			TakeItem(e.Item);
		}

		private void mPopupList_ParentFormDeactivated(object sender, EventArgs e) {
			Console.WriteLine("Parent form deactivated");
		}

		private void TakeItem(PopupListItem item) {
			// Writing Text raises TextChanged. The flag makes that handler skip reopening the list
			// for the taken text.
			mTakingItem = true;
			mTextBox.Text = item.DisplayText;
			mTextBox.SelectionStart = mTextBox.Text.Length;
			mTakingItem = false;

			// AddMRUItem first removes any item with the same text, whatever the case, so taking
			// Apple twice leaves a single Apple at the front.
			mPopupList.DataProvider.AddMRUItem(item);
			mPopupList.Hide();
			Console.WriteLine("Item taken: {0}", item.DisplayText);
		}

		[STAThread]
		private static void Main() {
			Application.EnableVisualStyles();
			Application.Run(new ExampleForm());
		}

		private TextBox mTextBox = new TextBox();
		private PopupList mPopupList;
		private bool mTakingItem;
	}
}
