/*
 * Maps files in isolated storage to the downloaded-clip list. Each clip is an ID.mp3 file paired
 * with an ID.pls file, and the first line of the .pls is passed with the ID to ExplorerItem.
 * EnumClips rebuilds App.viewModel.DownloadedItems from those pairs, and DeleteClip removes both
 * files of one ID. Errors in either method are sent through SendErrorMessage instead of being
 * thrown.
 */
using System;
using System.IO;
using System.IO.IsolatedStorage;

namespace easyRing
{
    public class Explorer
    {

        #region explorer

        public static void EnumClips()
        {
            try
            {
                App.viewModel.DownloadedItems.Clear();
                using (var isolatedFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    string [] paths = isolatedFile.GetFileNames("*.*");
                    for (int i = 0; i < paths.Length; ++i)
                    {
                        // Any name containing .mp3 qualifies, and the last four characters are cut
                        // to get the ID. For example, song42.mp3 gives ID song42 and sidecar
                        // song42.pls; a clip without its .pls is left out.
                        if (paths[i].IndexOf(".mp3") >= 0)
                        {
                            IsolatedStorageFileStream stream = null;
                            try
                            {
                                string ID = paths[i].Substring(0, paths[i].Length - 4);
                                string path = ID + ".pls";
                                if (isolatedFile.FileExists(path))
                                {
                                    stream = new IsolatedStorageFileStream(path, FileMode.OpenOrCreate, isolatedFile);
                                    StreamReader sr = new StreamReader(stream);
                                    ExplorerItem item = new ExplorerItem(sr.ReadLine(), ID);

                                    App.viewModel.DownloadedItems.Add(item);
                                    sr.Close();
                                    stream.Close();
                                }
                            }
                            catch (Exception exc)
                            {
                                if (stream != null)
                                    stream.Close();
                                // A failure on one clip skips only that clip: its stream is closed
                                // and enumeration continues.
                                continue;
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                Mobiles24Services.SendErrorMessage("EnumClips:" + exc.ToString());
            }
        }

        public static void DeleteClip(String fileID)
        {
            try
            {
                using (var isolatedFile = IsolatedStorageFile.GetUserStoreForApplication())
                {
                    // Each file is deleted only if present, so a pair missing one of its files is
                    // still cleaned up.
                    if (isolatedFile.FileExists(fileID + ".pls"))
                        isolatedFile.DeleteFile(fileID + ".pls");
                    if (isolatedFile.FileExists(fileID + ".mp3"))
                        isolatedFile.DeleteFile(fileID + ".mp3");
                }
            }
            catch (Exception exc)
            {
                Mobiles24Services.SendErrorMessage("DeleteClip:" + exc.ToString());
            }
        }
        #endregion
    }
}
