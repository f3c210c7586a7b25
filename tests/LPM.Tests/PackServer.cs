/*
 * Builds a temporary srv folder of packs and serves it over HTTP for the setup tool tests. Three
 * list entries are copies of the installer binary, fr-FR is a short HTML text and de-DE is listed
 * without any file. The constructor then takes a free loopback port, starts StaticHttpServer under
 * mono on it and polls until it accepts connections. Dispose kills the server process and deletes
 * the folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace LPM.Tests
{
    // The pack server stand-in on a free port, serving the list and the packs (stand-in installers and a broken one).
    public sealed class PackServer : IDisposable
    {
        /// <summary>
        /// The test output folder, where the tool, the installer and the HTTP server binaries are
        /// copied.
        /// </summary>
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public readonly string Folder = Path.Combine(Path.GetTempPath(), "lpm-tests-" + Guid.NewGuid().ToString("N"));
        public readonly int Port;
        private readonly Process server;

        public PackServer()
        {
            var srv = Path.Combine(Folder, "srv");
            Directory.CreateDirectory(srv);
            foreach (var name in new[] { "2.0_ko-KR", "2.0_ja-JP", "3.0_ko-KR" })
                File.Copy(Path.Combine(Bin, "LanguagePackInstaller.exe"), Path.Combine(srv, "Office.LanguagePack_" + name + ".exe"));
            File.WriteAllText(Path.Combine(srv, "Office.LanguagePack_2.0_fr-FR.exe"), "<html>broken</html>");
            // Five entries in product,version,langtag,installer form; the de-DE installer is never
            // written to srv.
            File.WriteAllText(Path.Combine(srv, "packs.list"), "# product,version,langtag,installer\n"
                + "Office.LanguagePack,2.0,ko-KR,Office.LanguagePack_2.0_ko-KR.exe\n"
                + "Office.LanguagePack,2.0,ja-JP,Office.LanguagePack_2.0_ja-JP.exe\n"
                + "Office.LanguagePack,2.0,fr-FR,Office.LanguagePack_2.0_fr-FR.exe\n"
                + "Office.LanguagePack,3.0,ko-KR,Office.LanguagePack_3.0_ko-KR.exe\n"
                + "Office.LanguagePack,2.0,de-DE,Office.LanguagePack_2.0_de-DE.exe\n");

            // Binding to port 0 lets the system pick a free port; the listener is released so the
            // server can bind it.
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            server = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, "StaticHttpServer.exe") + "\" \"" + srv + "\" " + Port)
            { UseShellExecute = false, RedirectStandardOutput = true });
            // Polls up to 100 times, 100 ms apart, about 10 s. If no connect succeeds the loop
            // ends and the constructor returns without raising.
            for (int i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", Port)) return; }
                catch (SocketException) { Thread.Sleep(100); }
            }
        }

        public void Dispose()
        {
            server.Kill();
            // Ignores IOException so a folder that is still in use does not fail disposal.
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
