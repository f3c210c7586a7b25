/*
 * Declares the late-bound COM contract describing one Yandex Disk entry: its name, path, web
 * address, file-or-folder flag, size and last-modified time as text.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.YandexDisk
{
    [ComVisible(true)]
    [Guid("425F04EA-02E1-44DE-B597-E3D1FAD0F20A")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITalretecYandexDiskItem
    {
        string GetName();
        string GetPath();
        string GetURL();
        bool IsFile();
        Int64 GetSize();
        string GetLastModifiedTime();
    }
}
