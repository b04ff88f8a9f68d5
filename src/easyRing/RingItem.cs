/*
 * Plain holder for one search result; the parsers set all five strings to empty before filling
 * whichever fields they find.
 */
using System.Windows;
using Microsoft.Phone.Controls;
using System.Windows.Controls;
using System.Runtime.Serialization.Json;

namespace easyRing
{
    public class RingItem
    {
        public string id { get; set; }
        public string title { get; set; }
        public string uploader { get; set; }
        public string rating { get; set; }
        public string info { get; set; }

        public RingItem() { }

    }
}
