/*
 * Declares the late-bound COM contract for browsing a current Yandex Disk location: set or read
 * the current path, list and look up its items by index or path, and create, delete or rename
 * entries.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.YandexDisk
{
    [ComVisible(true)]
    [Guid("968301D7-79A2-417B-B583-121EBF557F9C")]
    [InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
    public interface ITalretecYandexDiskCurrent
    {
        ITalretecYandexDiskItem SetCurrentPath(string url);
        string GetCurrentPath();
        bool IsCurrnetPath(string url);
        ITalretecYandexDiskItem GetCurrentItem();

        void Refresh();
        int GetItemCount();
        ITalretecYandexDiskItem GetItemAt(int index);
        ITalretecYandexDiskItem GetItemFromPath(string url);

        bool CreateFolder(string newFolderName);
        bool Delete(string filePath);
        bool Rename(string filePath, string newName);
   }
}
