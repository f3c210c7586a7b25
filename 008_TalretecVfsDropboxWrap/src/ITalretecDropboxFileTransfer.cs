using System.Runtime.InteropServices;

namespace Talretec.Vfs.DropboxWrap
{
    [ComVisible(true)]
    [Guid("3C0E6B2A-8F4D-4B51-9D27-6A1E5F0C9B84")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITalretecDropboxFileTransfer
    {
        /// <summary>
        /// localPath의 파일을 uploadURL(드롭박스 경로 또는 웹 URL)에 업로드합니다.
        /// </summary>
        bool Upload(string localPath, string fileId, string uploadURL, bool overwrite);

        /// <summary>
        /// downloadURL(드롭박스 경로 또는 웹 URL)의 파일을 localPath에 다운로드합니다.
        /// </summary>
        bool Download(string downloadURL, string localPath, bool overwrite);
    }
}
