// Stand-in for the Windows Phone platform (Microsoft.Phone, the settings store, XNA's media): pages
// and their navigation, the application bar, the lifetime service, the tasks and the licence,
// plain, so easyRing's code runs.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Navigation;
using Microsoft.Phone.Shell;

namespace Microsoft.Phone.Controls
{
    public class PhoneApplicationPage : ContentControl
    {
        public IApplicationBar ApplicationBar { get; set; }
        public NavigationService NavigationService { get; internal set; }
        public NavigationContext NavigationContext { get; } = new NavigationContext();

        protected internal virtual void OnNavigatedTo(NavigationEventArgs e)
        {
        }

        protected internal virtual void OnNavigatedFrom(NavigationEventArgs e)
        {
        }
    }

    /// <summary>
    /// Navigation completes on the dispatcher, after the calling handler returns. GoBack() is the
    /// phone's Back key: it returns to the previous page instance.
    /// </summary>
    public class PhoneApplicationFrame : ContentControl
    {
        private readonly Stack<NavigationEventArgs> history = new Stack<NavigationEventArgs>();
        private NavigationEventArgs current;

        public event NavigatedEventHandler Navigated;
        public event NavigationFailedEventHandler NavigationFailed;

        /// <summary>
        /// Always returns true, and if the page cannot be found or created the exception ends on
        /// the dispatcher thread, which only writes it out; NavigationFailed is never raised here,
        /// unlike Silverlight's frame.
        /// </summary>
        public bool Navigate(Uri source)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                string[] parts = source.OriginalString.Split('?');
                Assembly app = Application.Current.GetType().Assembly;
                string className = (string)XamlLoader.Read(app, parts[0]).Attribute(XamlLoader.Xaml + "Class");
                var page = (PhoneApplicationPage)Activator.CreateInstance(app.GetType(className));
                if (parts.Length > 1)
                {
                    foreach (string pair in parts[1].Split('&'))
                    {
                        string[] keyValue = pair.Split('=');
                        page.NavigationContext.QueryString[keyValue[0]] = Uri.UnescapeDataString(keyValue[1]);
                    }
                }
                if (current != null)
                    history.Push(current);
                Show(new NavigationEventArgs(page, source));
            });
            return true;
        }

        /// <summary>Input: the phone's Back key.</summary>
        public void GoBack()
        {
            Deployment.Current.Dispatcher.BeginInvoke(() => Show(history.Pop()));
        }

        private void Show(NavigationEventArgs e)
        {
            var page = (PhoneApplicationPage)e.Content;
            (Content as PhoneApplicationPage)?.OnNavigatedFrom(e);
            current = e;
            Content = page;
            page.NavigationService = new NavigationService(this);
            page.OnNavigatedTo(e);
            Navigated?.Invoke(this, e);
            page.RaiseLoaded();
        }
    }

    /// <summary>Shows its first item once it has one, as the phone's pivot does.</summary>
    public class Pivot : Selector
    {
        public Pivot()
        {
            Items.CollectionChanged += (sender, e) =>
            {
                if (selectedIndex == -1)
                {
                    selectedIndex = 0;
                    selectedItem = Items[0];
                }
            };
        }
    }

    public class PivotItem : ContentControl
    {
    }
}

namespace Microsoft.Phone.Shell
{
    public enum IdleDetectionMode { Enabled, Disabled }

    public class LaunchingEventArgs : EventArgs
    {
    }

    public class ActivatedEventArgs : EventArgs
    {
    }

    public class DeactivatedEventArgs : EventArgs
    {
    }

    public class ClosingEventArgs : EventArgs
    {
    }

    /// <summary>Raises the application's lifetime events when the host says so.</summary>
    public class PhoneApplicationService
    {
        public static PhoneApplicationService Current { get; private set; }

        public PhoneApplicationService()
        {
            Current = this;
        }

        public IdleDetectionMode UserIdleDetectionMode { get; set; }
        public event EventHandler<LaunchingEventArgs> Launching;
        public event EventHandler<ActivatedEventArgs> Activated;
        public event EventHandler<DeactivatedEventArgs> Deactivated;
        public event EventHandler<ClosingEventArgs> Closing;

        public void RaiseLaunching()
        {
            Launching?.Invoke(this, new LaunchingEventArgs());
        }

        public void RaiseActivated()
        {
            Activated?.Invoke(this, new ActivatedEventArgs());
        }

        public void RaiseDeactivated()
        {
            Deactivated?.Invoke(this, new DeactivatedEventArgs());
        }

        public void RaiseClosing()
        {
            Closing?.Invoke(this, new ClosingEventArgs());
        }
    }

    public interface IApplicationBar
    {
        bool IsVisible { get; set; }
        IList Buttons { get; }
        IList MenuItems { get; }
    }

    public class ApplicationBar : IApplicationBar
    {
        public bool IsVisible { get; set; }
        public IList Buttons { get; } = new List<object>();
        public IList MenuItems { get; } = new List<object>();
    }

    public class ApplicationBarMenuItem
    {
        public string Text { get; set; }
        public event EventHandler Click;

        /// <summary>Input: the item is tapped.</summary>
        public void Tap()
        {
            Click?.Invoke(this, EventArgs.Empty);
        }
    }

    public class ApplicationBarIconButton : ApplicationBarMenuItem
    {
        public Uri IconUri { get; set; }
    }
}

namespace Microsoft.Phone.Tasks
{
    public enum TaskResult { OK, Cancel }

    public class TaskEventArgs : EventArgs
    {
        public TaskEventArgs(TaskResult taskResult)
        {
            TaskResult = taskResult;
        }

        public TaskResult TaskResult { get; private set; }
    }

    /// <summary>The user accepts: Show() raises Completed with OK through the dispatcher.</summary>
    public class SaveRingtoneTask
    {
        public Uri Source { get; set; }
        public string DisplayName { get; set; }
        public bool IsShareable { get; set; }
        public event EventHandler<TaskEventArgs> Completed;

        public void Show()
        {
            // Source, DisplayName and IsShareable are ignored and no ringtone is saved; Completed
            // always reports OK.
            Deployment.Current.Dispatcher.BeginInvoke(() => Completed?.Invoke(this, new TaskEventArgs(TaskResult.OK)));
        }
    }

    public class MarketplaceDetailTask
    {
        public void Show()
        {
            Console.WriteLine("Marketplace: the store would open the app's details page");
        }
    }
}

namespace Microsoft.Phone.Marketplace
{
    /// <summary>The app is unpaid: it always runs as a trial.</summary>
    public class LicenseInformation
    {
        public bool IsTrial()
        {
            return true;
        }
    }
}

namespace System.IO.IsolatedStorage
{
    /// <summary>
    /// The application's settings, kept in a file of the app's isolated store as on the phone:
    /// read on first use and written at each set, each value with its type, so they survive a
    /// restart.
    /// </summary>
    public sealed class IsolatedStorageSettings
    {
        private const string FileName = "ApplicationSettings";
        private static readonly Lazy<IsolatedStorageSettings> settings = new Lazy<IsolatedStorageSettings>(() => new IsolatedStorageSettings());
        private readonly Dictionary<string, object> values = new Dictionary<string, object>();

        private IsolatedStorageSettings()
        {
            using (var store = IsolatedStorageFile.GetUserStoreForApplication())
            {
                if (!store.FileExists(FileName))
                    return;
                using (var reader = new BinaryReader(store.OpenFile(FileName, FileMode.Open)))
                {
                    for (int count = reader.ReadInt32(); count > 0; count--)
                    {
                        string key = reader.ReadString();
                        Type type = Type.GetType(reader.ReadString());
                        values[key] = Convert.ChangeType(reader.ReadString(), type, CultureInfo.InvariantCulture);
                    }
                }
            }
        }

        public static IsolatedStorageSettings ApplicationSettings
        {
            get { return settings.Value; }
        }

        public bool Contains(string key)
        {
            return values.ContainsKey(key);
        }

        public object this[string key]
        {
            get { return values[key]; }
            set
            {
                // Each set rewrites the whole file, whereas the phone's settings are written by
                // Save or when the app closes; values go through Convert as invariant strings, so
                // only IConvertible values such as numbers, bool and string can be read back on
                // the next start.
                values[key] = value;
                using (var store = IsolatedStorageFile.GetUserStoreForApplication())
                using (var writer = new BinaryWriter(store.OpenFile(FileName, FileMode.Create)))
                {
                    writer.Write(values.Count);
                    foreach (KeyValuePair<string, object> pair in values)
                    {
                        writer.Write(pair.Key);
                        writer.Write(pair.Value.GetType().FullName);
                        writer.Write(Convert.ToString(pair.Value, CultureInfo.InvariantCulture));
                    }
                }
            }
        }
    }
}

namespace Microsoft.Xna.Framework
{
    public static class FrameworkDispatcher
    {
        /// <summary>
        /// Does nothing, where XNA's FrameworkDispatcher.Update processes the framework's pending
        /// events.
        /// </summary>
        public static void Update()
        {
        }
    }
}

namespace Microsoft.Xna.Framework.Media
{
    public enum MediaState { Stopped, Playing, Paused }

    /// <summary>The phone's music player, which is stopped here.</summary>
    public static class MediaPlayer
    {
        public static MediaState State { get; private set; }
        public static float Volume { get; set; }

        public static void Stop()
        {
            State = MediaState.Stopped;
        }
    }
}
