/*
 * The Google Drive v3 requests of the storage stand-in (the Drive service can't be had here), as the
 * Google Drive plug-in (001) sends them through Google.Apis.Drive.v3 with BaseUri pointed at
 * http://127.0.0.1:<port>/drive/v3/: files list (the "'id' in parents", "name=" and "mimeType ="
 * query forms, paged by pageSize and pageToken), get (metadata, alt=media), export, create, update
 * (rename), delete, resumable upload and update on /upload/drive/v3/files, and about. Files live
 * under Root; ids are handed out on first sight and kept while the server runs (the root has its
 * own id and the alias "root"). Request bodies may come gzip-compressed. GET /drive/v3/ answers
 * without a token: it is the plug-in's connectivity probe.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    partial class StorageServer
    {
        private const string DriveFolderType = "application/vnd.google-apps.folder";
        private readonly string driveRootId = "0A" + Guid.NewGuid().ToString("N").Substring(0, 18);
        private readonly Dictionary<string, string> drivePaths = new Dictionary<string, string>();   // id → "/a/b"
        private readonly Dictionary<string, DriveUpload> driveUploads = new Dictionary<string, DriveUpload>();

        private class DriveUpload
        {
            public string Path;
            public string NewName;
            public MemoryStream Data = new MemoryStream();
        }

        partial void HandleDrive(HttpListenerContext ctx, ref bool handled)
        {
            string route = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            bool upload = route.StartsWith("/upload/drive/v3/files");
            if (!upload && !(route == "/drive/v3" || route.StartsWith("/drive/v3/")))
                return;

            handled = true;
            if (route == "/drive/v3")
            {
                WriteJson(ctx, 200, new JObject { ["kind"] = "drive#service" });
                return;
            }
            if (!CheckToken(ctx))
                return;

            lock (drivePaths)
            {
                string method = ctx.Request.HttpMethod;
                var query = ctx.Request.QueryString;
                // For about, Drive requires a fields parameter and fails without one, but here the
                // answer comes regardless and holds only the email and a display name cut from it.
                if (upload && query["upload_id"] != null)
                    DriveUploadChunk(ctx, query["upload_id"]);
                else if (upload)
                    DriveUploadStart(ctx, route.Length > "/upload/drive/v3/files/".Length ? route.Substring("/upload/drive/v3/files/".Length) : null);
                else if (route == "/drive/v3/about")
                    WriteJson(ctx, 200, new JObject { ["kind"] = "drive#about", ["user"] = new JObject { ["kind"] = "drive#user", ["emailAddress"] = Email, ["displayName"] = Email.Split('@')[0] } });
                else if (route == "/drive/v3/files" && method == "GET")
                    DriveList(ctx);
                else if (route == "/drive/v3/files" && method == "POST")
                    DriveCreate(ctx);
                else if (route.StartsWith("/drive/v3/files/"))
                    DriveFileRequest(ctx, route.Substring("/drive/v3/files/".Length).Split('/'), method);
                else
                    DriveError(ctx, 404, "notFound", "Not Found");
            }
        }

        private void DriveFileRequest(HttpListenerContext ctx, string[] parts, string method)
        {
            string path = DrivePath(Uri.UnescapeDataString(parts[0]));
            if (path == null)
            {
                DriveError(ctx, 404, "notFound", "File not found: " + parts[0] + ".");
                return;
            }
            string local = LocalPath(path);
            bool native = DriveType(path).StartsWith("application/vnd.google-apps.");
            if (parts.Length > 1 && parts[1] == "export" && method == "GET")
            {
                // Export sends the stored bytes unchanged under the requested type, whereas Drive
                // converts the document into that format.
                if (!native || Directory.Exists(local))
                    DriveError(ctx, 403, "fileNotExportable", "Export only supports Docs Editors files.");
                else
                    DriveBytes(ctx, File.ReadAllBytes(local), ctx.Request.QueryString["mimeType"]);
            }
            else if (method == "GET" && ctx.Request.QueryString["alt"] == "media")
            {
                if (native)
                    DriveError(ctx, 403, "fileNotDownloadable", "Only files with binary content can be downloaded. Use Export with Docs Editors files.");
                else
                    DriveBytes(ctx, File.ReadAllBytes(local), DriveType(path));
            }
            else if (method == "GET")
            {
                WriteJson(ctx, 200, DriveFile(path));
            }
            else if (method == "PATCH")
            {
                // Only name is applied from the PATCH body; a move through addParents or
                // removeParents, and fields such as trashed or description, are ignored, whereas
                // Drive's update applies them.
                string name = (string)DriveMeta(ctx)["name"];
                string moved = name == null ? path : DriveRename(ctx, path, name);
                if (moved != null)
                    WriteJson(ctx, 200, DriveFile(moved));
            }
            else if (method == "DELETE" && path != "/")
            {
                if (Directory.Exists(local))
                    Directory.Delete(local, true);
                else
                    File.Delete(local);
                foreach (string id in drivePaths.Where(p => p.Value == path || p.Value.StartsWith(path + "/")).Select(p => p.Key).ToList())
                    drivePaths.Remove(id);
                ctx.Response.StatusCode = 204;
            }
            else
            {
                DriveError(ctx, 403, "forbidden", "The request is not allowed on this file.");
            }
        }

        private void DriveList(HttpListenerContext ctx)
        {
            var query = ctx.Request.QueryString;
            string q = query["q"] ?? "";
            List<string> parents = Regex.Matches(q, @"'((?:[^'\\]|\\.)*)'\s+in\s+parents").Cast<Match>()
                .Select(m => DrivePath(DriveUnescape(m.Groups[1].Value))).Where(p => p != null && Directory.Exists(LocalPath(p))).ToList();
            Match name = Regex.Match(q, @"name\s*=\s*'((?:[^'\\]|\\.)*)'");
            Match type = Regex.Match(q, @"mimeType\s*=\s*'((?:[^'\\]|\\.)*)'");

            // Query terms other than the three forms are ignored, and the name and mimeType terms
            // always join with AND, whereas Drive evaluates the whole expression, including or,
            // not and other fields.
            IEnumerable<string> locals = q.Contains(" in parents")
                ? parents.Distinct().SelectMany(p => Directory.GetFileSystemEntries(LocalPath(p)))
                : Directory.GetFileSystemEntries(Root, "*", SearchOption.AllDirectories);
            List<string> found = locals.Select(l => l.Substring(Root.Length).Replace('\\', '/'))
                .Where(p => !name.Success || p.Substring(p.LastIndexOf('/') + 1) == DriveUnescape(name.Groups[1].Value))
                .Where(p => !type.Success || DriveType(p) == type.Groups[1].Value)
                .OrderBy(p => p, StringComparer.Ordinal).ToList();

            int pageSize = int.Parse(query["pageSize"] ?? "100");
            int offset = int.Parse(query["pageToken"] ?? "0");
            JObject result = new JObject
            {
                ["kind"] = "drive#fileList",
                ["files"] = new JArray(found.Skip(offset).Take(pageSize).Select(DriveFile))
            };
            if (offset + pageSize < found.Count)
                result["nextPageToken"] = (offset + pageSize).ToString();
            WriteJson(ctx, 200, result);
        }

        private void DriveCreate(HttpListenerContext ctx)
        {
            JObject meta = DriveMeta(ctx);
            string path = DriveChildPath(ctx, meta);
            if (path == null)
                return;
            string local = LocalPath(path);
            // Only the folder type is honoured: a create with a Google document type makes an
            // empty plain file, and a name already taken keeps the existing file, whereas Drive
            // makes a new item of that type beside any item of the same name.
            if ((string)meta["mimeType"] == DriveFolderType)
                Directory.CreateDirectory(local);
            else if (!File.Exists(local))
                File.WriteAllBytes(local, new byte[0]);
            WriteJson(ctx, 200, DriveFile(path));
        }

        // POST /upload/drive/v3/files (a new file) or PATCH /upload/drive/v3/files/<id> (new content):
        // the metadata comes now, the content in PUTs to the session address handed out in Location.
        private void DriveUploadStart(HttpListenerContext ctx, string id)
        {
            JObject meta = DriveMeta(ctx);
            DriveUpload upload = new DriveUpload();
            if (id == null)
            {
                upload.Path = DriveChildPath(ctx, meta);
                if (upload.Path == null)
                    return;
            }
            else
            {
                upload.Path = DrivePath(Uri.UnescapeDataString(id));
                upload.NewName = (string)meta["name"];
                if (upload.Path == null || Directory.Exists(LocalPath(upload.Path)))
                {
                    DriveError(ctx, 404, "notFound", "File not found: " + id + ".");
                    return;
                }
            }
            string uploadId = Guid.NewGuid().ToString("N");
            driveUploads[uploadId] = upload;
            ctx.Response.StatusCode = 200;
            ctx.Response.Headers["Location"] = string.Format("http://127.0.0.1:{0}/upload/drive/v3/files?uploadType=resumable&upload_id={1}", Port, uploadId);
            ctx.Response.ContentLength64 = 0;
        }

        // PUT <session> with "Content-Range: bytes a-b/total" (or "*/total"): 308 and the range held
        // so far until the last byte has come, then the file is written and described.
        private void DriveUploadChunk(HttpListenerContext ctx, string uploadId)
        {
            DriveUpload upload;
            if (!driveUploads.TryGetValue(uploadId, out upload))
            {
                DriveError(ctx, 404, "notFound", "Upload session not found.");
                return;
            }
            byte[] chunk = DriveBody(ctx);
            upload.Data.Write(chunk, 0, chunk.Length);

            Match range = Regex.Match(ctx.Request.Headers["Content-Range"] ?? "", @"/(\d+|\*)$");
            if (range.Success && (range.Groups[1].Value == "*" || upload.Data.Length < long.Parse(range.Groups[1].Value)))
            {
                ctx.Response.StatusCode = 308;
                if (upload.Data.Length > 0)
                    ctx.Response.Headers["Range"] = "bytes=0-" + (upload.Data.Length - 1);
                ctx.Response.ContentLength64 = 0;
                return;
            }

            driveUploads.Remove(uploadId);
            string path = upload.Path;
            if (upload.NewName != null && upload.NewName != path.Substring(path.LastIndexOf('/') + 1))
            {
                path = DriveRename(ctx, path, upload.NewName);
                if (path == null)
                    return;
            }
            File.WriteAllBytes(LocalPath(path), upload.Data.ToArray());
            WriteJson(ctx, 200, DriveFile(path));
        }

        // The path of a new item from its metadata: its name under its first parent (the root without
        // one); null, with the error sent, when the parent is not a folder or the name is not allowed.
        private string DriveChildPath(HttpListenerContext ctx, JObject meta)
        {
            string parent = DrivePath((string)meta["parents"]?.FirstOrDefault() ?? "root");
            string name = (string)meta["name"] ?? "Untitled";
            if (parent == null || !Directory.Exists(LocalPath(parent)))
            {
                DriveError(ctx, 404, "notFound", "File not found: " + meta["parents"]?.FirstOrDefault() + ".");
                return null;
            }
            // Drive accepts a slash in a name and several items with one name in a folder; here a
            // slash gives 400, and DriveRename answers a taken name with 409.
            if (name.Contains("/") || name == "." || name == "..")
            {
                DriveError(ctx, 400, "invalid", "Invalid name: " + name);
                return null;
            }
            return (parent == "/" ? "" : parent) + "/" + name;
        }

        private string DriveRename(HttpListenerContext ctx, string path, string name)
        {
            string moved = path.Substring(0, path.LastIndexOf('/')) + "/" + name;
            if (name.Contains("/") || LocalPath(moved) == null || path == "/")
            {
                DriveError(ctx, 400, "invalid", "Invalid name: " + name);
                return null;
            }
            if (moved == path)
                return path;
            string local = LocalPath(path), target = LocalPath(moved);
            if (File.Exists(target) || Directory.Exists(target))
            {
                DriveError(ctx, 409, "conflict", "An item named " + name + " is already there.");
                return null;
            }
            if (Directory.Exists(local))
                Directory.Move(local, target);
            else
                File.Move(local, target);
            foreach (var entry in drivePaths.Where(p => p.Value == path || p.Value.StartsWith(path + "/")).ToList())
                drivePaths[entry.Key] = moved + entry.Value.Substring(path.Length);
            return moved;
        }

        /// <summary>
        /// This same full record is sent for get, list, create and upload whatever the fields
        /// parameter asks, whereas Drive returns only the named fields, or a small default set
        /// without it.
        /// </summary>
        private JObject DriveFile(string path)
        {
            string local = LocalPath(path);
            bool folder = Directory.Exists(local);
            string name = path == "/" ? "My Drive" : path.Substring(path.LastIndexOf('/') + 1);
            string type = DriveType(path);
            JObject file = new JObject
            {
                ["kind"] = "drive#file",
                ["id"] = DriveId(path),
                ["name"] = name,
                ["mimeType"] = type,
                ["parents"] = path == "/" ? new JArray() : new JArray(DriveId(path.Substring(0, path.LastIndexOf('/')))),
                ["modifiedTime"] = (folder ? Directory.GetLastWriteTimeUtc(local) : File.GetLastWriteTimeUtc(local)).ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'"),
                ["trashed"] = false,
                ["originalFilename"] = name,
                ["capabilities"] = new JObject { ["canDownload"] = !folder }
            };
            if (!folder && !type.StartsWith("application/vnd.google-apps."))
                file["size"] = new FileInfo(local).Length.ToString();
            return file;
        }

        // Folders, and Google documents kept as files with the Drive shortcut extensions
        // (.gdoc, .gsheet, .gslides, .gdraw); any other file is plain bytes.
        private string DriveType(string path)
        {
            if (Directory.Exists(LocalPath(path)))
                return DriveFolderType;
            switch (Path.GetExtension(path).ToLowerInvariant())
            {
                case ".gdoc": return "application/vnd.google-apps.document";
                case ".gsheet": return "application/vnd.google-apps.spreadsheet";
                case ".gslides": return "application/vnd.google-apps.presentation";
                case ".gdraw": return "application/vnd.google-apps.drawing";
                // Any other file reads as application/octet-stream whatever mimeType it was
                // created with, whereas Drive keeps the type given on create or detects one.
                default: return "application/octet-stream";
            }
        }

        private string DriveId(string path)
        {
            if (path == "" || path == "/")
                return driveRootId;
            foreach (var entry in drivePaths)
            {
                if (entry.Value == path)
                    return entry.Key;
            }
            string id = "1" + Guid.NewGuid().ToString("N");
            drivePaths[id] = path;
            return id;
        }

        // The path of an id, or null when the id is unknown or its item is gone.
        private string DrivePath(string id)
        {
            string path;
            if (id == "root" || id == driveRootId)
                return "/";
            if (!drivePaths.TryGetValue(id, out path))
                return null;
            string local = LocalPath(path);
            return File.Exists(local) || Directory.Exists(local) ? path : null;
        }

        private static string DriveUnescape(string value)
        {
            return Regex.Replace(value, @"\\(.)", "$1");
        }

        private static byte[] DriveBody(HttpListenerContext ctx)
        {
            Stream body = ctx.Request.InputStream;
            if ((ctx.Request.Headers["Content-Encoding"] ?? "").Contains("gzip"))
                body = new GZipStream(body, CompressionMode.Decompress);
            using (MemoryStream data = new MemoryStream())
            {
                body.CopyTo(data);
                return data.ToArray();
            }
        }

        private static JObject DriveMeta(HttpListenerContext ctx)
        {
            string text = Encoding.UTF8.GetString(DriveBody(ctx));
            return string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        }

        private static void DriveBytes(HttpListenerContext ctx, byte[] data, string type)
        {
            ctx.Response.StatusCode = 200;
            ctx.Response.ContentType = type;
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        private static void DriveError(HttpListenerContext ctx, int code, string reason, string message)
        {
            WriteJson(ctx, code, new JObject
            {
                ["error"] = new JObject
                {
                    ["code"] = code,
                    ["message"] = message,
                    ["errors"] = new JArray(new JObject { ["domain"] = "global", ["reason"] = reason, ["message"] = message })
                }
            });
        }
    }
}
