/*
 * Runs a single-slot download queue for the items in App.viewModel.DownloadingItems and stores
 * each file in isolated storage. Starting an item sends a page request; its callback either pulls
 * a link out of the page or reuses the same address, then sends a ranged GET. That response is
 * read in a chain of 16 KB async reads appended to "<FileID>.mp3". Every chain is tagged with the
 * value of downloadCount when it was started, and a callback acts only if its tag equals
 * downloadCount - 1. Pause and Cancel raise the counter so that callbacks already in flight stop.
 * The queue is saved to "download.list" after each change and reloaded by ScanDownloadList.
 */
using System;
using System.Linq;
using System.Net;
using System.IO;
using System.Windows;
using System.IO.IsolatedStorage;

namespace easyRing
{
    public class Downloader
    {
        /// <summary>
        /// State passed from one chunk read to the next. It carries the chain's generation tag plus
        /// its stream and file, so a chain that is no longer current can close its own handles.
        /// </summary>
        private class ReadRequest
        {
            public Stream stream;
            public int downloadID;
            public string fileID;
            public IsolatedStorageFileStream file;
            public ReadRequest(int downloadID, Stream stream, string fileID)
            {
                this.stream = stream;
                this.downloadID = downloadID;
                this.fileID = fileID;
            }
        }

        /// <summary>
        /// State for the first request of an item (the page request). downloadUrl is the address
        /// that was requested, and filename is the item's FileID without an extension.
        /// </summary>
        private class DownloadRequest
        {
            public HttpWebRequest request;
            public string downloadUrl;
            public string filename;
            public int downloadID;
            public DownloadRequest(int downloadID, HttpWebRequest request, string filename, string downloadUrl)
            {
                this.downloadID = downloadID;
                this.request = request;
                this.downloadUrl = downloadUrl;
                this.filename = filename;
            }
        }

        /// <summary>
        /// State for the ranged file request. It carries the generation tag and the FileID to the
        /// response callback.
        /// </summary>
        private class ThreadRequest
        {
            public HttpWebRequest request;
            public int downloadID;
            public string filename;
            public ThreadRequest(int downloadID, HttpWebRequest request, string filename)
            {
                this.downloadID = downloadID;
                this.request = request;
                this.filename = filename;
            }
        }

        /// <summary>
        /// Generation counter. Each start passes the current value and then increments it. For
        /// example, a start at 0 tags its requests 0 and the counter becomes 1, so 0 == 1 - 1
        /// passes. A later Pause makes it 2, and every callback tagged 0 is then ignored.
        /// </summary>
        static int downloadCount = 0;

        /// <summary>
        /// Optional UI hooks. Each is null-checked before it is called, and the three background
        /// callbacks invoke them on the thread where that callback runs.
        /// </summary>
        public static DownloadProgress fnProgress = null;
        public static DownloadCompleted fnCompleted = null;
        public static DownloadFailed fnFailed = null;
        public static DownloadCanceled fnCanceled = null;
        public static DownloadPaused fnPaused = null;
        /// <summary>
        /// isBusy stops BeginDownload and ResumeDownload from starting a second chain while one is
        /// active. It is cleared on failure, pause, cancel and completion.
        /// </summary>
        public static bool isBusy = false;
        public static bool pauseDownload = false;
        /// <summary>
        /// downloadedBytes begins at the length of any partial file on disk and grows with each
        /// chunk written. It is also the start offset sent in the Range header.
        /// </summary>
        public static long downloadedBytes = 0;
        public static long totalBytes = 0;

        static HttpWebRequest downloadRequest = null;

        /// <summary>
        /// Handles for the current file transfer. Each start clears them, and ReadByteAsync writes
        /// through threadFile.
        /// </summary>
        static HttpWebRequest threadRequest = null;
        static HttpWebResponse threadResponse = null;
        static Stream threadStream = null;
        static IsolatedStorageFileStream threadFile = null;
        /// <summary>
        /// One buffer is shared by every read. Each BeginRead fills it and its callback writes it
        /// out before the next read is issued.
        /// </summary>
        static int BUFFER_SIZE = 16384;
        static byte[] threadData = new byte[BUFFER_SIZE];


        /// <summary>
        /// Writes seven lines per queued item, in the order FileID, ID, Info, Rating, Title,
        /// Uploader, Location. ScanDownloadList reads the lines back in the same order, so the two
        /// lists must stay in step.
        /// </summary>
        public static void SaveDownloadList()
        {

            try
            {
                // When the queue is empty the list file is deleted instead of written. Any
                // exception in either branch is swallowed.
                if (App.viewModel.DownloadingItems.Count > 0)
                {
                    using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // FileMode.Create truncates the old list, so the file always reflects the
                        // current queue.
                        IsolatedStorageFileStream stream = new IsolatedStorageFileStream("download.list", FileMode.Create, file);
                        StreamWriter writer = new StreamWriter(stream);
                        for (int i = 0; i < App.viewModel.DownloadingItems.Count; i++)
                        {
                            writer.WriteLine(App.viewModel.DownloadingItems[i].FileID);
                            writer.WriteLine(App.viewModel.DownloadingItems[i].ID);
                            writer.WriteLine(App.viewModel.DownloadingItems[i].Info);
                            writer.WriteLine(App.viewModel.DownloadingItems[i].Rating);
                            writer.WriteLine(App.viewModel.DownloadingItems[i].Title);
                            writer.WriteLine(App.viewModel.DownloadingItems[i].Uploader);
                            writer.WriteLine(App.viewModel.DownloadingItems[i].Location);
                        }
                        writer.Close();
                        stream.Close();
                    }
                }
                else
                {
                    using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        file.DeleteFile("download.list");
                    }
                }
            }
            catch (Exception ex)
            {

            }

        }


        /// <summary>
        /// Rebuilds the queue from "download.list" on the UI dispatcher. If the file is missing or
        /// cannot be read, the exception is caught and the queue stays empty after the Clear.
        /// </summary>
        public static void ScanDownloadList()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                if (App.viewModel != null)
                {
                    App.viewModel.DownloadingItems.Clear();
                    try
                    {
                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            IsolatedStorageFileStream stream = new IsolatedStorageFileStream("download.list", FileMode.Open, file);
                            StreamReader reader = new StreamReader(stream);
                           
                            // Each pass consumes seven lines. If the last record is cut short,
                            // ReadLine returns null for the missing fields.
                            while (reader.EndOfStream == false)
                            {
                          
                                ItemViewModel item = new ItemViewModel();
                                item.FileID = reader.ReadLine();
                                item.ID = reader.ReadLine();
                                item.Info = reader.ReadLine();
                                item.Rating = reader.ReadLine();
                                item.Title = reader.ReadLine();
                                item.Uploader = reader.ReadLine();
                                item.Location = reader.ReadLine();
                                // Restored items are shown as pending. Nothing is started here.
                                item.DownloadStatus = "待定...     ";
                                App.viewModel.DownloadingItems.Add(item);
                            }
                            reader.Close();
                            stream.Close();
                            // The reloaded queue is left paused. A transfer starts only through a
                            // later call such as TryAgain.
                            pauseDownload = true;
                        }
                    }
                    catch (Exception ex)
                    {
                    }
                }
            });
        }


        /// <summary>
        /// The async callback for the network operation
        /// 
        /// </summary>
        /// <param name="res">The Asynchronous Result</param>
        static void ReadByteAsync(IAsyncResult res)
        {
            // Reads are chained: each successful EndRead writes the chunk and issues the next
            // BeginRead with a new state object that keeps the same tag. A read of 0 bytes ends
            // the file.
            ReadRequest reqState = (ReadRequest)res.AsyncState;

            // Only the chain from the most recent start may write. Stale chains go to the else
            // branch.
            if (reqState.downloadID == (downloadCount - 1))
            {
                // The title is captured before NextDownload, because NextDownload removes item 0
                // and the completion and failure callbacks still need it.
                String downloadtitle = App.viewModel.DownloadingItems[0].Title;
                Stream stream = reqState.stream;
                try
                {
                    int bytesRead = stream.EndRead(res);
                    if (bytesRead > 0)
                    {

                        // Writes through the static threadFile, which GetByteAsyncThread opened in
                        // append or create mode.
                        threadFile.Write(threadData, 0, bytesRead);

                        downloadedBytes += bytesRead;
                        if (fnProgress != null) { fnProgress(); }
                        // fnProgress is called once per chunk, before the next read is issued.
                        stream.BeginRead(threadData, 0, BUFFER_SIZE, new AsyncCallback(ReadByteAsync), new ReadRequest(reqState.downloadID, stream, reqState.fileID) { file = reqState.file });
                    }
                    else
                    {

                        // End of stream. The file and network stream are closed before the
                        // companion file is written.
                        threadFile.Close();
                        stream.Close();
                        stream.Dispose();

                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            // A companion "<FileID>.pls" file holds the item's title as one line
                            // next to the downloaded .mp3.
                            IsolatedStorageFileStream nameStream = new IsolatedStorageFileStream(reqState.fileID + ".pls", FileMode.Create, file);
                            StreamWriter nameWriter = new StreamWriter(nameStream);
                            nameWriter.WriteLine(App.viewModel.DownloadingItems[0].Title);
                            nameWriter.Close();
                            nameStream.Close();
                        }

                        // NextDownload clears isBusy and queues the removal of item 0 and the
                        // start of the next item on the dispatcher. fnCompleted then gets the
                        // title captured earlier.
                        NextDownload();
                        if (fnCompleted != null)
                        {

                            fnCompleted(downloadtitle);
                        }
                    }
                }
                catch (Exception err)
                {
                    // On a read or write error the file is closed and nulled. The flags change and
                    // fnFailed is raised only while the app is not deactivated.
                    if (threadFile != null)
                    {
                        threadFile.Close();
                        threadFile = null;
                    }
                    if (App.isDeactivated == false)
                    {
                        pauseDownload = true;
                        isBusy = false;
                        if (fnFailed != null) { fnFailed(downloadtitle); }
                    }
                }
            }
            else
            {
                // A stale chain closes its own file and response stream, so the superseded
                // download's handles are released and a newer chain's file stays open.
                reqState.file.Close();
                reqState.stream.Close();
            }
        }


        /// <summary>
        /// The network operation
        /// </summary>
        /// <param name="res">The Asynchronous Result</param>
        static void GetByteAsyncThread(IAsyncResult res)
        {
            // Receives the response to the ranged file request and opens the local file that the
            // read chain will fill.
            ThreadRequest reqState = (ThreadRequest)res.AsyncState;

            // A response for a superseded start is ignored, and no file is opened for it.
            if (reqState.downloadID == (downloadCount - 1))
            {
                HttpWebRequest request = reqState.request;
                String downloadtitle = App.viewModel.DownloadingItems[0].Title;
                try
                {
                    // EndGetResponse throws on a failed request, which leads to the catch below.
                    // That catch pauses the queue and reports failure unless the app is
                    // deactivated.
                    threadResponse = (HttpWebResponse)request.EndGetResponse(res);
                    threadStream = threadResponse.GetResponseStream();
                    // A server that ignores the Range header answers 200 with the whole file.
                    bool ranged = threadResponse.StatusCode == HttpStatusCode.PartialContent;
                    if (ranged == false) { downloadedBytes = 0; }

                    String fileName = reqState.filename + ".mp3";
                    using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                    {
                        // Append mode places the ranged response after the bytes already on disk.
                        // For example, a 40000-byte partial file plus a response starting at byte
                        // 40000 gives one continuous file. A whole file replaces the partial one.
                        threadFile = new IsolatedStorageFileStream(fileName, ranged ? FileMode.Append : FileMode.Create, file);
                        threadStream.BeginRead(threadData, 0, BUFFER_SIZE, new AsyncCallback(ReadByteAsync), new ReadRequest(reqState.downloadID, threadStream, reqState.filename) { file = threadFile });
                    }
                }
                catch (Exception err)
                {
                    if (App.isDeactivated == false)
                    {
                        pauseDownload = true;
                        isBusy = false;
                        if (fnFailed != null) { fnFailed(downloadtitle); }
                    }
                }
            }
        }

        /// <summary>
        /// Retries the current head item. Clearing isBusy lets ResumeDownload through, and it
        /// resumes from the partial file's length.
        /// </summary>
        public static void TryAgain()
        {
            
            isBusy = false;
            ResumeDownload();

        }


        /// <summary>
        /// The network operation
        /// </summary>
        /// <param name="res">The Asynchronous Result</param>
        static void GetByteAsyncDownload(IAsyncResult res)
        {
            // Handles the page response. Addresses without "mobiles24" are read as an HTML page
            // whose embedded link becomes the file address. Addresses with "mobiles24" are
            // requested again as the file itself. Both paths then send a ranged GET to
            // GetByteAsyncThread.
            DownloadRequest downData = (DownloadRequest)res.AsyncState;

            if (downData.downloadID == (downloadCount - 1))
            {
                HttpWebRequest request = downData.request;
                HttpWebResponse response = null;
                try
                {
                    response = (HttpWebResponse)request.EndGetResponse(res);
                    // The page is read in full into memory. srStream.Length is available here
                    // because the request was made with AllowReadStreamBuffering.
                    if (downData.downloadUrl.Contains("mobiles24") == false)
                    {
                        Stream srStream = response.GetResponseStream();
                        // This local totalBytes is the page length and is separate from the static
                        // field.
                        long totalBytes = srStream.Length;
                        byte[] htmlData = new byte[totalBytes];
                        srStream.Read(htmlData, 0, (int)totalBytes);
                        String htmlString = System.Text.Encoding.GetEncoding("utf-8").GetString(htmlData, 0, (int)totalBytes);
                        srStream.Close();
                        String downurl = null;

                        // The address is taken from "URL=http". Skipping 4 characters drops "URL="
                        // and keeps "http..." up to the quote, bracket or space where the page's
                        // markup goes on, or to the end of the page text.
                        int find = htmlString.IndexOf("URL=http");
                        if (find >= 0)
                        {
                            int findEnd = htmlString.IndexOfAny(Mobiles24Services.urlEndChars, find);
                            downurl = findEnd < 0 ? htmlString.Substring(find + 4) : htmlString.Substring(find + 4, findEnd - find - 4);
                            downurl = downurl.Replace("%3A", ":");
                            downurl = downurl.Replace("%2F", "/");
                            downurl = downurl.Replace("%3F", "?");
                            downurl = downurl.Replace("%3D", "=");
                            downurl = downurl.Replace("%26", "&");
                        }
                        // When the page has no "URL=http" marker, no file request is sent and no
                        // callback is raised from this branch.
                        if (downurl != null)
                        {
                            downData.downloadUrl = downurl;
                            // Resume offset: zero unless "<FileID>.mp3" already exists, in which
                            // case it is that file's length.
                            downloadedBytes = 0;
                            threadRequest = null;
                            threadResponse = null;
                            threadStream = null;
                            threadFile = null;

                            using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                            {
                                if (file.FileExists(downData.filename + ".mp3") == true)
                                {
                                    IsolatedStorageFileStream stream = new IsolatedStorageFileStream(downData.filename + ".mp3", FileMode.Open, file);
                                    downloadedBytes = stream.Length;
                                    stream.Close();
                                }
                            }
                            threadRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(downData.downloadUrl));
                            threadRequest.AllowReadStreamBuffering = true;
                            threadRequest.Method = "GET";
                            // The upper bound is a fixed large value, so the request asks for
                            // everything from the offset on. For example, 40000 bytes on disk
                            // gives "bytes=40000-1000000000".
                            threadRequest.Headers["Range"] = "bytes=" + downloadedBytes + "-1000000000";
                            threadRequest.BeginGetResponse(new AsyncCallback(GetByteAsyncThread), new ThreadRequest(downData.downloadID, threadRequest, downData.filename));
                        }
                    }
                    else
                    {
                        // For a "mobiles24" address the first response is only closed, and the
                        // same address is requested again with a Range header.
                        response.Close();
                        downloadedBytes = 0;
                        threadRequest = null;
                        threadResponse = null;
                        threadStream = null;
                        threadFile = null;

                        using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                        {
                            if (file.FileExists(downData.filename + ".mp3") == true)
                            {
                                IsolatedStorageFileStream stream = new IsolatedStorageFileStream(downData.filename + ".mp3", FileMode.Open, file);
                                downloadedBytes = stream.Length;
                                stream.Close();
                            }
                        }
                        threadRequest = (HttpWebRequest)HttpWebRequest.Create(new Uri(downData.downloadUrl));
                        threadRequest.AllowReadStreamBuffering = true;
                        threadRequest.Method = "GET";
                        threadRequest.Headers["Range"] = "bytes=" + downloadedBytes + "-1000000000";
                        threadRequest.BeginGetResponse(new AsyncCallback(GetByteAsyncThread), new ThreadRequest(downData.downloadID, threadRequest, downData.filename));
                    }
                }
                catch (Exception err)
                {
                    if (response != null) response.Close();
                    if (App.isDeactivated == false)
                    {
                        pauseDownload = true;
                        isBusy = false;
                        if (fnFailed != null) { fnFailed(App.viewModel.DownloadingItems[0].Title); }
                    }
                }
            }
        }

        /// <summary>
        /// Clears isBusy at once. The removal of item 0, the start of the next item and the save
        /// run later on the UI dispatcher, and only if the queue is not empty at call time.
        /// </summary>
        static void NextDownload()
        {
            try
            {
                isBusy = false;
                if (App.viewModel.DownloadingItems.Count > 0)
                {
                    // BeginDownload runs inside this lambda after RemoveAt, so it sees the new
                    // head and picks a fresh FileID for it.
                    Deployment.Current.Dispatcher.BeginInvoke(() =>
                    {
                        App.viewModel.DownloadingItems.RemoveAt(0);
                        if (App.viewModel.DownloadingItems.Count > 0)
                        {
                            BeginDownload();
                        }
                        SaveDownloadList();
                    });
                }
            }
            catch (Exception err)
            {
                Mobiles24Services.SendErrorMessage("NextDownload:" + err.ToString());
            }
        }

        /// <summary>
        /// Pauses by making every in-flight callback stale. The partial file stays on disk, so a
        /// later resume continues from its length.
        /// </summary>
        public static void Pause()
        {
            try
            {
                // Raising the counter makes the current chain's tag no longer equal downloadCount
                // - 1. Its next read callback then closes the file and stream.
                downloadCount++;
                pauseDownload = true;
                isBusy = false;
                if (fnPaused != null) { fnPaused(); }
            }
            catch (Exception err)
            {
                Mobiles24Services.SendErrorMessage("暂停:   " + err.ToString());
            }
        }

        /// <summary>
        /// Position 0 is the active item. Other positions are queued items that only need removing
        /// from the list.
        /// </summary>
        public static void Cancel(int position)
        {
            try
            {
                if (position == 0)
                {
                    // The counter is raised before NextDownload so the active chain stops writing
                    // before the next item starts.
                    downloadCount++;
                    NextDownload();
                }
                else
                {
                    App.viewModel.DownloadingItems.RemoveAt(position);
                }
                // For position 0 the removal in NextDownload has not run yet when this save
                // happens. The lambda in NextDownload saves again after it removes the item.
                SaveDownloadList();
                if (fnCanceled != null) { fnCanceled(); }
            }
            catch (Exception err)
            {
                Mobiles24Services.SendErrorMessage("取消:    "+err.ToString());
            }
        }

        /// <summary>
        /// Queues an item and starts it only if the queue was empty, that is, if the count is 1
        /// after the add. It returns whether a download was started. threadCount is not read.
        /// </summary>
        public static bool AddDownload(ItemViewModel item, int threadCount)
        {
            try
            {
                // "easyTube" is a placeholder FileID. BeginDownload replaces it when the item
                // reaches the head of the queue.
                item.FileID = "easyTube";
                item.DownloadStatus = "待定...     ";
                App.viewModel.DownloadingItems.Add(item);

                bool Downloading = false;
                if (App.viewModel.DownloadingItems.Count == 1)
                {
                    Downloading = BeginDownload();
                }
                SaveDownloadList();
                return Downloading;
            }
            catch (Exception err)
            {
                Mobiles24Services.SendErrorMessage("AddDownload:" +err.ToString());
                return false;
            }
        }

        /// <summary>
        /// Restarts the head item while keeping its FileID, so the existing partial
        /// "&lt;FileID&gt;.mp3" is resumed. It returns false without doing anything if a chain is
        /// already busy.
        /// </summary>
        private static bool ResumeDownload()
        {
            try
            {
                if (isBusy == false)
                {
                    isBusy = true;
                    pauseDownload = false;
                    threadRequest = null;
                    threadResponse = null;
                    threadStream = null;
                    threadFile = null;
                    App.viewModel.DownloadingItems[0].DownloadStatus = "正在连接...      ";
                    // The request is the same as in BeginDownload. The only difference is that
                    // FileID is not reassigned here.
                    if (App.viewModel.DownloadingItems[0].Location.Contains("mobiles24"))
                    {
                        downloadRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://www.mobiles24.com/metapreview.php?cat=3&" + App.viewModel.DownloadingItems[0].Info));
                        downloadRequest.AllowReadStreamBuffering = true;
                        downloadRequest.Method = "GET";
                        // The tag is the counter value before the increment on the next line. This
                        // is what makes downloadID == downloadCount - 1 hold for the request just
                        // sent.
                        downloadRequest.BeginGetResponse(new AsyncCallback(GetByteAsyncDownload), new DownloadRequest(downloadCount, downloadRequest, App.viewModel.DownloadingItems[0].FileID, "http://www.mobiles24.com/metapreview.php?cat=3&" + App.viewModel.DownloadingItems[0].Info));
                        downloadCount++;
                    }
                    else
                    {
                        downloadRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://www.amazon.com" + App.viewModel.DownloadingItems[0].Info));
                        downloadRequest.AllowReadStreamBuffering = true;
                        downloadRequest.Method = "GET";
                        downloadRequest.BeginGetResponse(new AsyncCallback(GetByteAsyncDownload), new DownloadRequest(downloadCount, downloadRequest, App.viewModel.DownloadingItems[0].FileID, "http://www.amazon.com" + App.viewModel.DownloadingItems[0].Info));
                        downloadCount++;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception Err)
            {
                Mobiles24Services.SendErrorMessage("ResumeDownload:"+Err.ToString());
                return false;
            }
        }

        /// <summary>
        /// Starts the head item under a new FileID, then sends the page request. It returns false
        /// if busy, and also returns false when an exception is caught and reported.
        /// </summary>
        private static bool BeginDownload()
        {
            try
            {
                if (isBusy == false)
                {
                    isBusy = true;
                    pauseDownload = false;

                    threadRequest = null;
                    threadResponse = null;
                    threadStream = null;
                    threadFile = null;

                    int count = 0;
                    using (IsolatedStorageFile file = IsolatedStorageFile.GetUserStoreForApplication())
                    {

                        // Picks the lowest unused number. For example, if "0.mp3" and "1.mp3"
                        // exist, FileID becomes "2".
                        while (file.FileExists(count + ".mp3")) { count++; }
                        App.viewModel.DownloadingItems[0].FileID = count.ToString();
                    }

                    App.viewModel.DownloadingItems[0].DownloadStatus = "正在连接...      ";
                    if (App.viewModel.DownloadingItems[0].Location.Contains("mobiles24") == false)
                    {
                        downloadRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://www.amazon.com" + App.viewModel.DownloadingItems[0].Info));
                        downloadRequest.AllowReadStreamBuffering = true;
                        downloadRequest.Method = "GET";
                        downloadRequest.BeginGetResponse(new AsyncCallback(GetByteAsyncDownload), new DownloadRequest(downloadCount, downloadRequest, App.viewModel.DownloadingItems[0].FileID, "http://www.amazon.com" + App.viewModel.DownloadingItems[0].Info));
                        downloadCount++;
                    }
                    else
                    {
                        downloadRequest = (HttpWebRequest)WebRequest.Create(new Uri("http://www.mobiles24.com/metapreview.php?cat=3&" + App.viewModel.DownloadingItems[0].Info));
                        downloadRequest.AllowReadStreamBuffering = true;
                        downloadRequest.Method = "GET";
                        downloadRequest.BeginGetResponse(new AsyncCallback(GetByteAsyncDownload), new DownloadRequest(downloadCount, downloadRequest, App.viewModel.DownloadingItems[0].FileID, "http://www.mobiles24.com/metapreview.php?cat=3&" + App.viewModel.DownloadingItems[0].Info));
                        downloadCount++;
                    }
                    return true;
                }
                return false;
            }
            catch (Exception Err)
            {
                Mobiles24Services.SendErrorMessage("BeginDownload:" + Err.ToString());
                return false;
            }
        }
    }



}
