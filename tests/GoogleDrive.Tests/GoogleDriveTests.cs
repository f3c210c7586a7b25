/*
 * Runs the Google Drive plug-in against a local storage server that speaks the Drive v3 API, one
 * test at a time. DriveFixture starts the server once for the class and writes its URLs into the
 * CloudStorage registry key, putting the old values back when done. Each test instance gets its
 * own folder name under the server root, with A/B created on disk, and a signed-in
 * GoogleDriveMain. Tests set up files directly in the server's directory, act through the
 * plug-in's interfaces, then check the disk. Paths are RootURL followed by a slash path, and item
 * ids taken from the plug-in are passed back in place of paths.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using Microsoft.Win32;
using Talretec.GoogleDrive;
using Xunit;

// The plug-in keeps the root folder id in a static field and the token in one store: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GoogleDrive.Tests
{
    // Starts the storage stand-in on a free port and points the Google settings at it.
    public class DriveFixture : IDisposable
    {
        public StorageServer.StorageServer Server { get; }
        public string ApiUrl { get; }
        /// <summary>
        /// The two registry values that hold the endpoints; saved keeps their earlier values at the
        /// same index, null where a value was absent.
        /// </summary>
        private readonly string[] names = { "GoogleDriveApiUrl", "GoogleOAuthUrl" };
        private readonly object[] saved;
        // Held open while the tests run: Mono reloads a key's values from its file once no handle is
        // open, and other test processes rewrite that file.
        private readonly RegistryKey settings = Registry.CurrentUser.CreateSubKey(@"Software\Talretec\CloudStorage");

        public DriveFixture()
        {
            // Binding to port 0 lets the system pick a free port; the listener is stopped so the
            // server can bind the same port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            // Each fixture gets its own temp root, and the server reports this address as the
            // account e-mail.
            Server = new StorageServer.StorageServer(Path.Combine(Path.GetTempPath(), "gdrive-tests-" + Guid.NewGuid().ToString("N")), port, "drive@example.com");
            Server.Start();
            ApiUrl = "http://127.0.0.1:" + port + "/drive/v3/";
            // The earlier values are read before they are overwritten, so Dispose can put them
            // back.
            saved = Array.ConvertAll(names, name => settings.GetValue(name));
            settings.SetValue(names[0], ApiUrl);
            settings.SetValue(names[1], "http://127.0.0.1:" + port);
        }

        public void Dispose()
        {
            // Stops the server, then deletes its root along with everything the tests wrote.
            Server.Stop();
            Directory.Delete(Server.Root, true);
            for (int i = 0; i < names.Length; i++)
            {
                // A value that did not exist before is deleted, and the false flag lets a missing
                // value pass without an error.
                if (saved[i] == null)
                    settings.DeleteValue(names[i], false);
                else
                    settings.SetValue(names[i], saved[i]);
            }
            settings.Close();
        }
    }

    public class GoogleDriveTests : IClassFixture<DriveFixture>, IDisposable
    {
        private readonly DriveFixture drive;
        private readonly ITalretecGoogleDriveMain main = new GoogleDriveMain();
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh eight-character
        /// folder name and local directory and does not see another test's files.
        /// </summary>
        private readonly string folder = "t" + Guid.NewGuid().ToString("N").Substring(0, 8);
        private readonly string local = Path.Combine(Path.GetTempPath(), "gdrive-local-" + Guid.NewGuid().ToString("N"));

        public GoogleDriveTests(DriveFixture drive)
        {
            this.drive = drive;
            // One call creates the test folder with A and A/B inside it on the server's disk.
            Directory.CreateDirectory(Stored("A/B"));
            Directory.CreateDirectory(local);
            // A window handle of 0, after which Open must sign in, so every test starts with a
            // live session.
            main.SeParentWin32Handle(0);
            Assert.True(main.Open());
        }

        public void Dispose()
        {
            // Called after every test, including those that already closed the session themselves.
            main.Close();
            Directory.Delete(local, true);
        }

        private string Stored(string path)
        {
            return Path.Combine(drive.Server.Root, folder, path);
        }

        private static TokenResponse StoredToken()
        {
            // Reads the token stored under "user" in the "Talretec.GoogleDrive" file store; Result
            // blocks, and the value is null once the token is dropped.
            return new FileDataStore("Talretec.GoogleDrive").GetAsync<TokenResponse>("user").Result;
        }

        // Enters the test's folder by path and gives the id of the item at the path below it.
        private string Id(string path)
        {
            ITalretecGoogleDriveCurrent current = main.GetCurrent();
            // For path "A/B" in folder t… the parent is "/t…/A"; GetDirectoryName may give
            // backslashes, which Replace turns back into slashes.
            string parent = Path.GetDirectoryName("/" + folder + "/" + path).Replace('\\', '/');
            // Entering the parent first lets GetItemFromPath find the item, and a failed move
            // stops the test here.
            Assert.NotNull(current.SetCurrentPath(Define.RootURL + parent));
            return current.GetItemFromPath(Define.RootURL + "/" + folder + "/" + path).GetFileId();
        }

        [Fact]
        public void Open_SignsInAndStoresTheToken()
        {
            // Closing drops the stored token, so the next Open must sign in anew and store a new
            // one.
            main.Close();
            Assert.Null(StoredToken());
            ITalretecGoogleDriveMain other = new GoogleDriveMain();
            Assert.True(other.Open());
            Assert.Equal(MessageCode.None, other.GetErrorCode());
            Assert.False(string.IsNullOrEmpty(StoredToken().AccessToken));
            Assert.True(other.IsOpen());
            // A fresh instance that was never opened still gives the e-mail while a token is
            // stored.
            Assert.Equal("drive@example.com", new GoogleDriveMain().GetAccountEMail());
        }

        [Fact]
        public void Account_GivesTheEMail()
        {
            Assert.Equal("drive@example.com", main.GetAccountEMail());
        }

        [Fact]
        public void Ls_ListsTheFolder()
        {
            File.WriteAllText(Stored("a.txt"), "12345");
            ITalretecGoogleDriveCurrent current = main.GetCurrent();
            Assert.NotNull(current.SetCurrentPath(Define.RootURL + "/" + folder));
            // The folder holds A and a.txt; the folder is listed first, and the file's size is the
            // five bytes written.
            Assert.Equal(2, current.GetItemCount());
            ITalretecGoogleDriveItem dir = current.GetItemAt(0), file = current.GetItemAt(1);
            Assert.Equal("A", dir.GetName());
            Assert.False(dir.IsFile());
            Assert.Equal("/" + folder + "/a.txt", file.GetPath());
            Assert.True(file.IsFile());
            Assert.Equal(5, file.GetSize());
            Assert.EndsWith(" GMT", file.GetLastModifiedTime());
        }

        [Fact]
        public void Cd_ByPathTwoLevelsDown()
        {
            ITalretecGoogleDriveCurrent current = main.GetCurrent();
            // A single SetCurrentPath call goes down two levels and returns the item it reached.
            Assert.Equal("/" + folder + "/A/B", current.SetCurrentPath(Define.RootURL + "/" + folder + "/A/B").GetPath());
            Assert.Equal("/" + folder + "/A/B", current.GetCurrentPath());
        }

        [Fact]
        public void Cd_ByIdTwoLevelsDown()
        {
            // Id leaves the current folder at A; moving to the root first makes the lookup by id
            // start away from B.
            string id = Id("A/B");
            ITalretecGoogleDriveCurrent current = main.GetCurrent();
            current.SetCurrentPath(Define.RootURL);
            Assert.Equal("/" + folder + "/A/B", current.SetCurrentPath(id).GetPath());
            Assert.True(current.IsCurrnetPath(id));
        }

        [Fact]
        public void Exists_PresentAndMissing()
        {
            File.WriteAllText(Stored("A/B/here.txt"), "x");
            // Both the file's path and its id count as existing, while a missing name in an
            // existing folder does not.
            Assert.True(main.IsExist(Define.RootURL + "/" + folder + "/A/B/here.txt"));
            Assert.True(main.IsExist(Id("A/B/here.txt")));
            Assert.False(main.IsExist(Define.RootURL + "/" + folder + "/A/B/gone.txt"));
        }

        [Fact]
        public void Mkdir_CreatesAFolder()
        {
            ITalretecGoogleDriveCurrent current = main.GetCurrent();
            current.SetCurrentPath(Define.RootURL + "/" + folder + "/A");
            // The folder is made inside the current folder, A, and appears on the server's disk.
            Assert.True(current.CreateFolder("made"));
            Assert.True(Directory.Exists(Stored("A/made")));
            Assert.Equal("/" + folder + "/A/made", current.SetCurrentPath(Define.RootURL + "/" + folder + "/A/made").GetPath());
        }

        [Fact]
        public void Rename_KeepsTheId()
        {
            File.WriteAllText(Stored("A/old.txt"), "x");
            string id = Id("A/old.txt");
            // Rename takes the id, and the same id then finds the item under its new name.
            Assert.True(main.GetCurrent().Rename(id, "new.txt"));
            Assert.True(File.Exists(Stored("A/new.txt")));
            Assert.False(File.Exists(Stored("A/old.txt")));
            Assert.Equal("new.txt", main.GetCurrent().GetItemFromFileId(id).GetName());
        }

        [Fact]
        public void Rm_DeletesTheItem()
        {
            Directory.CreateDirectory(Stored("A/doomed"));
            string id = Id("A/doomed");
            Assert.True(main.GetCurrent().Delete(id));
            Assert.False(Directory.Exists(Stored("A/doomed")));
            // Once the item is deleted, its id finds nothing.
            Assert.Null(main.GetCurrent().GetItemFromFileId(id));
        }

        [Fact]
        public void Put_NewFileIntoAFolder()
        {
            byte[] data = new byte[300000];
            new Random(1).NextBytes(data);
            File.WriteAllBytes(Path.Combine(local, "up.bin"), data);
            // The target is the folder's id together with "x/new.bin"; only the file name is used,
            // so the bytes land in A/B/new.bin, and the fixed seed gives the same data on every
            // run.
            Assert.True(main.GetFileTransfer().Upload(Path.Combine(local, "up.bin"), Id("A/B"), "x/new.bin", true));
            Assert.Equal(data, File.ReadAllBytes(Stored("A/B/new.bin")));
            Assert.StartsWith(Define.RootURL, main.GetFileTransfer().GetLastUploadedItemUrl());
        }

        [Fact]
        public void Put_OverAnExistingFile()
        {
            File.WriteAllText(Stored("A/old.bin"), "old");
            File.WriteAllText(Path.Combine(local, "up.bin"), "new content");
            string id = Id("A/old.bin");
            // Uploading to a file's id replaces its content in place, and the id stays the same.
            Assert.True(main.GetFileTransfer().Upload(Path.Combine(local, "up.bin"), id, "old.bin", true));
            Assert.Equal("new content", File.ReadAllText(Stored("A/old.bin")));
            Assert.Equal(id, Id("A/old.bin"));
        }

        [Fact]
        public void Get_GivesTheSameBytes()
        {
            byte[] data = new byte[200000];
            new Random(2).NextBytes(data);
            File.WriteAllBytes(Stored("A/B/data.bin"), data);
            // The sub directory does not exist yet, so the download must create it.
            string back = Path.Combine(local, "sub", "data.bin");
            Assert.True(main.GetFileTransfer().Download(Id("A/B/data.bin"), back, false));
            Assert.Equal(data, File.ReadAllBytes(back));
            // With the same final false argument, a second download onto the now present file
            // fails.
            Assert.False(main.GetFileTransfer().Download(Id("A/B/data.bin"), back, false));
            string directory = Directory.GetCurrentDirectory();
            // A bare file name resolves against the current directory; the finally block restores
            // it so later tests are not affected.
            Directory.SetCurrentDirectory(local);
            try
            {
                Assert.True(main.GetFileTransfer().Download(Id("A/B/data.bin"), "bare.bin", false));
                Assert.Equal(data, File.ReadAllBytes(Path.Combine(local, "bare.bin")));
            }
            finally
            {
                Directory.SetCurrentDirectory(directory);
            }
        }

        [Fact]
        public void Get_ExportsAGoogleDocument()
        {
            File.WriteAllText(Stored("A/Plan.gdoc"), "document");
            // A stored .gdoc counts as a Google document; with true it is exported, and ".docx" is
            // appended to the target name.
            Assert.True(main.GetFileTransfer().Download(Id("A/Plan.gdoc"), Path.Combine(local, "Plan"), true));
            Assert.Equal("document", File.ReadAllText(Path.Combine(local, "Plan.docx")));
        }

        [Fact]
        public void Close_SignsOutAndDropsTheToken()
        {
            main.Close();
            Assert.Null(StoredToken());
            // With the token gone, a new instance has no account e-mail, and GetCurrent gives
            // null.
            Assert.Null(new GoogleDriveMain().GetAccountEMail());
            Assert.False(main.IsOpen());
            Assert.Null(main.GetCurrent());
        }

        [Fact]
        public void Open_SignsInAgainWhenTheStoredTokenIsRefused()
        {
            string refused = StoredToken().AccessToken;
            // From here on the server refuses the stored token; Open must notice this and sign in
            // again, storing a different one.
            drive.Server.RevokeToken(refused);
            ITalretecGoogleDriveMain other = new GoogleDriveMain();
            Assert.True(other.Open());
            Assert.NotEqual(refused, StoredToken().AccessToken);
        }

        [Fact]
        public void PathConversion()
        {
            // RootURL alone gives "/" and a trailing slash is dropped; a "?id" segment is skipped
            // in the path and given back by GetItemIdFromPath, while a path with no id gives null
            // and the root gives RootFileId.
            Assert.Equal("/", Util.ConvertGooglePath(Define.RootURL));
            Assert.Equal("/A/B", Util.ConvertGooglePath(Define.RootURL + "/A/B/"));
            Assert.Equal("/A/f.txt", Util.ConvertGooglePath(Define.RootURL + "/A/?abc/f.txt"));
            Assert.Equal("", Util.ConvertGooglePath("?abc"));
            Assert.Equal("abc", Util.GetItemIdFromPath("?abc"));
            Assert.Equal("abc", Util.GetItemIdFromPath(Define.RootURL + "/A/?abc/f.txt"));
            Assert.Equal("abc", Util.GetItemIdFromPath(Define.RootURL + "/A/?abc/"));
            Assert.Null(Util.GetItemIdFromPath(Define.RootURL + "/A/B"));
            Assert.Equal(Define.RootFileId, Util.GetItemIdFromPath(Define.RootURL + "/"));
            Assert.False(Util.IsGooglePath("/A"));
            // A file's URL carries its id, so it leads back to the file.
            File.WriteAllText(Stored("A/f.txt"), "x");
            // Leaves the current folder at A, whose items are B and then f.txt, so GetItemAt(1) is
            // the file.
            Id("A/f.txt");
            Assert.True(main.IsExist(main.GetCurrent().GetItemAt(1).GetURL()));
            // So does a path that ends in the id.
            Assert.True(main.GetCurrent().Delete(Define.RootURL + "/" + folder + "/A/" + Id("A/f.txt")));
            Assert.False(File.Exists(Stored("A/f.txt")));
        }

        [Fact]
        public void CrawlingList_FindsFoldersByPathAndPathsById()
        {
            // Makes a second folder named B under X, so the search must match the whole path and
            // not just the last name.
            Directory.CreateDirectory(Stored("X/B"));
            // Dropping the first character of the plug-in's file id leaves the id the DriveService
            // reports, as the next comparison requires.
            string id = Id("A/B").Substring(1);
            // A service with its own token from the server, so the crawl runs apart from the
            // plug-in's session.
            var service = new DriveService(new BaseClientService.Initializer
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(drive.Server.IssueToken()),
                BaseUri = drive.ApiUrl
            });
            CrawlingList crawl = new CrawlingList(service);
            // A trailing slash on the path still matches; 0 is the second argument throughout.
            var found = crawl.SearchFolderId("/" + folder + "/A/B/", 0);
            Assert.Equal(new[] { id }, found.Select(f => f.Id));
            Assert.Equal("/" + folder + "/A/B", crawl.GetPath(id));
            Assert.Empty(crawl.SearchFolderId("/" + folder + "/Y/B", 0));
            // The root itself gives no folder.
            Assert.Empty(crawl.SearchFolderId("/", 0));
            // Delete patches the cache without reloading it.
            crawl.Delete(id);
            Assert.Empty(crawl.SearchFolderId("/" + folder + "/A/B", 0));
        }

        [Fact]
        public void Ls_PagesPastOneHundredItems()
        {
            // Three-digit names sort from f000 to f129, so the last item is f129, and all 130 must
            // come back though they span more than one page of a hundred.
            for (int i = 0; i < 130; i++)
                File.WriteAllText(Stored("A/B/f" + i.ToString("000")), "");
            ITalretecGoogleDriveCurrent current = main.GetCurrent();
            current.SetCurrentPath(Define.RootURL + "/" + folder + "/A/B");
            Assert.Equal(130, current.GetItemCount());
            Assert.Equal("f129", current.GetItemAt(129).GetName());
        }

        [Fact]
        public void MissingItem()
        {
            ITalretecGoogleDriveCurrent current = main.GetCurrent();
            // Missing paths and ids make every call give null or false instead of throwing.
            Assert.Null(current.SetCurrentPath(Define.RootURL + "/" + folder + "/none"));
            Assert.Null(current.SetCurrentPath("?nosuch"));
            Assert.False(main.IsExist("?nosuch"));
            Assert.False(main.IsExist(Define.RootURL + "/" + folder + "/none/x.txt"));
            Assert.False(current.Rename("?nosuch", "x"));
            Assert.False(current.Delete("?nosuch"));
            Assert.False(main.GetFileTransfer().Download("?nosuch", Path.Combine(local, "x"), true));
        }
    }
}
