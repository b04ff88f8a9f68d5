/*
 * Declares five parameterless or single-string callback signatures for download events; only the
 * failed and completed ones carry the ringtone title.
 */
using System.IO.IsolatedStorage;
using System.Windows;
using Microsoft.Phone.Shell;
using Microsoft.Phone.Tasks;
using Microsoft.Xna.Framework;
using Microsoft.Xna.Framework.Media;

namespace easyRing
{
    public delegate void DownloadCanceled();
    public delegate void DownloadPaused();
    public delegate void DownloadFailed(string ringTitle);
    public delegate void DownloadProgress();
    public delegate void DownloadCompleted(string ringTitle);
}
