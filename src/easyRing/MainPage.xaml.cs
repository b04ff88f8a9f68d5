/*
 * Drives the ringtone search, preview and download page. The "Location" setting ("amazon" or
 * anything else, treated as mobiles24) picks the source that searches, previews and downloads use.
 * The item tapped in the results list is kept in App.selectedItem, which the Play and Download
 * buttons then use. The first app bar button's icon doubles as the preview state: the play icon
 * means idle and the stop icon means a preview is loading or running. An amazon preview fetches a
 * page asynchronously and GetByteAsyncDownload pulls the audio link from it; a mobiles24 preview
 * plays its address directly. Downloader callbacks and network callbacks reach the UI only through
 * the Dispatcher.
 */
using System;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;
using System.Text;
using System.Runtime.Serialization.Json;


namespace easyRing
{
    public partial class MainPage : PhoneApplicationPage
    {
        /// <summary>
        /// Binds the page to the shared view model, rescans pending downloads and hooks this page's
        /// handlers into Downloader, so that completion, failure and progress reports update this
        /// page.
        /// </summary>
        public MainPage()
        {
            InitializeComponent();
            DataContext = App.ViewModel;

            Downloader.ScanDownloadList();
            Downloader.fnCompleted = DownloadCompleted;
            Downloader.fnFailed = DownloadFailed;
            Downloader.fnProgress = DownloadProgress;

            Loaded += new RoutedEventHandler(MainPage_Loaded);
        }

        protected override void OnNavigatedTo(System.Windows.Navigation.NavigationEventArgs e)
        {
            base.OnNavigatedTo(e);

        }

        /// <summary>
        /// Leaving the page stops any preview and hides the progress indicator.
        /// GetByteAsyncDownload checks that indicator before playing, so a response that arrives
        /// later does not start playback. Selections are cleared so Play and Download report no
        /// selection until the user picks again.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            
            // XNA's FrameworkDispatcher is pumped before media calls throughout this page, because
            // XNA media classes need it when no XNA game loop runs.
            FrameworkDispatcher.Update();
            mediaPlayer.Stop();
            mediaPlayer.Source = null;
            mediaProgress.Visibility = Visibility.Collapsed;

            // Setting -1 raises SelectionChanged with no added item, so no new selection is stored
            // and FolderListBox does not navigate.
            listboxSearch.SelectedIndex = -1;
            FolderListBox.SelectedIndex = -1;
            App.selectedItem = null;

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Resets the play icon and makes sure "Location" exists, defaulting to amazon on first
        /// run. The ♦ in the menu marks the active source.
        /// </summary>
        private void MainPage_Loaded(object sender, RoutedEventArgs e)
        {

            Uri uri = new Uri("Images/play_white.png", UriKind.RelativeOrAbsolute);
            ((ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IconUri = uri;

            if (!IsolatedStorageSettings.ApplicationSettings.Contains("Location"))
            {
                IsolatedStorageSettings.ApplicationSettings["Location"] = "amazon";
                ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[0])).Text = "♦ amazon.com";
                ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[1])).Text = "mobiles24.com";
                // On first run the marks are already set, so the check below is not needed.
                return;
            }

            // Any stored value other than "amazon" is shown as mobiles24.
            if ((string)IsolatedStorageSettings.ApplicationSettings["Location"] == "amazon")
            {
                ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[0])).Text = "♦ amazon.com";
                ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[1])).Text = "mobiles24.com";
            }
            else
            {
                ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[0])).Text = "amazon.com";
                ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[1])).Text = "♦ mobiles24.com";
            }
        }

        /// <summary>
        /// Dims the find button while it is pressed as touch feedback.
        /// </summary>
        private void imgFind_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
           
            
            (sender as System.Windows.Shapes.Rectangle).Opacity = 0.5;

        }

        /// <summary>
        /// Restores the button and starts a search only on a tap; any error is shown to the user.
        /// </summary>
        private void imgFind_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
           
            try
            {
                (sender as System.Windows.Shapes.Rectangle).Opacity = 1;
                // A release after the finger has moved counts as a drag, not a tap, so no search
                // starts.
                if (e.TotalManipulation.Translation.X != 0 || e.TotalManipulation.Translation.Y != 0)
                {
                    return;
                }

                App.ViewModel.StartDownloadSearch((string)IsolatedStorageSettings.ApplicationSettings["Location"], txtKeyword.Text);

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
            
        }

        /// <summary>
        /// Only the selected row shows a check: Check holds the image path of the check mark, so
        /// the row left behind gets an empty path and the new row gets the mark and becomes
        /// App.selectedItem.
        /// </summary>
        private void listboxSearch_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 1)
            {
                ItemViewModel itm = (ItemViewModel)e.RemovedItems[0];
                itm.Check = "";
            }

            if (e.AddedItems.Count == 1)
            {
                App.selectedItem = (ItemViewModel)e.AddedItems[0];
                App.selectedItem.Check = "/easyRing;component/images/check.png";
            }

        }

        private void txtKeyword_KeyUp(object sender, KeyEventArgs e)
        {

            try
            {
                
                // Enter starts the search. Focus() takes focus away from the text box, which
                // closes the on-screen keyboard.
                if (e.Key == Key.Enter)
                {
                    Focus();
                    App.ViewModel.StartDownloadSearch((string)IsolatedStorageSettings.ApplicationSettings["Location"], (sender as TextBox).Text);
                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
 
        }

        /// <summary>
        /// The app bar with play and download is shown only on the first pivot item.
        /// </summary>
        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if ((sender as Pivot).SelectedIndex == 0)
                {
                    ApplicationBar.IsVisible = true;

                }
                else
                {
                    ApplicationBar.IsVisible = false;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The folder's list index is passed to BrowsePage as linkid.
        /// </summary>
        private void FolderListBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {

                int index = (sender as ListBox).SelectedIndex;

                if (index != -1)
                {
                    NavigationService.Navigate(new Uri("/BrowsePage.xaml?linkid=" + index, UriKind.Relative));

                }

            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// Callback for the amazon preview request, run off the UI thread, with the request carried
        /// in AsyncState. Because AllowReadStreamBuffering is set, the body is fully buffered and
        /// its Length is known, so it is read into one array and decoded as UTF-8.
        /// </summary>
        private void GetByteAsyncDownload(IAsyncResult res)
        {
            HttpWebRequest MyReq = (HttpWebRequest)res.AsyncState;
            HttpWebResponse response = null;

            


            try
            {


                response = (HttpWebResponse)(MyReq.EndGetResponse(res));
                Stream s = response.GetResponseStream();
                long l = s.Length;

                byte[] b = new Byte[l];

                s.Read(b, 0, (int)l);
                string str = Encoding.GetEncoding("utf-8").GetString(b, 0, (int)l);

                
                s.Close();
                response.Close();

                string link = null;

                // The preview address is taken from "URL=http" to the quote, bracket or space where
                // the page's markup goes on, or to the end of the body.
                int indSrc = str.IndexOf("URL=http");
                if (indSrc >= 0)
                {
                    int indEnd = str.IndexOfAny(Mobiles24Services.urlEndChars, indSrc);
                    // The +4 skips "URL=". For example, if indSrc is 10 and the end char is at 40,
                    // Substring(14, 26) keeps the 26 characters from "http" up to, but not
                    // including, the end char.
                    link = indEnd < 0 ? str.Substring(indSrc + 4) : str.Substring(indSrc + 4, indEnd - indSrc - 4);
                    // Only these five percent-escapes are undone; any other escape stays in the
                    // link as it is.
                    link = link.Replace("%3A", ":");
                    link = link.Replace("%2F", "/");
                    link = link.Replace("%3F", "?");
                    link = link.Replace("%3D", "=");
                    link = link.Replace("%26", "&");

                    // If no link is found, nothing is played and the progress indicator stays
                    // visible. A preview stopped, or a page left, before the link came has hidden
                    // the indicator, and then nothing is played either.
                    Deployment.Current.Dispatcher.BeginInvoke(delegate
                    {
                        if (mediaProgress.Visibility != Visibility.Visible) return;

                        FrameworkDispatcher.Update();
                        mediaPlayer.Volume = 1.0;
                        // Sets both the page's MediaElement (mediaPlayer) and the XNA MediaPlayer
                        // class to full volume.
                        MediaPlayer.Volume = 1;
                        mediaPlayer.Source = new Uri(link, UriKind.Absolute);


                    });
                }

                
            }
            catch (Exception ex)
            {
                // On any failure the response is closed. The UI is then reset to idle on the UI
                // thread before the error is shown.
                if (response != null) response.Close();
                Deployment.Current.Dispatcher.BeginInvoke(delegate
                {
                    mediaProgress.Visibility = Visibility.Collapsed;
                    ((ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IconUri = new Uri("Images/play_white.png", UriKind.RelativeOrAbsolute);
                    MessageBox.Show(ex.Message);
                });
            }

        }



        /// <summary>
        /// Toggles the preview. Uri's == compares by value, so the current icon tells whether to
        /// start or stop.
        /// </summary>
        private void Play_Click(object sender, EventArgs e)
        {
            if (App.selectedItem != null)
            {
                Uri uriStop = new Uri("Images/stop_white.png", UriKind.RelativeOrAbsolute);

                Uri uriPlay = new Uri("Images/play_white.png", UriKind.RelativeOrAbsolute);

                if (((ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IconUri == uriPlay)
                {
                    bool bContinue = true;

                    // If other music is playing through XNA's MediaPlayer, the user is asked
                    // first. OK stops that music and goes on; Cancel leaves it playing and does
                    // not start a preview.
                    if (MediaPlayer.State == MediaState.Playing)
                    {
                        MessageBoxResult result =
                            MessageBox.Show("你想要停止当前的音乐播放吗?                        ", "easyTube", MessageBoxButton.OKCancel);
                        if (result == MessageBoxResult.OK)
                        {
                            FrameworkDispatcher.Update();
                            MediaPlayer.Stop();
                            bContinue = true;
                        }
                        else
                        {
                            bContinue = false;

                        }
                    }

                    if (bContinue)
                    {
                        // Amazon: the stop icon and the indicator are set before the request.
                        // Pressing again hides the indicator, and the pending callback then drops
                        // its link. Info is appended as a path on the site.
                        if ((string)IsolatedStorageSettings.ApplicationSettings["Location"] == "amazon")
                        {
                            mediaProgress.Visibility = Visibility.Visible;
                            ((ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IconUri = uriStop;

                            FrameworkDispatcher.Update();
                            mediaPlayer.AutoPlay = true;


                            HttpWebRequest MyReq = (HttpWebRequest)HttpWebRequest.Create(new Uri("http://www.amazon.com" + App.selectedItem.Info, UriKind.Absolute));
                            MyReq.AllowReadStreamBuffering = true;

                            MyReq.Method = "GET";

                            MyReq.BeginGetResponse(new AsyncCallback(GetByteAsyncDownload), MyReq);

                        }
                        else
                        {
                            // Mobiles24: Info is appended to the preview query, and the address is
                            // given straight to the MediaElement with no page parsing.
                            mediaProgress.Visibility = Visibility.Visible;
                            ((ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IconUri = uriStop;

                            FrameworkDispatcher.Update();
                            mediaPlayer.AutoPlay = true;
                            mediaPlayer.Volume = 1.0;
                            MediaPlayer.Volume = 1;
                            mediaPlayer.Source = new Uri("http://www.mobiles24.com/metapreview.php?cat=3&" + App.selectedItem.Info, UriKind.Absolute);
                        }

                    }

                }
                else
                {
                    
                    // Stop branch: returns to idle and releases the media source.
                    mediaProgress.Visibility = Visibility.Collapsed;
                    ((ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IconUri = uriPlay;
                    FrameworkDispatcher.Update();
                    mediaPlayer.Stop();
                    mediaPlayer.Source = null;
                }

            }
            else
            {
                // Shown when nothing is selected.
                MessageBox.Show("未选择项目           ", "easyRing", MessageBoxButton.OK);
            }


        }

        /// <summary>
        /// Tags the selected item with the current source, opens DownloadPage on its first pivot
        /// item and queues the item in Downloader. Any exception is ignored.
        /// </summary>
        private void Download_Click(object sender, EventArgs e)
        {
            try
            {
                if (App.selectedItem != null)
                {
                    DownloadPage.pivot = 0;
                    if ((string)IsolatedStorageSettings.ApplicationSettings["Location"] == "amazon")
                    {
                        App.selectedItem.Location = "amazon";
                    }
                    else
                    {
                        App.selectedItem.Location = "mobiles24";
                    }
                    NavigationService.Navigate(new Uri("/DownloadPage.xaml", UriKind.Relative));
                    Downloader.AddDownload(App.selectedItem, 1);
                }
                else
                {
                    MessageBox.Show("未选择项目           ", "easyRing", MessageBoxButton.OK);
                }
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Opens DownloadPage on its second pivot item.
        /// </summary>
        private void Ringtone_Click(object sender, EventArgs e)
        {
            try
            {
                DownloadPage.pivot = 1;
                NavigationService.Navigate(new Uri("/DownloadPage.xaml", UriKind.Relative));
            }
            catch (Exception)
            {


            }

        }

        /// <summary>
        /// Downloader callbacks are marshalled to the UI thread. Once a download completes, the
        /// clip list is enumerated again.
        /// </summary>
        private void DownloadCompleted(string title)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                Explorer.EnumClips();
            });
        }

        /// <summary>
        /// Marks the first entry of DownloadingItems as failed and names the title. If that entry
        /// is absent, the error is swallowed and only the message appears.
        /// </summary>
        private void DownloadFailed(string title)
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                try
                {
                    App.viewModel.DownloadingItems[0].DownloadStatus = "下载失败           ";
                }
                catch (Exception)
                {


                }
                MessageBox.Show("无法下载 '              " + title + "'", "easyRing", MessageBoxButton.OK);
            });
        }

        /// <summary>
        /// Shows the progress of the first DownloadingItems entry as Downloader.downloadedBytes
        /// divided by 1024, in KB.
        /// </summary>
        private void DownloadProgress()
        {
            Deployment.Current.Dispatcher.BeginInvoke(delegate
            {
                try
                {
                    App.viewModel.DownloadingItems[0].DownloadStatus = "已下载:        " + (Downloader.downloadedBytes / 1024) + "KB";
                }
                catch (Exception)
                {


                }
            });
        }

        /// <summary>
        /// Playing hides the loading indicator. Stopped or Paused puts back the play icon, so the
        /// next press starts a new preview. Other states, such as buffering, change nothing.
        /// </summary>
        private void OnMediaStatusChanged(object sender, RoutedEventArgs args)
        {

            if (mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Playing)
            {

                mediaProgress.Visibility = Visibility.Collapsed;
            }
            else if (mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Stopped ||
                mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Paused)
            {
                Uri uri = new Uri("Images/play_white.png", UriKind.RelativeOrAbsolute);
                ((ApplicationBarIconButton)(ApplicationBar.Buttons[0])).IconUri = uri;
            }
        }

        /// <summary>
        /// The choice is saved to settings, where later searches, previews and downloads read it.
        /// </summary>
        private void OptionAmazon_Click(object sender, EventArgs e)
        {
            ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[0])).Text = "♦ amazon.com";
            ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[1])).Text = "mobiles24.com";
            IsolatedStorageSettings.ApplicationSettings["Location"] = "amazon";
        }

        private void OptionMobiles24_Click(object sender, EventArgs e)
        {
            ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[0])).Text = "amazon.com";
            ((ApplicationBarMenuItem)(ApplicationBar.MenuItems[1])).Text = "♦ mobiles24.com";
            IsolatedStorageSettings.ApplicationSettings["Location"] = "mobiles24";
        }
    }
}
