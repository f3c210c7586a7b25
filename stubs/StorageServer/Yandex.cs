/*
 * The Yandex Disk requests of the storage stand-in (the Yandex service can't be had here): the REST
 * calls of the Yandex Disk plug-in (002) on /v1/disk/..., the account call POST /info of the login
 * service, and the uploads and downloads themselves on the one-time addresses that
 * /v1/disk/resources/upload and /download hand out. Everything works on the files under Root.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    partial class StorageServer
    {
        private readonly Dictionary<string, string> yandexTransfers = new Dictionary<string, string>();

        partial void HandleYandex(HttpListenerContext ctx, ref bool handled)
        {
            string route = ctx.Request.Url.AbsolutePath.TrimEnd('/');
            string method = ctx.Request.HttpMethod;
            if (route.StartsWith("/yandex-transfer/"))
            {
                handled = true;
                YandexTransfer(ctx, route.Substring("/yandex-transfer/".Length), method);
                return;
            }
            if (!(route == "/info" || route == "/v1/disk" || route.StartsWith("/v1/disk/")))
                return;

            handled = true;
            if (!CheckToken(ctx))
                return;

            var query = ctx.Request.QueryString;
            string path = YandexPath(query["path"] ?? "/");
            string local = LocalPath(path);
            if (local == null)
            {
                YandexError(ctx, 400, "FieldValidationError");
                return;
            }

            if (route == "/info")
            {
                ReadBody(ctx);
                // Only login, default_email and emails are returned. The Yandex login service's
                // info reply also carries further fields, such as id.
                WriteJson(ctx, 200, new JObject { ["login"] = Email.Split('@')[0], ["default_email"] = Email, ["emails"] = new JArray(Email) });
            }
            else if (route == "/v1/disk")
            {
                WriteJson(ctx, 200, new JObject()); // the plug-in's check of the token reads only the status
            }
            else if (route == "/v1/disk/resources" && method == "GET")
            {
                if (!YandexExists(local))
                {
                    YandexError(ctx, 404, "DiskNotFoundError");
                    return;
                }
                int limit = int.Parse(query["limit"] ?? "20");
                int offset = int.Parse(query["offset"] ?? "0");
                JObject resource = YandexResource(local);
                if (Directory.Exists(local))
                {
                    // Children are always in ordinal name order, and any sort parameter is
                    // ignored, whereas Yandex Disk sorts by the field the request names.
                    var children = Directory.GetFileSystemEntries(local).OrderBy(n => n, StringComparer.Ordinal).ToList();
                    resource["_embedded"] = new JObject
                    {
                        ["path"] = resource["path"],
                        ["limit"] = limit,
                        ["offset"] = offset,
                        ["total"] = children.Count,
                        ["items"] = new JArray(children.Skip(offset).Take(limit).Select(YandexResource))
                    };
                }
                WriteJson(ctx, 200, resource);
            }
            else if (route == "/v1/disk/resources" && method == "PUT")
            {
                if (YandexExists(local))
                    YandexError(ctx, 409, "DiskPathPointsToExistentDirectoryError");
                else if (!Directory.Exists(Path.GetDirectoryName(local)))
                    YandexError(ctx, 409, "DiskPathDoesntExistsError");
                else
                {
                    Directory.CreateDirectory(local);
                    YandexLink(ctx, 201, ctx.Request.Url.GetLeftPart(UriPartial.Path) + "?path=" + Uri.EscapeDataString(path), "GET");
                }
            }
            else if (route == "/v1/disk/resources" && method == "DELETE")
            {
                if (!YandexExists(local) || local == Root)
                {
                    YandexError(ctx, 404, "DiskNotFoundError");
                    return;
                }
                if (Directory.Exists(local))
                    Directory.Delete(local, true);
                else
                    File.Delete(local);
                // The resource is removed at once and for good, always with 204. Yandex Disk moves
                // it to the trash unless permanently=true is sent, and may answer 202 with an
                // operation link for a folder.
                ctx.Response.StatusCode = 204;
            }
            else if (route == "/v1/disk/resources/move" && method == "POST")
            {
                string from = LocalPath(YandexPath(query["from"] ?? ""));
                if (from == null || from == Root || !YandexExists(from))
                    YandexError(ctx, 404, "DiskNotFoundError");
                else if (YandexExists(local) && !string.Equals(from, local, StringComparison.OrdinalIgnoreCase))
                    YandexError(ctx, 409, "DiskResourceAlreadyExistsError");
                else
                {
                    if (Directory.Exists(from))
                        Directory.Move(from, local);
                    else
                        File.Move(from, local);
                    YandexLink(ctx, 201, ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/v1/disk/resources?path=" + Uri.EscapeDataString(path), "GET");
                }
            }
            else if ((route == "/v1/disk/resources/upload" || route == "/v1/disk/resources/download") && method == "GET")
            {
                bool upload = route.EndsWith("upload");
                if (upload && Directory.Exists(local))
                    YandexError(ctx, 409, "DiskResourceAlreadyExistsError");
                else if (upload && File.Exists(local) && query["overwrite"] != "true")
                    YandexError(ctx, 409, "DiskResourceAlreadyExistsError");
                else if (upload && !Directory.Exists(Path.GetDirectoryName(local)))
                    YandexError(ctx, 409, "DiskPathDoesntExistsError");
                else if (!upload && !File.Exists(local))
                    YandexError(ctx, 404, "DiskNotFoundError");
                else
                {
                    string ticket = Guid.NewGuid().ToString("N");
                    lock (yandexTransfers) yandexTransfers[ticket] = (upload ? "PUT " : "GET ") + local;
                    JObject link = new JObject
                    {
                        ["operation_id"] = ticket,
                        ["href"] = ctx.Request.Url.GetLeftPart(UriPartial.Authority) + "/yandex-transfer/" + ticket,
                        ["method"] = upload ? "PUT" : "GET",
                        ["templated"] = false
                    };
                    WriteJson(ctx, 200, link);
                }
            }
            else
                YandexError(ctx, 405, "MethodNotAllowedError");
        }

        // The upload or download on an address handed out once; the address is the permission.
        private void YandexTransfer(HttpListenerContext ctx, string ticket, string method)
        {
            string transfer;
            lock (yandexTransfers)
            {
                if (yandexTransfers.TryGetValue(ticket, out transfer) && transfer.StartsWith(method + " "))
                    yandexTransfers.Remove(ticket);
                else
                    transfer = null;
            }
            if (transfer == null)
            {
                YandexError(ctx, 404, "DiskNotFoundError");
                return;
            }
            string local = transfer.Substring(4);
            if (method == "PUT")
            {
                using (FileStream file = File.Create(local))
                    ctx.Request.InputStream.CopyTo(file);
                ctx.Response.StatusCode = 201;
            }
            else
            {
                ctx.Response.ContentType = "application/octet-stream";
                ctx.Response.ContentLength64 = new FileInfo(local).Length;
                using (FileStream file = File.OpenRead(local))
                    file.CopyTo(ctx.Response.OutputStream);
            }
        }

        private JObject YandexResource(string local)
        {
            bool isFile = File.Exists(local);
            string path = "/" + local.Substring(Root.Length).Replace('\\', '/').Trim('/');
            string modified = (isFile ? File.GetLastWriteTimeUtc(local) : Directory.GetLastWriteTimeUtc(local)).ToString("yyyy-MM-dd'T'HH:mm:ss'+00:00'");
            JObject resource = new JObject
            {
                ["name"] = path == "/" ? "disk" : Path.GetFileName(local),
                ["path"] = "disk:" + path,
                ["type"] = isFile ? "file" : "dir",
                ["created"] = modified,
                ["modified"] = modified
            };
            if (isFile)
                resource["size"] = new FileInfo(local).Length;
            return resource;
        }

        private static bool YandexExists(string local)
        {
            return File.Exists(local) || Directory.Exists(local);
        }

        private static string YandexPath(string path)
        {
            return path.StartsWith("disk:") ? path.Substring(5) : path;
        }

        private static void YandexLink(HttpListenerContext ctx, int status, string href, string method)
        {
            WriteJson(ctx, status, new JObject { ["href"] = href, ["method"] = method, ["templated"] = false });
        }

        private static void YandexError(HttpListenerContext ctx, int status, string error)
        {
            // All three fields carry the same error name, whereas Yandex Disk puts readable text
            // in message and description.
            WriteJson(ctx, status, new JObject { ["error"] = error, ["message"] = error, ["description"] = error });
        }
    }
}
