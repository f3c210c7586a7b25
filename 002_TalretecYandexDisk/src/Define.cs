/*
 * Holds the web client address, the root path, and the API and login base URLs; the last two are
 * read from settings on every access.
 */
namespace Talretec.YandexDisk
{
    class Define
    {
        internal const string RootURL = "https://disk.yandex.com/client/disk";
        internal const string RootPath = "/";
        internal static string ApiURL => Util.GetSetting("YandexDiskApiUrl", "https://cloud-api.yandex.net");
        internal static string LoginURL => Util.GetSetting("YandexLoginUrl", "https://login.yandex.ru");
    }
}
