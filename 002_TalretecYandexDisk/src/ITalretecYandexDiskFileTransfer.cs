/*
 * Declares the late-bound COM contract for copying a file between a local path and Yandex Disk in
 * either direction, with an overwrite flag and a success result.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.YandexDisk
{
    [ComVisible(true)]
    [Guid("5CE07F19-FA38-43EB-B69F-C498D1A4A2F0")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITalretecYandexDiskFileTransfer
    {
        bool Upload(string localPath, string fileId, string uploadURL, bool overwrite);
        bool Download(string downloadURL, string localPath, bool overwrite);
    }
}
