/*
 * Holds shared constants for the Drive component: the root folder id that path lookups start from,
 * and the MIME types used to tell folders and native Drive documents apart and to choose export
 * formats.
 */
namespace Talretec.GoogleDrive
{
    internal class Define
    {
        // module define.
        private const string DefaulRootFileId = "root";
        /// <summary>
        /// Stays empty until set; the getter then falls back to the Drive alias "root", so
        /// assigning null or an empty string restores the alias.
        /// </summary>
        private static string innerRootFileId = null;
        internal static string RootFileId
        {
            get
            {
                if(string.IsNullOrEmpty(innerRootFileId))
                {
                    return DefaulRootFileId;
                }
                else
                {
                    return innerRootFileId;
                }
            }
            set
            {
                innerRootFileId = value;
            }
        }
        /// <summary>
        /// True only after a non-empty id other than the alias has been stored in RootFileId.
        /// </summary>
        internal static bool IsUpdatedRootFileId()
        {
            if (RootFileId.CompareTo(DefaulRootFileId) == 0)
                return false;

            return true;
        }
        internal const string RootURL = "https://drive.google.com/drive";     // Google drive root address.
        /// <summary>
        /// Matches the "/" that GetPath returns for the root.
        /// </summary>
        internal const string RootPath = "/";                                 // Path value of google drive root.

        internal const string MimeType_Folder = "application/vnd.google-apps.folder";
        /// <summary>
        /// Prefix shared by native Drive types; a MIME type that starts with it is exported on
        /// download instead of fetched as raw bytes.
        /// </summary>
        internal const string MimeType_GoogleDocs = "application/vnd.google-apps.";
        internal const string MimeType_GoogleDocument = "application/vnd.google-apps.document";
        internal const string MimeType_GoogleSpreadSheet = "application/vnd.google-apps.spreadsheet";
        internal const string MimeType_GooglePresentationt = "application/vnd.google-apps.presentation";
        internal const string MimeType_GoogleDrawing = "application/vnd.google-apps.drawing";

        internal const string MimeType_MS_Office_DOCX = "application/vnd.openxmlformats-officedocument.wordprocessingml.document";
        internal const string MimeType_MS_Office_XLSX = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet";
        internal const string MimeType_MS_Office_PPTX = "application/vnd.openxmlformats-officedocument.presentationml.presentation";

        internal const string MimeType_PNG = "image/png";
    }
}
