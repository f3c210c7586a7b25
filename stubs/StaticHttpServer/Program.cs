// Stand-in for the pack server / download CDN that can't be had here: a static HTTP server on
// 127.0.0.1 that serves one folder (GET and HEAD, Content-Length, 404, "Range: bytes=N-" -> 206).
// Usage: mono StaticHttpServer.exe <folder> <port>
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace StaticHttpServer
{
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: StaticHttpServer <folder> <port>");
                return 1;
            }
            string root = Path.GetFullPath(args[0]);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[1]) + "/");
            listener.Start();
            Console.WriteLine("serving " + root + " on http://127.0.0.1:" + args[1] + "/");
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ =>
                {
                    try { Serve(ctx, root); }
                    catch (Exception e) { Console.Error.WriteLine(e.Message); }
                    finally { try { ctx.Response.Close(); } catch { } }
                });
            }
        }

        private static void Serve(HttpListenerContext ctx, string root)
        {
            HttpListenerRequest req = ctx.Request;
            HttpListenerResponse res = ctx.Response;
            string rel = Uri.UnescapeDataString(req.Url.AbsolutePath).TrimStart('/').Replace('/', Path.DirectorySeparatorChar);
            string path = Path.GetFullPath(Path.Combine(root, rel));
            Console.WriteLine(req.HttpMethod + " " + req.Url.AbsolutePath + (req.Headers["Range"] != null ? " " + req.Headers["Range"] : ""));
            if (req.HttpMethod != "GET" && req.HttpMethod != "HEAD")
            {
                res.StatusCode = 405;
                return;
            }
            if (!path.StartsWith(root, StringComparison.Ordinal) || !File.Exists(path))
            {
                res.StatusCode = 404;
                return;
            }
            using (FileStream fs = File.OpenRead(path))
            {
                long start = 0;
                string range = req.Headers["Range"];
                // Only the open form bytes=N- is served as a range; a closed range such as
                // bytes=0-99 or a list of ranges is ignored and the whole file comes back with
                // 200, where an HTTP server that supports ranges would send 206 with just those
                // bytes.
                if (range != null && range.StartsWith("bytes=") && range.EndsWith("-")
                    && long.TryParse(range.Substring(6, range.Length - 7), out start))
                {
                    if (start >= fs.Length)
                    {
                        res.StatusCode = 416;
                        res.AddHeader("Content-Range", "bytes */" + fs.Length);
                        return;
                    }
                    res.StatusCode = 206;
                    res.AddHeader("Content-Range", "bytes " + start + "-" + (fs.Length - 1) + "/" + fs.Length);
                }
                else
                    start = 0;
                res.ContentType = "application/octet-stream";
                res.AddHeader("Accept-Ranges", "bytes");
                res.ContentLength64 = fs.Length - start;
                if (req.HttpMethod == "HEAD")
                    return;
                fs.Position = start;
                fs.CopyTo(res.OutputStream);
            }
        }
    }
}
