/*
 * Wraps one Dropbox metadata entry for COM callers, or the root folder when built without one;
 * every getter checks for that null metadata first. Folders and the root report no size and an
 * empty modified time.
 */
using System.Globalization;
using System.Runtime.InteropServices;
using Dropbox.Api.Files;

namespace Talretec.Vfs.DropboxWrap
{
    [ComSourceInterfaces((typeof(ITalretecDropboxItem)))]
    [ComVisible(false)]
    class DropboxItem : ITalretecDropboxItem
    {
        private readonly Metadata metadata;

        // The root folder.
        public DropboxItem()
        {
        }

        public DropboxItem(Metadata metadata)
        {
            this.metadata = metadata;
        }

        //-------------------------------------------------- 
        // ITalretecDropboxItem
        //-------------------------------------------------- 

        public string GetName()
        {
            return metadata == null ? "" : metadata.Name;
        }

        public string GetPath()
        {
            return metadata == null ? "/" : metadata.PathDisplay;
        }

        public string GetURL()
        {
            // The root gives the web home address itself; any other item appends its display path.
            return "https://www.dropbox.com/home" + (metadata == null ? "" : metadata.PathDisplay);
        }

        public bool IsFile()
        {
            return metadata != null && metadata.IsFile;
        }

        public long GetSize()
        {
            return IsFile() ? (long)metadata.AsFile.Size : 0;
        }

        public string GetLastModifiedTime()
        {
            if (!IsFile())
            {
                return "";
            }
            // Formatted with the en-US culture so day and month names are English whatever the
            // machine's culture; the GMT suffix is literal text.
            return metadata.AsFile.ServerModified.ToString("ddd, dd MMM yyyy HH':'mm':'ss 'GMT'", CultureInfo.CreateSpecificCulture("en-US"));
        }
    }
}
