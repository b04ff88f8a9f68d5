/*
 * Top-level view model holding the bound collections for search results, browse results, downloads
 * and categories. It creates two LoadData loaders, one for search and one for browse, each given
 * its own collection and start and stop callbacks that switch BusySearch or BusyBrowse.
 * StartDownloadSearch and StartDownloadBrowse build a request URL and start a fresh load, and the
 * FetchMoreData properties expose each loader's paging command for binding. The category list is
 * filled once in the constructor with titles and link suffixes of the form StartDownloadBrowse
 * appends to its URL.
 */
using System.Windows;
using System.Windows.Threading;
using System.Windows.Input;
using System.ComponentModel;
using System.Collections.ObjectModel;
using VallaVex.WindowsPhone7Unleashed;
using System.Windows.Controls;


namespace easyRing
{
    public class MainViewModel : INotifyPropertyChanged
    {
   
        /// <summary>
        /// Each loader writes only into the collection passed to it at construction.
        /// </summary>
        public LoadData loadSearch;
        public LoadData loadBrowse;
 
        public ObservableCollection<ItemViewModel> SearchItems { get; set; }
        public ObservableCollection<ItemViewModel> BrowseItems { get; set; }
        public ObservableCollection<ItemViewModel> DownloadingItems { get; set; }
        public ObservableCollection<ExplorerItem> DownloadedItems { get; set; }
        public ObservableCollection<CategoryItemViewModel> FolderItems { get; set; }


        
        public MainViewModel()
        {
            SearchItems = new ObservableCollection<ItemViewModel>();
            BrowseItems = new ObservableCollection<ItemViewModel>();
            FolderItems = new ObservableCollection<CategoryItemViewModel>();
            DownloadingItems = new ObservableCollection<ItemViewModel>();
            DownloadedItems = new ObservableCollection<ExplorerItem>();

            // The Start and Stop methods are passed as callbacks, so each loader switches only its
            // own busy property.
            loadSearch = new LoadData(SearchItems, SearchStart, SearchStop, BusySearch);
            loadBrowse = new LoadData(BrowseItems, BrowseStart, BrowseStop, BusyBrowse);

            // An empty Link, passed to StartDownloadBrowse, gives the base download path with only
            // the order query added.
            FolderItems.Add(new CategoryItemViewModel() { Title = "全部", Link = "" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "宝莱坞 / 印度", Link = "/bollywood-indian" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "休闲音乐 / 氛围音乐", Link = "/chillout-ambient" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "古典音乐", Link = "/classical" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "乡村音乐", Link = "/country" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "D'n'B / 非洲丛林", Link = "/dnb-jungle" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "舞曲 - 迷幻舞曲", Link = "/dance-trance" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "滑稽音乐", Link = "/funny" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "宝莱坞 / 印度", Link = "/bollywood-indian" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "国际音乐", Link = "/international" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "拉丁", Link = "/latin" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "其他", Link = "/miscellaneous" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "老歌", Link = "/oldies" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "原创", Link = "/original" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "流行 / 摇滚", Link = "/pop-rock" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "说唱 / 嘻哈", Link = "/rap-hiphop" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "雷鬼音乐", Link = "/reggae" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "节奏布鲁斯/车库摇滚", Link = "/rnb-garage" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "短信铃声", Link = "/sms-alert" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "声音特效", Link = "/sound-fx" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "电视 / 电影插曲", Link = "/tv-film-themes" });
            FolderItems.Add(new CategoryItemViewModel() { Title = "视频游戏音乐", Link = "/video-game-music" });
   
        }




        #region"Search Data"


        /// <summary>
        /// Raised for BusySearch and BusyBrowse; the collection properties are set once in the
        /// constructor and never notify.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

        private bool _busySearch;
        public bool BusySearch
        {
            get { return _busySearch; }
            set
            {
                // Setting the same value again raises nothing, so back-to-back Start calls give a
                // single notification.
                if (_busySearch != value)
                {
                    _busySearch = value;
                    NotifyPropertyChanged("BusySearch");
                }
            }
        }

        /// <summary>
        /// Returns the loader's command each time it is read; the constructor creates loadSearch
        /// before any binding can read this.
        /// </summary>
        public ICommand FetchMoreDataSearch
        {
            get { return loadSearch.fetchMoreData; }
        }

        /// <summary>
        /// Builds a mobiles24 search URL when source is "mobiles24" and an Amazon digital-music
        /// search URL for any other value, then starts a fresh load. Passing the same source makes
        /// LoadData choose the matching parser.
        /// </summary>
        public void StartDownloadSearch(string source, string keyword)
        {
            SearchItems.Clear();
            string url="";
            if (source == "mobiles24")
            {
                url = "http://www.mobiles24.com/search?keywords=" + keyword + "&c=free-mp3-ringtones&search=GO";
            }
            else
            {
                url = "http://www.amazon.com/s/ref=nb_sb_noss?url=search-alias%3Ddigital-music&field-keywords=" + keyword + "&x=0&y=0";
               
            }
            loadSearch.StartDownload(source,url);
        }
        /// <summary>
        /// Given to loadSearch as its start callback and called before each page request.
        /// </summary>
        public void SearchStart()
        {
           
            BusySearch = true;

        
        }
        /// <summary>
        /// Called by loadSearch when a page finishes adding, comes back empty, or fails.
        /// </summary>
        public void SearchStop()
        {
           
            BusySearch = false;
          
        }
        #endregion
        #region"Browse Data"
        /// <summary>
        /// Bound busy flag for the browse list, true from sending a request until that page is
        /// handled.
        /// </summary>
        private bool _busyBrowse;
        public bool BusyBrowse
        {
            get { return _busyBrowse; }
            set
            {
                if (_busyBrowse != value)
                {
                    _busyBrowse = value;
                    NotifyPropertyChanged("BusyBrowse");
                }
            }
        }

        public ICommand FetchMoreDataBrowse
        {
            get { return loadBrowse.fetchMoreData; }
        }

        /// <summary>
        /// Example: link "/funny" and order "new" give .../free-mp3-ringtones/funny?orderby=new.
        /// The one-argument StartDownload fixes the source to mobiles24.
        /// </summary>
        public void StartDownloadBrowse(string link, string order)
        {
            BrowseItems.Clear();
            string url = "http://www.mobiles24.com/downloads/free-mp3-ringtones" + link + "?orderby=" + order;
            loadBrowse.StartDownload( url);
        }
        /// <summary>
        /// Given to loadBrowse as its start callback and called before each page request.
        /// </summary>
        public void BrowseStart()
        {

            BusyBrowse = true;


        }
        /// <summary>
        /// Called by loadBrowse when a page finishes adding, comes back empty, or fails.
        /// </summary>
        public void BrowseStop()
        {

            BusyBrowse = false;

        }
        #endregion

 
    
    }
}
