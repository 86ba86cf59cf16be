/*
 * Drives a PopupListTestForm the way a user would and asserts how the popup responds. Each test
 * builds a fresh fixture, opens the popup with some input text, then acts through the PopupList's
 * notify methods, real xdotool mouse moves and clicks, or the form's location. Every action is
 * followed by a message pump so that WinForms delivers the events before anything is asserted.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Vector.PopupList.Tests {
	/// <summary>
	/// The popup as the user meets it: shown under the editor, driven by keys, wheel and the real
	/// mouse, with tooltips, hiding when the editor's form moves.
	/// </summary>
	public class PopupListViewTests {
		[Fact]
		public void ShowPlacesThePopupUnderTheEditorSizedToItsRowsWithoutTakingFocus() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				t.Open("ban", false);

				Assert.True(t.PopupList.IsShown);
				Rectangle editor = t.TextBox.Parent.RectangleToScreen(t.TextBox.Bounds);
				Assert.Equal(new Point(editor.Left, editor.Bottom), t.PopupList.GetPopupWindow().Location);
				// The "ban" filter leaves two rows, a header and Banana, so the list is exactly
				// two row heights tall.
				Assert.Equal(2 * t.ListView.GetItemRect(0).Height, t.ListView.ClientSize.Height);
				Assert.True(t.TextBox.Focused);

				// New rows hide the popup until the next Show.
				t.PopupList.SetInputText("b", null, false);
				// SetInputText hides a shown popup, so it stays hidden until Show is called again.
				Assert.False(t.PopupList.IsShown);
				t.Open("ban", false);
				t.PopupList.Hide();
				Assert.False(t.PopupList.IsShown);
				// With implicit opening and no match, Show leaves the popup hidden.
				t.Open("zz", false);
				Assert.False(t.PopupList.IsShown);
			}
		}

		[Fact]
		public void NavigationKeysMoveOverHeadersAndStopAtTheEndsAndTheWheelScrolls() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				// Opening explicitly shows the popup even though "zz" matches nothing.
				t.Open("zz", true);
				List<int> rows = new List<int>();
				foreach (Keys key in new[] { Keys.Down, Keys.Up, Keys.Down, Keys.Down, Keys.Down, Keys.Down, Keys.PageDown, Keys.Down, Keys.PageUp }) {
					Assert.True(t.PopupList.NotifyKeyDown(key));
					rows.Add(t.ListView.SelectedIndices[0]);
				}
				// Up from 1 stays at 1 because row 0 is a header. The step from 4 to 6 passes over
				// a header at 5. Down after PageDown stays at 12, the last row.
				Assert.Equal(new[] { 1, 1, 2, 3, 4, 6, 12, 12, 2 }, rows);
				Assert.False(t.PopupList.NotifyKeyDown(Keys.A));

				Assert.True(t.PopupList.NotifyMouseWheel(-120));
				int top = t.ListView.TopItem.Index;
				Assert.True(top > 0);
				t.PopupList.NotifyMouseWheel(120);
				// A wheel delta of 120 scrolls back up by MouseWheelScrollLines rows.
				Assert.Equal(top - SystemInformation.MouseWheelScrollLines, t.ListView.TopItem.Index);
			}
		}

		[Fact]
		public void MouseOnAnItemRaisesItsEventsAndOnAHeaderNone() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				// Shown, hidden by new rows and shown again, as typing does.
				t.Open("a", false);
				// The second Open runs the hide-then-show path that typing causes.
				t.Open("ban", false);
				List<string> events = new List<string>();
				t.PopupList.ItemMouseHover += (sender, e) => events.Add("hover " + e.Item.DisplayText);
				t.PopupList.ItemMouseDown += (sender, e) => events.Add("down " + e.Item.DisplayText);
				t.PopupList.ItemMouseUp += (sender, e) => events.Add("up " + e.Item.DisplayText);
				t.PopupList.ItemClicked += (sender, e) => events.Add("click " + e.Item.DisplayText);
				t.PopupList.ItemDoubleClicked += (sender, e) => events.Add("double click " + e.Item.DisplayText);

				// Row 0 is a header, so a click on it raises no events.
				t.MoveMouseToRow(0);
				PopupListTestForm.Xdotool("click 1");
				// Waiting out DoubleClickTime keeps the next click from counting as the second
				// half of a double click.
				PopupListTestForm.Pump(SystemInformation.DoubleClickTime);
				Assert.Empty(events);

				t.MoveMouseToRow(1);
				PopupListTestForm.Xdotool("click 1");
				PopupListTestForm.Pump(SystemInformation.DoubleClickTime);
				// The click event is raised before the mouse-up event.
				Assert.Equal(new[] { "hover Banana", "down Banana", "click Banana", "up Banana" }, events);
				Assert.Same(t.Banana, t.PopupList.SelectedItem);

				PopupListTestForm.Xdotool("click --repeat 2 --delay 100 1");
				Assert.Contains("double click Banana", events);
			}
		}

		[Fact]
		public void RestingOnAnItemShowsItsTooltipBesideTheListUntilThePopupHides() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				t.Open("apple", false);
				// Row 3 is Apple, and its ToolTipText becomes the Text of the hint form.
				t.MoveMouseToRow(3);

				Form hint = Application.OpenForms.Cast<Form>().Single(form => form.Visible && form.Text == "A red fruit");
				Rectangle list = t.ListView.RectangleToScreen(t.ListView.ClientRectangle);
				Assert.True(hint.Left >= list.Right);
				Assert.Equal(t.ListView.PointToScreen(t.ListView.GetItemRect(3).Location).Y, hint.Top);

				// Reads the list view's private tooltip field by reflection so the test can check
				// its own shown state.
				object tooltip = t.ListView.GetType().GetField("mTooltip", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(t.ListView);
				PropertyInfo tooltipIsShown = tooltip.GetType().GetProperty("IsShown");
				Assert.True((bool)tooltipIsShown.GetValue(tooltip));

				t.PopupList.Hide();
				Assert.False(hint.Visible);
				Assert.False((bool)tooltipIsShown.GetValue(tooltip));
			}
		}

		[Fact]
		public void MovingTheEditorsFormHidesThePopupAndRaisesParentFormDeactivated() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				t.Open("ap", false);
				int deactivated = 0;
				t.PopupList.ParentFormDeactivated += delegate { deactivated++; };

				t.Form.Location = new Point(60, 60);
				// Pumping lets the move events reach the popup before the asserts run.
				PopupListTestForm.Pump(200);

				Assert.False(t.PopupList.IsShown);
				Assert.Equal(1, deactivated);
			}
		}
	}
}
