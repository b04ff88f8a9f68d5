/*
 * Drives paged loading of ringtone results into a bound collection. StartDownload clears the list
 * and sends the first request; SearchCompleted parses the response on the dispatcher, keeps the
 * next-page URL and passes parsed items to FetchData, whose worker thread posts the item-adding
 * loop back to the dispatcher. The fetchMoreData command asks for another page only when a next
 * link exists. The started flag and the fnStart and fnStop callbacks bracket each request, so the
 * owner's busy indicator stays on from sending until the page is added, comes back empty or fails.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using System.Collections.ObjectModel;



namespace easyRing
{
    public class LoadData
    {
        /// <summary>
        /// The load-more command exposed for binding; it is created in Initialize.
        /// </summary>
        public VallaVex.WindowsPhone7Unleashed.DelegateCommand fetchMoreData;
  
        private ObservableCollection<ItemViewModel> listItems;
        /// <summary>
        /// True when the last parsed page returned a non-empty next URL; fetchMoreData does nothing
        /// while it is false.
        /// </summary>
        private bool hasNext = false;
        public enum ListTypes
        {
            DEFAULT, COMMENT, PLAYLIST, SUBSCRIPTION
        }


        public bool isLoadData;
        /// <summary>
        /// Copied once from the constructor argument; fetchMoreData skips loading while it is true.
        /// </summary>
        private bool busy;           // download busy

        private string url;
        /// <summary>
        /// Next-page URL from the last parse, decoded and copied into url before the following
        /// request.
        /// </summary>
        private string nexturl;

        public enum RequestTypes
        {
            AUTH,
            NOAUTH
        }

        /// <summary>
        /// Signature of the start and stop callbacks the owner supplies to switch its busy state.
        /// </summary>
        public delegate void DownloadCompleted();

        DownloadCompleted fnStart;
        DownloadCompleted fnStop;

        Mobiles24Services service;

        bool started;
        /// <summary>
        /// Selects the parser in SearchCompleted: "mobiles24" uses Parse, and any other value uses
        /// AmazonParse.
        /// </summary>
        string m_source;
        
        /// <summary>
        /// Errors during setup are shown in a message box rather than thrown to the caller.
        /// </summary>
        public LoadData(ObservableCollection<ItemViewModel> listItems, DownloadCompleted start, DownloadCompleted stop, bool busy)
        {
            try
            {
                this.fnStart = start;
                this.fnStop = stop;
                this.busy = busy;
                this.listItems = listItems;
                Initialize();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        // create load data model
        private void Initialize()
        {
            try
            {


                hasNext = false;
                isLoadData = false;
                service = new Mobiles24Services();

                // Posts AddMoreItems to the dispatcher only when a next page exists and busy is
                // false; AddMoreItems also ignores the call while a request is outstanding.
                fetchMoreData = new VallaVex.WindowsPhone7Unleashed.DelegateCommand(
                    obj =>
                    {
                        if (hasNext)
                        {
                            if (!busy)
                            {
                                Deployment.Current.Dispatcher.BeginInvoke(() =>
                                {
                                    AddMoreItems();
                                });
                            }
                        }
                    }
                );
          
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Starts a fresh load with the source fixed to mobiles24, so the response is read with
        /// Parse.
        /// </summary>
        public void StartDownload(string url)
        {
            try
            {
                m_source = "mobiles24";
                this.url = url;
                this.listItems.Clear();
                //
                // Load data
                //
                isLoadData = true;
                // Resetting started lets AddMoreItems send a request even if an earlier one never
                // completed.
                started = false;
                AddMoreItems();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Same as the one-argument overload, but the caller's source chooses the parser.
        /// </summary>
        public void StartDownload(string source, string url)
        {
            try
            {
                m_source = source;
                this.url = url;
                this.listItems.Clear();
                //
                // Load data
                //
                isLoadData = true;
                started = false;
                AddMoreItems();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);

            }
        }

        private void AddMoreItems()
        {
            try
            {
                // started stops requests from overlapping. It is set after a request is sent and
                // cleared once a page's items have been added, or the page is empty or fails.
                if (!started)
                {
                    // Turns the owner's busy indicator on; the matching fnStop runs in
                    // SearchCompleted or LoadItemThread.
                    fnStart();
                    service.SendGetRequest(SearchCompleted, url);
                    started = true;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        /// <summary>
        /// Ignores its parameters and reads requestError and requestResponse from the shared
        /// service instead. All work is posted to the dispatcher so list changes and message boxes
        /// run on the UI thread.
        /// </summary>
        private void SearchCompleted(string response, Mobiles24Services.ERROR error)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    if (service.requestError == Mobiles24Services.ERROR.NO_ERROR)
                    {
                        // A separate instance does the parsing while the shared service still
                        // holds the response text.
                        Mobiles24Services service1 = new Mobiles24Services();
                        List<RingItem> listResults = new List<RingItem>();
                        if (m_source == "mobiles24")
                        {
                            nexturl = service1.Parse(service.requestResponse, listResults);
                        }
                        else
                        {
                            nexturl = service1.AmazonParse(service.requestResponse, listResults);  
                        }
                        // An empty next URL marks the last page and disables fetchMoreData; any
                        // other value enables it.
                        if (nexturl == "")
                        {
                            hasNext = false;
                        }
                        else
                        {
                            hasNext = true;
                        }
                        // The next link comes from HTML with encoded ampersands. It is decoded so
                        // it works as a request URL: "a?p=2&amp;s=1" becomes "a?p=2&s=1".
                        this.url = this.nexturl.Replace("&amp;", "&");
                        // On an empty page FetchData never runs, so this branch itself reports no
                        // items, turns the indicator off and frees started.
                        if (listResults.Count > 0)
                        {
                           FetchData(listResults, hasNext);
                        }
                        else
                        {
                            MessageBox.Show("未找到项目!        ");
                            fnStop();
                            started = false;
                        }
             
                    }
                    else
                    {
                        // On a request error the indicator goes off and started is cleared so a
                        // later call can retry; no message is shown.
                        fnStop();
                        started = false;
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            });
        }


        /// <summary>
        /// Stores hasNext and starts a worker thread on the results; that thread only posts
        /// LoadItemThread's loop back to the dispatcher.
        /// </summary>
        private void FetchData(List<RingItem> listResults, bool hasNext)
        {
            try
            {
                ParameterizedThreadStart myThreadDelegate = new ParameterizedThreadStart(LoadItemThread);
                Thread myThread = new Thread(myThreadDelegate);
                this.hasNext = hasNext;
                myThread.Start(listResults);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }


        private void LoadItemThread(object obj)
        {
            // The whole loop runs on the UI thread, so each Thread.Sleep pauses the UI. With cnt =
            // 2, a page of 10 items sleeps after items 2, 4, 6, 8 and 10, for 500 ms in total.
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                try
                {
                    List<RingItem> listResults = (List<RingItem>)obj;
                    int cnt = 2;
                    // i counts the items handled, always equal to cntItem + 1 at the check below.
                    int i = 0;
                    for (var cntItem = 0; cntItem < listResults.Count; cntItem++)
                    {
                        i++;
                        //
                        // Small sleep after every 'cnt' items added to the list.
                        //
                        if ((i % cnt) == 0)
                        {
                            Thread.Sleep(100);
                        }
                        
                        
                        // Only these five fields are copied from the parsed result; every other
                        // ItemViewModel property stays null.
                        ItemViewModel itemViewModel = new ItemViewModel();
                        itemViewModel.ID = listResults[cntItem].id;
                        itemViewModel.Title = listResults[cntItem].title;                  
                        itemViewModel.Rating=listResults[cntItem].rating;
                        itemViewModel.Uploader = listResults[cntItem].uploader;
                        itemViewModel.Info = listResults[cntItem].info;
                        this.listItems.Add(itemViewModel);
                    }
                    // The indicator goes off and started clears only after the whole page is
                    // added, which allows the next page to be requested.
                    this.fnStop();
                    started = false;
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            });
        }




    }
}
