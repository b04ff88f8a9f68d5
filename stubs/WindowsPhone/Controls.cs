// Stand-in for the Windows Phone platform (Silverlight's controls, shapes and media element): the
// members easyRing calls, plus one input method per screen event, plain.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace System.Windows.Controls
{
    public class Control : FrameworkElement
    {
        /// <summary>
        /// Always reports success here; Silverlight's Control.Focus returns false when the control
        /// cannot take focus, and this stub keeps no focus at all.
        /// </summary>
        public bool Focus()
        {
            return true;
        }
    }

    public class ContentControl : Control
    {
        public object Content { get; set; }
    }

    public class Panel : FrameworkElement
    {
        public IList Children { get; } = new List<object>();
    }

    public class Grid : Panel
    {
    }

    public class StackPanel : Panel
    {
    }

    public class TextBlock : FrameworkElement
    {
        public string Text { get; set; }
    }

    public class ProgressBar : Control
    {
    }

    public class TextBox : Control
    {
        public string Text { get; set; }
        public event KeyEventHandler KeyUp;

        /// <summary>Input: a key of the on-screen keyboard is pressed and released.</summary>
        public void PressKey(Key key)
        {
            KeyUp?.Invoke(this, new KeyEventArgs { Key = key });
        }
    }

    public class Button : ContentControl
    {
        public System.Windows.Input.ICommand Command { get; set; }
        public event RoutedEventHandler Click;

        /// <summary>Input: the button is tapped; it raises Click and runs its Command.</summary>
        public void Tap()
        {
            Click?.Invoke(this, new RoutedEventArgs());
            if (Command != null && Command.CanExecute(null))
                Command.Execute(null);
        }
    }

    public class ItemsControl : Control
    {
        public ObservableCollection<object> Items { get; } = new ObservableCollection<object>();
        public IEnumerable ItemsSource { get; set; }
    }

    public class ListBox : Selector
    {
    }

    public class SelectionChangedEventArgs : RoutedEventArgs
    {
        public SelectionChangedEventArgs(IList removedItems, IList addedItems)
        {
            RemovedItems = removedItems;
            AddedItems = addedItems;
        }

        public IList AddedItems { get; private set; }
        public IList RemovedItems { get; private set; }
    }

    public delegate void SelectionChangedEventHandler(object sender, SelectionChangedEventArgs e);

    /// <summary>
    /// Moves its state as a player would, through the dispatcher at each move: Buffering, then
    /// Playing when a source is set with AutoPlay; Stopped on Stop(). It plays no sound.
    /// </summary>
    public class MediaElement : FrameworkElement
    {
        private Uri source;

        /// <summary>
        /// AutoPlay and Volume start at false and 0 here, while Silverlight's MediaElement starts
        /// with AutoPlay true and Volume 0.5, so a source set without turning AutoPlay on leaves
        /// the state at Closed.
        /// </summary>
        public bool AutoPlay { get; set; }
        public double Volume { get; set; }
        public MediaElementState CurrentState { get; private set; }
        public event RoutedEventHandler CurrentStateChanged;

        public Uri Source
        {
            get { return source; }
            set
            {
                source = value;
                if (value != null)
                    Open();
            }
        }

        /// <summary>
        /// The stream is ignored and never read; only the state moves of Open follow.
        /// </summary>
        public void SetSource(Stream stream)
        {
            Open();
        }

        public void Stop()
        {
            Move(MediaElementState.Stopped);
        }

        private void Open()
        {
            if (AutoPlay)
            {
                Move(MediaElementState.Buffering);
                Move(MediaElementState.Playing);
            }
        }

        private void Move(MediaElementState state)
        {
            Deployment.Current.Dispatcher.BeginInvoke(() =>
            {
                CurrentState = state;
                CurrentStateChanged?.Invoke(this, new RoutedEventArgs());
            });
        }
    }
}

namespace System.Windows.Controls.Primitives
{
    /// <summary>Setting SelectedIndex raises SelectionChanged with the removed and added items.</summary>
    public class Selector : ItemsControl
    {
        internal int selectedIndex = -1;
        internal object selectedItem;
        public event SelectionChangedEventHandler SelectionChanged;

        public int SelectedIndex
        {
            get { return selectedIndex; }
            set
            {
                IList items = ItemsSource as IList ?? Items;
                object added = value == -1 ? null : items[value];
                if (value == selectedIndex && added == selectedItem)
                    return;
                object removed = selectedItem;
                selectedIndex = value;
                selectedItem = added;
                SelectionChanged?.Invoke(this, new SelectionChangedEventArgs(
                    removed == null ? new object[0] : new[] { removed },
                    added == null ? new object[0] : new[] { added }));
            }
        }
    }
}

namespace System.Windows.Shapes
{
    public class Rectangle : FrameworkElement
    {
    }
}

namespace System.Windows.Media
{
    public enum MediaElementState { Closed, Buffering, Playing, Paused, Stopped }
}
