/*
 * Checks with xUnit what the popup lists and preselects for an input, through PopupListTestForm's
 * provider, its Open helper and its Rows view.
 */
using Vector.PopupList.Data;
using Xunit;

namespace Vector.PopupList.Tests {
	/// <summary>
	/// What the popup lists for the input, through the provider and the display data.
	/// </summary>
	public class PopupListDataTests {
		[Fact]
		public void TypingListsMatchesAfterFourMRUItemsAndPreselectsTheBestMatch() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				t.Open("aP", false);

				// Tools holds no match and goes; Fruit puts its prefix matches first.
				Assert.Equal(new[] { "Recent", "Grape", "Apple", "Maple", "Papaya", "Fruit", "Apple", "apricot", "Grape" }, t.Rows);
				// Index 2 is the MRU Apple, the first row whose text starts with the input. Grape
				// at index 1 only contains it.
				Assert.Equal(2, t.ListView.SelectedIndices[0]);

				// An exact match wins over an earlier prefix match.
				t.Provider.AddMRUItem(new PopupListItem("Apples"));
				t.Open("apple", false);
				// MRU rows keep recency order, so the newly added Apples comes before Apple. In
				// Fruit only Apple still contains 'apple'.
				Assert.Equal(new[] { "Recent", "Apples", "Apple", "Fruit", "Apple" }, t.Rows);
				// Apple at index 2 is picked over the earlier Apples because its text equals the
				// input, whatever the case.
				Assert.Equal(2, t.ListView.SelectedIndices[0]);
			}
		}

		[Fact]
		public void ExplicitOpenListsEveryItemAndPreselectsTheGivenOne() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				// Opened explicitly, every group and item is listed though nothing contains 'zz'.
				// BANANA preselects the provider's Banana by case-insensitive equality.
				t.PopupList.SetInputText("zz", new PopupListItem("BANANA"), true);

				Assert.Equal(new[] { "Recent", "Grape", "Apple", "Maple", "Papaya", "Fruit", "Apple", "apricot", "Banana", "Grape", "Tools", "Hammer", "Saw" }, t.Rows);
				Assert.Same(t.Banana, t.PopupList.SelectedItem);
			}
		}

		[Fact]
		public void ProviderChangesShowInTheNextInput() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				t.Open("ap", false);

				// An equal item already in the MRU list moves to its front.
				t.Provider.AddMRUItem(new PopupListItem("papaya"));
				t.Provider.Groups[1].Items.Add(new PopupListItem("Snap ring"));
				t.Provider.RaiseDataChanged();
				t.Open("ap", false);
				// papaya has replaced Papaya at the front. Tools shows again because its new Snap
				// ring contains 'ap'.
				Assert.Equal(new[] { "Recent", "papaya", "Grape", "Apple", "Maple", "Fruit", "Apple", "apricot", "Grape", "Tools", "Snap ring" }, t.Rows);

				PopupListDataProvider other = new PopupListDataProvider();
				other.Groups.Add(new PopupListGroup("Other"));
				other.Groups[0].Items.Add(new PopupListItem("Sap"));
				t.PopupList.DataProvider = other;
				t.Open("ap", false);
				// The new provider leaves ShowGroupHeaders at its default of false and has no MRU
				// items, so only Sap appears.
				Assert.Equal(new[] { "Sap" }, t.Rows);
			}
		}

		[Fact]
		public void QueryDataProviderHandsTheProviderInBeforeItIsRead() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				t.PopupList.DataProvider = null;
				t.PopupList.QueryDataProvider += delegate { t.PopupList.DataProvider = t.Provider; };

				// FindMatchingItem has to read the provider, so the handler hands it in first.
				Assert.Same(t.Banana, t.PopupList.FindMatchingItem(new PopupListItem("banana")));
				t.PopupList.DataProvider = null;
				// The provider is null again, so opening asks once more. Only Banana contains
				// 'ban', and with no MRU match there is no Recent header.
				t.Open("ban", false);
				Assert.Equal(new[] { "Fruit", "Banana" }, t.Rows);
			}
		}

		[Fact]
		public void FindMatchingItemReturnsTheProvidersEqualItemWhateverTheInput() {
			using (PopupListTestForm t = new PopupListTestForm()) {
				t.Open("zz", false);

				Assert.Same(t.Banana, t.PopupList.FindMatchingItem(new PopupListItem("BANANA")));
				// No item of the provider equals Cherry, so the result is null.
				Assert.Null(t.PopupList.FindMatchingItem(new PopupListItem("Cherry")));
			}
		}
	}
}
