/*
 * Represents one downloaded file entry for binding: Title and Check notify listeners when their
 * value changes, while FileID is a plain field that never raises PropertyChanged.
 */
using System.ComponentModel;

namespace easyRing
{
    public class ExplorerItem : INotifyPropertyChanged
    {
        private string _check;
        public string Check
        {
            get { return _check; }
            set
            {
                if (value != _check)
                {
                    _check = value;
                    NotifyPropertyChanged("Check");
                }
            }
        }

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                if (value != _title)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }
        /// <summary>
        /// A public field, not a property, so a binding sees only its value at bind time and never
        /// receives change notifications for it.
        /// </summary>
        public string FileID;

        public ExplorerItem(string title, string fileid)
        {
            // Setting through the property raises PropertyChanged, but inside the constructor no
            // handler can be attached yet, so nothing receives it.
            this.Title = title;
            this.FileID = fileid;
        }
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
