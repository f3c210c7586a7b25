/*
 * DiskFixture starts a StorageServer on a free loopback port over the Root folder and points the
 * Yandex API, login and OAuth URLs in the user's CloudStorage settings at it. On dispose it puts
 * the earlier values back. xUnit builds a new YandexDiskTests object per test, so each test gets
 * its own folder under Root, a local scratch folder and a deleted token key. Tests create the
 * plug-in's main object by reflection, open it, and compare what it reports with the files the
 * server keeps on disk. Restart and SetSignIn let tests make the server forget its tokens or make
 * a fresh sign-in fail.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using Talretec.YandexDisk;
using Xunit;

namespace YandexDisk.Tests
{
    // Starts the storage stand-in on a free port and points the Yandex settings at it.
    public class DiskFixture : IDisposable
    {
        public const string SettingsKey = @"Software\Talretec\CloudStorage";
        public const string TokenKey = @"SOFTWARE\TALRETEC\Shared\Storage\YandexDisk";

        public StorageServer.StorageServer Server { get; private set; }
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "yandex-tests-" + Guid.NewGuid().ToString("N"));
        private readonly int port;
        private readonly string[] names = { "YandexDiskApiUrl", "YandexLoginUrl", "YandexOAuthUrl" };
        /// <summary>
        /// Holds the earlier values of names at the same index, null where a value was absent, and
        /// Dispose uses them to restore or delete each one.
        /// </summary>
        private readonly object[] saved;

        public DiskFixture()
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
                saved = names.Select(n => key.GetValue(n)).ToArray();
            // Binding port 0 lets the system pick a free port. The listener stops at once and the
            // number is kept, so every Restart reuses it and the stored URLs stay valid.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // The e-mail is the account the server reports, and tests compare GetAccountEMail with
            // it.
            Restart("yandex@example.com");
            SetSignIn(true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                key.SetValue("YandexDiskApiUrl", "http://127.0.0.1:" + port);
                key.SetValue("YandexLoginUrl", "http://127.0.0.1:" + port + "/");
            }
        }

        // A new server forgets every token the old one issued.
        public void Restart(string email)
        {
            // Server is null on the first call, from the constructor. Root is reused, so files
            // survive a restart.
            Server?.Stop();
            Server = new StorageServer.StorageServer(Root, port, email);
            Server.Start();
        }

        public void SetSignIn(bool available)
        {
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                // Tests turn this off so a fresh sign-in cannot succeed and only a stored token
                // can open the plug-in. DeleteValue with false does not throw when the value is
                // already gone.
                if (available)
                    key.SetValue("YandexOAuthUrl", "http://127.0.0.1:" + port);
                else
                    key.DeleteValue("YandexOAuthUrl", false);
            }
        }

        // Gives the settings back as they were before the tests.
        public void Dispose()
        {
            // Root goes with everything the tests left in it, and then the three settings are
            // restored by index from saved.
            Server.Stop();
            Directory.Delete(Root, true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(SettingsKey))
            {
                for (int i = 0; i < names.Length; i++)
                {
                    if (saved[i] == null)
                        key.DeleteValue(names[i], false);
                    else
                        key.SetValue(names[i], saved[i]);
                }
            }
        }
    }

    // One class: the plug-in keeps its token in one registry key, so the tests run one at a time.
    public class YandexDiskTests : IClassFixture<DiskFixture>, IDisposable
    {
        /// <summary>
        /// Web address prefix whose URLs the tests expect to map to disk paths, while a URL on
        /// another host is rejected, as PathsAreTakenFromUrlsUnderTheRoot checks.
        /// </summary>
        private const string RootUrl = "https://disk.yandex.com/client/disk";
        private readonly DiskFixture disk;
        /// <summary>
        /// A fresh eight-character name per test instance, so tests never see each other's files
        /// under Root.
        /// </summary>
        private readonly string folder = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string local = Path.Combine(Path.GetTempPath(), "yandex-local-" + Guid.NewGuid().ToString("N"));

        public YandexDiskTests(DiskFixture disk)
        {
            this.disk = disk;
            // Turns sign-in back on, since several tests switch it off and the fixture outlives
            // them.
            disk.SetSignIn(true);
            // Deleting the token key gives every test a signed-out start, and false means no error
            // when the key is absent.
            Registry.CurrentUser.DeleteSubKeyTree(DiskFixture.TokenKey, false);
            // Stored("") is Root/folder, the test's own folder on the server.
            Directory.CreateDirectory(Stored(""));
            Directory.CreateDirectory(local);
        }

        public void Dispose()
        {
            Registry.CurrentUser.DeleteSubKeyTree(DiskFixture.TokenKey, false);
            Directory.Delete(local, true);
        }

        // The host's part: the class that carries the ProgId, created without COM.
        private static ITalretecYandexDiskMain CreateMain()
        {
            // Single throws unless exactly one type carries this ProgId, and CreateInstance needs
            // a public parameterless constructor.
            Type type = typeof(ITalretecYandexDiskMain).Assembly.GetTypes()
                .Single(t => t.GetCustomAttributes(typeof(ProgIdAttribute), false).Cast<ProgIdAttribute>().Any(p => p.Value == "Talretec.YandexDisk.Main"));
            return (ITalretecYandexDiskMain)Activator.CreateInstance(type);
        }

        private ITalretecYandexDiskMain Opened()
        {
            ITalretecYandexDiskMain main = CreateMain();
            Assert.True(main.Open());
            return main;
        }

        private string Stored(string path)
        {
            return Path.Combine(disk.Root, folder, path);
        }

        private string Url(string path)
        {
            // Url("") ends at the test folder with no trailing slash, and for a folder named
            // t1a2b3c4d, Url("Sub") gives RootUrl + "/t1a2b3c4d/Sub".
            return RootUrl + "/" + folder + (path.Length > 0 ? "/" + path : "");
        }

        private static object StoredToken()
        {
            // OpenSubKey gives null when the key is missing, and the null-conditional then returns
            // null as well.
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(DiskFixture.TokenKey))
                return key?.GetValue("Token");
        }

        private string[] List(ITalretecYandexDiskCurrent current)
        {
            // Reads each entry by index from 0 up to GetItemCount, in the plug-in's order.
            return Enumerable.Range(0, current.GetItemCount()).Select(i => current.GetItemAt(i).GetName()).ToArray();
        }

        [Fact]
        public void OpenSignsInAndStoresTheToken()
        {
            Assert.Null(StoredToken());
            ITalretecYandexDiskMain main = Opened();
            Assert.True(main.IsOpen());
            Assert.NotNull(StoredToken());
        }

        [Fact]
        public void AccountGivesTheEMail()
        {
            Assert.Equal("yandex@example.com", Opened().GetAccountEMail());
        }

        [Fact]
        public void ListShowsAFolderPastOnePage()
        {
            // Two-digit names make text order match number order, from f00 to f24.
            for (int i = 0; i < 25; i++)
                File.WriteAllText(Stored("f" + i.ToString("00")), "file " + i);
            Directory.CreateDirectory(Stored("Sub"));
            ITalretecYandexDiskCurrent current = Opened().GetCurrent();
            Assert.NotNull(current.SetCurrentPath(Url("")));
            string[] names = List(current);
            // 25 files and the Sub folder make 26 entries, which the name says span more than one
            // page, so every page has to be fetched.
            Assert.Equal(26, names.Length);
            // The folder comes first, then the files in name order.
            Assert.Equal(new[] { "Sub" }.Concat(Enumerable.Range(0, 25).Select(i => "f" + i.ToString("00"))), names);
            ITalretecYandexDiskItem item = current.GetItemFromPath(Url("f07"));
            Assert.True(item.IsFile());
            // "file 7" is five characters plus one digit, which makes six bytes.
            Assert.Equal(6, item.GetSize());
            // GetPath gives the disk path below the root, not the web URL.
            Assert.Equal("/" + folder + "/f07", item.GetPath());
        }

        [Fact]
        public void CdEntersASubFolder()
        {
            Directory.CreateDirectory(Stored("Sub"));
            File.WriteAllText(Stored("Sub/inner.txt"), "x");
            ITalretecYandexDiskCurrent current = Opened().GetCurrent();
            // SetCurrentPath returns the item for the new folder and moves the listing into it.
            ITalretecYandexDiskItem item = current.SetCurrentPath(Url("Sub"));
            Assert.Equal("/" + folder + "/Sub", current.GetCurrentPath());
            Assert.False(item.IsFile());
            Assert.Equal(new[] { "inner.txt" }, List(current));
        }

        [Fact]
        public void ExistsTellsAPresentFromAMissingPath()
        {
            File.WriteAllText(Stored("here.txt"), "x");
            ITalretecYandexDiskMain main = Opened();
            Assert.True(main.IsExist(Url("here.txt")));
            Assert.False(main.IsExist(Url("gone.txt")));
        }

        [Fact]
        public void MkdirRenameAndRmChangeTheDisk()
        {
            ITalretecYandexDiskCurrent current = Opened().GetCurrent();
            current.SetCurrentPath(Url(""));
            Assert.True(current.CreateFolder(Url("New")));
            Assert.True(Directory.Exists(Stored("New")));
            Assert.True(current.Rename(Url("New"), "Renamed"));
            Assert.True(Directory.Exists(Stored("Renamed")));
            Assert.False(Directory.Exists(Stored("New")));
            Assert.Equal(new[] { "Renamed" }, List(current));
            Assert.True(current.Delete(Url("Renamed")));
            Assert.False(Directory.Exists(Stored("Renamed")));
        }

        [Fact]
        public void PutAndGetGiveBackTheSameBytes()
        {
            // The fixed seed 7 keeps the random data the same on every run.
            byte[] data = new byte[300000];
            new Random(7).NextBytes(data);
            string source = Path.Combine(local, "up.bin");
            string back = Path.Combine(local, "down.bin");
            File.WriteAllBytes(source, data);
            ITalretecYandexDiskFileTransfer transfer = Opened().GetFileTransfer();
            Assert.True(transfer.Upload(source, "", Url("up.bin"), true));
            // The uploaded copy is checked on the server's disk before it is downloaded back.
            Assert.Equal(data, File.ReadAllBytes(Stored("up.bin")));
            Assert.True(transfer.Download(Url("up.bin"), back, true));
            Assert.Equal(data, File.ReadAllBytes(back));
        }

        [Fact]
        public void CloseSignsOutAndRemovesTheStoredToken()
        {
            ITalretecYandexDiskMain main = Opened();
            main.Close();
            Assert.Null(StoredToken());
            Assert.False(main.IsOpen());
        }

        [Fact]
        public void OpenAfterARestartReusesTheStoredToken()
        {
            // Opening once stores the token. With sign-in then off, the new object can open only
            // through that token, and IsOpen is already true before Open is called.
            Opened();
            disk.SetSignIn(false);
            ITalretecYandexDiskMain restarted = CreateMain();
            Assert.True(restarted.IsOpen());
            Assert.True(restarted.Open());
            Assert.Equal("yandex@example.com", restarted.GetAccountEMail());
        }

        [Fact]
        public void AStoredTokenThatFailsItsHashIsNotUsed()
        {
            Opened();
            // Registry.CurrentUser.Name supplies the HKEY_CURRENT_USER prefix that
            // Registry.SetValue needs. Overwriting Hash makes the stored token fail its check.
            Registry.SetValue(Registry.CurrentUser.Name + "\\" + DiskFixture.TokenKey, "Hash", "00");
            disk.SetSignIn(false);
            // With sign-in off, false here means the stored token was not used.
            Assert.False(CreateMain().IsOpen());
        }

        [Fact]
        public void ARefusedTokenMakesOpenSignInAgain()
        {
            Opened();
            // A new server forgets the stored token but still offers sign-in, so Open must sign in
            // again, and the new e-mail shows it did.
            disk.Restart("other@example.com");
            try
            {
                ITalretecYandexDiskMain restarted = CreateMain();
                Assert.True(restarted.Open());
                Assert.Equal("other@example.com", restarted.GetAccountEMail());
            }
            finally
            {
                // Restores the usual account for later tests, since the fixture is shared.
                disk.Restart("yandex@example.com");
            }
        }

        // The rules the jobs rest on.

        [Fact]
        public void PathsAreTakenFromUrlsUnderTheRoot()
        {
            Directory.CreateDirectory(Stored("Sub"));
            ITalretecYandexDiskMain main = Opened();
            ITalretecYandexDiskCurrent current = main.GetCurrent();
            // A trailing slash is dropped, and RootUrl followed by a slash maps to "/".
            Assert.Equal("/" + folder + "/Sub", current.SetCurrentPath(Url("Sub") + "/").GetPath());
            Assert.True(main.IsExist(Url("Sub") + "/"));
            Assert.Equal("/", current.SetCurrentPath(RootUrl + "/").GetPath());
            // The same path on another host is rejected, so SetCurrentPath gives null and IsExist
            // gives false.
            Assert.Null(current.SetCurrentPath("https://example.com/client/disk/" + folder));
            Assert.False(main.IsExist("https://example.com/client/disk/" + folder));
        }

        [Fact]
        public void ListStopsAtAFullLastPage()
        {
            // The name says 40 entries fill the last page exactly, and the listing must stop there
            // without adding or losing any.
            for (int i = 0; i < 40; i++)
                File.WriteAllText(Stored("f" + i.ToString("00")), "x");
            ITalretecYandexDiskCurrent current = Opened().GetCurrent();
            current.SetCurrentPath(Url(""));
            Assert.Equal(40, current.GetItemCount());
            Assert.Equal("f39", current.GetItemAt(39).GetName());
            // An index past the end gives null rather than throwing.
            Assert.Null(current.GetItemAt(40));
        }

        [Fact]
        public void ARefusedTokenWithoutSignInLeavesOpenClosed()
        {
            Opened();
            // The e-mail is the same, but the new server forgets the token, and with sign-in off
            // nothing can replace it.
            disk.Restart("yandex@example.com");
            disk.SetSignIn(false);
            ITalretecYandexDiskMain restarted = CreateMain();
            Assert.False(restarted.Open());
            Assert.Null(restarted.GetAccountEMail());
        }

        [Fact]
        public void AMissingPathFailsEveryRequest()
        {
            ITalretecYandexDiskMain main = Opened();
            ITalretecYandexDiskCurrent current = main.GetCurrent();
            Assert.Null(current.SetCurrentPath(Url("gone")));
            Assert.False(current.Delete(Url("gone")));
            Assert.False(current.Rename(Url("gone"), "other"));
            // A folder cannot be made under a missing parent.
            Assert.False(current.CreateFolder(Url("gone/child")));
            string back = Path.Combine(local, "back");
            Assert.False(main.GetFileTransfer().Download(Url("gone"), back, true));
            // A failed download leaves no partial file behind.
            Assert.False(File.Exists(back));
        }
    }
}
