/*
 * Declares the dual COM entry contract for a Yandex Disk session, and the status codes it reports.
 * A caller opens the session, asks for the account, the last error and whether paths exist, and
 * gets the current-location and file-transfer objects from it.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.YandexDisk
{
    [ComVisible(true)]
    [Guid("3814B718-603C-4F84-96BF-D61A31F30B57")]
    [InterfaceType(ComInterfaceType.InterfaceIsDual)]
    public interface ITalretecYandexDiskMain
    {
        bool Open();
        void Close();
        void Abort();
        bool IsOpen();
        void SeParentWin32Handle(Int64 handle);
        void SetLCID(long lcid);
        string GetAccountEMail();
        MessageCode GetErrorCode();
        string GetRootURL();
        bool IsExist(string url);
        ITalretecYandexDiskCurrent GetCurrent();
        ITalretecYandexDiskFileTransfer GetFileTransfer();
    }

    [ComVisible(true)]
    [Guid("08DC6452-BAE9-4FB7-AFDC-F44F6FD11A04")]
    public enum MessageCode
    {
        None = 0,

        Abort = 100,

        Error_TimeOut = 301,

        Error_UnknownException = 999
    }
}
