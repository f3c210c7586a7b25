/*
 * Lets COM callers browse one Dropbox folder at a time and make changes relative to it. Every name
 * passed in goes through Resolve, which turns it into an absolute path against currentPath. The
 * folder listing is cached in items and read lazily by UpdateItems while needUpdate is set.
 * SetCurrentPath and every change made through Run set that flag again. Failures go to
 * DropboxMain.SetLastError and come back as null or false.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Dropbox.Api.Files;

namespace Talretec.Vfs.DropboxWrap
{
    [ComSourceInterfaces((typeof(ITalretecDropboxCurrent)))]
    [ComVisible(false)]
    class DropboxCurrent : ITalretecDropboxCurrent
    {
        private string currentPath = "/";
        private readonly List<DropboxItem> items = new List<DropboxItem>();
        /// <summary>
        /// Starts true so the first count or item call lists the root; only a complete listing
        /// clears it.
        /// </summary>
        private bool needUpdate = true;

        //-------------------------------------------------- 
        // ITalretecDropboxCurrent
        //-------------------------------------------------- 

        public ITalretecDropboxItem SetCurrentPath(string path)
        {
            DropboxItem item = GetItem(path);
            // A path that cannot be resolved, does not exist or names a file leaves the current
            // folder unchanged.
            if (item == null || item.IsFile())
            {
                return null;
            }
            // Taken from the item rather than the argument, so a relative input such as ".." is
            // stored as an absolute display path, and the root as "/".
            currentPath = item.GetPath();
            Refresh();
            return item;
        }

        public string GetCurrentPath()
        {
            return currentPath;
        }

        public void Refresh()
        {
            needUpdate = true;
        }

        public int GetItemCount()
        {
            UpdateItems();
            return items.Count;
        }

        public ITalretecDropboxItem GetItemAt(int index)
        {
            UpdateItems();
            if (index < 0 || items.Count <= index)
            {
                return null;
            }
            return items[index];
        }

        public ITalretecDropboxItem GetItemFromPath(string path)
        {
            return GetItem(path);
        }

        public bool CreateFolder(string newFolderName)
        {
            string path = Resolve(newFolderName);
            // The root and existing names are refused before any change. A name that does not
            // exist makes GetItem record its lookup error, even when the create then succeeds.
            if (path == null || path == "/" || GetItem(path) != null)
            {
                return false;
            }
            return Run(() => DropboxMain.dropboxClient.Files.CreateFolderV2Async(path, false).Wait());
        }

        public bool Delete(string deleteName)
        {
            string path = Resolve(deleteName);
            if (path == null || path == "/")
            {
                return false;
            }
            return Run(() => DropboxMain.dropboxClient.Files.DeleteV2Async(path).Wait());
        }

        public bool Rename(string oldName, string newName)
        {
            string fromPath = Resolve(oldName);
            if (fromPath == null || fromPath == "/" || string.IsNullOrEmpty(newName))
            {
                return false;
            }
            // A new name with a slash is resolved as its own path, so it can move the item. A bare
            // name replaces only the last segment, e.g. "/a/b.txt" with "c.txt" becomes
            // "/a/c.txt".
            string toPath = newName.Contains("/") ? Resolve(newName)
                : fromPath.Substring(0, fromPath.LastIndexOf('/') + 1) + newName;
            return Run(() => DropboxMain.dropboxClient.Files.MoveV2Async(fromPath, toPath).Wait());
        }

        //-------------------------------------------------- 
        //-------------------------------------------------- 

        // A Dropbox path ("/a/b") from a web URL, an absolute path, or a path relative to the current folder.
        internal string Resolve(string path)
        {
            path = Util.ConvertDropboxPath(path);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }
            if (path[0] != '/')
            {
                path = currentPath + "/" + path;
            }

            List<string> parts = new List<string>();
            foreach (string part in path.Split('/'))
            {
                // ".." drops the last kept segment but never climbs above the root; empty and "."
                // parts are skipped. E.g. current "/a/b" and "../c" give parts a, c, so "/a/c".
                if (part == "..")
                {
                    if (parts.Count > 0)
                    {
                        parts.RemoveAt(parts.Count - 1);
                    }
                }
                else if (part.Length > 0 && part != ".")
                {
                    parts.Add(part);
                }
            }
            return "/" + string.Join("/", parts);
        }

        private DropboxItem GetItem(string path)
        {
            path = Resolve(path);
            if (path == null)
            {
                return null;
            }
            if (path == "/")
            {
                return new DropboxItem();
            }
            try
            {
                // Blocking on Result wraps a failure, such as a missing path, in an exception
                // whose base message SetLastError keeps.
                return new DropboxItem(DropboxMain.dropboxClient.Files.GetMetadataAsync(path).Result);
            }
            catch (Exception e)
            {
                DropboxMain.SetLastError(e);
                return null;
            }
        }

        // Runs a change on Dropbox; the listing is read again afterwards.
        private bool Run(Action change)
        {
            try
            {
                change();
                return true;
            }
            catch (Exception e)
            {
                DropboxMain.SetLastError(e);
                return false;
            }
            finally
            {
                // Runs after success and failure alike, so the next count or item call lists the
                // folder again.
                Refresh();
            }
        }

        private void UpdateItems()
        {
            if (!needUpdate)
            {
                return;
            }
            // Cleared before listing. After a failure the list keeps only the entries read so far
            // and needUpdate stays set, so the next call retries.
            items.Clear();
            try
            {
                var files = DropboxMain.dropboxClient.Files;
                // The root is listed by an empty path. Each further page is fetched with the
                // cursor of the one before until HasMore is false.
                ListFolderResult result = files.ListFolderAsync(currentPath == "/" ? "" : currentPath).Result;
                while (true)
                {
                    foreach (Metadata metadata in result.Entries)
                    {
                        items.Add(new DropboxItem(metadata));
                    }
                    if (!result.HasMore)
                    {
                        break;
                    }
                    result = files.ListFolderContinueAsync(result.Cursor).Result;
                }
                needUpdate = false;
            }
            catch (Exception e)
            {
                DropboxMain.SetLastError(e);
            }
        }
    }
}
