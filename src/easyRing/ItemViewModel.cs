/*
 * Holds one ringtone result for binding, with nine string properties that each store a value and
 * raise PropertyChanged with their own name only when the new string differs. LoadData fills ID,
 * Title, Rating, Uploader and Info from parsed results and leaves Location, Check, FileID and
 * DownloadStatus unset.
 */
using System.ComponentModel;

namespace easyRing
{
    public class ItemViewModel : INotifyPropertyChanged
    {
        private string _id;
        public string ID
        {
            get { return _id; }
            set
            {
                // Comparison is by string value: null to null or the same text is skipped, while
                // null to an empty string counts as a change and notifies.
                if (value != _id)
                {
                    _id = value;
                    // The name passed must match the property name exactly, or bound controls will
                    // not refresh.
                    NotifyPropertyChanged("ID");
                }
            }
        }

        private string _location;
        public string Location
        {
            get { return _location; }
            set
            {
                if (value != _location)
                {
                    _location = value;
                    NotifyPropertyChanged("Location");
                }
            }
        }

        /// <summary>
        /// Title follows the same change-then-notify pattern as every other property here.
        /// </summary>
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

        private string _uploader;
        public string Uploader
        {
            get { return _uploader; }
            set
            {
                if (value != _uploader)
                {
                    _uploader = value;
                    NotifyPropertyChanged("Uploader");
                }
            }
        }

        /// <summary>
        /// Kept as text as parsed from the response, not as a number, so any sorting or maths needs
        /// a conversion first.
        /// </summary>
        private string _rating;
        public string Rating
        {
            get { return _rating; }
            set
            {
                if (value != _rating)
                {
                    _rating = value;
                    NotifyPropertyChanged("Rating");
                }
            }
        }

        private string _info;
        public string Info
        {
            get { return _info; }
            set
            {
                if (value != _info)
                {
                    _info = value;
                    NotifyPropertyChanged("Info");
                }
            }
        }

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

        /// <summary>
        /// Distinct from ID; LoadData does not set it, so it stays null for search and browse
        /// results.
        /// </summary>
        private string _fileID;
        public string FileID
        {
            get { return _fileID; }
            set
            {
                if (value != _fileID)
                {
                    _fileID = value;
                    NotifyPropertyChanged("FileID");
                }
            }
        }
        /// <summary>
        /// Like the other properties, it notifies only on a real change, so setting the same status
        /// repeatedly triggers one update.
        /// </summary>
        private string _downloadStatus;
        public string DownloadStatus
        {
            get { return _downloadStatus; }
            set
            {
                if (value != _downloadStatus)
                {
                    _downloadStatus = value;
                    NotifyPropertyChanged("DownloadStatus");
                }
            }
        }



        /// <summary>
        /// Raised synchronously on whichever thread runs the setter; LoadData sets these properties
        /// on the dispatcher thread.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

       
    }
}
