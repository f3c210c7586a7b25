/*
 * Stand-in for the Dropbox.Api library's Files namespace (see DropboxClient.cs): the file routes and
 * the metadata types that the Dropbox plug-in uses, built from the Dropbox API v2 JSON.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace Dropbox.Api.Files
{
    /// <summary>
    /// Only Overwrite exists here, while the SDK's WriteMode also has Add and Update.
    /// </summary>
    public class WriteMode
    {
        internal string Tag { get; private set; }

        public sealed class Overwrite : WriteMode
        {
            public static readonly Overwrite Instance = new Overwrite { Tag = "overwrite" };
        }
    }

    public class UploadSessionCursor
    {
        public UploadSessionCursor(string sessionId, ulong offset)
        {
            SessionId = sessionId;
            Offset = offset;
        }

        public string SessionId { get; }

        public ulong Offset { get; }

        internal object ToArg()
        {
            return new JObject { ["session_id"] = SessionId, ["offset"] = Offset };
        }
    }

    public class CommitInfo
    {
        private readonly JObject arg;

        public CommitInfo(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false)
        {
            arg = FilesUserRoutes.UploadArg(path, mode, autorename, clientModified, mute);
        }

        internal JObject ToArg()
        {
            return arg;
        }
    }

    public class UploadSessionStartResult
    {
        public string SessionId { get; internal set; }
    }

    public class Metadata
    {
        public string Name { get; internal set; }

        public string PathDisplay { get; internal set; }

        public bool IsFile { get { return this is FileMetadata; } }

        public FileMetadata AsFile { get { return this as FileMetadata; } }

        internal static Metadata FromJson(JToken json)
        {
            // Any tag other than folder is read as a file, and only name, path_display and, for
            // files, size and server_modified are kept, whereas the SDK's metadata also carries
            // ids, lower-case paths and revisions.
            string tag = (string)json[".tag"];
            Metadata metadata;
            if (tag == "folder")
            {
                metadata = new FolderMetadata();
            }
            else
            {
                metadata = new FileMetadata
                {
                    Size = (ulong)json["size"],
                    ServerModified = DateTime.Parse((string)json["server_modified"], CultureInfo.InvariantCulture,
                        DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal),
                };
            }
            metadata.Name = (string)json["name"];
            metadata.PathDisplay = (string)json["path_display"];
            return metadata;
        }
    }

    public class FileMetadata : Metadata
    {
        public ulong Size { get; internal set; }

        public DateTime ServerModified { get; internal set; }
    }

    public class FolderMetadata : Metadata
    {
    }

    public class ListFolderResult
    {
        public IList<Metadata> Entries { get; } = new List<Metadata>();

        public string Cursor { get; internal set; }

        public bool HasMore { get; internal set; }
    }

    public class FilesUserRoutes
    {
        private readonly DropboxClient client;

        internal FilesUserRoutes(DropboxClient client)
        {
            this.client = client;
        }

        internal static JObject UploadArg(string path, WriteMode mode, bool autorename, DateTime? clientModified, bool mute)
        {
            // A null mode becomes overwrite, whereas the SDK, like the Dropbox API, takes a
            // missing mode as add, which does not replace an existing file.
            var arg = new JObject
            {
                ["path"] = path,
                ["mode"] = new JObject { [".tag"] = (mode ?? WriteMode.Overwrite.Instance).Tag },
                ["autorename"] = autorename,
                ["mute"] = mute,
            };
            if (clientModified.HasValue)
            {
                arg["client_modified"] = clientModified.Value.ToUniversalTime().ToString("yyyy-MM-dd'T'HH:mm:ss'Z'");
            }
            return arg;
        }

        public async Task<FileMetadata> UploadAsync(string path, WriteMode mode = null, bool autorename = false, DateTime? clientModified = null, bool mute = false, Stream body = null)
        {
            JToken result = await client.UploadAsync("/files/upload", UploadArg(path, mode, autorename, clientModified, mute), body).ConfigureAwait(false);
            return (FileMetadata)Metadata.FromJson(result);
        }

        public async Task<UploadSessionStartResult> UploadSessionStartAsync(bool close = false, Stream body = null)
        {
            JToken result = await client.UploadAsync("/files/upload_session/start", new JObject { ["close"] = close }, body).ConfigureAwait(false);
            return new UploadSessionStartResult { SessionId = (string)result["session_id"] };
        }

        public Task UploadSessionAppendAsync(UploadSessionCursor cursor, Stream body)
        {
            return client.UploadAsync("/files/upload_session/append", cursor.ToArg(), body);
        }

        public async Task<FileMetadata> UploadSessionFinishAsync(UploadSessionCursor cursor, CommitInfo commit, Stream body)
        {
            var arg = new JObject { ["cursor"] = (JObject)cursor.ToArg(), ["commit"] = commit.ToArg() };
            JToken result = await client.UploadAsync("/files/upload_session/finish", arg, body).ConfigureAwait(false);
            return (FileMetadata)Metadata.FromJson(result);
        }

        public async Task<IDownloadResponse<FileMetadata>> DownloadAsync(string path)
        {
            HttpResponseMessage response = await client.ContentAsync("/files/download", new JObject { ["path"] = path }, null).ConfigureAwait(false);
            return new DownloadResponse(response);
        }

        public async Task<ListFolderResult> ListFolderAsync(string path)
        {
            return ToListFolderResult(await client.RpcAsync("/files/list_folder", new JObject { ["path"] = path }).ConfigureAwait(false));
        }

        public async Task<ListFolderResult> ListFolderContinueAsync(string cursor)
        {
            return ToListFolderResult(await client.RpcAsync("/files/list_folder/continue", new JObject { ["cursor"] = cursor }).ConfigureAwait(false));
        }

        public async Task<Metadata> GetMetadataAsync(string path)
        {
            return Metadata.FromJson(await client.RpcAsync("/files/get_metadata", new JObject { ["path"] = path }).ConfigureAwait(false));
        }

        public Task CreateFolderV2Async(string path, bool autorename = false)
        {
            return client.RpcAsync("/files/create_folder_v2", new JObject { ["path"] = path, ["autorename"] = autorename });
        }

        public Task DeleteV2Async(string path)
        {
            return client.RpcAsync("/files/delete_v2", new JObject { ["path"] = path });
        }

        public Task MoveV2Async(string fromPath, string toPath)
        {
            return client.RpcAsync("/files/move_v2", new JObject { ["from_path"] = fromPath, ["to_path"] = toPath, ["autorename"] = false });
        }

        private static ListFolderResult ToListFolderResult(JToken json)
        {
            var result = new ListFolderResult { Cursor = (string)json["cursor"], HasMore = (bool)json["has_more"] };
            foreach (JToken entry in json["entries"])
            {
                // Deleted entries are dropped, so a list_folder/continue page leaves out removals
                // made since the cursor, which the SDK returns as DeletedMetadata entries.
                if ((string)entry[".tag"] != "deleted")
                {
                    result.Entries.Add(Metadata.FromJson(entry));
                }
            }
            return result;
        }

        private class DownloadResponse : IDownloadResponse<FileMetadata>
        {
            private readonly HttpResponseMessage response;

            public DownloadResponse(HttpResponseMessage response)
            {
                this.response = response;
                Response = (FileMetadata)Metadata.FromJson(JToken.Parse(string.Join("", response.Headers.GetValues("Dropbox-API-Result"))));
            }

            public FileMetadata Response { get; }

            public Task<Stream> GetContentAsStreamAsync()
            {
                return response.Content.ReadAsStreamAsync();
            }
        }
    }
}
