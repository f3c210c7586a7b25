/*
 * Represents one Yandex Disk entry for COM callers. The parameterless constructor builds the root
 * folder, and the other constructor fills an item from an API resource JSON object. The getters
 * return the parsed fields. For the root, the root flag makes GetPath and GetURL return the
 * top-level path and the bare web-client address.
 */
using System;
using System.Runtime.InteropServices;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Globalization;

namespace Talretec.YandexDisk
{
    [ComSourceInterfaces((typeof(ITalretecYandexDiskItem)))]
    [ComVisible(false)]
    class YandexDiskItem : ITalretecYandexDiskItem
    {
        public string Name { get; protected set; }
        public string Path { get; protected set; }
        public bool IsFileItem { get; protected set; }
        public DateTime Modified { get; protected set; }
        public long Size { get; protected set; }

        /// <summary>
        /// Set only by the parameterless constructor, so items parsed from JSON leave it false.
        /// </summary>
        private bool isRoot;

        // Constructor

        public YandexDiskItem()
        {
            isRoot = true;
            Path = "/";
            IsFileItem = false;
        }

        /// <summary>
        /// A null object leaves every property at its default, so Path is null and Size is zero.
        /// </summary>
        public YandexDiskItem(JObject itemInfo)
        {
            ExtractFromJson(itemInfo);
        }


        //-------------------------------------------------- 
        // ITalretecYandexDiskItem
        //-------------------------------------------------- 

        public string GetName()
        {
            return Name;
        }

        public string GetPath()
        {
            if (isRoot)
            {
                return "/";
            }
            return Path;
        }

        public string GetURL()
        {
            if (isRoot)
            {
                return "https://disk.yandex.com/client/disk";
            }
            // Appends the stored path to the fixed web-client base, so a Path of /docs/a.txt gives
            // the base followed by /docs/a.txt.
            string url = string.Format("{0}{1}", "https://disk.yandex.com/client/disk", Path);
            return url;
        }

        public bool IsFile()
        {
            return IsFileItem;
        }

        public long GetSize()
        {
            return Size;
        }

        public string GetLastModifiedTime()
        {
            // Converts to UTC and formats with en-US day and month names, so the text reads like
            // an HTTP date ending in GMT whatever the current culture is.
            string lastModified = Modified.ToUniversalTime().ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", CultureInfo.CreateSpecificCulture("en-US"));
            return lastModified;
        }


        //-------------------------------------------------- 
        //-------------------------------------------------- 

        private void ExtractFromJson(JObject itemInfo)
        {
            if (itemInfo == null)
            {
                return;
            }

            // Expects name, modified, type and path keys. A missing key throws here, because
            // ToString is called on null.
            this.Name = itemInfo["name"].ToString();
            string modifiedString = itemInfo["modified"].ToString();
            // Parsed with the current culture. A string carrying an offset becomes a local time,
            // which GetLastModifiedTime converts back to UTC.
            this.Modified = DateTime.Parse(modifiedString);
            string typeString = itemInfo["type"].ToString();
            this.IsFileItem = typeString.Equals("file", StringComparison.CurrentCultureIgnoreCase);
            string pathString = itemInfo["path"].ToString();
            // Drops everything up to the first colon, so disk:/Photos/a.jpg becomes /Photos/a.jpg.
            int index = pathString.IndexOf(":");
            if (0 <= index)
            {
                pathString = pathString.Substring(index + 1);
            }
            this.Path = pathString;
            this.Size = 0;

            // Folders keep a size of zero, and only file entries are read for a size value.
            if (IsFileItem)
            {
                string sizeString = itemInfo["size"].ToString();
                this.Size = long.Parse(sizeString);
            }
        }
    }
}
