/*
 * End-to-end tests of the ringtone download queue, run against the one app Phone starts and driven
 * on its UI thread. Each test resets to an idle downloader, an empty queue and an empty isolated
 * store. It then queues items from the search, browse or download pages, or writes a download.list
 * and restores it, and waits for the queue to drain. Results are read back from the store, where
 * the assertions expect N.mp3 with the audio and N.pls with the title on its first line, numbered
 * from 0. They are also read from what the app wrote to standard output since a mark.
 */
using System;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Text;
using System.Threading;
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
    public class DownloadTests
    {
        /// <summary>
        /// Address prefixes on the replacement sites: an item's ID appended gives the address whose
        /// bytes a saved N.mp3 must equal, e.g. AmazonSample + "1004" for the first test's first
        /// download.
        /// </summary>
        private const string AmazonSample = "http://www.amazon.com/sample?id=";
        private const string Mobiles24Audio = "http://www.mobiles24.com/metapreview.php?cat=3&loc=";

        /// <summary>An idle downloader, an empty queue and an empty isolated store.</summary>
        private static void Reset()
        {
            // Waiting first keeps a download still running from an earlier test from writing into
            // the store after it has been cleared.
            WaitFor(() => !Downloader.isBusy, "the downloader to be idle");
            Ui(() => Model.DownloadingItems.Clear());
            ClearStore();
        }

        private static string[] Downloaded()
        {
            return Ui(() => Model.DownloadedItems.Select(item => item.Title).ToArray());
        }

        /// <summary>
        /// One seven-line record of download.list, each line ending in \n: "0", the ID, the info,
        /// an empty line, the title, "artist" and the store's location name.
        /// </summary>
        private static string Line(string id, string info, string title, string location)
        {
            return "0\n" + id + "\n" + info + "\n\n" + title + "\nartist\n" + location + "\n";
        }

        /// <summary>Writes download.list and restores it, paused, as the Activated event does.</summary>
        private static void Restore(string list)
        {
            WriteStore("download.list", Encoding.UTF8.GetBytes(list));
            Ui(() => PhoneApplicationService.Current.RaiseActivated());
            // Counts the records: n records hold 7n newlines, so Split gives 7n + 1 pieces and
            // integer division by 7 gives n, e.g. three records give 22 / 7 = 3.
            WaitFor(() => Model.DownloadingItems.Count == list.Split('\n').Length / 7, "the restored queue");
        }

        private static DownloadPage OpenDownloadPage()
        {
            // On MainPage the third application bar button leads to the download page.
            TapButton(ToMainPage(), 2);
            Settle();
            return Current<DownloadPage>();
        }

        /// <summary>A tap on the downloading list's row or cancel square, as the row's template would raise it.</summary>
        private static void TapRow<T>(DownloadPage page, string handler, string id) where T : System.Windows.FrameworkElement, new()
        {
            Ui(() =>
            {
                // Only Tag is set, with the item's ID, so the handler gets nothing else to tell
                // the rows apart.
                var element = new T { Tag = id };
                // Binds the page's handler by its method name, so a handler that is not found
                // throws here rather than failing later in the assertions.
                element.ManipulationCompleted += (EventHandler<ManipulationCompletedEventArgs>)Delegate.CreateDelegate(
                    typeof(EventHandler<ManipulationCompletedEventArgs>), page, handler);
                element.Manipulate(0, 0);
            });
        }

        [Fact]
        public void DownloadFromMainPageSavesEachRingtoneInTurn()
        {
            Reset();
            MainPage page = ToMainPage();

            Search(page, Amazon, "keys");
            Ui(() => Named<ListBox>(page, "listboxSearch").SelectedIndex = 0);
            TapButton(page, 1);
            Settle();
            DownloadPage downloads = Current<DownloadPage>();
            // A download started from MainPage opens DownloadPage on its first pivot item, the
            // queue.
            Assert.Equal(0, Ui(() => Named<Pivot>(downloads, "pivotController").SelectedIndex));

            // Queued while the first download may still be running; both must end up saved, the
            // Amazon one as 0 and this one as 1.
            page = ToMainPage();
            Search(page, Mobiles24, "classic");
            Ui(() => Named<ListBox>(page, "listboxSearch").SelectedIndex = 2);
            TapButton(page, 1);

            WaitFor(() => Model.DownloadingItems.Count == 0 && Model.DownloadedItems.Count == 2, "both downloads");
            Assert.Equal(Fetch(AmazonSample + "1004"), ReadStore("0.mp3"));
            Assert.Equal("Moonlight Sonata Ring", ReadStoreText("0.pls").Split('\n')[0].TrimEnd());
            Assert.Equal(Fetch(Mobiles24Audio + "1006"), ReadStore("1.mp3"));
            Assert.Equal("Четыре Сезона", ReadStoreText("1.pls").Split('\n')[0].TrimEnd());
            // Sorted ordinally so that only which titles are listed is checked, not their order.
            Assert.Equal(new[] { "Moonlight Sonata Ring", "Четыре Сезона" }, Downloaded().OrderBy(title => title, StringComparer.Ordinal));
            // Once the queue is empty the saved queue file is gone.
            Assert.False(StoreHas("download.list"));

            // The sample's address ends where the product page's markup goes on.
            page = ToMainPage();
            Search(page, Amazon, "keys");
            byte[] audio = Fetch(AmazonSample + "1005");
            // Every other address, the product page's included, gets ProductPage's markup, so the
            // audio comes back only if the app requests exactly the sample address, with the
            // escaping undone and the trailing markup cut off.
            using (new OtherSite(url => url == AmazonSample + "1005" ? audio : ProductPage("1005")))
            {
                Ui(() => Named<ListBox>(page, "listboxSearch").SelectedIndex = 1);
                TapButton(page, 1);
                WaitFor(() => Model.DownloadingItems.Count == 0 && Model.DownloadedItems.Count == 3, "the download from a page with markup after the address");
            }
            // The third file, so numbered 2 after 0 and 1 above.
            Assert.Equal(audio, ReadStore("2.mp3"));
        }

        [Fact]
        public void DownloadFromBrowsePage()
        {
            Reset();
            BrowsePage page = Browse(16);

            Ui(() => Named<ListBox>(page, "listboxBrowse").SelectedIndex = 0);
            TapButton(page, 1);
            Settle();
            // Current throws unless the tap navigated to DownloadPage.
            Current<DownloadPage>();

            WaitFor(() => Model.DownloadingItems.Count == 0 && Model.DownloadedItems.Count == 1, "the download");
            Assert.Equal(Fetch(Mobiles24Audio + "1001"), ReadStore("0.mp3"));
            Assert.Equal(new[] { "Island Sunrise" }, Downloaded());
        }

        [Fact]
        public void DownloadOfAMissingRingtoneFailsAndSaysSo()
        {
            Reset();
            MainPage page = ToMainPage();
            TapMenu(page, Mobiles24);
            int mark = Mark();

            Ui(() =>
            {
                // An item no search returned, added by hand and selected as the last row so that
                // the download button queues it.
                Model.SearchItems.Add(new ItemViewModel { ID = "9999", Title = "Missing Tone", Info = "loc=9999" });
                Named<ListBox>(page, "listboxSearch").SelectedIndex = Model.SearchItems.Count - 1;
            });
            TapButton(page, 1);

            // Status texts are matched exactly, trailing spaces included.
            WaitFor(() => Model.DownloadingItems[0].DownloadStatus == "下载失败           ", "the failure mark");
            Assert.Contains("无法下载 '              Missing Tone'", OutputSince(mark));
            // A failed download still leaves the downloader idle.
            Assert.False(Downloader.isBusy);
        }

        [Fact]
        public void TappingARestoredRowResumesThePartialFile()
        {
            Reset();
            byte[] audio = Fetch(AmazonSample + "1005");
            // A partial file of the first 20000 bytes stands where the restored item's download
            // writes.
            WriteStore("0.mp3", audio.Take(20000).ToArray());
            Restore(Line("1005", "/dp/1005", "Für Elise Tone", "amazon"));
            // A restored queue waits paused, with the pending status, until a row is tapped.
            Assert.True(Downloader.pauseDownload);
            Assert.Equal("待定...     ", Ui(() => Model.DownloadingItems[0].DownloadStatus));

            TapRow<StackPanel>(OpenDownloadPage(), "panelItem_ManipulationCompleted", "1005");

            WaitFor(() => Model.DownloadingItems.Count == 0, "the resumed download");
            Assert.Equal(audio, ReadStore("0.mp3"));
            Assert.Equal("Für Elise Tone", ReadStoreText("0.pls").Split('\n')[0].TrimEnd());

            // A server that ignores the range sends the whole file, which replaces the partial one.
            ClearStore();
            WriteStore("0.mp3", audio.Take(20000).ToArray());
            Restore(Line("1005", "loc=1005", "Für Elise Tone", "mobiles24"));
            DownloadPage page = OpenDownloadPage();
            using (new OtherSite(url => audio))
            {
                TapRow<StackPanel>(page, "panelItem_ManipulationCompleted", "1005");
                WaitFor(() => Model.DownloadingItems.Count == 0, "the download that ignored the range");
            }
            // Equal to the audio, not 20000 bytes plus the whole audio, so the full answer
            // replaced the partial file instead of being appended to it.
            Assert.Equal(audio, ReadStore("0.mp3"));
        }

        [Fact]
        public void CancelRemovesAWaitingItemOrMovesOnFromTheHead()
        {
            Reset();
            Restore(Line("1001", "loc=1001", "Island Sunrise", "mobiles24")
                + Line("1002", "loc=1002", "Dub Love Signal", "mobiles24")
                + Line("1003", "loc=1003", "Roots Rock Alarm", "mobiles24"));
            DownloadPage page = OpenDownloadPage();

            // 1003 is waiting, not at the head, so the cancel just drops it and saves the shorter
            // queue.
            TapRow<Rectangle>(page, "imgCancel_ManipulationCompleted", "1003");
            Assert.Equal(new[] { "1001", "1002" }, Ui(() => Model.DownloadingItems.Select(item => item.ID).ToArray()));
            // Two records remain: 2 × 7 = 14 lines once the final newline is trimmed.
            Assert.Equal(14, ReadStoreText("download.list").TrimEnd('\n').Split('\n').Length);

            // Cancelling the head removes it and starts the next item, 1002, which is saved as
            // 0.mp3 and leaves the queue empty.
            TapRow<Rectangle>(page, "imgCancel_ManipulationCompleted", "1001");
            WaitFor(() => Model.DownloadingItems.Count == 0 && Model.DownloadedItems.Count == 1, "the next item's download");
            Assert.Equal(new[] { "Dub Love Signal" }, Downloaded());
            Assert.Equal(Fetch(Mobiles24Audio + "1002"), ReadStore("0.mp3"));
            Assert.False(StoreHas("download.list"));
        }

        [Fact]
        public void PauseStopsTheRunningDownloadUntilItIsTappedAgain()
        {
            Reset();
            MainPage page = ToMainPage();
            Search(page, Mobiles24, "classic");
            int paused = 0;
            try
            {
                Ui(() =>
                {
                    // Counts calls of the downloader's pause hook; selecting, tapping download and
                    // pausing in one UI call makes the pause land before the download can finish.
                    Downloader.fnPaused = () => paused++;
                    Named<ListBox>(page, "listboxSearch").SelectedIndex = 0;
                    ((ApplicationBarIconButton)page.ApplicationBar.Buttons[1]).Tap();
                    Downloader.Pause();
                });
                // Gives the running download time to stop before the counts are read.
                Thread.Sleep(500);
                Settle();
                Assert.Equal(1, paused);
                Assert.Equal(1, Ui(() => Model.DownloadingItems.Count));
                // No title file, so the paused download did not complete.
                Assert.False(StoreHas("0.pls"));

                // 1004 is the first "classic" result's ID, as the audio checked below shows.
                TapRow<StackPanel>(Current<DownloadPage>(), "panelItem_ManipulationCompleted", "1004");
                WaitFor(() => Model.DownloadingItems.Count == 0, "the resumed download");
                Assert.Equal(Fetch(Mobiles24Audio + "1004"), ReadStore("0.mp3"));
            }
            finally
            {
                // The app is shared by all tests, so the hook must not outlive this one.
                Downloader.fnPaused = null;
            }
        }

        [Fact]
        public void DownloadedRingtonesPlaySaveUnderTheTrialAndDelete()
        {
            Reset();
            // Files written straight into the store show up as a downloaded ringtone when the page
            // opens.
            WriteStore("0.mp3", Fetch(Mobiles24Audio + "1020"));
            WriteStore("0.pls", Encoding.UTF8.GetBytes("Ding Message\n"));
            DownloadPage page = OpenDownloadPage();
            Pivot pivot = Named<Pivot>(page, "pivotController");
            ListBox list = Named<ListBox>(page, "listboxDownloaded");
            MediaElement player = Named<MediaElement>(page, "mediaPlayer");

            // With something downloaded, the page opens on its second pivot item, with the
            // application bar shown.
            Assert.Equal(1, Ui(() => pivot.SelectedIndex));
            Assert.True(Ui(() => page.ApplicationBar.IsVisible));
            Assert.Equal(new[] { "Ding Message" }, Downloaded());

            int mark = Mark();
            TapButton(page, 0);
            TapButton(page, 1);
            TapButton(page, 2);
            // Each of the three buttons reports that nothing is selected; Split yields one piece
            // more than the number of occurrences.
            Assert.Equal(3, OutputSince(mark).Split("未选择项目").Length - 1);

            // A selection that leaving the page cleared is none on return.
            Ui(() => list.SelectedIndex = 0);
            Ui(() => RunningApp.RootFrame.Navigate(new Uri("/MainPage.xaml", UriKind.Relative)));
            Settle();
            Ui(() => RunningApp.RootFrame.GoBack());
            Settle();
            mark = Mark();
            TapButton(page, 2);
            Assert.Contains("未选择项目", OutputSince(mark));
            Assert.Equal(new[] { "Ding Message" }, Downloaded());

            Ui(() => list.SelectedIndex = 0);
            // Button 0 plays the selected clip and, tapped again, stops it; its icon flips between
            // stop and play.
            TapButton(page, 0);
            WaitFor(() => player.CurrentState == MediaElementState.Playing, "the clip playing");
            Assert.Equal("Images/stop_white.png", Icon(page));
            TapButton(page, 0);
            WaitFor(() => player.CurrentState == MediaElementState.Stopped, "the clip stopped");
            Assert.Equal("Images/play_white.png", Icon(page));

            // Two saves are already counted, so this save makes three and the next one reaches the
            // trial's limit.
            Ui(() => IsolatedStorageSettings.ApplicationSettings["SavedRingtones"] = 2);
            mark = Mark();
            TapButton(page, 1);
            WaitFor(() => OutputSince(mark).Contains("保存已完成"), "the save");
            Assert.Equal(3, Ui(() => IsolatedStorageSettings.ApplicationSettings["SavedRingtones"]));

            mark = Mark();
            TapButton(page, 1);
            Settle();
            // Over the limit, the app says so and points to the store instead of saving, and the
            // count stays at 3.
            Assert.Contains("试用版模式最多只能允许三个手机铃声", OutputSince(mark));
            Assert.Contains("Marketplace: the store would open", OutputSince(mark));
            Assert.DoesNotContain("保存已完成", OutputSince(mark));
            Assert.Equal(3, Ui(() => IsolatedStorageSettings.ApplicationSettings["SavedRingtones"]));

            // Delete removes the row and both of its files.
            TapButton(page, 2);
            Assert.Empty(Downloaded());
            Assert.False(StoreHas("0.mp3"));
            Assert.False(StoreHas("0.pls"));

            Ui(() => pivot.SelectedIndex = 0);
            // The application bar is hidden on the queue's pivot item.
            Assert.False(Ui(() => page.ApplicationBar.IsVisible));
        }

        [Fact]
        public void ACancelOutsideTheQueueReachesTheErrorServer()
        {
            Reset();
            DownloadPage page = OpenDownloadPage();
            int mark = Mark();

            // The queue is empty, so no item has this ID; the ArgumentOutOfRangeException this
            // raises is expected in the error report the app writes to output.
            TapRow<Rectangle>(page, "imgCancel_ManipulationCompleted", "1001");

            WaitFor(() => OutputSince(mark).Contains("Error report from easyTube: 取消:    System.ArgumentOutOfRangeException"), "the error report");
        }
    }
}
