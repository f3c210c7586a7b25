/*
 * Runs the language pack setup tool as a separate mono process, one run per command line, and
 * checks its exit code, console output and the files it leaves behind. Each test instance gets a
 * fresh root folder holding a private HOME and a file-based registry, seeded with the list URL on
 * the shared PackServer port and an installed product version of 2.0. Tests that touch packs first
 * run /updatelist so the pack list sits in the download folder before download, install or
 * uninstall runs. Success is exit code 0 and refusal is 1.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace LPM.Tests
{
    // Each test runs LanguagePackSetupTool.exe as the README starts it, with its own registry and download folder.
    public class LanguagePackSetupToolTests : IClassFixture<PackServer>
    {
        /// <summary>
        /// One fixture instance serves the whole class, so all tests share one HTTP server and its
        /// srv folder; isolation comes from the per-test root below.
        /// </summary>
        private readonly PackServer server;
        /// <summary>
        /// downloads sits under HOME, so overriding HOME moves the tool's per-user download folder
        /// into the test root; installed is the registry key folder where each installed tag
        /// appears as a lowercase subfolder.
        /// </summary>
        private readonly string home, reg, downloads, installed;

        /// <summary>
        /// xUnit builds a new instance for every test, so this constructor gives each test its own
        /// folders and registry.
        /// </summary>
        public LanguagePackSetupToolTests(PackServer server)
        {
            this.server = server;
            var root = Path.Combine(server.Folder, Guid.NewGuid().ToString("N"));
            home = Path.Combine(root, "home");
            reg = Path.Combine(root, "reg");
            downloads = Path.Combine(home, ".local", "share", "Talretec", "LanguagePack", "Download");
            // Keys are plain folders, each with a values.xml, under reg/LocalMachine, written here
            // in lowercase.
            var keys = Path.Combine(reg, "LocalMachine", "software", "talretec", "languagepack");
            installed = Path.Combine(keys, "installation", "office.languagepack");
            // The list URL points at the fixture's loopback port, so /updatelist fetches
            // srv/packs.list from it.
            Seed(Path.Combine(keys, "update"), "ListURL", "http://127.0.0.1:" + server.Port + "/packs.list");
            // The installed product version picks the list entries and the file names: Pack
            // defaults to 2.0, and the zh-CN failure message reports "(2.0)".
            Seed(installed, "Version", "2.0");
        }

        /// <summary>
        /// Overwrites the key's values.xml with exactly one string value. Name and value go in
        /// unescaped, so callers pass plain text.
        /// </summary>
        private static void Seed(string key, string name, string value)
        {
            Directory.CreateDirectory(key);
            File.WriteAllText(Path.Combine(key, "values.xml"), "<values>\n<value name=\"" + name + "\" type=\"string\">" + value + "</value>\n</values>\n");
        }

        /// <summary>
        /// The executable path is quoted and /debug is always added; /silent is left out only when
        /// window is true. Only standard output is redirected.
        /// </summary>
        private (int code, string output) Run(string args, bool window = false)
        {
            var info = new ProcessStartInfo("mono", "\"" + Path.Combine(PackServer.Bin, "LanguagePackSetupTool.exe") + "\" "
                + (window ? "" : "/silent ") + "/debug " + args)
            { UseShellExecute = false, RedirectStandardOutput = true };
            // The three variables redirect the tool's home, its registry and its path handling.
            // MONO_IOMAP=all lets Mono resolve paths case-insensitively and with backslashes.
            info.EnvironmentVariables["HOME"] = home;
            info.EnvironmentVariables["MONO_REGISTRY_PATH"] = reg;
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (var p = Process.Start(info))
            {
                // Reading to the end before waiting keeps the child from blocking on a full output
                // pipe.
                string output = p.StandardOutput.ReadToEnd();
                // Waits up to 60 s (60000 ms) and fails the test if the tool is still running.
                Assert.True(p.WaitForExit(60000));
                return (p.ExitCode, output);
            }
        }

        /// <summary>
        /// Download file name, e.g. Pack("ko-KR") gives ..._2.0_ko-KR.exe and Pack("ko-KR", "3.0")
        /// gives ..._3.0_ko-KR.exe in the download folder.
        /// </summary>
        private string Pack(string tag, string version = "2.0")
        {
            return Path.Combine(downloads, "Office.LanguagePack_" + version + "_" + tag + ".exe");
        }

        private bool IsInstalled(string tag)
        {
            // The tag is lowercased to match the key folder: "ko-KR" checks
            // installed/ko-kr/values.xml.
            return File.Exists(Path.Combine(installed, tag.ToLowerInvariant(), "values.xml"));
        }

        private void UpdateList()
        {
            Assert.Equal(0, Run("/product:Office /updatelist").code);
        }

        [Fact]
        public void UpdateListFetchesThePackList()
        {
            var r = Run("/product:Office /updatelist");
            Assert.Equal(0, r.code);
            Assert.Contains("Updating", r.output);
            // The saved list must match the served list exactly and is stored as
            // LanguagePacks.list.
            Assert.Equal(File.ReadAllText(Path.Combine(server.Folder, "srv", "packs.list")),
                File.ReadAllText(Path.Combine(downloads, "LanguagePacks.list")));
        }

        [Fact]
        public void DownloadFetchesTwoPacks()
        {
            UpdateList();
            // Both /download switches are handled in one run.
            var r = Run("/product:Office /download:ko-KR /download:ja-JP");
            Assert.Equal(0, r.code);
            Assert.Contains("Download completed: ko-KR", r.output);
            Assert.Contains("Download completed: ja-JP", r.output);
            // The server copies LanguagePackInstaller.exe under each pack name, so a correct
            // download equals it byte for byte.
            Assert.Equal(File.ReadAllBytes(Path.Combine(PackServer.Bin, "LanguagePackInstaller.exe")), File.ReadAllBytes(Pack("ja-JP")));
            Assert.True(File.Exists(Pack("ko-KR")));
            // Downloading writes no download key and installs nothing.
            Assert.False(Directory.Exists(Path.Combine(reg, "LocalMachine", "software", "talretec", "languagepack", "download")));
            Assert.False(IsInstalled("ko-KR"));
        }

        [Fact]
        public void InstallDownloadsFirstAndRunsTheInstaller()
        {
            UpdateList();
            var r = Run("/product:Office /install:ko-KR");
            Assert.Equal(0, r.code);
            Assert.Contains("Download completed: ko-KR", r.output);
            Assert.Contains("Install completed: ko-KR", r.output);
            Assert.True(File.Exists(Pack("ko-KR")));
            // The installer run records version 2.0 in the tag's installation key.
            Assert.Contains(">2.0<", File.ReadAllText(Path.Combine(installed, "ko-kr", "values.xml")));
        }

        [Fact]
        public void UninstallRemovesAnInstalledPack()
        {
            UpdateList();
            Assert.Equal(0, Run("/product:Office /install:ja-JP").code);
            var r = Run("/product:Office /uninstall:ja-JP");
            Assert.Equal(0, r.code);
            Assert.Contains("Uninstall completed: ja-JP", r.output);
            Assert.False(IsInstalled("ja-JP"));
        }

        [Fact]
        public void OverwriteDownloadsAndInstallsAgain()
        {
            UpdateList();
            Assert.Equal(0, Run("/product:Office /install:ko-KR").code);
            // Overwriting the download with "old" shows whether /overwrite fetches again: the file
            // must end up equal to the installer again.
            File.WriteAllText(Pack("ko-KR"), "old");
            var r = Run("/product:Office /install:ko-KR /overwrite");
            Assert.Equal(0, r.code);
            Assert.Contains("Download completed: ko-KR", r.output);
            Assert.Contains("Install completed: ko-KR", r.output);
            Assert.Equal(File.ReadAllBytes(Path.Combine(PackServer.Bin, "LanguagePackInstaller.exe")), File.ReadAllBytes(Pack("ko-KR")));
            r = Run("/product:Office /uninstall:ko-KR /overwrite");
            Assert.Equal(0, r.code);
            Assert.False(IsInstalled("ko-KR"));
        }

        [Fact]
        public void MissingProductFails()
        {
            var r = Run("/download:ko-KR");
            Assert.Equal(1, r.code);
            // Without /product the tool stops with exit 1 before doing anything.
            Assert.Contains("specify product.", r.output);
        }

        [Fact]
        public void TagNotOnTheListFails()
        {
            UpdateList();
            var r = Run("/product:Office /download:zh-CN");
            Assert.Equal(1, r.code);
            // zh-CN has no entry in the list, so the tool refuses it and reports the general setup
            // failure.
            Assert.Contains("zh-CN(2.0) is unavailable", r.output);
            Assert.Contains("The language pack could not be set up.", r.output);
            Assert.False(File.Exists(Pack("zh-CN")));
        }

        [Fact]
        public void WindowModeInstalls()
        {
            UpdateList();
            // Window mode only drops /silent; the install result is the same.
            var r = Run("/product:Office /install:ja-JP", window: true);
            Assert.Equal(0, r.code);
            Assert.Contains("Install completed: ja-JP", r.output);
            Assert.True(IsInstalled("ja-JP"));
        }

        [Fact]
        public void DownloadedOrInstalledPacksAreNotFetchedAgain()
        {
            UpdateList();
            Directory.CreateDirectory(downloads);
            // A pack already in the download folder is skipped rather than failed: exit 1, no
            // download start, no setup failure message, and the file keeps its "kept" content.
            File.WriteAllText(Pack("ko-KR"), "kept");
            var r = Run("/product:Office /download:ko-KR");
            Assert.Equal(1, r.code);
            Assert.DoesNotContain("Download start", r.output);
            Assert.DoesNotContain("could not be set up", r.output);
            Assert.Equal("kept", File.ReadAllText(Pack("ko-KR")));

            // An installation key for ja-jp alone marks the pack as installed, so download is
            // refused although no file exists.
            Seed(Path.Combine(installed, "ja-jp"), "Version", "2.0");
            r = Run("/product:Office /download:ja-JP");
            Assert.Equal(1, r.code);
            Assert.DoesNotContain("Download start", r.output);
            Assert.False(File.Exists(Pack("ja-JP")));

            // ko-KR is downloaded but not installed, so uninstall does not start.
            r = Run("/product:Office /uninstall:ko-KR");
            Assert.Equal(1, r.code);
            Assert.DoesNotContain("Uninstall start", r.output);
        }

        [Fact]
        public void VersionPicksTheListEntryAndTheDownloadPath()
        {
            UpdateList();
            // /version:3.0 selects the 3.0 list entry and names the file with 3.0; ja-JP has no
            // 3.0 entry, so its run exits 1.
            var r = Run("/product:Office /version:3.0 /download:ko-KR");
            Assert.Equal(0, r.code);
            Assert.True(File.Exists(Pack("ko-KR", "3.0")));
            Assert.False(File.Exists(Pack("ko-KR")));
            Assert.Equal(1, Run("/product:Office /version:3.0 /download:ja-JP").code);
        }

        [Fact]
        public void VerifierRefusesABrokenInstaller()
        {
            UpdateList();
            // The served fr-FR file is HTML text, so verification fails and the downloaded file is
            // removed.
            var r = Run("/product:Office /install:fr-FR");
            Assert.Equal(1, r.code);
            Assert.Contains("Verification failed: fr-FR", r.output);
            Assert.Contains("Download failed: fr-FR", r.output);
            Assert.False(File.Exists(Pack("fr-FR")));
            Assert.False(IsInstalled("fr-FR"));

            // An installer the server does not have leaves no file behind.
            r = Run("/product:Office /download:de-DE");
            Assert.Equal(1, r.code);
            Assert.Contains("Download failed: de-DE", r.output);
            Assert.False(File.Exists(Pack("de-DE")));
        }
    }
}
