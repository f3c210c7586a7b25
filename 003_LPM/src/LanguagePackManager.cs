/*
 * Works out a language pack's state by joining one matching line of the locally saved pack list
 * with the pack's registry entries, and runs its installer. GetInfo sees offered packs only after
 * UpdateLocalListFile has saved the list. Download must leave the file at DownloadPath for Install
 * to run it with /install. Uninstall instead runs the installer path recorded in the registry,
 * with /uninstall.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;

namespace LPM
{
    // Packs of one product: what the pack list offers (kept locally by UpdateLocalListFile),
    // what is installed (Installation registry key), and their download, install and uninstall.
    // The pack list has one pack a line: product,version,langtag,installer URL (relative to the list's URL).
    public class LanguagePackManager
    {
        private const string LocalListFileName = "LanguagePacks.list";
        private readonly string product;
        private string baseProductVersion;

        public LanguagePackManager(string product)
        {
            this.product = product;
        }

        // the /version: value, else the version of the installed base product
        public string BaseProductVersion
        {
            // A version set explicitly wins; setting it back to null falls back to the registry
            // value, which can itself be null.
            get { return baseProductVersion ?? LPMRegistry.GetString(LPMRegistryTarget.Installation, product, "Version"); }
            set { baseProductVersion = value; }
        }

        public string BaseProductInstallPath()
        {
            return LPMRegistry.GetString(LPMRegistryTarget.Installation, product, "InstallPath");
        }

        public string DownloadPath(string langTag)
        {
            // A pack with no CurrentVersion, so the file name uses BaseProductVersion.
            return DownloadPath(new LanguagePack(langTag) { Product = product });
        }

        // the file that LPMDownloadClient writes
        public string DownloadPath(LanguagePack pack)
        {
            // For example product P, version 2.1 and tag de-DE give P_2.1_de-DE.exe in the
            // download folder.
            return Path.Combine(Constants.LPMDownloadDir,
                pack.Product + "_" + (pack.CurrentVersion ?? BaseProductVersion) + "_" + pack.LangTag + ".exe");
        }

        private static string LocalListPath
        {
            get { return Path.Combine(Constants.LPMDownloadDir, LocalListFileName); }
        }

        public void UpdateLocalListFile()
        {
            string text;
            // Only the text is used here, not the status ReadFromUrl returns; the folder is
            // created first so WriteAllText has a place to write.
            new UpdateClient().ReadFromUrl(out text);
            Directory.CreateDirectory(Constants.LPMDownloadDir);
            File.WriteAllText(LocalListPath, text);
        }

        // null when the pack is neither on the list for this version nor installed
        public LanguagePack GetInfo(string langTag)
        {
            var pack = new LanguagePack(langTag) { Product = product };
            // A Version value under product\langTag is what marks the pack as installed.
            string installedVersion = LPMRegistry.GetString(LPMRegistryTarget.Installation, product + "\\" + langTag, "Version");
            pack.Installed = installedVersion != null;

            string[] entry = null;
            if (File.Exists(LocalListPath))
            {
                // Blank lines and lines starting with # are skipped and fields are trimmed; the
                // first line with at least four fields whose product and version match exactly and
                // whose tag matches ignoring case is taken.
                entry = File.ReadAllLines(LocalListPath)
                    .Where(x => x.Trim().Length > 0 && !x.StartsWith("#"))
                    .Select(x => x.Split(',').Select(y => y.Trim()).ToArray())
                    .FirstOrDefault(x => x.Length >= 4 && x[0] == product && x[1] == BaseProductVersion
                        && String.Equals(x[2], langTag, StringComparison.OrdinalIgnoreCase));
            }
            // A pack that is installed but not listed for this version still comes back, with
            // UpdateVersion and UpdateURL left null.
            if (entry == null && !pack.Installed) return null;
            if (entry != null)
            {
                pack.UpdateVersion = entry[1];
                // The entry's URL is resolved against the list's URL, so an entry that names only
                // a file resolves to the folder the list sits in.
                pack.UpdateURL = new Uri(new Uri(new UpdateClient().ListURL), entry[3]).AbsoluteUri;
            }
            // The installed version wins, so for an installed pack DownloadPath names the
            // installed version, not the listed one.
            pack.CurrentVersion = installedVersion ?? pack.UpdateVersion;
            return pack;
        }

        public bool Download(LanguagePack pack)
        {
            HttpStatusCode? result = new LPMDownloadClient(pack).DownloadLanguagePack();
            var file = new FileInfo(DownloadPath(pack));
            // Success needs a 2xx status (204 / 100 is 2) and a non-empty file at DownloadPath; a
            // null status fails.
            return result.HasValue && (int)result.Value / 100 == 2 && file.Exists && file.Length > 0;
        }

        // the installer records the pack in the Installation key
        public bool Install(LanguagePack pack, bool wait)
        {
            var path = DownloadPath(pack);
            if (!File.Exists(path)) return false;
            return RunInstaller(path, "/install", wait);
        }

        public bool Uninstall(LanguagePack pack, bool wait)
        {
            var path = LPMRegistry.GetString(LPMRegistryTarget.Installation, product + "\\" + pack.LangTag, "Installer");
            if (path == null || !File.Exists(path)) return false;
            return RunInstaller(path, "/uninstall", wait);
        }

        private static bool RunInstaller(string path, string arguments, bool wait)
        {
            Program.WriteLine("Executing: " + path + " " + arguments);
            // UseShellExecute is false, so path must be an executable that is started directly.
            using (var process = Process.Start(new ProcessStartInfo(path, arguments) { UseShellExecute = false }))
            {
                // Without waiting, true only means the process was started; disposing the Process
                // object does not end the installer.
                if (!wait) return true;
                process.WaitForExit();
                return process.ExitCode == 0;
            }
        }
    }
}
