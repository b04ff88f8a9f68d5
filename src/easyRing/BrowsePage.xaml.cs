/*
 * Shows the ringtones of one folder from the shared view model and lets the user re-sort, preview
 * and queue a download. PageLoaded reads a folder index from the query string, records that
 * folder's link and starts a browse request with the current sort key. The menu handlers change
 * the sort key and repeat the request. The selected item is shared through App.selectedItem:
 * Play_Click streams it in the page's media element and Download_Click passes it to Downloader.
 * The first app bar button's icon doubles as the play/stop state, and Play_Click and
 * OnMediaStatusChanged keep it in step.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;

namespace easyRing
{
	public partial class BrowsePage : PhoneApplicationPage
	{
		/// <summary>
		/// Current sort key passed to StartDownloadBrowse. Each sort menu handler replaces it, and
		/// PageLoaded reuses it, so reloading this page instance keeps the last chosen order.
		/// </summary>
		string ordermode="popular";
		/// <summary>
		/// Link of the folder opened in PageLoaded. It stays empty when the query string has no
		/// linkid, and the sort handlers then request with an empty link.
		/// </summary>
		string folderlink=string.Empty;
		public BrowsePage()
		{
			InitializeComponent();
            // Loaded fires again each time this page instance returns to the visual tree, so the
            // browse request is repeated on every return.
            this.Loaded += new RoutedEventHandler(PageLoaded);
            this.DataContext = App.ViewModel;
		}

        /// <summary>
        /// Leaving the page stops the preview and clears the selection. Setting SelectedIndex to -1
        /// raises SelectionChanged, which removes the check image from the previously selected
        /// item.
        /// </summary>
        protected override void OnNavigatedFrom(System.Windows.Navigation.NavigationEventArgs e)
        {
            FrameworkDispatcher.Update();
            mediaPlayer.Stop();
            mediaPlayer.Source = null;
            listboxBrowse.SelectedIndex = -1;
            App.selectedItem = null;

            base.OnNavigatedFrom(e);
        }

        /// <summary>
        /// Resets the play button icon, because playback was stopped on leaving. For linkid=2 the
        /// title, link and request come from FolderItems[2]. short.Parse throws on text that is not
        /// a number or is above 32767, indexing throws on a bad index, and the catch shows either
        /// message.
        /// </summary>
        private void PageLoaded(object sender, RoutedEventArgs e)
        {
            try
            {
                Uri NewSource = new Uri("Images/play_white.png", UriKind.Relative);

                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[0]).IconUri = NewSource;

                String linkid;
                if (NavigationContext.QueryString.TryGetValue("linkid", out linkid))
                {
                    int linkout = short.Parse(linkid);
                    PageTitle.Text = App.ViewModel.FolderItems[linkout].Title;
                    folderlink = App.ViewModel.FolderItems[linkout].Link;
                    App.ViewModel.StartDownloadBrowse(App.ViewModel.FolderItems[linkout].Link, ordermode);
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Each sort handler rewrites all five menu labels so that only the chosen one carries the
        /// ♦ mark. It then stores that option's sort key in ordermode and re-requests the current
        /// folder.
        /// </summary>
        private void ApplicationBarMenuItem1_Click(object sender, EventArgs e)
        {
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0]).Text = "♦ 最受欢迎的优先           ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[1]).Text = "最新上市的优先          ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[2]).Text = "最受好评     ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[3]).Text = "a-z";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[4]).Text = "a-z (艺术家)      ";
            
            ordermode="popular";
            App.ViewModel.StartDownloadBrowse(folderlink, ordermode);
        }

        private void ApplicationBarMenuItem2_Click(object sender, EventArgs e)
        {
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0]).Text = "最受欢迎的优先           ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[1]).Text = "♦ 最新上市的优先          ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[2]).Text = "最受好评     ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[3]).Text = "a-z";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[4]).Text = "a-z (艺术家)      ";

            // The key for this option is passed to StartDownloadBrowse exactly as written here,
            // trailing spaces included.
            ordermode = "最近    ";
            App.ViewModel.StartDownloadBrowse(folderlink, ordermode);
        }

        private void ApplicationBarMenuItem3_Click(object sender, EventArgs e)
        {
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0]).Text = "最受欢迎的优先           ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[1]).Text = "最新上市的优先          ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[2]).Text = "♦ 最受好评     ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[3]).Text = "a-z";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[4]).Text = "a-z (艺术家)      ";

            ordermode = "最受好评     ";
            App.ViewModel.StartDownloadBrowse(folderlink, ordermode);
        }

        private void ApplicationBarMenuItem4_Click(object sender, EventArgs e)
        {
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0]).Text = "最受欢迎的优先           ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[1]).Text = "最新上市的优先          ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[2]).Text = "最受好评     ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[3]).Text = "♦ a-z";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[4]).Text = "a-z (艺术家)      ";

            ordermode = "az";
            App.ViewModel.StartDownloadBrowse(folderlink, ordermode);
        }

        private void ApplicationBarMenuItem5_Click(object sender, EventArgs e)
        {
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[0]).Text = "最受欢迎的优先           ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[1]).Text = "最新上市的优先          ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[2]).Text = "最受好评     ";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[3]).Text = "a-z";
            ((ApplicationBarMenuItem)this.ApplicationBar.MenuItems[4]).Text = "♦ a-z (艺术家)      ";

            ordermode = "az-艺术家   ";
            App.ViewModel.StartDownloadBrowse(folderlink, ordermode);
        }

        /// <summary>
        /// Only single-item changes are handled. The removed item loses its check image, and the
        /// added item becomes App.selectedItem and receives the check image path.
        /// </summary>
        private void listboxBrowse_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 1)
            {
                ItemViewModel itemUnselected = (ItemViewModel)e.RemovedItems[0];
                itemUnselected.Check = "";
            }
            if (e.AddedItems.Count == 1)
            {
                App.selectedItem = (ItemViewModel)e.AddedItems[0];
                App.selectedItem.Check = "/easyRing;component/images/check.png";
            }
        }

        /// <summary>
        /// The button icon is the only record of whether a preview is active, so tapping it toggles
        /// between starting and stopping.
        /// </summary>
        void Play_Click(object sender, EventArgs e)
        {
            if (App.selectedItem != null)
            {
                Uri NewSourceStop = new Uri("Images/stop_white.png", UriKind.Relative);
                Uri NewSourcePlay = new Uri("Images/play_white.png", UriKind.Relative);
                // Uri equality compares addresses, so a freshly built Uri matches the icon
                // whenever the button shows play.
                if (((ApplicationBarIconButton)this.ApplicationBar.Buttons[0]).IconUri == NewSourcePlay)
                {
                    bool playok = true;

                    // MediaPlayer here is the XNA static player, separate from the page's
                    // mediaPlayer element. If it is already playing, the user must confirm
                    // stopping it; cancelling leaves everything unchanged.
                    if (MediaPlayer.State == MediaState.Playing)
                    {
                        if (MessageBox.Show("你想要停止当前的音乐播放吗?                        ", "easyTube", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                        {
                            FrameworkDispatcher.Update();
                            MediaPlayer.Stop();
                            playok = true;
                        }
                        else
                        {
                            playok = false;
                        }
                    }

                    if (playok)
                    {
                        mediaProgress.Visibility = Visibility.Visible;
                        ((ApplicationBarIconButton)this.ApplicationBar.Buttons[0]).IconUri = NewSourceStop;

                        // FrameworkDispatcher.Update is pumped before the XNA MediaPlayer calls.
                        // AutoPlay makes the element start as soon as the new source opens.
                        FrameworkDispatcher.Update(); mediaPlayer.AutoPlay = true;
                        mediaPlayer.Volume = 1; MediaPlayer.Volume = 1;
                        // The item's Info is appended unescaped to a fixed query prefix to form
                        // the preview address.
                        mediaPlayer.Source = new Uri("http://www.mobiles24.com/metapreview.php?cat=3&" + App.selectedItem.Info, UriKind.Absolute);
                    }
                }
                else
                {
                    // The stop icon was showing, so this tap hides the progress indicator,
                    // restores the play icon and releases the stream.
                    mediaProgress.Visibility = Visibility.Collapsed;
                    ((ApplicationBarIconButton)this.ApplicationBar.Buttons[0]).IconUri = NewSourcePlay;
                    FrameworkDispatcher.Update(); mediaPlayer.Stop();
                    mediaPlayer.Source = null;
                }
            }
            else
            {
                MessageBox.Show("未选择项目           ", "easyRing", MessageBoxButton.OK);
            }
        }

        void Download_Click(object sender, EventArgs e)
        {
            try
            {
                if (App.selectedItem != null)
                {
                    DownloadPage.pivot = 0;
                    // Navigate returns before the navigation completes, so App.selectedItem is
                    // still set for the next two lines; OnNavigatedFrom clears it later.
                    NavigationService.Navigate(new Uri("/DownloadPage.xaml", UriKind.Relative));
                    App.selectedItem.Location = "mobiles24";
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
        /// Hides the progress indicator once buffering is reported. On Stopped or Paused it
        /// restores the play icon, so the next tap starts a preview instead of trying to stop one.
        /// </summary>
        private void OnMediaStatusChanged(object sender, RoutedEventArgs args)
        {
            if (mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Buffering)
            {
                mediaProgress.Visibility = Visibility.Collapsed;
            }
            else if (mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Stopped || mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Paused)
            {
                Uri NewSourcePlay = new Uri("Images/play_white.png", UriKind.Relative);
                ((ApplicationBarIconButton)this.ApplicationBar.Buttons[0]).IconUri = NewSourcePlay;
            }
        }
	}
}
