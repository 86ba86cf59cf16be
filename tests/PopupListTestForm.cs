using System;
using System.Diagnostics;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Vector.PopupList.Data;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Vector.PopupList.Tests {
	/// <summary>
	/// A shown Form with a focused TextBox and a PopupList on it, as a caller sets them up, with a
	/// provider of two groups and five MRU items.
	/// </summary>
	public class PopupListTestForm : IDisposable {
		public readonly Form Form = new Form { StartPosition = FormStartPosition.Manual, Location = new Point(40, 40), ClientSize = new Size(320, 240) };
		public readonly TextBox TextBox = new TextBox { Location = new Point(20, 20), Width = 200 };
		public readonly PopupList PopupList;
		public readonly PopupListDataProvider Provider = new PopupListDataProvider { ShowGroupHeaders = true };
		public readonly PopupListItem Apple = new PopupListItem("Apple") { ToolTipText = "A red fruit" };
		public readonly PopupListItem Banana = new PopupListItem("Banana");

		public PopupListTestForm() {
			Form.Controls.Add(TextBox);
			Form.Show();
			Pump(200);
			TextBox.Focus();

			PopupListGroup fruit = new PopupListGroup("Fruit");
			fruit.Items.AddRange(new[] { new PopupListItem("Grape"), new PopupListItem("apricot"), Apple, Banana });
			PopupListGroup tools = new PopupListGroup("Tools");
			tools.Items.AddRange(new[] { new PopupListItem("Hammer"), new PopupListItem("Saw") });
			Provider.Groups.AddRange(new[] { fruit, tools });
			Provider.MRUItems.GroupCaption = "Recent";
			foreach (string text in new[] { "Snap", "Papaya", "Maple", "Apple", "Grape" }) {
				Provider.AddMRUItem(new PopupListItem(text));
			}

			PopupList = new PopupList(TextBox);
			PopupList.DataProvider = Provider;
		}

		public ListView ListView {
			get { return (ListView)PopupList.GetPopupWindow().Controls[0]; }
		}

		/// <summary>
		/// The texts of the listed rows, headers included.
		/// </summary>
		public string[] Rows {
			get { return Enumerable.Range(0, ListView.VirtualListSize).Select(i => ListView.Items[i].Text).ToArray(); }
		}

		public void Open(string text, bool openExplicit) {
			PopupList.SetInputText(text, null, openExplicit);
			PopupList.Show(TextBox.Parent.RectangleToScreen(TextBox.Bounds));
			Pump(200);
		}

		/// <summary>
		/// Moves the real mouse onto a row of the list and rests it there.
		/// </summary>
		public void MoveMouseToRow(int index) {
			Point point = ListView.PointToScreen(new Point(30, ListView.GetItemRect(index).Top + 5));
			Xdotool("mousemove " + point.X + " " + point.Y);
			Pump(SystemInformation.MouseHoverTime + 300);
		}

		public static void Xdotool(string arguments) {
			Process.Start("xdotool", arguments).WaitForExit();
			Pump(100);
		}

		public static void Pump(int milliseconds) {
			DateTime end = DateTime.Now.AddMilliseconds(milliseconds);
			while (DateTime.Now < end) {
				Application.DoEvents();
				System.Threading.Thread.Sleep(10);
			}
		}

		public void Dispose() {
			PopupList.Dispose();
			Form.Dispose();
		}
	}
}
