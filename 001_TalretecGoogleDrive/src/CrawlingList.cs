/*
 * Keeps an in-memory list of every non-trashed Drive folder (id, name, parents) and answers path
 * questions from it without further server calls. Update rebuilds the list page by page from the
 * Drive files list. Add, Delete and Update(folder) patch it after single changes so it stays
 * current without a full reload. SearchFolderId turns a slash-separated path into the folders it
 * names by walking down from the root one segment at a time, and GetPath goes the other way by
 * following first parents up to the root; both fill the cache first if it is empty.
 */
using Google.Apis.Drive.v3;
using Google.Apis.Drive.v3.Data;
using System;
using System.Collections;
using System.Collections.Generic;

namespace Talretec.GoogleDrive
{
    /// <summary>
    /// 폴더 검색 리스트 
    /// Google Dirve 폴더가 캐싱되어있다.
    /// </summary>
    class CrawlingList
    {
        /// <summary>
        /// Used only by Update(); it must be authorised before the first lookup fills the cache.
        /// </summary>
        DriveService driveService = null;
        /// <summary>
        /// Cached folders in arrival order; Add keeps ids unique, and Update(folder) moves a
        /// replaced entry to the end.
        /// </summary>
        List<Google.Apis.Drive.v3.Data.File> crawlingList = new List<Google.Apis.Drive.v3.Data.File>();
        
        public CrawlingList(DriveService driveService)
        {
            this.driveService = driveService;
        }

        /// <summary>
        /// 캐쉬된 폴더리스트가 비어있는지 확인하는 함수
        /// </summary>
        public bool IsEmpty()
        {
            if (crawlingList == null)
                return true;

            if (crawlingList.Count != 0)
                return false;

            return true;
        }

        /// <summary>
        /// 캐쉬된 폴더리스트 비우기
        /// </summary>
        public void Clear()
        {
            crawlingList.Clear();
        }

        /// <summary>
        /// 폴더 캐쉬 업데이트
        /// </summary>
        public bool Update()
        {
            // The cache is emptied before fetching, so if a later page throws, the list holds only
            // the pages read so far and the method returns false.
            Clear();
            try {
                string pageToken = null;
                do
                {
                    FilesResource.ListRequest listRequest = driveService.Files.List();
                    FileList fileList = null;

                    // Only folders outside the trash are fetched, and the field list limits each
                    // entry to the id, name and parents that SearchFolderId and GetPath read.
                    listRequest.Q = "trashed=false and mimeType = 'application/vnd.google-apps.folder'";
                    listRequest.Fields = "nextPageToken, files(id, name, parents)";
                    listRequest.PageToken = pageToken;
                    // Pages of 100 are requested: 250 folders take three calls, and the last one
                    // returns no NextPageToken, which ends the loop.
                    listRequest.PageSize = 100;
                    fileList = listRequest.Execute();
                    if (fileList == null)
                        break;

                    foreach (var file in fileList.Files)
                    {
                        crawlingList.Add(file);
                    }
                    pageToken = fileList.NextPageToken;

                } while (pageToken != null);
            } catch (Exception) {
                return false;
            }

            return true;
        }

        /// <summary>
        /// 폴더 캐쉬에서 폴더 패스를 검색
        /// </summary>
        class SearchName {
            /// <summary>
            /// Holds one path segment and every cached folder with exactly that name, wherever it
            /// sits in the tree; SearchFolderId narrows these by parent afterwards.
            /// </summary>
            public string Name;
            public List<Google.Apis.Drive.v3.Data.File> Files;
            public SearchName(string name)
            {
                Name = name;
                Files = new List<Google.Apis.Drive.v3.Data.File>();
            }
        }
        /// <summary>
        /// 폴더 패스를 클라우드 UI에 필요한 FileId값으로 변경
        /// </summary>
        public List<Google.Apis.Drive.v3.Data.File> SearchFolderId(
            string folderPath, int maxItem)
        {
            if (IsEmpty())
                Update();
            
            ArrayList searchList = new ArrayList();

            // Leading and trailing slashes are dropped first, so "/A/B/" and "A/B" give the same
            // segments.
            string searchPath = folderPath;
            if (searchPath.IndexOf("/") == 0)
                searchPath = searchPath.Substring(1);

            if (searchPath.Length > 0 && searchPath.LastIndexOf("/") == searchPath.Length - 1)
                searchPath = searchPath.Remove(searchPath.Length - 1);

            while (true)
            {
                int nextToken = searchPath.IndexOf("/");
              
                // Splitting stops at the first empty segment: for "A//B" the loop takes "A" and
                // leaves "/B" as the final name.
                if (nextToken < 1)
                    break;

                string pathName = searchPath.Substring(0, nextToken);
                searchPath = searchPath.Remove(0, nextToken + 1);
                searchList.Add(new SearchName(pathName));
            }

            searchList.Add(new SearchName(searchPath));

            // Cached folders are sorted into buckets by exact, case-sensitive name match; a folder
            // lands in several buckets when a segment name repeats.
            foreach (var file in crawlingList)
            {
                foreach (SearchName path in searchList)
                {
                    if (file.Name.CompareTo(path.Name) == 0)
                    {
                        path.Files.Add(file);
                    }
                }
            }
            
            List<string> parentsFileId = new List<string>();
            List<string> childFileId = new List<string>();
            List<Google.Apis.Drive.v3.Data.File> resultList = null;
            // The walk starts at the root id, and at each level only folders whose parents include
            // an id matched one level up survive. Example: for "A/B", folders named A under the
            // root give {a1}, then folders named B with parent a1 form the result.
            parentsFileId.Add(Define.RootFileId);
            foreach (SearchName path in searchList)
            {
                // The result list exists only for the last segment, so earlier levels record
                // matching ids without collecting files.
                if (searchList.IndexOf(path) == searchList.Count - 1)
                    resultList = new List<Google.Apis.Drive.v3.Data.File>();

                foreach (var file in path.Files)
                {
                    bool nextSearch = false;
                    if (file.Parents == null)
                        continue;
                    foreach (string fileParent in file.Parents)
                    {
                        foreach (string searchParent in parentsFileId)
                        {
                            if (fileParent == searchParent)
                            {
                                childFileId.Add (file.Id);
                                nextSearch = true;

                                if (resultList == null)
                                    break;

                                resultList.Add(file);
                                break;
                            }
                        }   // foreach (string searchParent in parentsFileId)
                        if (nextSearch)
                            break;
                    }   // foreach (string fileParent in file.Parents)
                    
                }
                // Ids found at this level become the allowed parents of the next; if none matched,
                // every deeper level matches nothing and an empty list is returned.
                parentsFileId = new List<string>(childFileId);
                childFileId.Clear();
            }
            
            if (resultList == null)
                resultList = new List<Google.Apis.Drive.v3.Data.File>();

            return resultList;
        }

        /// <summary>
        /// 폴더ID에서 폴더Path을 구한다.
        /// </summary>
        public string GetPath(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
                return null;

            if (IsEmpty())
                Update();

            List<Google.Apis.Drive.v3.Data.File> resultList =
                new List<Google.Apis.Drive.v3.Data.File>();
            string fileId = folderId;
            // Climbs by first parent only, until the root id is reached or an id is missing from
            // the cache; in that case the path covers only the part that was found.
            while (fileId.CompareTo(Define.RootFileId) != 0)
            {
                bool found = false;
                foreach (var file in crawlingList)
                {
                    if (file.Id.CompareTo(fileId) == 0)
                    {
                        resultList.Add(file);
                        found = file.Parents != null;
                        if (found)
                            fileId = file.Parents[0];
                        break;
                    }
                }
                if (!found)
                    break;
            }
            // Folders were collected leaf first. Example: B under A under the root collects [B,
            // A], reverses to [A, B] and builds "/A/B"; the root id itself gives "/".
            resultList.Reverse();

            string path = "/";
            foreach (var file in resultList)
            {
                if (path.LastIndexOf("/") != path.Length - 1)
                    path += "/";

                path += file.Name;
            }
            return path;
        }

        /// <summary>
        /// 캐쉬된 폴더리스트에 폴더 추가
        /// </summary>
        /// <param name="newFolder">폴더정보</param>
        public void Add(Google.Apis.Drive.v3.Data.File newFolder)
        {
            // Null is ignored, and a folder whose id is already cached is not added twice.
            if (newFolder == null)
                return;

            foreach (Google.Apis.Drive.v3.Data.File file in crawlingList)
            {
                if (file.Id.CompareTo(newFolder.Id) == 0)
                    return;
            }

            crawlingList.Add(newFolder);
        }

        /// <summary>
        /// 캐쉬된 폴더리스트에 폴더 삭제
        /// </summary>
        /// <param name="folderId">폴더Id</param>
        public void Delete(string folderId)
        {
            if (string.IsNullOrEmpty(folderId))
                return;

            // Only the first entry with the id is removed; returning right after Remove leaves the
            // foreach before the changed list is enumerated again.
            foreach (Google.Apis.Drive.v3.Data.File file in crawlingList)
            {
                if (file.Id.CompareTo(folderId) == 0)
                {
                    crawlingList.Remove(file);
                    return;
                }
            }
        }

        /// <summary>
        /// 캐쉬된 폴더리스트의 폴더 업데이트
        /// </summary>
        public void Update(Google.Apis.Drive.v3.Data.File updateFolder)
        {
            if (updateFolder == null)
                return;

            // Folders not yet cached are ignored rather than added; a match is replaced by
            // removing it and appending the new entry, leaving the loop at once after the change.
            foreach (Google.Apis.Drive.v3.Data.File file in crawlingList)
            {
                if (file.Id.CompareTo(updateFolder.Id) == 0)
                {
                    crawlingList.Remove(file);
                    crawlingList.Add(updateFolder);
                    return;
                }
            }
        }
    }
}
