/*
 * The stand-ins of one test: its test data (make-data.sh) in a folder of its own, the CDN
 * (StaticHttpServer, a child process) and the update server (in process, on the engine's fixed port);
 * Host runs the example UpdateHost with the data's registry and work folder, the commands on its input.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Drameza.Server;

namespace TalretecUpdate.Tests
{
	sealed class Stand : IDisposable
	{
		static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
		public readonly string Dir = Path.Combine(Path.GetTempPath(), "tu-" + Guid.NewGuid().ToString("N"));
		readonly Process m_cdn;
		UpdateServer m_server;

		public Stand(string catalog = "catalog.txt")
		{
			int port = FreePort();
			Run("/bin/sh", string.Format("\"{0}\" \"{1}\" {2}", Path.Combine(Bin, "data", "make-data.sh"), Dir, port), "");
			m_cdn = Start("mono", string.Format("\"{0}\" \"{1}\" {2}", Path.Combine(Bin, "StaticHttpServer.exe"), Path.Combine(Dir, "cdn"), port), "");
			for (int i = 0; i < 50 && !Listens(port); i++)
				Thread.Sleep(100);
			Server(catalog);
		}

		/// <summary>Restarts the update server with another catalog, or stops it (null).</summary>
		public void Server(string catalog)
		{
			if (m_server != null)
				m_server.Stop();
			m_server = null;
			if (catalog == null)
				return;
			m_server = new UpdateServer(Path.Combine(Dir, catalog), UpdateServer.DefaultPort);
			m_server.Start();
		}

		public string Installed(string file) { return Path.Combine(Dir, "installed", "hoffice90", file); }

		/// <summary>The values.xml of a key under HKLM\Software\Talretec ("" for the key itself).</summary>
		public string Registry(string key)
		{
			string file = Path.Combine(Dir, "registry", "LocalMachine", "software", "talretec", key, "values.xml");
			return File.Exists(file) ? File.ReadAllText(file) : "";
		}

		/// <summary>Runs the example with these commands; "~" waits 3 s before the next.</summary>
		public string Host(params string[] commands)
		{
			using (Process process = Start("mono", "\"" + Path.Combine(Bin, "UpdateHost.exe") + "\"", null))
			{
				foreach (string command in commands)
				{
					if (command == "~")
						Thread.Sleep(3000);
					else
						process.StandardInput.WriteLine(command);
				}
				process.StandardInput.WriteLine("quit");
				process.StandardInput.Close();
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				return output;
			}
		}

		string Run(string file, string arguments, string input)
		{
			using (Process process = Start(file, arguments, input))
			{
				string output = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new Exception(file + " " + arguments + ": " + process.StandardError.ReadToEnd());
				return output;
			}
		}

		Process Start(string file, string arguments, string input)
		{
			ProcessStartInfo info = new ProcessStartInfo(file, arguments);
			info.UseShellExecute = false;
			info.RedirectStandardInput = true;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			info.EnvironmentVariables["MONO_REGISTRY_PATH"] = Path.Combine(Dir, "registry");
			info.EnvironmentVariables["TMPDIR"] = Path.Combine(Dir, "tmp");
			Directory.CreateDirectory(Path.Combine(Dir, "tmp"));
			Process process = Process.Start(info);
			if (input != null)
			{
				process.StandardInput.Write(input);
				process.StandardInput.Close();
			}
			return process;
		}

		static int FreePort()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			int port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		static bool Listens(int port)
		{
			try
			{
				using (TcpClient client = new TcpClient("127.0.0.1", port))
					return true;
			}
			catch (SocketException)
			{
				return false;
			}
		}

		public void Dispose()
		{
			Server(null);
			try { m_cdn.Kill(); } catch (InvalidOperationException) { }
			m_cdn.Dispose();
			Directory.Delete(Dir, true);
		}
	}
}
