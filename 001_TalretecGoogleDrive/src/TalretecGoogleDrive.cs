/*
 * Keeps a cursor over a Google Drive folder tree and serves the children of the folder it points
 * at, wrapping Drive API v3 files as items. GoogleDriveCurrent holds the current folder, a lazily
 * filled cache of its children, and an optional CrawlingList. The CrawlingList maps folder ids to
 * paths and finds folders by path. SetCurrentPath resolves an id or a path to a folder through
 * Files.Get or Files.List; when the folder changes, Refresh marks the cache stale so the next read
 * reloads it page by page. CreateFolder, Delete and Rename call the API first and then patch both
 * the cache and the crawling list, so neither needs a full reload.
 */
namespace Talretec.GoogleDrive
{
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Runtime.InteropServices;
    using Microsoft.Win32;
    using Talretec.OAuth;
    using Google.Apis.Auth.OAuth2;
    using Google.Apis.Drive.v3;
    using Google.Apis.Drive.v3.Data;
    using Google.Apis.Services;
    using Google.Apis.Util.Store;

    /// <summary>
    /// Callers reach this class only through ITalretecGoogleDriveCurrent. currentItem starts at the
    /// synthetic root item and is only ever replaced by a non-null item, so most methods
    /// dereference it without a check.
    /// </summary>
    [ComVisible(false)]
    [ComSourceInterfaces(typeof(ITalretecGoogleDriveCurrent))]
    class GoogleDriveCurrent : ITalretecGoogleDriveCurrent
    {

        Google.Apis.Drive.v3.DriveService driveService;
        GoogleDriveItem currentItem;
        GoogleDriveItem rootItem;
        CrawlingList crawlingList;
        /// <summary>
        /// Holds the children of currentItem as GoogleDriveItem objects; its contents are
        /// meaningful only while needUpdateItems is false.
        /// </summary>
        System.Collections.ArrayList items = new System.Collections.ArrayList();
        /// <summary>
        /// Starts true so the first read triggers UpdateItems. Refresh sets it back to true.
        /// CreateFolder and AddItem append to items only while it is false, because a stale cache
        /// is rebuilt from the server anyway.
        /// </summary>
        bool needUpdateItems = true;

        public GoogleDriveCurrent(Google.Apis.Drive.v3.DriveService driveService)
        {
            this.rootItem = new GoogleDriveItem();
            this.currentItem = this.rootItem;
            this.driveService = driveService;
        }

        /// <summary>
        /// Returns the new current folder, or null when the input is rejected, cannot be found or
        /// is not a folder. The input may yield an id, a path or both, and matching the current
        /// item by either returns at once without any API call.
        /// </summary>
        public ITalretecGoogleDriveItem SetCurrentPath(string newPath)
        {
            if (Util.IsGooglePath(newPath) == false)
            {
                return null;
            }

            String newID = Util.GetItemIdFromPath(newPath);
            String slashedNewPath = Util.ConvertGooglePath(newPath);

            if (this.currentItem != null)
            {
                if ((string.IsNullOrEmpty(newID) == false) && (this.currentItem.GetRawFileId().CompareTo(newID) == 0))
                {
                    return this.currentItem;
                }

                if ((string.IsNullOrEmpty(slashedNewPath) == false) && (this.currentItem.GetPath().CompareTo(slashedNewPath) == 0))
                {
                    return this.currentItem;
                }
            }

            // Root can be named by the root id or by '/'. Switching back from another folder drops
            // the cached children, while staying at root keeps them.
            if (((string.IsNullOrEmpty(newID) == false) && (newID.CompareTo(Define.RootFileId) == 0)) ||
                ((string.IsNullOrEmpty(slashedNewPath) == false) && (slashedNewPath.CompareTo("/") == 0)))
            {
                if (this.currentItem != this.rootItem)
                {
                    this.Refresh();
                }
                this.currentItem = this.rootItem;
                return this.currentItem;
            }

            // Id route: fetch the file, take its first parent (or root when it lists none) and ask
            // the crawling list for that parent's path. Without a crawling list the parent path
            // cannot be built, so this route is skipped.
            string parentPath = "/";
            if (string.IsNullOrEmpty(newID) == false)
            {
                Google.Apis.Drive.v3.Data.File TargetFileInfo = null;
                try
                {
                    var getRequest = driveService.Files.Get(newID);
                    getRequest.Fields = "id, name, mimeType, modifiedTime, parents";
                    TargetFileInfo = getRequest.Execute();
                }
                catch (Exception target)
                {
                    // A failed lookup is only logged; TargetFileInfo stays null and the path route
                    // below is tried instead.
                    Console.WriteLine(target.Message);
                }

                if ((TargetFileInfo != null) && (TargetFileInfo.Parents != null) && (this.crawlingList != null))
                {
                    string parentId = TargetFileInfo.Parents.Count == 0 ? Define.RootFileId : TargetFileInfo.Parents[0];
                    parentPath = this.crawlingList.GetPath(parentId);
                    // UpdateCurrent rejects non-folders, so an id that names a file falls through
                    // to the path lookup.
                    if (UpdateCurrent(TargetFileInfo, parentId, parentPath) == true)
                    {
                        return this.currentItem;
                    }
                }
            }

            // The path route depends on SearchFolderId, so without a crawling list nothing more
            // can be resolved.
            if (this.crawlingList == null)
            {
                return null;
            }

            // Path route: split at the last slash, so '/a/b/c' gives parent path '/a/b' and name
            // 'c'. Each folder SearchFolderId returns for '/a/b' becomes one OR-ed 'in parents'
            // clause, since the search may yield several folders.
            String targetFileName = slashedNewPath;
            int lastSplit = targetFileName.LastIndexOf("/");
            string query = "";
            parentPath = "/";

            if (0 < lastSplit)
            {
                parentPath = targetFileName.Substring(0, lastSplit);
                var parents = this.crawlingList.SearchFolderId(parentPath, 0);

                if (parents != null)
                {
                    foreach (var item in parents) {

                        if (string.IsNullOrEmpty(query) == false)
                        {
                            query += " or ";
                        }
                        query += string.Format("'{0}' in parents", item.Id);
                    }
                }
            }

            // A top-level path such as '/c' (lastSplit 0), a path with no slash (-1) or a parent
            // the crawling list does not know falls back to searching directly under root, with
            // parentPath reset to '/'.
            if (string.IsNullOrEmpty(query))
            {
                query = string.Format("'{0}' in parents", Define.RootFileId);
                parentPath = "/";
            }

            // lastSplit + 1 is 0 when there is no slash, so the whole string becomes the name.
            targetFileName = targetFileName.Substring(lastSplit + 1);

            Google.Apis.Drive.v3.Data.FileList files = null;

            FilesResource.ListRequest listRequest;
            try
            {
                listRequest = driveService.Files.List();
                // Backslashes are doubled before quotes are escaped, so the backslash added for a
                // quote is not doubled again. The name it's is sent as it\'s inside the quoted
                // query literal.
                listRequest.Q = string.Format("({0}) and name='{1}' and trashed=false", query, targetFileName.Replace("\\", "\\\\").Replace("'", "\\'"));
                listRequest.Fields = "nextPageToken, files(id, name, mimeType, size, modifiedTime, parents)";
                files = listRequest.Execute();
            }
            catch(System.Exception)
            {
            }

            // Only the first match is used; trashed files were already excluded by the query.
            if ((null != files) && (1 <= files.Files.Count))
            {
                Google.Apis.Drive.v3.Data.File file = files.Files[0];
                string parentId = file.Parents.Count == 0 ? Define.RootFileId : file.Parents[0];

                if (UpdateCurrent(file, parentId, parentPath) == true)
                {
                    return this.currentItem;
                }
            }

            return null;
        }

        /// <summary>
        /// Accepts only folders. Moving to a different id builds a new item and invalidates the
        /// child cache. The same id keeps the existing item and cache but still reports success.
        /// </summary>
        bool UpdateCurrent(Google.Apis.Drive.v3.Data.File file, string parentId, string parentPath)
        {
            if ((null == file) || (file.MimeType.CompareTo("application/vnd.google-apps.folder") != 0))
            {
                return false;
            }

            if (file.Id.CompareTo(this.currentItem.GetRawFileId()) != 0)
            {
                this.currentItem = new GoogleDriveItem(file, parentId, parentPath);
                this.Refresh();
            }

            return true;
        }

        public string GetCurrentPath()
        {
            return this.currentItem.GetPath();
        }

        /// <summary>
        /// Matches on either the slash path or the id, the same two checks SetCurrentPath uses to
        /// return early.
        /// </summary>
        public bool IsCurrnetPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return false;
            }

            if (this.currentItem == null)
            {
                return false;
            }

            String slashedPath = Util.ConvertGooglePath(path);
            if ((string.IsNullOrEmpty(slashedPath) == false) && (this.currentItem.GetPath().CompareTo(slashedPath) == 0))
            {
                return true;
            }

            String id = Util.GetItemIdFromPath(path);
            if ((string.IsNullOrEmpty(id) == false) && (this.currentItem.GetRawFileId().CompareTo(id) == 0))
            {
                return true;
            }

            return false;
        }

        public ITalretecGoogleDriveItem GetCurrentItem()
        {
            return this.currentItem;
        }

        /// <summary>
        /// Only marks the cache stale; nothing is fetched until the next read goes through
        /// UpdateItems.
        /// </summary>
        public void Refresh()
        {
            this.needUpdateItems = true;
            this.items.Clear();
        }

        public int GetItemCount()
        {
            this.UpdateItems();   
            return this.items.Count;
        }
        public ITalretecGoogleDriveItem GetItemAt(int index)
        {
            this.UpdateItems();
            // An out-of-range index gives null instead of throwing, including after a failed load
            // left the list empty.
            if ((0 <= index) && (index < this.items.Count)) {
                return (this.items[index] as ITalretecGoogleDriveItem);
            }
            return null;
        }

        /// <summary>
        /// Searches only the current folder's children, comparing full slash paths with
        /// case-sensitive string equality.
        /// </summary>
        public ITalretecGoogleDriveItem GetItemFromPath(string path)
        {
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            this.UpdateItems();
            String slashedPath = Util.ConvertGooglePath(path);
            foreach (GoogleDriveItem item in this.items)
            {
                if (item.GetPath().Equals(slashedPath))
                {
                    return item;
                }
            }

            return null;
        }

        public ITalretecGoogleDriveItem GetItemFromFileId(string fileId)
        {
            // The argument goes through Util.GetItemIdFromPath before it is compared with raw ids.
            // An empty result returns null without loading the cache.
            String id = Util.GetItemIdFromPath(fileId);
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            this.UpdateItems();
            foreach (GoogleDriveItem item in this.items)
            {
                if (item.GetRawFileId().CompareTo(id) == 0)
                {
                    return item;
                }
            }

            return null;
        }

        /// <summary>
        /// The new folder is created inside the current folder, whose raw id GetID supplies.
        /// </summary>
        public bool CreateFolder(string newFolderName)
        {
            if (string.IsNullOrEmpty(newFolderName) || (driveService == null))
            {
                return false;
            }

            var FileMetadata = new Google.Apis.Drive.v3.Data.File()
            {
                Name = newFolderName,
                Parents = new List<string> { this.GetID() },
                MimeType = "application/vnd.google-apps.folder"
            };

            Google.Apis.Drive.v3.Data.File NewFile = null;
            try
            {
                var request = driveService.Files.Create(FileMetadata);
                request.Fields = "id, name, mimeType, modifiedTime, parents";
                NewFile = request.Execute();
            }
            catch (Exception)
            {
                return false;
            }

            // With a fresh cache the new folder is appended locally; with a stale one, the next
            // UpdateItems returns it from the server.
            if (this.needUpdateItems == false) 
            {
                var newItem = new GoogleDriveItem(NewFile, this.currentItem.GetRawFileId(), this.currentItem.GetPath());
                this.items.Add(newItem);
            }

            // Registering the folder in the crawling list lets later SetCurrentPath calls resolve
            // paths beneath it.
            if (this.crawlingList != null) {
                this.crawlingList.Add(NewFile);
            }

            return true;
        }

        /// <summary>
        /// Local state is touched only after the API delete succeeds. Only the first cached item
        /// with the id is removed, and the loop exits right after Remove so enumeration does not
        /// continue over the changed list.
        /// </summary>
        public bool Delete(string fileId)
        {
            fileId = Util.GetItemIdFromPath(fileId);
            if (string.IsNullOrEmpty(fileId))
            {
                return false;
            }

            try
            {
                FilesResource.DeleteRequest DeleteRequest = driveService.Files.Delete(fileId);
                DeleteRequest.Execute();
            }
            catch (Exception)
            {
                return false;
            }

            foreach (GoogleDriveItem item in this.items)
            {
                if (item.GetRawFileId().CompareTo(fileId) == 0)
                {
                    this.items.Remove(item);
                    break;
                }
            }

            if (this.crawlingList != null) {
                this.crawlingList.Delete(fileId);
            }
            return true;
        }

        public bool Rename(string fileId, string newName)
        {
            if (string.IsNullOrEmpty(newName) == true)
            {
                return false;
            }

            fileId = Util.GetItemIdFromPath(fileId);
            if (string.IsNullOrEmpty(fileId))
            {
                return false;
            }

            // Only name fields are sent, so Drive leaves the file's other metadata unchanged.
            var FileMetadata = new Google.Apis.Drive.v3.Data.File()
            {
                Name = newName,
                OriginalFilename = newName
            };

            Google.Apis.Drive.v3.Data.File RenameResult = null;
            try
            {
                FilesResource.UpdateRequest UpdateRequest = driveService.Files.Update(FileMetadata, fileId);
                UpdateRequest.Fields = "id, name, originalFilename, mimeType, modifiedTime, parents";
                RenameResult = UpdateRequest.Execute();
            }
            catch (Exception)
            {
                return false;
            }

            // Success requires the server to echo back exactly the requested name. A missing or
            // different name reports failure without touching the cache or the crawling list.
            if ((RenameResult != null) && (string.IsNullOrEmpty(RenameResult.Name) == false))
            {
                if (RenameResult.Name.CompareTo(newName) != 0)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
            

            foreach (GoogleDriveItem item in this.items)
            {
                if (item.GetRawFileId().CompareTo(fileId) == 0)
                {
                    // A null parent id and path tell Update to keep the item's existing ones.
                    item.Update(RenameResult, null, null);
                    break;
                }
            }

            if (this.crawlingList != null) {
                this.crawlingList.Update(RenameResult);
            }

            return true;
        }

        public string GetID()
        {
            return this.currentItem.GetRawFileId();
        }

        /// <summary>
        /// Removes the item from the local cache only; no API call is made.
        /// </summary>
        public void Delete(ITalretecGoogleDriveItem deleteItem)
        {
            if (deleteItem == null)
            {
                return;
            }

            this.items.Remove(deleteItem);
        }

        public void SetCrawlingList(CrawlingList crawlingList)
        {
            this.crawlingList = crawlingList;
        }

        /// <summary>
        /// Merges a file into the current listing. An existing cached item with the same id is
        /// updated in place. Otherwise a new item parented to the current folder is built, added to
        /// the cache only when the cache is fresh, and returned either way.
        /// </summary>
        public GoogleDriveItem AddItem(Google.Apis.Drive.v3.Data.File addFile)
        {
            if (addFile == null)
            {
                return null;
            }

            // 현재 경로에 있는지 체크
            foreach (GoogleDriveItem item in this.items)
            {
                if (item.GetRawFileId().CompareTo(addFile.Id) == 0)
                {
                    item.Update(addFile, null, null);
                    return item;
                }
            }

            var newItem = new GoogleDriveItem(addFile, currentItem.GetRawFileId(), currentItem.GetPath());
            if (this.needUpdateItems == false)
            {
                this.items.Add(newItem);
            }

            return newItem;
        }

        /// <summary>
        /// Rebuilds the child cache by listing non-trashed children of the current folder, 100 per
        /// page, following nextPageToken until it comes back null. Any failure empties the cache
        /// and leaves needUpdateItems true, so the next read retries.
        /// </summary>
        private void UpdateItems()
        {
            if ((this.needUpdateItems == false) || (driveService == null))
            {
                return;
            }

            this.items.Clear();
            string nextPageToken = null;
            do
            {
                FilesResource.ListRequest request = driveService.Files.List();
                request.Q = string.Format("'{0}' in parents and trashed=false", this.currentItem.GetRawFileId());
                request.Fields = "nextPageToken, files(id, name, mimeType, size, modifiedTime, parents)";
                request.PageToken = nextPageToken;
                request.PageSize = 100;
                Google.Apis.Drive.v3.Data.FileList checkResult = null;
                try
                {
                    // The call blocks on ExecuteAsync with Wait; an API error surfaces as an
                    // AggregateException and lands in the catch below.
                    var reqAsync = request.ExecuteAsync();
                    reqAsync.Wait();
                    checkResult = reqAsync.Result;
                }
                catch (Exception) 
                {
                    this.items.Clear();
                    return;
                }

                nextPageToken = null;
                if (checkResult != null)
                {
                    var nFiles = checkResult.Files;
                    if (nFiles != null)
                    {
                        foreach (var file in nFiles)
                        {
                            this.items.Add(new GoogleDriveItem(file, this.currentItem.GetRawFileId(), this.currentItem.GetPath()));
                        }
                    }
                    nextPageToken = checkResult.NextPageToken;
                }
            } while (nextPageToken != null);

            this.needUpdateItems = false;
        }
    }

    /// <summary>
    /// Wraps one Drive file together with the parent id and parent path it was found under. A root
    /// instance has no file info and answers with root values.
    /// </summary>
    [ComSourceInterfaces(typeof(ITalretecGoogleDriveItem))]
    [ComVisible(false)]
    class GoogleDriveItem : ITalretecGoogleDriveItem
    {
        Google.Apis.Drive.v3.Data.File fileInfo;
        bool isFile;
        bool isRoot;

        String parentId;
        String parentPath;

        /// <summary>
        /// Root constructor: isRoot makes GetPath return '/', and the id getters fall back to
        /// Define.RootFileId.
        /// </summary>
        public GoogleDriveItem()
        {
            this.isRoot = true;
            this.fileInfo = null;
            this.isFile = false;
        }

        /// <summary>
        /// isFile is true unless the MIME type is exactly the Drive folder type, so a missing MIME
        /// type counts as a file.
        /// </summary>
        public GoogleDriveItem(Google.Apis.Drive.v3.Data.File fileInfo, String parentId, string parentPath)
        {
            this.isRoot = false;
            this.fileInfo = fileInfo;
            this.isFile = true;

            if (!string.IsNullOrEmpty(this.fileInfo.MimeType) && (this.fileInfo.MimeType.CompareTo("application/vnd.google-apps.folder") == 0))
            {
                this.isFile = false;
            }

            this.parentId = parentId;
            this.parentPath = parentPath;
        }

        public string GetName()
        {
            if (this.fileInfo == null)
            {
                return "";
            }
            return this.fileInfo.Name;
        }

        /// <summary>
        /// Joins parentPath and the name with exactly one slash: parent '/a' and name 'b' give
        /// '/a/b', and parent '/' gives '/b'.
        /// </summary>
        public string GetPath()
        {
            if (this.isRoot == true)
            {
                return "/";
            }

            String path = this.parentPath;
            if (path.LastIndexOf("/") != (path.Length - 1))
            {
                path += "/";
            }
            path += this.GetName();
            return path;
        }

        /// <summary>
        /// Folder URLs append the slash path to the Drive base URL. File URLs insert the
        /// '?'-prefixed id before the name: parent '/a', id X and name 'f' give the base followed
        /// by '/a/?X/f'.
        /// </summary>
        public string GetURL()
        {
            if (this.isRoot == true)
            {
                return "https://drive.google.com/drive";
            }

            String path;
            if (this.IsFile() == false)
            {
                path = string.Format("{0}{1}", "https://drive.google.com/drive", this.parentPath);
                if (path.LastIndexOf("/") != (path.Length - 1))
                {
                    path += "/";
                }
                path += this.GetName();
            }
            else
            {
                path = string.Format("{0}{1}", "https://drive.google.com/drive", this.parentPath);
                if (path.LastIndexOf("/") != (path.Length - 1))
                {
                    path += "/";
                }
                path += this.GetFileId();
                path += "/";
                path += this.GetName();
            }

            return path;
        }

        /// <summary>
        /// Ids handed to callers carry a leading '?'; GetRawFileId gives the bare id used in API
        /// calls.
        /// </summary>
        public string GetFileId()
        {
            if ((this.isRoot == true) || (this.fileInfo == null))
            {
                return string.Format("?{0}", Define.RootFileId);
            }
            return string.Format("?{0}", this.fileInfo.Id);
        }

        /// <summary>
        /// Uses the same '?' prefix as GetFileId; root and info-less items have no parent and give
        /// an empty string.
        /// </summary>
        public string GetParentFileId()
        {
            if ((this.isRoot == true) || (this.fileInfo == null))
            {
                return "";
            }
            return string.Format("?{0}", this.parentId);
        }

        public bool IsFile()
        {
            return this.isFile;
        }

        /// <summary>
        /// Folders, and files whose Size is unset, report 0.
        /// </summary>
        public long GetSize()
        {
            if (this.isFile == false)
            {
                return 0;
            }

            if (this.fileInfo != null)
            {
                if (this.fileInfo.Size.HasValue)
                {
                    return (long)this.fileInfo.Size.Value;
                }
            }
            return 0;
        }

        /// <summary>
        /// Formats the modification time in UTC in RFC 1123 form with en-US day and month names, so
        /// the output does not depend on the machine's culture. Returns an empty string when the
        /// time is unknown.
        /// </summary>
        public string GetLastModifiedTime()
        {
            if (this.fileInfo != null)
            {
                if (this.fileInfo.ModifiedTime.HasValue)
                {
                    DateTime date = this.fileInfo.ModifiedTime.Value.ToUniversalTime();
                    string rfc1123 = date.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", System.Globalization.CultureInfo.CreateSpecificCulture("en-US"));
                    return rfc1123;
                }
            }
            return "";
        }

        /// <summary>
        /// Null or empty arguments keep the current values, which lets callers refresh only the
        /// file metadata. isFile is recomputed from the new MIME type.
        /// </summary>
        public void Update(Google.Apis.Drive.v3.Data.File fileInfo, String parentId, string parentPath)
        {
            if (fileInfo != null)
            {
                this.fileInfo = fileInfo;
                this.isFile = true;

                if (!string.IsNullOrEmpty(this.fileInfo.MimeType) && (this.fileInfo.MimeType.CompareTo("application/vnd.google-apps.folder") == 0))
                {
                    this.isFile = false;
                }
            }

            if (string.IsNullOrEmpty(parentId) == false)
            {
                this.parentId = parentId;
            }

            if (string.IsNullOrEmpty(parentPath) == false)
            {
                this.parentPath = parentPath;
            }
        }

        /// <summary>
        /// Root and info-less items map to Define.RootFileId, so their result can go straight into
        /// 'in parents' queries and API calls.
        /// </summary>
        public String GetRawFileId()
        {
            if ((this.isRoot == true) || (this.fileInfo == null))
            {
                return Define.RootFileId;
            }
            return this.fileInfo.Id;
        }
    }

}
