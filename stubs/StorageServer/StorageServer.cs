/*
 * Stand-in for the cloud storage services that the plug-ins 001 (Google Drive), 002 (Yandex Disk) and
 * 008 (Dropbox) talk to; the real services can't be had here. One HttpListener on 127.0.0.1 keeps the
 * files in the folder it is given:  mono StorageServer.exe <folder> <port> [account e-mail]
 *
 * Contract for the service files beside this one (Yandex.cs, Drive.cs, Dropbox.cs), each a part of
 * this partial class:
 * - every request goes to HandleYandex, HandleDrive, HandleDropbox in turn until one sets handled;
 *   an unhandled request gets 404, an exception 500; the response is closed after the handler.
 * - tokens: POST /oauth/token (form: service, scope) issues one to the sign-in stand-in
 *   (stubs/Talretec.OAuth, which finds this server under HKCU Software\Talretec\CloudStorage,
 *   value <service>OAuthUrl) as {access_token, refresh_token, token_type, expires_in}.
 *   A handler calls CheckToken(ctx) first: it takes the last word of the Authorization header
 *   ("OAuth x", "Bearer x"), and on a token it did not issue answers 401 and returns false.
 * - helpers: Root (the folder), Email (the account), LocalPath("/a/b") (the file or folder under
 *   Root, null when outside it), ReadBody(ctx), WriteJson(ctx, status, JToken), IssueToken(),
 *   RevokeToken(token). Start() and Stop() let tests run the server in their own process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace StorageServer
{
    public partial class StorageServer
    {
        public string Root { get; }
        public string Email { get; }
        public int Port { get; }

        private readonly HttpListener listener = new HttpListener();
        private readonly HashSet<string> tokens = new HashSet<string>();

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: StorageServer <folder> <port> [account e-mail]");
                return 1;
            }
            StorageServer server = new StorageServer(args[0], int.Parse(args[1]), args.Length > 2 ? args[2] : "user@example.com");
            server.Start();
            Console.WriteLine("StorageServer: {0} on http://127.0.0.1:{1}/", server.Root, server.Port);
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        public StorageServer(string root, int port, string email)
        {
            Root = Path.GetFullPath(root);
            Directory.CreateDirectory(Root);
            Port = port;
            Email = email;
            listener.Prefixes.Add(string.Format("http://127.0.0.1:{0}/", port));
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext ctx;
                    try { ctx = listener.GetContext(); }
                    catch (Exception) { break; }
                    ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            listener.Close();
        }

        public string IssueToken()
        {
            string token = Guid.NewGuid().ToString("N");
            lock (tokens) tokens.Add(token);
            return token;
        }

        public void RevokeToken(string token)
        {
            lock (tokens) tokens.Remove(token ?? "");
        }

        public bool CheckToken(HttpListenerContext ctx)
        {
            string token = GetToken(ctx);
            lock (tokens)
            {
                if (token != null && tokens.Contains(token))
                    return true;
            }
            WriteJson(ctx, 401, new JObject { ["error"] = "UnauthorizedError", ["message"] = "Unauthorized" });
            return false;
        }

        public string LocalPath(string path)
        {
            string full = Path.GetFullPath(Path.Combine(Root, (path ?? "").TrimStart('/')));
            if (full != Root && !full.StartsWith(Root + Path.DirectorySeparatorChar))
                return null;
            return full;
        }

        public static string ReadBody(HttpListenerContext ctx)
        {
            using (StreamReader reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                return reader.ReadToEnd();
        }

        public static void WriteJson(HttpListenerContext ctx, int status, JToken json)
        {
            byte[] data = Encoding.UTF8.GetBytes(json.ToString(Newtonsoft.Json.Formatting.None));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
        }

        partial void HandleYandex(HttpListenerContext ctx, ref bool handled);
        partial void HandleDrive(HttpListenerContext ctx, ref bool handled);
        partial void HandleDropbox(HttpListenerContext ctx, ref bool handled);

        private static string GetToken(HttpListenerContext ctx)
        {
            string header = ctx.Request.Headers["Authorization"];
            if (string.IsNullOrEmpty(header))
                return null;
            string[] words = header.Trim().Split(' ');
            return words[words.Length - 1];
        }

        private void Handle(HttpListenerContext ctx)
        {
            try
            {
                string path = ctx.Request.Url.AbsolutePath;
                bool handled = true;
                if (path == "/oauth/token" && ctx.Request.HttpMethod == "POST")
                {
                    ReadBody(ctx);
                    WriteJson(ctx, 200, new JObject
                    {
                        ["access_token"] = IssueToken(),
                        ["refresh_token"] = Guid.NewGuid().ToString("N"),
                        ["token_type"] = "bearer",
                        ["expires_in"] = 31536000
                    });
                }
                else
                {
                    handled = false;
                    HandleYandex(ctx, ref handled);
                    if (!handled) HandleDrive(ctx, ref handled);
                    if (!handled) HandleDropbox(ctx, ref handled);
                }
                if (!handled)
                    WriteJson(ctx, 404, new JObject { ["error"] = "NotFound", ["message"] = path });
            }
            catch (Exception e)
            {
                try { WriteJson(ctx, 500, new JObject { ["error"] = "InternalServerError", ["message"] = e.Message }); }
                catch (Exception) { }
            }
            finally
            {
                try { ctx.Response.Close(); }
                catch (Exception) { }
            }
        }
    }
}
