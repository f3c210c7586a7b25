/*
 * The Dropbox API v2 requests of the storage stand-in server (the Dropbox service can't be had here):
 * the routes that the Dropbox plug-in's Dropbox.Api stand-in sends, on the api and content hosts alike,
 * doing the real work on the files kept in the server's folder. Requests need a token the server issued.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    partial class StorageServer
    {
        private const int DropboxPageSize = 10;
        private readonly Dictionary<string, MemoryStream> dropboxSessions = new Dictionary<string, MemoryStream>();

        partial void HandleDropbox(HttpListenerContext ctx, ref bool handled)
        {
            string route = ctx.Request.Url.AbsolutePath;
            if (!route.StartsWith("/2/"))
            {
                return;
            }
            handled = true;
            // An unissued token gets the server's shared 401 body, with its error and message
            // fields. Dropbox answers 401 with its own error_summary and error shape, for example
            // invalid_access_token.
            if (!CheckToken(ctx))
            {
                return;
            }

            try
            {
                string header = ctx.Request.Headers["Dropbox-API-Arg"];
                byte[] body;
                using (var buffer = new MemoryStream())
                {
                    ctx.Request.InputStream.CopyTo(buffer);
                    body = buffer.ToArray();
                }
                JToken arg = JToken.Parse(header ?? (body.Length > 0 ? Encoding.UTF8.GetString(body) : "null"));
                DropboxRoute(ctx, route.Substring(2), arg, body);
            }
            catch (DropboxConflict e)
            {
                DropboxError(ctx, 409, e.Message);
            }
            catch (Exception e) when (e is JsonException || e is ArgumentException || e is NullReferenceException)
            {
                DropboxError(ctx, 400, "Error in call to API function \"" + route + "\": " + e.Message);
            }
        }

        private void DropboxRoute(HttpListenerContext ctx, string route, JToken arg, byte[] body)
        {
            switch (route)
            {
                case "/users/get_current_account":
                    // Only account_id and email are returned. Dropbox's account reply also carries
                    // more fields, such as the name object.
                    DropboxReply(ctx, new JObject { ["account_id"] = "dbid:" + Email, ["email"] = Email });
                    break;
                case "/files/get_metadata":
                    DropboxReply(ctx, DropboxMetadata(DropboxExisting((string)arg["path"], "path")));
                    break;
                case "/files/list_folder":
                    // The listing never recurses, and the recursive argument is ignored, whereas
                    // Dropbox lists a folder's whole subtree when it is true.
                    DropboxList(ctx, (string)arg["path"], 0);
                    break;
                case "/files/list_folder/continue":
                    string[] cursor = Encoding.UTF8.GetString(Convert.FromBase64String((string)arg["cursor"])).Split('\n');
                    DropboxList(ctx, cursor[1], int.Parse(cursor[0]));
                    break;
                case "/files/create_folder_v2":
                    string folder = DropboxLocal((string)arg["path"]);
                    if (File.Exists(folder) || Directory.Exists(folder))
                    {
                        throw new DropboxConflict("path/conflict/folder/");
                    }
                    Directory.CreateDirectory(folder);
                    DropboxReply(ctx, new JObject { ["metadata"] = DropboxMetadata(folder) });
                    break;
                case "/files/delete_v2":
                    string deleted = DropboxExisting((string)arg["path"], "path_lookup");
                    JObject metadata = DropboxMetadata(deleted);
                    if (Directory.Exists(deleted))
                    {
                        Directory.Delete(deleted, true);
                    }
                    else
                    {
                        File.Delete(deleted);
                    }
                    DropboxReply(ctx, new JObject { ["metadata"] = metadata });
                    break;
                case "/files/move_v2":
                    string from = DropboxExisting((string)arg["from_path"], "from_lookup");
                    string to = DropboxLocal((string)arg["to_path"]);
                    if ((File.Exists(to) || Directory.Exists(to)) && !string.Equals(from, to, StringComparison.OrdinalIgnoreCase))
                    {
                        throw new DropboxConflict("to/conflict/");
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(to));
                    if (Directory.Exists(from))
                    {
                        Directory.Move(from, to);
                    }
                    else
                    {
                        File.Move(from, to);
                    }
                    DropboxReply(ctx, new JObject { ["metadata"] = DropboxMetadata(to) });
                    break;
                case "/files/upload":
                    DropboxReply(ctx, DropboxMetadata(DropboxWrite(arg, body)));
                    break;
                case "/files/upload_session/start":
                    string sessionId = Guid.NewGuid().ToString("N");
                    lock (dropboxSessions)
                    {
                        // A session stays in memory until its finish call removes it, unlike
                        // Dropbox, where upload sessions expire.
                        dropboxSessions[sessionId] = new MemoryStream();
                    }
                    DropboxAppend(arg, body, sessionId);
                    DropboxReply(ctx, new JObject { ["session_id"] = sessionId });
                    break;
                case "/files/upload_session/append":
                    DropboxAppend(arg, body, null);
                    DropboxReply(ctx, JValue.CreateNull());
                    break;
                case "/files/upload_session/finish":
                    MemoryStream session = DropboxAppend(arg["cursor"], body, null);
                    lock (dropboxSessions)
                    {
                        dropboxSessions.Remove((string)arg["cursor"]["session_id"]);
                    }
                    DropboxReply(ctx, DropboxMetadata(DropboxWrite(arg["commit"], session.ToArray())));
                    break;
                case "/files/download":
                    string file = DropboxExisting((string)arg["path"], "path");
                    if (!File.Exists(file))
                    {
                        throw new DropboxConflict("path/not_file/");
                    }
                    byte[] data = File.ReadAllBytes(file);
                    ctx.Response.Headers["Dropbox-API-Result"] = JsonConvert.SerializeObject(DropboxMetadata(file),
                        new JsonSerializerSettings { StringEscapeHandling = StringEscapeHandling.EscapeNonAscii });
                    ctx.Response.ContentType = "application/octet-stream";
                    ctx.Response.ContentLength64 = data.Length;
                    ctx.Response.OutputStream.Write(data, 0, data.Length);
                    break;
                default:
                    DropboxError(ctx, 400, "Unknown API function: \"" + route + "\"");
                    break;
            }
        }

        // The local file or folder of a Dropbox path ("" or "/" is the root).
        private string DropboxLocal(string path)
        {
            if (path == null || (path.Length > 0 && path[0] != '/'))
            {
                throw new ArgumentException("path: '" + path + "' did not match pattern '(/(.|[\\r\\n])*)?'");
            }
            string local = LocalPath(path);
            if (local == null)
            {
                throw new DropboxConflict("path/malformed_path/");
            }
            return local;
        }

        private string DropboxExisting(string path, string errorTag)
        {
            // Lookups follow the case rules of the local file system, whereas Dropbox matches
            // paths case-insensitively.
            string local = DropboxLocal(path);
            if (local == Root || !(File.Exists(local) || Directory.Exists(local)))
            {
                throw new DropboxConflict(errorTag + "/not_found/");
            }
            return local;
        }

        private JObject DropboxMetadata(string local)
        {
            string display = "/" + local.Substring(Root.Length).Replace('\\', '/').Trim('/');
            var metadata = new JObject
            {
                [".tag"] = Directory.Exists(local) ? "folder" : "file",
                ["name"] = Path.GetFileName(local),
                ["path_display"] = display,
                ["path_lower"] = display.ToLowerInvariant(),
                ["id"] = "id:" + Convert.ToBase64String(Encoding.UTF8.GetBytes(display.ToLowerInvariant())),
            };
            if (File.Exists(local))
            {
                var info = new FileInfo(local);
                string modified = info.LastWriteTimeUtc.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'", CultureInfo.InvariantCulture);
                // Both times come from the file's last write time, and the client_modified
                // argument of an upload commit is ignored. Dropbox reports the time the client
                // supplied there.
                metadata["client_modified"] = modified;
                metadata["server_modified"] = modified;
                metadata["rev"] = info.LastWriteTimeUtc.Ticks.ToString("x");
                metadata["size"] = info.Length;
            }
            return metadata;
        }

        private void DropboxList(HttpListenerContext ctx, string path, int offset)
        {
            string folder = path == "" ? Root : DropboxExisting(path, "path");
            if (!Directory.Exists(folder))
            {
                throw new DropboxConflict("path/not_folder/");
            }
            string[] all = Directory.GetFileSystemEntries(folder).OrderBy(e => e, StringComparer.Ordinal).ToArray();
            int next = Math.Min(all.Length, offset + DropboxPageSize);
            DropboxReply(ctx, new JObject
            {
                ["entries"] = new JArray(all.Skip(offset).Take(next - offset).Select(DropboxMetadata)),
                ["cursor"] = Convert.ToBase64String(Encoding.UTF8.GetBytes(next + "\n" + path)),
                ["has_more"] = next < all.Length,
            });
        }

        // Writes an uploaded file (the mode is overwrite, the only one the plug-in sends).
        private string DropboxWrite(JToken commit, byte[] data)
        {
            string local = DropboxLocal((string)commit["path"]);
            if (local == Root || Directory.Exists(local))
            {
                throw new DropboxConflict("path/conflict/folder/");
            }
            Directory.CreateDirectory(Path.GetDirectoryName(local));
            File.WriteAllBytes(local, data);
            return local;
        }

        // Appends a chunk to an upload session at the offset the cursor gives.
        private MemoryStream DropboxAppend(JToken cursor, byte[] data, string sessionId)
        {
            MemoryStream session;
            lock (dropboxSessions)
            {
                if (!dropboxSessions.TryGetValue(sessionId ?? (string)cursor["session_id"], out session))
                {
                    throw new DropboxConflict("lookup_failed/not_found/");
                }
            }
            if (sessionId == null && (long)cursor["offset"] != session.Length)
            {
                throw new DropboxConflict("lookup_failed/incorrect_offset/");
            }
            session.Write(data, 0, data.Length);
            return session;
        }

        private static void DropboxReply(HttpListenerContext ctx, JToken result)
        {
            WriteJson(ctx, 200, result);
        }

        private static void DropboxError(HttpListenerContext ctx, int status, string summary)
        {
            // The error's .tag holds only the first segment of the summary, e.g. "path" for
            // "path/not_found/". Dropbox nests the inner reason as its own tagged object, such as
            // path: {.tag: not_found}.
            var error = new JObject { ["error_summary"] = summary, ["error"] = new JObject { [".tag"] = summary.Split('/')[0] } };
            WriteJson(ctx, status, error);
        }

        private class DropboxConflict : Exception
        {
            public DropboxConflict(string summary) : base(summary)
            {
            }
        }
    }
}
