/*
 * Tracks one current folder on the remote disk and lazily caches its children, with create, delete
 * and rename calls against the disk REST API. SetCurrentPath moves the current item, and Refresh
 * marks the cached child list stale. GetItemCount, GetItemAt and GetItemFromPath call UpdateItems,
 * which refetches the children in pages only when the list is stale. All requests carry the OAuth
 * token passed to the constructor.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.IO;
using System.Windows;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Talretec.OAuth;
using static Talretec.YandexDisk.FileTransfer;
using System.Runtime.InteropServices;
using System.Collections.ObjectModel;

namespace Talretec.YandexDisk
{
    //ITalretecYandiskCurrent이라는 인터페이스를 연결 한다.
    [ComVisible(false)] // com에서의 액세스를 불가능하게 한다.
    [ComSourceInterfaces(typeof(ITalretecYandexDiskCurrent))]
    class YandexDiskCurrent : ITalretecYandexDiskCurrent
    {
        /// <summary>
        /// The folder whose children fill items; starts as rootItem and is replaced by
        /// SetCurrentPath.
        /// </summary>
        YandexDiskItem currentItem;
        /// <summary>
        /// Default-constructed item that stands for the "/" path, so moving to the root needs no
        /// request.
        /// </summary>
        YandexDiskItem rootItem;

        //ArrayList는 object형식으로 모든 형식의 각 요소에 액세스 할 수 있는 인덱서를 제공합니다. 
        //이것은 값 형식을 boxing 및 unboxing해야 하므로 항상 Collection보다 성능이 우수하지는 않습니다.
        //여기서는 Collection 성능 위주
        ArrayList items = new ArrayList();
        
        /// <summary>
        /// Starts true so the first item query fetches the listing; Refresh and Rename set it
        /// again, and UpdateItems clears it only after a full successful fetch.
        /// </summary>
        bool needUpdateItems = true;
        Token token = null;
        /// <summary>
        /// The token is kept by reference and read on every request, so its AccessToken must be set
        /// before any item query or no listing is fetched.
        /// </summary>
        public YandexDiskCurrent(Token token)
        {
            rootItem = new YandexDiskItem();
            currentItem = rootItem;
            this.token = token;
        }

        /// <summary>
        /// 현재 path를 설정하는 함수
        /// </summary>
        /// <param name="url"></param>
        /// <returns>url의 YandexDiskItem을 반환한다.</returns>
        public ITalretecYandexDiskItem SetCurrentPath(string url)
        {
            // url이 http://로 시작하지 않을 경우 오류
            if (!Util.IsYandexUrl(url))
            {
                // Returns null for a URL that Util.IsYandexUrl rejects, without changing the
                // current item.
                return null;
            }

            // path에 문제가 없는지 확인 한다.
            string path = Util.ConvertYandiskPath(url);
            if (string.IsNullOrEmpty(path))
            {
                return null;
            }

            // Returns early when the path is already current, so the cached child list is kept
            // instead of refetched.
            if (currentItem != null && 0 == currentItem.GetPath().CompareTo(path))
            {
                return currentItem;
            }

            // Moving to the root resets the cache only when leaving another folder; rootItem
            // itself is reused.
            if (0 == path.CompareTo("/"))
            {
                if (currentItem != rootItem)
                {
                    Refresh();
                }
                currentItem = rootItem;
                return currentItem;
            }

            // Reuses a cached child of the current folder as the new current item instead of
            // asking the server for its metadata.
            if (items.Count != 0)
            {
                foreach (YandexDiskItem item in items)
                {
                    if (0 == item.GetPath().CompareTo(path))
                    {
                        currentItem = item;
                        // Refresh empties items inside this foreach, and the return right after it
                        // stops the enumeration over the cleared list.
                        Refresh();
                        return currentItem;
                    }
                }
            }
            UrlParameters d = new UrlParameters();
            d.Add("path", path);

            // A limit of 0 fetches only the resource's own metadata; its children are paged in
            // later by UpdateItems.
            d.Add("limit", "0");

            string CommandString = Define.ApiURL + string.Format("/v1/disk/resources/?{0}", d.GetUrlParametrs());

            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create(CommandString);
            httpWebRequest.ProtocolVersion = HttpVersion.Version11;
            httpWebRequest.Method = "GET";
            httpWebRequest.ContentType = "application/x-www-form-urlencoded";

            httpWebRequest.Accept = "Accept=text/html,application/xhtml+xml,application/xml;q=0.9,*/*;q=0.8";
            // The token is sent in the "OAuth <token>" Authorization header form.
            httpWebRequest.Headers.Add(string.Format("Authorization: OAuth {0}", token.AccessToken));


            JObject d2 = null;
            try
            {
                WebResponse resp = httpWebRequest.GetResponse();

                using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                {
                    string responseString = reader.ReadToEnd();
                    d2 = (JObject)JsonConvert.DeserializeObject(responseString);
                }
            }
            catch (WebException e)
            {
                // On a request failure the current item stays unchanged and the caller gets null.
                return null;
            }

            if (d2 != null)
            {
                // Builds the new current item from the metadata JSON and marks the child list
                // stale.
                currentItem = new YandexDiskItem(d2);
                Refresh();
            }

            return currentItem;
        }

        public string GetCurrentPath()
        {
            return currentItem.GetPath();
        }

        public bool IsCurrnetPath(string url)
        {
            if (currentItem == null || string.IsNullOrEmpty(url))
            {
                return false;
            }

            string temp = url;
            if (url.LastIndexOf("/") == (url.Length - 1))
            {
                temp = url.Remove(url.Length - 1);
            }

            if (currentItem.GetURL().CompareTo(temp) != 0)
            {
                return false;
            }
            return true;
        }

        public ITalretecYandexDiskItem GetCurrentItem()
        {
            return currentItem;
        }

        public void Refresh()
        {
            needUpdateItems = true;
            items.Clear();
        }

        //디스크 목록을 갱신, 해당 아이템의 갯수를 돌려줌	
        public int GetItemCount()
        {
            UpdateItems();
            return items.Count;
        }

        //해당 위치(index)에 해당하는 아이템을 돌려줌 
        public ITalretecYandexDiskItem GetItemAt(int index)
        {
            // A null current item gives null before any request is made.
            if (currentItem == null)
            {
                return null;
            }

            // May issue several paged requests when the listing is stale; indexes then refer to
            // the order the server returned.
            UpdateItems();

            // Out-of-range indexes, negative or past the end, return null rather than throwing.
            if (0 <= index && index < items.Count)
            {
                return items[index] as ITalretecYandexDiskItem;
            }
            return null;
        }

        //url에 해당하는 아이템을 돌려줌
        public ITalretecYandexDiskItem GetItemFromPath(string url)
        {
            if (string.IsNullOrEmpty(url) || currentItem == null)
            {
                return null;
            }

            string path = Util.ConvertYandiskPath(url);
            // The current folder itself matches first, with a case-sensitive comparison, while
            // children below are matched ignoring case.
            if (0 == path.CompareTo(currentItem.GetPath()))
            {
                return currentItem;
            }

            UpdateItems();

            foreach (YandexDiskItem item in items)
            {
                if (item.GetPath().Equals(path, StringComparison.CurrentCultureIgnoreCase))
                {
                    return item;
                }
            }
            return null;
        }

        public bool CreateFolder(string newFolderUrl)
        {
            if (string.IsNullOrEmpty(newFolderUrl))
            {
                return false;
            }
            // https://tech.yandex.com/disk/api/reference/all-methods-docpage/#url-params-path
            UrlParameters d = new UrlParameters();
            // The server creates only the final folder segment of this path.
            d.Add("path", Util.ConvertYandiskPath(newFolderUrl));

            string CommandString = Define.ApiURL + string.Format("/v1/disk/resources?{0}", d.GetUrlParametrs());

            HttpWebRequest httpWebRequest = Util.CreateHttpWebRequest("PUT", CommandString, token);
            // json array obj
            dynamic deserializeD = null;

            if (httpWebRequest != null)
            {
                try
                {
                    WebResponse resp = httpWebRequest.GetResponse();
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {

                        string responseString = reader.ReadToEnd();

                        deserializeD = JsonConvert.DeserializeObject(responseString);
                    }
                }
                catch (WebException e)
                {
                    return false;
                }
            }

            // 생성 됨 201
            if (deserializeD != null)
            {
                return true;
            }

            return false;
        }

        public bool Delete(string url)
        {
            if (string.IsNullOrEmpty(url))
            {
                return false;
            }

            // https://tech.yandex.com/disk/api/reference/all-methods-docpage/#url-params-path
            UrlParameters d = new UrlParameters();
            d.Add("path", Util.ConvertYandiskPath(url));

            string CommandString = Define.ApiURL + string.Format("/v1/disk/resources?{0}", d.GetUrlParametrs());

            HttpWebRequest httpWebRequest = Util.CreateHttpWebRequest("DELETE", CommandString, token);

            // Stays 0 when no request could be created, which falls through the switch to false.
            HttpStatusCode t = 0;
            if (httpWebRequest != null)
            {
                try
                {
                    using (HttpWebResponse resp = (HttpWebResponse)httpWebRequest.GetResponse())
                    {
                        t = resp.StatusCode;
                    }
                }
                catch (WebException e)
                {
                    //요청 취소 
                    return false;
                }
            }

            // Only 200 OK and 204 No Content count as deleted; any other status, such as 202
            // Accepted, returns false.
            switch (t)
            {
                case HttpStatusCode.OK:
                case HttpStatusCode.NoContent:
                    return true;
            }

            return false;
        }



        public bool Rename(string url, string newName)
        {
            if (string.IsNullOrEmpty(url) || string.IsNullOrEmpty(newName))
            {
                return false;
            }

            // https://tech.yandex.com/disk/api/reference/all-methods-docpage/#url-params-path
            UrlParameters d = new UrlParameters();
            string convert = Util.ConvertYandiskPath(url);
            int index = convert.LastIndexOf("/");
            // Keeps the parent part and swaps the last segment, e.g. "/a/b/old.txt" has its last
            // '/' at index 4, giving "/a/b/" plus newName, "/a/b/new.txt"; a path without '/'
            // gives index -1 and just newName.
            string moveUrl = string.Format("{0}{1}", convert.Substring(0, index + 1), newName);
            d.Add("from", convert);
            d.Add("path", moveUrl);

            // The rename is a move from the old path to the new one.
            string CommandString = Define.ApiURL + string.Format("/v1/disk/resources/move?{0}", d.GetUrlParametrs());

            HttpWebRequest httpWebRequest = Util.CreateHttpWebRequest("POST", CommandString, token);
            // 이름 변경 json
            dynamic deserializeD = null;

            if (httpWebRequest != null)
            {
                try
                {
                    WebResponse resp = httpWebRequest.GetResponse();
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {

                        string responseString = reader.ReadToEnd();

                        deserializeD = JsonConvert.DeserializeObject(responseString);
                    }
                }
                catch (WebException e)
                {
                    //요청 오류
                    return false;
                }
            }
            if (deserializeD != null)
            {
                // Forces an immediate refetch of the current folder's children so items shows the
                // new name.
                needUpdateItems = true;
                UpdateItems();
                return true;
            }

            return false;
        }

        void UpdateItems()
        {
            // Skips the fetch when the list is fresh, no folder is current, or the token has no
            // access token.
            if (!needUpdateItems || currentItem == null || string.IsNullOrEmpty(token.AccessToken))
            {
                return;
            }

            // The list is emptied before paging starts, so a failure partway leaves only the pages
            // read so far.
            items.Clear();

            UrlParameters d = new UrlParameters();
            int offset = 0;
            // Page size; a full page of exactly this many entries is the only signal that more may
            // follow.
            int limit = 20;
            bool hasMoreItems = true;

            d.Add("path", currentItem.GetPath());
            d.Add("limit", limit.ToString());

            while (hasMoreItems)
            {
                hasMoreItems = false;

                // Each loop sets a new offset before rebuilding the request URL.
                d.Add("offset", offset.ToString());

                string CommandString = Define.ApiURL + string.Format("/v1/disk/resources/?{0}", d.GetUrlParametrs());

                HttpWebRequest httpWebRequest = Util.CreateHttpWebRequest("GET", CommandString, token);
                if (httpWebRequest == null)
                {
                    break;
                }
                // json request
                dynamic deserializeD = null;
                // 갱신
                try
                {
                    WebResponse resp = httpWebRequest.GetResponse();
                    using (StreamReader reader = new StreamReader(resp.GetResponseStream()))
                    {

                        string responseString = reader.ReadToEnd();

                        deserializeD = JsonConvert.DeserializeObject(responseString);
                    }
                }
                catch (WebException e)
                {
                    //요청 오류
                    return;
                }
                // 갱신이 되면?
                if (deserializeD != null)
                {
                    // response에 "_embedded" 존재파악
                    if (deserializeD._embedded != null && deserializeD._embedded.items != null)
                    {
                        // 한번에 보낼 개수를 추출
                        int countItems = deserializeD._embedded.items.Count;

                        for (int i = 0; i < countItems; ++i)
                        {
                            JObject jObject = deserializeD._embedded.items[i];
                            items.Add(new YandexDiskItem(jObject));
                        }

                        // E.g. 45 children: pages of 20, 20 and 5 give offsets 0, 20, 40 and stop
                        // on the short page; with exactly 40 a third request returns 0 entries and
                        // ends the loop.
                        if (countItems == limit)
                        {
                            hasMoreItems = true;
                            // The next offset is the number of items read so far, which equals the
                            // sum of the full pages.
                            offset = items.Count;
                        }
                    }
                }
            }

            // Reached after the last page, or after a missing _embedded list or request, and marks
            // the cache fresh until the next Refresh.
            needUpdateItems = false;
        }
    }
}
