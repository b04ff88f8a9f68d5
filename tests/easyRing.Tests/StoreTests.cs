/*
 * Drives search, load-more, browse sorting and media preview against both stores through the Phone
 * helpers, checking the view model's item lists and busy flags. Searches and page loads finish
 * asynchronously, so each step waits until the busy flag clears and the expected item count is
 * reached before asserting. Store menu items are tapped by the Mobiles24 and Amazon indexes, and
 * the browse page's five sort items by 0 to 4. Text written after a Mark is matched to check the
 * messages the page reports.
 */
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;
using static easyRing.Tests.Phone;

namespace easyRing.Tests
{
    public class StoreTests
    {
        /// <summary>
        /// Genre index passed to Browse; for it the tests expect the page title 雷鬼音乐 and exactly
        /// three items.
        /// </summary>
        private const int Reggae = 16;

        [Fact]
        public void SearchOnMobiles24ByEnterDecodesTitles()
        {
            MainPage page = ToMainPage();

            Search(page, Mobiles24, "CLASSIC");

            // The titles contain accented and Cyrillic letters, so this checks that they come back
            // decoded.
            Assert.Equal(new[] { "Moonlight Sonata Ring", "Für Elise Tone", "Четыре Сезона" }, Titles(Model.SearchItems));
            ItemViewModel first = Ui(() => Model.SearchItems[0]);
            Assert.Equal("1004", first.ID);
            Assert.Equal("Classic Keys", first.Uploader);
            // On mobiles24 Info holds a loc= query with the item's ID, the same loc value that
            // appears in this store's preview address below.
            Assert.Equal("loc=1004", first.Info);

            // Any other key leaves the results as they are.
            Ui(() => Named<TextBox>(page, "txtKeyword").PressKey(Key.None));
            Assert.Equal(3, Ui(() => Model.SearchItems.Count));
        }

        [Fact]
        public void SearchOnAmazonByTheFindTapButNotByADrag()
        {
            MainPage page = ToMainPage();
            TapMenu(page, Amazon);
            Rectangle find = Named<Rectangle>(page, "imgFind");
            Ui(() => Named<TextBox>(page, "txtKeyword").Text = "keys");

            // Manipulate(0, 0) is treated as a tap and starts the search; Manipulate(0, 12) below
            // is expected to leave the two results and the rectangle's full opacity untouched.
            Ui(() => find.Manipulate(0, 0));
            WaitFor(() => !Model.BusySearch, "amazon results");

            Assert.Equal(new[] { "Moonlight Sonata Ring", "Für Elise Tone" }, Titles(Model.SearchItems));
            // Amazon items carry a /dp/ product path in Info instead of the loc= query used on
            // mobiles24.
            Assert.Equal("/dp/1004", Ui(() => Model.SearchItems[0].Info));

            Ui(() => find.Manipulate(0, 12));
            Assert.Equal(2, Ui(() => Model.SearchItems.Count));
            Assert.Equal(1.0, Ui(() => find.Opacity));
        }

        [Fact]
        public void SearchWithNoMatchShowsNotFoundOnBothStores()
        {
            MainPage page = ToMainPage();
            foreach (int store in new[] { Mobiles24, Amazon })
            {
                // The mark is taken anew on each pass, so the not-found text must come from this
                // store's search and not from the previous one.
                int mark = Mark();
                Search(page, store, "nothing-like-this");

                Assert.Contains("未找到项目!", OutputSince(mark));
                Assert.Empty(Titles(Model.SearchItems));
                Assert.False(Ui(() => Model.BusySearch));
            }
        }

        [Fact]
        public void LoadMoreAppendsTheNextPageOfASearchOnBothStores()
        {
            MainPage page = ToMainPage();
            Button more = Named<Button>(page, "buttonMoreSearch");
            foreach (int store in new[] { Mobiles24, Amazon })
            {
                Search(page, store, "love");
                // A first page holds ten items; the second page adds two, giving 12, and the
                // twelfth title (index 11) differs per store.
                Assert.Equal(10, Titles(Model.SearchItems).Length);

                Ui(() => more.Tap());
                WaitFor(() => !Model.BusySearch && Model.SearchItems.Count == 12, "the second page");
                Assert.Equal(store == Amazon ? "?? Love" : "夜曲 Love", Titles(Model.SearchItems)[11]);

                // The last page has no next link: a further tap asks for nothing.
                Ui(() => more.Tap());
                // After Settle, neither a busy flag nor extra items may appear.
                Settle();
                Assert.False(Ui(() => Model.BusySearch));
                Assert.Equal(12, Titles(Model.SearchItems).Length);
            }
        }

        [Fact]
        public void LoadMoreAppendsTheNextPageOfABrowse()
        {
            BrowsePage page = Browse(0);
            Button more = Named<Button>(page, "buttonMoreBrowse");
            // Browse pages come ten at a time: 10, then 20, then 25 on the last page; all 25
            // titles must be distinct, so no page is added twice.
            Assert.Equal(10, Titles(Model.BrowseItems).Length);

            Ui(() => more.Tap());
            WaitFor(() => !Model.BusyBrowse && Model.BrowseItems.Count == 20, "the second page");
            Ui(() => more.Tap());
            WaitFor(() => !Model.BusyBrowse && Model.BrowseItems.Count == 25, "the last page");
            Assert.Equal(25, Titles(Model.BrowseItems).Distinct().Count());
        }

        [Fact]
        public void BrowseShowsTheGenreInPopularOrderAndEachSortMenuItemReorders()
        {
            BrowsePage page = Browse(Reggae);

            Assert.Equal("雷鬼音乐", Ui(() => Named<TextBlock>(page, "PageTitle").Text));
            Assert.Equal(new[] { "Island Sunrise", "Dub Love Signal", "Roots Rock Alarm" }, Titles(Model.BrowseItems));

            string[][] orders =
            {
                new[] { "Island Sunrise", "Dub Love Signal", "Roots Rock Alarm" },
                new[] { "Roots Rock Alarm", "Dub Love Signal", "Island Sunrise" },
                new[] { "Roots Rock Alarm", "Island Sunrise", "Dub Love Signal" },
                new[] { "Dub Love Signal", "Island Sunrise", "Roots Rock Alarm" },
                new[] { "Roots Rock Alarm", "Dub Love Signal", "Island Sunrise" },
            };
            // Counting down from 4 means the first tap moves away from the initially selected item
            // 0 and the last tap returns to it, whose order matches the start order in orders[0].
            for (int item = 4; item >= 0; item--)
            {
                TapMenu(page, item);
                // Both conditions must hold: the flag cleared and all three items present again.
                WaitFor(() => !Model.BusyBrowse && Model.BrowseItems.Count == 3, "the reordered genre");

                Assert.Equal(orders[item], Titles(Model.BrowseItems));
                string[] texts = Ui(() => page.ApplicationBar.MenuItems.Cast<ApplicationBarMenuItem>().Select(menu => menu.Text).ToArray());
                // Exactly one of the five menu items, the tapped one, may carry the ♦ prefix.
                Assert.Equal(new[] { item }, Enumerable.Range(0, 5).Where(i => texts[i].StartsWith("♦ ")));
            }
        }

        /// <summary>
        /// With nothing selected the play button says so; with the item at this index selected it
        /// plays the source, and a second tap stops it and restores the play icon.
        /// </summary>
        private static void PreviewPlaysAndStops(PhoneApplicationPage page, string list, int index, string source)
        {
            MediaElement player = Named<MediaElement>(page, "mediaPlayer");
            int mark = Mark();
            // Button 0 of the application bar is the play/stop button; with nothing selected it
            // must only report 未选择项目.
            TapButton(page, 0);
            Assert.Contains("未选择项目", OutputSince(mark));

            Ui(() => Named<ListBox>(page, list).SelectedIndex = index);
            TapButton(page, 0);
            WaitFor(() => player.CurrentState == MediaElementState.Playing, source + " playing");
            Assert.Equal(source, Ui(() => player.Source.OriginalString));
            Assert.Equal("Images/stop_white.png", Icon(page));
            // The progress bar is collapsed once playback has started.
            Assert.Equal(Visibility.Collapsed, Ui(() => Named<ProgressBar>(page, "mediaProgress").Visibility));

            TapButton(page, 0);
            WaitFor(() => player.CurrentState == MediaElementState.Stopped, "the preview stopped");
            // Stopping clears the player's Source as well as setting its state, and the icon goes
            // back to play.
            Assert.Null(Ui(() => player.Source));
            Assert.Equal("Images/play_white.png", Icon(page));
        }

        [Fact]
        public void PreviewOnMainPagePlaysTheStoresSampleAndStops()
        {
            MainPage page = ToMainPage();
            Search(page, Amazon, "keys");
            PreviewPlaysAndStops(page, "listboxSearch", 0, "http://www.amazon.com/sample?id=1004");
            // The sample's address ends where the product page's markup goes on.
            using (new OtherSite(url => ProductPage("1004")))
                PreviewPlaysAndStops(ToMainPage(), "listboxSearch", 0, "http://www.amazon.com/sample?id=1004");

            // A fresh main page is taken for the mobiles24 run; index 2 is the third classic
            // result, whose loc is 1006.
            page = ToMainPage();
            Search(page, Mobiles24, "classic");
            PreviewPlaysAndStops(page, "listboxSearch", 2, "http://www.mobiles24.com/metapreview.php?cat=3&loc=1006");
        }

        [Fact]
        public void PreviewOnBrowsePagePlaysAndStops()
        {
            // Index 1 of the reggae genre plays loc=1002 from the mobiles24 preview address.
            PreviewPlaysAndStops(Browse(Reggae), "listboxBrowse", 1, "http://www.mobiles24.com/metapreview.php?cat=3&loc=1002");
        }
    }
}
