namespace Talretec.YandexDisk
{
    class Define
    {
        internal const string RootURL = "https://disk.yandex.com/client/disk";
        internal const string RootPath = "/";
    }
}
