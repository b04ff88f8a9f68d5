/*
 * Holds one category's display title and link for binding, raising PropertyChanged only when a
 * setter receives a different string.
 */
using System.ComponentModel;

namespace easyRing
{
    public class CategoryItemViewModel : INotifyPropertyChanged
    {
   
        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                // Strings compare by value, so assigning the same text again raises no event and
                // causes no UI refresh.
                if (value != _title)
                {
                    _title = value;
                    NotifyPropertyChanged("Title");
                }
            }
        }

        private string _link;
        public string Link
        {
            get { return _link; }
            set
            {
                if (value != _link)
                {
                    _link = value;
                    NotifyPropertyChanged("Link");
                }
            }
        }
   

        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string propertyName)
        {
            // Copying the event to a local means the null check and the call use the same
            // delegate, even if a handler unsubscribes between them.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
