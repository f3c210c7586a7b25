/*
 * Runs the plug-in's Dropbox client against a local storage server over HTTP. A class fixture
 * starts the server on a free port with its root in a temp directory. It points the three Dropbox
 * URL settings in the registry at the server and puts the old values back afterwards. Each test
 * works in its own folder under the server root: it writes files straight to disk and checks what
 * the plug-in reports, or acts through the plug-in and checks the disk.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using Microsoft.Win32;
using Talretec.Vfs.DropboxWrap;
using Xunit;

namespace Dropbox.Tests
{
    // Starts the storage stand-in on a free port and points the Dropbox settings at it.
    public class StoreFixture : IDisposable
    {
        public StorageServer.StorageServer Server { get; }
        /// <summary>
        /// The three registry values redirected to the server; saved[i] holds the previous value of
        /// names[i], or null if it was absent.
        /// </summary>
        private readonly string[] names = { "DropboxApiUrl", "DropboxContentUrl", "DropboxOAuthUrl" };
        private readonly object[] saved;

        public StoreFixture()
        {
            // Binds port 0 to learn a free port, then releases it so the storage server can bind
            // that port itself.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            string root = Path.Combine(Path.GetTempPath(), "dropbox-tests-" + Guid.NewGuid().ToString("N"));
            // The last argument is the account e-mail that Account_GivesTheEMail expects back from
            // the plug-in.
            Server = new StorageServer.StorageServer(root, port, "dropbox@example.com");
            Server.Start();
            string url = "http://127.0.0.1:" + port;
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Talretec\CloudStorage"))
            {
                // Old values are read before any are overwritten; Dispose needs them to undo the
                // change.
                saved = Array.ConvertAll(names, name => key.GetValue(name));
                foreach (string name in names)
                {
                    key.SetValue(name, url);
                }
            }
        }

        // Gives the settings back as they were before the tests.
        public void Dispose()
        {
            Server.Stop();
            // Deletes the whole server root recursively, with every test folder in it.
            Directory.Delete(Server.Root, true);
            using (RegistryKey key = Registry.CurrentUser.CreateSubKey(@"Software\Talretec\CloudStorage"))
            {
                for (int i = 0; i < names.Length; i++)
                {
                    // A value that did not exist before is removed rather than left pointing at
                    // the closed server; passing false means no exception if it is already gone.
                    if (saved[i] == null)
                        key.DeleteValue(names[i], false);
                    else
                        key.SetValue(names[i], saved[i]);
                }
                key.Flush();
            }
        }
    }

    // One class: the plug-in keeps its open client in a static field, so the tests run one at a time.
    public class DropboxTests : IClassFixture<StoreFixture>, IDisposable
    {
        private readonly StoreFixture store;
        /// <summary>
        /// xUnit creates a new test-class instance per test, so each test opens and closes its own
        /// client.
        /// </summary>
        private readonly ITalretecDropboxMain main = new DropboxMain();
        /// <summary>
        /// "t" plus 8 hex digits of a GUID, e.g. "t3f9a0c1b", keeps each test's files apart inside
        /// the shared server root.
        /// </summary>
        private readonly string folder = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string local = Path.Combine(Path.GetTempPath(), "dropbox-local-" + Guid.NewGuid().ToString("N"));

        /// <summary>
        /// xUnit passes in the same fixture for every test of the class. The test folder is created
        /// on the server's disk before Open. The assertion shows the plug-in's last error message
        /// if sign-in fails.
        /// </summary>
        public DropboxTests(StoreFixture store)
        {
            this.store = store;
            Directory.CreateDirectory(Path.Combine(store.Server.Root, folder));
            Directory.CreateDirectory(local);
            main.SeParentWin32Handle(0);
            Assert.True(main.Open(), main.GetLastErrorMessage());
        }

        public void Dispose()
        {
            // Close_SignsOut has already closed the client, so in that test Close runs a second
            // time here.
            main.Close();
            Directory.Delete(local, true);
        }

        /// <summary>
        /// Maps a path inside the test folder to its file on the server's disk, e.g.
        /// "sub/inner.txt" → &lt;root&gt;/&lt;folder&gt;/sub/inner.txt.
        /// </summary>
        private string Stored(string path)
        {
            return Path.Combine(store.Server.Root, folder, path);
        }

        /// <summary>
        /// SetCurrentPath returns null for a missing path, so the assertion stops a test early if
        /// its folder can't be entered.
        /// </summary>
        private ITalretecDropboxCurrent InFolder()
        {
            ITalretecDropboxCurrent current = main.GetCurrent();
            Assert.NotNull(current.SetCurrentPath("/" + folder));
            return current;
        }

        /// <summary>
        /// Random seeded with the size gives the same bytes on every run. The upload is first
        /// checked byte for byte on the server's disk. The result is true only if the downloaded
        /// copy equals the original data; size 0 tests an empty file.
        /// </summary>
        private bool PutAndGetBack(int size)
        {
            byte[] data = new byte[size];
            new Random(size).NextBytes(data);
            string source = Path.Combine(local, "up" + size);
            string back = Path.Combine(local, "down" + size);
            File.WriteAllBytes(source, data);
            ITalretecDropboxFileTransfer transfer = main.GetFileTransfer();
            Assert.True(transfer.Upload(source, "", "/" + folder + "/f" + size, true));
            Assert.Equal(data, File.ReadAllBytes(Stored("f" + size)));
            Assert.True(transfer.Download("/" + folder + "/f" + size, back, true));
            return System.Collections.StructuralComparisons.StructuralEqualityComparer.Equals(data, File.ReadAllBytes(back));
        }

        [Fact]
        public void Open_SignsIn()
        {
            Assert.True(main.IsOpen());
            Assert.NotNull(main.GetCurrent());
        }

        [Fact]
        public void Account_GivesTheEMail()
        {
            Assert.Equal("dropbox@example.com", main.GetAccountEMail());
        }

        [Fact]
        public void Ls_ListsAFolderPastOnePage()
        {
            // Twelve files, file00 to file11, of 0 to 11 bytes plus one folder make 13 items.
            // Index 5 is file05 with 5 bytes, index 12 is the folder, and index 13 is past the
            // end, so null.
            for (int i = 0; i < 12; i++)
            {
                File.WriteAllText(Stored("file" + i.ToString("00")), new string('x', i));
            }
            Directory.CreateDirectory(Stored("sub"));
            ITalretecDropboxCurrent current = InFolder();
            Assert.Equal(13, current.GetItemCount());
            ITalretecDropboxItem item = current.GetItemAt(5);
            Assert.Equal("file05", item.GetName());
            Assert.Equal("/" + folder + "/file05", item.GetPath());
            Assert.True(item.IsFile());
            Assert.Equal(5, item.GetSize());
            Assert.EndsWith(" GMT", item.GetLastModifiedTime());
            Assert.False(current.GetItemAt(12).IsFile());
            Assert.Null(current.GetItemAt(13));
        }

        [Fact]
        public void Cd_EntersASubFolder()
        {
            Directory.CreateDirectory(Stored("sub"));
            File.WriteAllText(Stored("sub/inner.txt"), "x");
            ITalretecDropboxCurrent current = InFolder();
            // A relative name is resolved against the current folder, and the current path moves
            // there as well.
            ITalretecDropboxItem item = current.SetCurrentPath("sub");
            Assert.Equal("/" + folder + "/sub", item.GetPath());
            Assert.Equal("/" + folder + "/sub", current.GetCurrentPath());
            Assert.Equal(1, current.GetItemCount());
            Assert.Equal("inner.txt", current.GetItemAt(0).GetName());
        }

        [Fact]
        public void Exists_PresentAndMissing()
        {
            File.WriteAllText(Stored("here.txt"), "x");
            Assert.True(main.IsExist("/" + folder + "/here.txt"));
            Assert.False(main.IsExist("/" + folder + "/gone.txt"));
        }

        [Fact]
        public void Mkdir_CreatesAFolderOnce()
        {
            ITalretecDropboxCurrent current = InFolder();
            Assert.True(current.CreateFolder("made"));
            Assert.True(Directory.Exists(Stored("made")));
            // Creating a folder that already exists fails.
            Assert.False(current.CreateFolder("made"));
        }

        [Fact]
        public void Rename_MovesTheItem()
        {
            File.WriteAllText(Stored("old.txt"), "x");
            ITalretecDropboxCurrent current = InFolder();
            Assert.True(current.Rename("old.txt", "new.txt"));
            Assert.True(File.Exists(Stored("new.txt")));
            Assert.False(File.Exists(Stored("old.txt")));
        }

        [Fact]
        public void Rm_DeletesTheItem()
        {
            Directory.CreateDirectory(Stored("doomed"));
            ITalretecDropboxCurrent current = InFolder();
            Assert.True(current.Delete("doomed"));
            Assert.False(Directory.Exists(Stored("doomed")));
        }

        [Fact]
        public void PutAndGet_SmallFile()
        {
            Assert.True(PutAndGetBack(1000));
            Assert.True(PutAndGetBack(0));
        }

        [Fact]
        public void PutAndGet_FileLargerThanOneChunk()
        {
            Assert.True(PutAndGetBack(300000));
        }

        [Fact]
        public void Close_SignsOut()
        {
            // After Close, IsOpen is false and the getters return null instead of objects.
            main.Close();
            Assert.False(main.IsOpen());
            Assert.Null(main.GetCurrent());
            Assert.Null(main.GetFileTransfer());
        }

        // Rules

        [Fact]
        public void Paths_WebUrlsRelativeAndParentFoldersResolve()
        {
            File.WriteAllText(Stored("a.txt"), "x");
            Directory.CreateDirectory(Stored("sub"));
            // A path may begin with the root web URL; the rest is read as a path from the root.
            Assert.True(main.IsExist(main.GetRootURL() + "/" + folder + "/a.txt"));
            ITalretecDropboxCurrent current = InFolder();
            Assert.Equal("/", current.SetCurrentPath(main.GetRootURL()).GetPath());
            // The current path is "/" after the line above. folder + "/sub" resolves to
            // "/<folder>/sub". From there "../a.txt" gives "/<folder>/a.txt", and "../../.."
            // climbs to "/" and stops there.
            Assert.Equal("/" + folder + "/sub", current.SetCurrentPath(folder + "/sub").GetPath());
            Assert.Equal("/" + folder + "/a.txt", current.GetItemFromPath("../a.txt").GetPath());
            Assert.Equal("/", current.SetCurrentPath("../../..").GetPath());
            // Seen from "/", the folder's web URL is the Dropbox home address followed by the
            // folder name.
            Assert.Equal("https://www.dropbox.com/home/" + folder, current.GetItemFromPath(folder).GetURL());
        }

        [Fact]
        public void MissingPath_FailsEveryJob()
        {
            ITalretecDropboxCurrent current = InFolder();
            // A failed change of folder returns null, keeps the current path and leaves
            // "not_found" in the last error message.
            Assert.Null(current.SetCurrentPath("nowhere"));
            Assert.Equal("/" + folder, current.GetCurrentPath());
            Assert.Contains("not_found", main.GetLastErrorMessage());
            Assert.Null(current.GetItemFromPath("nowhere"));
            Assert.False(current.Delete("nowhere"));
            Assert.False(current.Rename("nowhere", "else"));
            Assert.False(main.GetFileTransfer().Download("nowhere", Path.Combine(local, "nowhere"), true));
        }

        [Fact]
        public void Upload_WithoutOverwriteKeepsAnExistingFile()
        {
            File.WriteAllText(Stored("kept.txt"), "old");
            string source = Path.Combine(local, "kept.txt");
            File.WriteAllText(source, "new");
            // With overwrite false, an upload onto an existing file returns false and the stored
            // content stays "old".
            Assert.False(main.GetFileTransfer().Upload(source, "", "/" + folder + "/kept.txt", false));
            Assert.Equal("old", File.ReadAllText(Stored("kept.txt")));
        }

        [Fact]
        public void ChunkedUpload_StartAndFinishWithoutAppend()
        {
            // 2 × 128 × 1024 = 262144 bytes.
            Assert.True(PutAndGetBack(2 * 128 * 1024));
        }
    }
}
