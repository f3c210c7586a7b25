/*
 * Holds the fixed names, timeout, registry keys and folder paths of the language pack setup tool,
 * all read-only and shared by the rest of the program.
 */
using System;
using System.Globalization;
using System.IO;

namespace LPM
{
    public static class Constants
    {
        public const string AppName = "LanguagePackSetupTool";
        public const string ProductNameSuffix = ".LanguagePack";
        /// <summary>
        /// Five minutes in milliseconds: 5 * 60 * 1000 = 300000.
        /// </summary>
        public const int WaitTimeout = 5 * 60 * 1000;
        public const string DownloadListFileName = "DownloadList.txt";
        public const string HConfigPath = "HConfig.exe";

        // HKLM (32-bit view) keys: list server settings, download progress, installed packs and base product
        public const string UpdateRegistrySubKey = @"SOFTWARE\Talretec\LanguagePack\Update";
        public const string DownloadRegistrySubKey = @"SOFTWARE\Talretec\LanguagePack\Download";
        public const string InstallInformationSubKey = @"SOFTWARE\Talretec\LanguagePack\Installation";

        /// <summary>
        /// Read from the culture installed with the operating system, not from the current thread's
        /// culture, so a per-user language choice does not change it.
        /// </summary>
        public static string SystemLanguageTag
        {
            get { return CultureInfo.InstalledUICulture.Name; }
        }

        public static string LPMDownloadDir
        {
            get
            {
                // For example C:\Users\name\AppData\Local\Talretec\LanguagePack\Download on
                // Windows; nothing here creates the folder.
                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "Talretec", "LanguagePack", "Download");
            }
        }
    }
}
