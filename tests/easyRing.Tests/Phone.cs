/*
 * Shared harness for the UI tests. The app is started lazily, once, on the first use of RunningApp
 * or a helper that reads it, after standard output is captured and the isolated store emptied, and
 * the start page's state is recorded. Reads and changes of app state are passed to
 * PhoneHost.Program.OnUiThread, and conditions are polled from there until they hold. Further
 * helpers navigate, tap application bar items, read and write the isolated store, fetch through
 * the current web proxy and put a local fake site in its place. Parallel tests are disabled since
 * they all share this app, store, proxy and output.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using easyRing;
using Microsoft.Phone.Controls;
using Microsoft.Phone.Shell;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace easyRing.Tests
{
    /// <summary>
    /// The app, started once through PhoneHost's start and shared by all tests, which drive it on
    /// its UI thread and read what it writes to standard output.
    /// </summary>
    public static class Phone
    {
        /// <summary>
        /// Indices of the store choices in MainPage's application bar menu, as Start reads them.
        /// </summary>
        public const int Amazon = 0;
        public const int Mobiles24 = 1;

        private static readonly Output output = new Output();
        /// <summary>
        /// Lazy runs Start on the first read of Value and, by default, only once even across
        /// threads.
        /// </summary>
        private static readonly Lazy<App> app = new Lazy<App>(Start);

        /// <summary>What the app showed right after its start.</summary>
        public static object StartPage, StartLocation, StartSavedRingtones, StartMenuAmazon, StartMenuMobiles24;

        private static App Start()
        {
            // Redirected before the app starts, so its startup output is kept too.
            Console.SetOut(output);
            // Emptied before the start, so the app starts from a store with no files.
            ClearStore();
            App started = PhoneHost.Program.Start();
            // Recorded on the UI thread right after start, before any test changes the page,
            // settings or menu.
            PhoneHost.Program.OnUiThread(() =>
            {
                var page = (PhoneApplicationPage)started.RootFrame.Content;
                StartPage = page;
                StartLocation = IsolatedStorageSettings.ApplicationSettings["Location"];
                StartSavedRingtones = IsolatedStorageSettings.ApplicationSettings["SavedRingtones"];
                StartMenuAmazon = ((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[0]).Text;
                StartMenuMobiles24 = ((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[1]).Text;
            });
            return started;
        }

        public static App RunningApp
        {
            get { return app.Value; }
        }

        public static MainViewModel Model
        {
            // Reading RunningApp first starts the app, so the static App.ViewModel is read only
            // after the start.
            get { _ = RunningApp; return App.ViewModel; }
        }

        public static void Ui(Action work)
        {
            _ = RunningApp;
            PhoneHost.Program.OnUiThread(work);
        }

        public static T Ui<T>(Func<T> work)
        {
            T result = default(T);
            // Relies on OnUiThread returning only after work has run; otherwise result would still
            // be default(T).
            Ui(() => { result = work(); });
            return result;
        }

        /// <summary>Lets the work the UI thread has queued so far run, navigations included.</summary>
        public static void Settle()
        {
            Ui(() => { });
        }

        public static void WaitFor(Func<bool> condition, string what)
        {
            // Polls the condition on the UI thread every 20 ms and throws a TimeoutException
            // naming what after 20 seconds without success.
            Stopwatch watch = Stopwatch.StartNew();
            while (!Ui(condition))
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(20))
                    throw new TimeoutException("Waited in vain for " + what);
                Thread.Sleep(20);
            }
        }

        public static T Current<T>() where T : PhoneApplicationPage
        {
            // Assert.IsType fails unless the frame shows a page of exactly type T, so this also
            // checks a navigation.
            return Assert.IsType<T>(Ui(() => RunningApp.RootFrame.Content));
        }

        public static T Named<T>(FrameworkElement page, string name)
        {
            return (T)page.FindName(name);
        }

        /// <summary>Back to MainPage through another page, so its selection and preview are cleared.</summary>
        public static MainPage ToMainPage()
        {
            // Already on MainPage, its third button leaves for the download page, so the loop
            // below comes back to MainPage from another page.
            if (Ui(() => RunningApp.RootFrame.Content) is MainPage page)
            {
                TapButton(page, 2);
                Settle();
            }
            // Steps back one page at a time until MainPage shows.
            while (!(Ui(() => RunningApp.RootFrame.Content) is MainPage))
            {
                Ui(() => RunningApp.RootFrame.GoBack());
                Settle();
            }
            return Current<MainPage>();
        }

        public static void TapButton(PhoneApplicationPage page, int index)
        {
            Ui(() => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[index]).Tap());
        }

        public static void TapMenu(PhoneApplicationPage page, int index)
        {
            Ui(() => ((ApplicationBarMenuItem)page.ApplicationBar.MenuItems[index]).Tap());
        }

        public static string Icon(PhoneApplicationPage page)
        {
            return Ui(() => ((ApplicationBarIconButton)page.ApplicationBar.Buttons[0]).IconUri.OriginalString);
        }

        /// <summary>Chooses the store and searches by the Enter key; returns once the results are in.</summary>
        public static void Search(MainPage page, int store, string keyword)
        {
            TapMenu(page, store);
            Ui(() =>
            {
                TextBox box = Named<TextBox>(page, "txtKeyword");
                box.Text = keyword;
                // Enter in the keyword box starts the search.
                box.PressKey(System.Windows.Input.Key.Enter);
            });
            WaitFor(() => !Model.BusySearch, "search results for " + keyword);
        }

        public static string[] Titles(IEnumerable<ItemViewModel> items)
        {
            return Ui(() => items.Select(item => item.Title).ToArray());
        }

        /// <summary>Opens the genre at this index of the browse list and waits for its ringtones.</summary>
        public static BrowsePage Browse(int genre)
        {
            MainPage main = ToMainPage();
            // Selecting a genre navigates to BrowsePage, which Settle lets happen.
            Ui(() => Named<ListBox>(main, "FolderListBox").SelectedIndex = genre);
            Settle();
            // Waits both for loading to end and for at least one ringtone.
            WaitFor(() => !Model.BusyBrowse && Model.BrowseItems.Count > 0, "browse results");
            return Current<BrowsePage>();
        }

        public static int Mark()
        {
            // The length of the output so far; OutputSince returns what was written after it.
            return output.Length;
        }

        public static string OutputSince(int mark)
        {
            return output.Since(mark);
        }

        public static void ClearStore()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                // Only files at the root of the store are listed and deleted.
                foreach (string file in store.GetFileNames("*"))
                    store.DeleteFile(file);
            }
        }

        public static bool StoreHas(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                return store.FileExists(file);
        }

        public static byte[] ReadStore(string file)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                var bytes = new MemoryStream();
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }

        public static string ReadStoreText(string file)
        {
            return Encoding.UTF8.GetString(ReadStore(file)).TrimStart('\uFEFF');
        }

        public static void WriteStore(string file, byte[] bytes)
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            using (var stream = store.OpenFile(file, FileMode.Create))
                stream.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Fetches a page or audio from the replacement web sites, through the app's proxy.</summary>
        public static byte[] Fetch(string url)
        {
            // Starts the app first, so that DefaultWebProxy is the one the app uses.
            _ = RunningApp;
            using (var client = new HttpClient(new HttpClientHandler { Proxy = WebRequest.DefaultWebProxy }))
                return client.GetByteArrayAsync(url).Result;
        }

        /// <summary>
        /// While in use, the web proxy is a site of the test's own: every request gets 200 and the
        /// whole body that answer gives for its address, whatever range it asks for.
        /// </summary>
        public sealed class OtherSite : IDisposable
        {
            /// <summary>
            /// Port 0 lets the system choose a free port, read back from LocalEndpoint below.
            /// </summary>
            private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            private readonly IWebProxy proxy;

            public OtherSite(Func<string, byte[]> answer)
            {
                _ = RunningApp;
                // Kept for Dispose to put back.
                proxy = WebRequest.DefaultWebProxy;
                listener.Start();
                Task.Run(async () =>
                {
                    while (true)
                    {
                        using (TcpClient client = await listener.AcceptTcpClientAsync())
                        {
                            NetworkStream stream = client.GetStream();
                            var reader = new StreamReader(stream, Encoding.ASCII);
                            // A request sent to a proxy names the absolute URL as its second word,
                            // between the method and the HTTP version, so that URL is what the
                            // answer is chosen by.
                            string url = reader.ReadLine().Split(' ')[1];
                            // Skips the headers up to the empty line that ends them, Range
                            // included, so any range asked for is ignored.
                            while (!string.IsNullOrEmpty(reader.ReadLine())) { }
                            byte[] body = answer(url);
                            // Always 200 with the whole body; with Connection: close, disposing
                            // the client ends the response.
                            stream.Write(Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n"));
                            stream.Write(body);
                        }
                    }
                });
                // From here on, requests through the default proxy reach this listener.
                WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
            }

            public void Dispose()
            {
                WebRequest.DefaultWebProxy = proxy;
                // Stopping the listener makes the pending accept throw, which ends the loop's
                // task.
                listener.Stop();
            }
        }

        /// <summary>A store product page whose markup goes on after the sample's address.</summary>
        public static byte[] ProductPage(string id)
        {
            // Uri.EscapeDataString turns ':' into %3A, '/' into %2F, '?' into %3F and '=' into
            // %3D, so the address appears in the page only in escaped form.
            return Encoding.UTF8.GetBytes("<html><head><meta http-equiv=\"refresh\" content=\"0;URL="
                + Uri.EscapeDataString("http://www.amazon.com/sample?id=" + id) + "\" /></head><body>Listen</body></html>");
        }

        /// <summary>Standard output, kept for the tests to read while it is still written.</summary>
        private class Output : TextWriter
        {
            /// <summary>
            /// Locked on every access, since the app's threads write while the test thread reads.
            /// </summary>
            private readonly StringBuilder text = new StringBuilder();

            public override Encoding Encoding
            {
                get { return Encoding.UTF8; }
            }

            public int Length
            {
                get { lock (text) return text.Length; }
            }

            public string Since(int mark)
            {
                lock (text) return text.ToString(mark, text.Length - mark);
            }

            public override void Write(char value)
            {
                // The base class's other Write overloads come down to this one or to
                // Write(string).
                lock (text) text.Append(value);
            }

            public override void Write(string value)
            {
                // A whole string goes in under one lock, so it cannot interleave with another
                // thread's characters.
                lock (text) text.Append(value);
            }
        }
    }
}
