/*
 * Lists downloaded ringtone clips and pending downloads on two pivot panes, where the user can
 * preview a clip, delete it or save it as a phone ringtone. Selecting an item in the downloaded
 * list stores its index and item in fields that the app bar handlers for delete, save and play all
 * read. Preview opens the clip's .mp3 from isolated storage as a stream and feeds it to the page's
 * mediaPlayer element. The play button's icon doubles as the play/stop state, and
 * OnMediaStatusChanged keeps it in step. Taps on download entries go to Downloader to retry or
 * cancel, and each navigation to the page re-enumerates clips through Explorer.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using System.Windows.Navigation;
using System.Windows.Shapes;
using System.Runtime.Serialization.Json;
using Microsoft.Phone.Tasks;
using System.IO;
using System.IO.IsolatedStorage;
using Microsoft.Xna.Framework.Media;
using Microsoft.Xna.Framework;

namespace easyRing
{
    public partial class DownloadPage : PhoneApplicationPage
    {
        /// <summary>
        /// Position in listboxDownloaded of the selected clip, or -1 when nothing is selected;
        /// delete, save and play all refuse to act while it is -1.
        /// </summary>
        private int selectedToDeleteIndex = -1;
        /// <summary>
        /// The clip at selectedToDeleteIndex. Deselection resets only the index, so the handlers
        /// check the index before reading this field.
        /// </summary>
        private ExplorerItem selectedToDeleteItem = null;
        /// <summary>
        /// When it equals 1 at navigation time, the page opens on pivot pane 1 instead of the
        /// default pane.
        /// </summary>
        public static int pivot = 0;
        /// <summary>
        /// Stream feeding the preview element. It stays open while a clip plays and is closed on
        /// stop, on navigation away and before the next clip is opened.
        /// </summary>
        private IsolatedStorageFileStream mediaStream = null;
        private SaveRingtoneTask saveRingtoneChooser;

        /// <summary>
        /// Asks the platform license API on each call whether the app is a trial; appbar_add_Click
        /// uses it to cap ringtone saves.
        /// </summary>
        private bool IsTrial()
        {
            Microsoft.Phone.Marketplace.LicenseInformation licInfo = new Microsoft.Phone.Marketplace.LicenseInformation();
            return licInfo.IsTrial();
        }

        /// <summary>
        /// Runs when the save-ringtone chooser returns. Only a confirmed save counts toward the
        /// trial limit, by adding one to the SavedRingtones setting, which must already hold an int
        /// or the cast throws. A cancel only shows a message, and other results do nothing.
        /// </summary>
        private void saveRingtoneChooser_Completed(object sender, TaskEventArgs e)
        {
            if (e.TaskResult == TaskResult.OK)
            {
                // save ringtone count
                IsolatedStorageSettings.ApplicationSettings["SavedRingtones"] = 
                    ((int)IsolatedStorageSettings.ApplicationSettings["SavedRingtones"]) + 1;
                // notify the user
                MessageBox.Show("保存已完成         ", "easyRing", MessageBoxButton.OK);
            }
            else if (e.TaskResult == TaskResult.Cancel)
            {
                MessageBox.Show("保存已取消         ", "easyRing", MessageBoxButton.OK);
            }
        }

        // Constructor
        public DownloadPage()
        {
            // The chooser is built and its Completed handler attached once per page instance,
            // before the XAML is loaded.
            saveRingtoneChooser = new SaveRingtoneTask();
            saveRingtoneChooser.Completed += new EventHandler<TaskEventArgs>(saveRingtoneChooser_Completed);
            InitializeComponent();

            // The XAML bindings read from the shared App.ViewModel, whose DownloadedItems and
            // DownloadingItems collections the handlers below also edit.
            DataContext = App.ViewModel;
        }

        protected override void OnNavigatedTo(NavigationEventArgs e)
        {
            // Returning to the page resets the button to play, since OnNavigatedFrom stopped the
            // preview.
            Uri play_uri = new Uri("Images/play_white.png", UriKind.Relative);
            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = play_uri;

            // Rebuilds DownloadedItems from isolated storage, so the list matches the files on
            // disk each time the page is shown.
            Explorer.EnumClips();

            if (DownloadPage.pivot == 1)
            {
                pivotController.SelectedIndex = 1;
            }

            base.OnNavigatedTo(e);
        }

        protected override void OnNavigatedFrom(NavigationEventArgs e)
        {
            // Stops the preview the same way the stop button does, including bumping
            // App.playingID, and releases the clip's file stream.
            App.playingID++;
            FrameworkDispatcher.Update();
            mediaPlayer.Stop();
            mediaPlayer.Source = null;
            if (mediaStream != null)
            {
                mediaStream.Close();
                mediaStream = null;
            }

            // Clearing both selections raises the SelectionChanged handlers, which blank the check
            // marks and reset selectedToDeleteIndex to -1.
            listboxDownloaded.SelectedIndex = -1;
            listboxDownloading.SelectedIndex = -1;
            base.OnNavigatedFrom(e);
        }


        /// <summary>
        /// Single-select list. The deselected item loses its check image and the index goes back to
        /// -1. The newly selected item gets the check image and becomes the target for delete, save
        /// and play.
        /// </summary>
        private void listboxDownloaded_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 1)
            {
                ExplorerItem itemUnselected = (ExplorerItem)e.RemovedItems[0];
                itemUnselected.Check = "";
                selectedToDeleteIndex = -1;
            }

            if (e.AddedItems.Count == 1)
            {
                ExplorerItem currentSelectedItem = (ExplorerItem)e.AddedItems[0];
                currentSelectedItem.Check = "/easyRing;component/images/check.png";
                // Taken from the ListBox so the stored index is the item's position in
                // DownloadedItems, which appbar_delete_Click passes to RemoveAt.
                selectedToDeleteIndex = (sender as ListBox).SelectedIndex;
                selectedToDeleteItem = currentSelectedItem;
            }
        }

        /// <summary>
        /// Same check-mark toggling for the downloading list; this selection does not feed the app
        /// bar handlers.
        /// </summary>
        private void listboxDownloading_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (e.RemovedItems.Count == 1)
            {
                ItemViewModel itemUnselected = (ItemViewModel)e.RemovedItems[0];
                itemUnselected.Check = "";
            }

            if (e.AddedItems.Count == 1)
            {
                ItemViewModel currentSelectedItem = (ItemViewModel)e.AddedItems[0];
                currentSelectedItem.Check = "/easyRing;component/images/check.png";
            }
        }

        #region LongPressed
        /// <summary>
        /// Dims the pressed panel as touch feedback; the completed handler restores full opacity.
        /// </summary>
        private void panelItem_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            (sender as StackPanel).Opacity = 0.5;
        }
        private void panelItem_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            try
            {
                (sender as StackPanel).Opacity = 1.0;

                // Any movement during the touch counts as a scroll or drag rather than a tap, so
                // the touch is ignored.
                if (e.TotalManipulation.Translation.X != 0 || e.TotalManipulation.Translation.Y != 0)
                    return;

                String ID = ((sender as StackPanel).Tag).ToString();
                int nIndex = 0;
                for (nIndex = 0; nIndex < App.ViewModel.DownloadingItems.Count; nIndex++)
                {
                    if (App.ViewModel.DownloadingItems[nIndex].ID.CompareTo(ID) == 0)
                        break;
                }
                // A tap on a downloading entry asks Downloader to try again, but only when it is
                // idle and something is still queued; exceptions here are swallowed.
                if (Downloader.isBusy == false && App.viewModel.DownloadingItems.Count > 0)
                {
                    Downloader.TryAgain();
                }
            }
            catch(Exception exc)
            {

            }
        }

        private void imgCancel_ManipulationStarted(object sender, ManipulationStartedEventArgs e)
        {
            (sender as Rectangle).Opacity = 0.5;
        }

        /// <summary>
        /// Handles a tap on an entry's cancel rectangle, whose Tag holds the entry ID that is
        /// looked up in DownloadingItems.
        /// </summary>
        private void imgCancel_ManipulationCompleted(object sender, ManipulationCompletedEventArgs e)
        {
            try
            {
                (sender as Rectangle).Opacity = 1.0;

                if (e.TotalManipulation.Translation.X != 0 || e.TotalManipulation.Translation.Y != 0)
                    return;

                String ID = ((sender as Rectangle).Tag).ToString();
                int nIndex = 0;
                for (nIndex = 0; nIndex < App.ViewModel.DownloadingItems.Count; nIndex++)
                {
                    if (App.ViewModel.DownloadingItems[nIndex].ID.CompareTo(ID) == 0)
                        break;
                }
                // If the loop ran off the end, no entry matched and Downloader.Cancel receives -1.
                // For example, with three items and no match, nIndex ends at 3 and updateIndex
                // stays -1.
                int updateIndex = -1;
                if (nIndex < App.ViewModel.DownloadingItems.Count)
                    updateIndex = nIndex;
                Downloader.Cancel(updateIndex);

            }
            catch (Exception exc)
            {
            }
        }
       
        #endregion
        /// <summary>
        /// Removes the selected clip from the list first, then deletes its .mp3 and .pls files
        /// through Explorer.DeleteClip; any exception is swallowed.
        /// </summary>
        private void appbar_delete_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedToDeleteIndex != -1)
                {
                    App.ViewModel.DownloadedItems.RemoveAt(selectedToDeleteIndex);
                    using (var isolatedFile = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        Explorer.DeleteClip(selectedToDeleteItem.FileID);
                    }
                    // Reset because the removed item is gone; otherwise a second press would
                    // remove whatever item now sits at that index.
                    selectedToDeleteIndex = -1;
                }
                else
                {
                    MessageBox.Show("未选择项目           ", "easyRing", MessageBoxButton.OK);
                }

            }
            catch (Exception exc)
            {
            }
        }
        /// <summary>
        /// Saves the selected clip as a ringtone through the system chooser. In trial mode the save
        /// is refused once three saves are counted, and the user is offered the store page instead.
        /// For example, with SavedRingtones at 2 the save proceeds and a confirmed save raises it
        /// to 3, after which every further attempt is blocked.
        /// </summary>
        private void appbar_add_Click(object sender, EventArgs e)
        {
            try
            {
                if (selectedToDeleteIndex != -1)
                {
                    if (IsTrial() && (int)(IsolatedStorageSettings.ApplicationSettings["SavedRingtones"]) >= 3)
                    {
                        MessageBoxResult result = MessageBox.Show("试用版模式最多只能允许三个手机铃声. 你想要购买完全版的应用程序吗?                                                                   ",
                                    "easyRing",
                                    MessageBoxButton.OKCancel);

                        if (result == MessageBoxResult.OK)
                        {
                            // Launch Marketplace application so that user can buy the full application
                            MarketplaceDetailTask marketplaceDetailTask = new MarketplaceDetailTask();
                            // With no content identifier set, this task opens the store details
                            // page of the running app.
                            marketplaceDetailTask.Show();
                        }
                    }
                    else
                    {
                        // The chooser reads the clip directly from isolated storage through the
                        // isostore:/ scheme, using the same FileID.mp3 naming as Explorer.
                        saveRingtoneChooser.Source = new Uri("isostore:/" + selectedToDeleteItem.FileID + ".mp3");
                        saveRingtoneChooser.DisplayName = selectedToDeleteItem.Title;
                        saveRingtoneChooser.IsShareable = true;

                        // The preview is stopped before the chooser takes over the screen.
                        FrameworkDispatcher.Update();
                        mediaPlayer.Stop();
                        mediaPlayer.Source = null;

                        saveRingtoneChooser.Show();
                    }
                }
                else
                {
                    MessageBox.Show("未选择项目           ", "easyRing", MessageBoxButton.OK);
                }

            }
            catch (Exception exc)
            {
            }
        }

        /// <summary>
        /// The button icon works as the state flag. If it shows play, pressing it starts a preview;
        /// otherwise it stops playback.
        /// </summary>
        private void appbar_play_Click(object sender, EventArgs e)
        {
            try
            {
                Uri stop_uri = new Uri("Images/stop_white.png", UriKind.Relative);
                Uri play_uri = new Uri("Images/play_white.png", UriKind.Relative);
                // Uri equality compares values, so this freshly built play Uri matches the one set
                // elsewhere.
                if ((ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri == play_uri)
                {
                    bool bPlay = true;
                    // This checks the XNA MediaPlayer, which is music the phone is already
                    // playing, not the page's mediaPlayer element. The user is asked before that
                    // music is stopped, and declining cancels the preview.
                    if (Microsoft.Xna.Framework.Media.MediaPlayer.State == Microsoft.Xna.Framework.Media.MediaState.Playing)
                    {
                         MessageBoxResult result = MessageBox.Show("你想要停止当前的音乐播放吗?                        ",
                            "easyTube",
                            MessageBoxButton.OKCancel);

                        if (result == MessageBoxResult.OK)
                        {
                            FrameworkDispatcher.Update();
                            MediaPlayer.Stop();
                            bPlay = true;
                        }
                        else
                        {
                            bPlay = false;
                        }
                    }

                    if (selectedToDeleteIndex != -1)
                    {
                        if (bPlay)
                        {
                            (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = stop_uri;
                            using (var isolatedFile = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                // A clip that ended by itself leaves its stream open; it is closed
                                // before the next one is opened.
                                if (mediaStream != null)
                                    mediaStream.Close();
                                // The stream is kept in mediaStream rather than disposed, because
                                // the element reads from it during playback; the using block
                                // releases only the store handle.
                                mediaStream = isolatedFile.OpenFile(selectedToDeleteItem.FileID + ".mp3", FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
                                FrameworkDispatcher.Update();
                                // From here OnMediaStatusChanged updates the icon as the element's
                                // state changes.
                                mediaPlayer.SetSource(mediaStream);
                            }
                        }
                    }
                    else
                    {
                        MessageBox.Show("未选择项目           ", "easyRing", MessageBoxButton.OK);
                    }
                }
                else
                {
                    (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = play_uri;
                    // stop
                    App.playingID++;
                    // Stop branch: it follows the same sequence as OnNavigatedFrom and drops the
                    // stream so the next play opens a fresh one.
                    FrameworkDispatcher.Update();
                    mediaPlayer.Stop();
                    mediaPlayer.Source = null;
                    if (mediaStream != null)
                    {
                        mediaStream.Close();
                        mediaStream = null;
                    }
                }

            }
            catch (Exception exc)
            {
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = new Uri("Images/play_white.png", UriKind.Relative);
                // Any failure, such as a missing clip file, puts the button back to play and shows
                // the exception text.
                MessageBox.Show(exc.Message);
            }
        }

        private void Pivot_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The app bar is visible only on pivot pane 1 and hidden on every other pane.
                if ((sender as Pivot).SelectedIndex == 1)
                {
                    this.ApplicationBar.IsVisible = true;
                }
                else
                {
                    this.ApplicationBar.IsVisible = false;
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message);
            }

        }

        /// <summary>
        /// Runs when the preview element changes state. Playing shows the stop icon, while Stopped
        /// or Paused shows play again, which also resets the button when playback halts by itself;
        /// other states leave the icon unchanged.
        /// </summary>
        private void OnMediaStatusChanged(object sender, RoutedEventArgs args)
        {
            if (mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Playing)
            {
                Uri stop_uri = new Uri("Images/stop_white.png", UriKind.Relative);
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = stop_uri;
            }
            else if (mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Stopped
                    || mediaPlayer.CurrentState == System.Windows.Media.MediaElementState.Paused)
            {
                Uri play_uri = new Uri("Images/play_white.png", UriKind.Relative);
                (ApplicationBar.Buttons[0] as ApplicationBarIconButton).IconUri = play_uri;
            }
        }

    }
}
