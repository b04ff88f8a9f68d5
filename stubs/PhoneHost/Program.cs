// The start of easyRing on this machine: does the phone's part and no more. It starts the
// replacement web sites, points the runtime's web proxy at them, creates App on the UI thread,
// raises Launching and navigates to the manifest's default task page. Enter raises Closing.
using System;
using System.Net;
using System.Threading;
using System.Windows;
using System.Xml.Linq;
using easyRing;
using Microsoft.Phone.Shell;

namespace PhoneHost
{
    public static class Program
    {
        /// <summary>Starts the app and returns once its first page is shown.</summary>
        public static App Start()
        {
            WebRequest.DefaultWebProxy = new WebProxy(new WebSites.Server().Address);
            App app = null;
            OnUiThread(() =>
            {
                app = new App();
                app.RootFrame.Navigated += (sender, e) => Console.WriteLine("Navigated to " + e.Uri);
                PhoneApplicationService.Current.RaiseLaunching();
                using (var manifest = typeof(App).Assembly.GetManifestResourceStream("Properties/WMAppManifest.xml"))
                {
                    string page = (string)XElement.Load(manifest).Element("App").Element("Tasks").Element("DefaultTask").Attribute("NavigationPage");
                    app.RootFrame.Navigate(new Uri("/" + page, UriKind.Relative));
                }
            });
            OnUiThread(() => { });
            return app;
        }

        /// <summary>Runs the work on the UI thread and waits until it has run.</summary>
        public static void OnUiThread(Action work)
        {
            using (var done = new ManualResetEventSlim())
            {
                Deployment.Current.Dispatcher.BeginInvoke(() =>
                {
                    try
                    {
                        work();
                    }
                    finally
                    {
                        done.Set();
                    }
                });
                done.Wait();
            }
        }

        public static void Main()
        {
            Start();
            Console.WriteLine("easyRing is running. Press Enter to close it.");
            Console.ReadLine();
            OnUiThread(() => PhoneApplicationService.Current.RaiseClosing());
        }
    }
}
