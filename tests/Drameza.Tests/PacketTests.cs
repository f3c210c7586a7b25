/*
 * Tests run the update server in-process on a loopback port and drive it in four ways.
 * TestClient's program is loaded by reflection and its console output is checked. PacketComm calls
 * requests directly, and HPacketAuthClient finds the server through registry values. A hand-made
 * listener sends broken replies to check that the client rejects them. Parallel runs are switched
 * off for the assembly because Console.SetOut and the registry are shared by the whole process, so
 * parallel tests could mix each other's output.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using Microsoft.Win32;
using Drameza.Server;
using Drameza.Server.PacketLib;
using Drameza.Update;
using PacketLib;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Drameza.Tests
{
	/// <summary>
	/// xUnit builds a new instance for every test, so each test gets its own catalog file and its
	/// own server, and Dispose stops them.
	/// </summary>
	public class PacketTests : IDisposable
	{
		readonly string m_catalog = Path.GetTempFileName();
		readonly UpdateServer m_server;

		public PacketTests()
		{
			// ReadCatalog turns these lines into HOffice90 → url, KEY90, 9.0.1, 4 and Torrolix →
			// url, "", 1, "". The '-' fields become empty, and the '#' line is skipped.
			File.WriteAllText(m_catalog, "# test catalog\nHOffice90 http://127.0.0.1:1/H90 KEY90 9.0.1 4\nTorrolix http://127.0.0.1:1/main - 1 -\n");
			// Port 0 lets the system pick a free port; tests read the bound one through
			// m_server.Port after Start.
			m_server = new UpdateServer(m_catalog, 0);
			m_server.Start();
		}

		public void Dispose()
		{
			m_server.Stop();
			File.Delete(m_catalog);
		}

		/// <summary>
		/// The TestClient assembly is loaded by name and Program is built through its non-public
		/// constructor. Its private port field is set before TestSingle runs, so the client
		/// connects to this test's server. Everything it prints is captured, and Console.Out is
		/// restored in finally even when Invoke throws.
		/// </summary>
		static string RunTestClient(int port)
		{
			Type program = Assembly.Load("TestClient").GetType("TestClient.Program");
			object test = Activator.CreateInstance(program, true);
			program.GetField("port", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(test, port);
			TextWriter saved = Console.Out;
			StringWriter output = new StringWriter();
			Console.SetOut(output);
			try
			{
				program.GetMethod("TestSingle", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(test, null);
			}
			finally
			{
				Console.SetOut(saved);
			}
			return output.ToString();
		}

		/// <summary>
		/// Binds port 0, reads the number the system chose and releases it, so nothing listens
		/// there when the client tries to connect.
		/// </summary>
		static int FreePort()
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			int port = ((IPEndPoint)l.LocalEndpoint).Port;
			l.Stop();
			return port;
		}

		[Fact]
		public void TestClientPrintsCatalogEntryAuthRefusalAndEcho()
		{
			string output = RunTestClient(m_server.Port);
			// The four bracketed values are HOffice90's catalog fields in catalog order.
			Assert.Contains("Received [http://127.0.0.1:1/H90] [KEY90] [9.0.1] [4]", output);
			Assert.Contains("Auth " + (int)AuthResponse.AuthResponse_Fail, output);
			Assert.Contains("NetfficeLoginStatus Report: OK", output);
		}

		[Fact]
		public void TestClientWithoutServerCantConnect()
		{
			Assert.Contains("Can't connect server", RunTestClient(FreePort()));
		}

		[Fact]
		public void EveryExchangeRunsOnOneConnection()
		{
			PacketComm comm = new PacketComm();
			Assert.True(comm.OpenServer("127.0.0.1", m_server.Port));
			string url, key, project, delta;
			int delay;
			bool force;
			// The server offers an update only to a catalog product whose project differs from the
			// version sent, so 9.0.1 against 9.0.0 gives 1 and the url. "Missing" has no catalog
			// line, so the server reports no update (0).
			Assert.Equal(1, comm.GetDownloadURL("HOffice90", "serial", "9.0.0", "", out url, 10));
			Assert.Equal("http://127.0.0.1:1/H90", url);
			Assert.Equal(0, comm.GetDownloadURL("Missing", "serial", "9.0.0", "", out url, 10));
			Assert.Equal(1, comm.GetDownloadKeyAndURL("uid", "HOffice90", "serial", false, out url, out key, out delay, 10));
			Assert.Equal("KEY90", key);
			Assert.Equal(1, comm.GetProductVersion("uid", "HOffice90", "serial", false, out project, out delta, out delay, 10));
			Assert.Equal("9.0.1;4", project + ";" + delta);
			// A product missing from the catalog still gets a successful answer, with every field
			// empty.
			Assert.Equal(1, comm.GetDownloadURL_Key_Version("uid", "Missing", "serial", false, out url, out key, out project, out delta, out delay, 10));
			Assert.Equal("", url + key + project + delta);
			// Torrolix has '-' as its key in the catalog, so the key comes back as "".
			Assert.Equal(1, comm.GetDownloadURLKeyFF("uid", "Torrolix", "serial", "0", false, out url, out key, out force, out delay, 10));
			Assert.Equal("http://127.0.0.1:1/main", url);
			Assert.Equal("", key);
			// Reports fall to the server's default branch, which echoes them with errCode 0.
			Assert.Equal(1, comm.ReportPatchStatus("uid", "p;1;2", true, 10));
			Assert.Equal(1, comm.ReportDownloadStatus("uid", "p;1;2", "9.6", true, 10));
			Assert.Equal(1, comm.ReportUpdateStatus("uid", "p;1;2", "9.6", false, 10));
			comm.Close();
		}

		[Fact]
		public void RequestAuthIsRefusedAndRecorded()
		{
			// A GUID in "N" form gives each run its own registry subtree, removed again in
			// finally.
			string root = @"HKEY_CURRENT_USER\Software\DramezaTests\" + Guid.NewGuid().ToString("N");
			Registry.SetValue(root + @"\update\_protocol\tcp", "Path", "127.0.0.1");
			Registry.SetValue(root + @"\update\_protocol\tcp", "Port", m_server.Port);
			// Auth starts as "True" so the assertion below can see the client change it to "False"
			// after the refusal.
			Registry.SetValue(root + @"\auth", "Auth", "True");
			try
			{
				IHPacketAuthClient client = new HPacketAuthClient();
				client.SetUpdateRegKey(root + @"\update");
				client.SetAuthRegKey(root + @"\auth");
				int auth, errCode;
				client.RequestAuth("HOffice90", "ANY-SERIAL", out auth, out errCode);
				Assert.Equal((int)AuthResponse.AuthResponse_Fail, auth);
				Assert.Equal((int)ErrCode.ErrCode_BadSerialOrKey, errCode);
				Assert.Equal("False", Registry.GetValue(root + @"\auth", "Auth", null));
			}
			finally
			{
				// "HKEY_CURRENT_USER\" is 18 characters long. Cutting it off leaves the path
				// relative to Registry.CurrentUser, which is what DeleteSubKeyTree expects.
				Registry.CurrentUser.DeleteSubKeyTree(root.Substring(18));
			}
		}

		/// <summary>
		/// A server that answers the first request with the given bytes and holds the line open.
		/// </summary>
		static int RawServer(byte[] reply)
		{
			TcpListener l = new TcpListener(IPAddress.Loopback, 0);
			l.Start();
			new Thread(() =>
			{
				Socket s = l.AcceptSocket();
				// The request is read once into a 4096-byte buffer and never parsed; any request
				// gets the same bytes back.
				s.Receive(new byte[4096]);
				s.Send(reply);
				// The connection stays open for 3 s, so the client has to fail on the bytes it
				// received, not on a closed socket.
				Thread.Sleep(3000);
				s.Close();
				l.Stop();
			}) { IsBackground = true }.Start();
			return ((IPEndPoint)l.LocalEndpoint).Port;
		}

		[Theory]
		[InlineData("cut")]
		[InlineData("unknown")]
		[InlineData("empty")]
		public void BadReplyIsAnError(string fault)
		{
			Packet00 pk = new Packet00();
			// A well-formed 'X' reply is built first; the branches below then spoil its bytes.
			pk.MakeData('X', Packet00.KindReply, "http://h/u", "k", "1", "2", 2, 0, 0);
			byte[] buf = pk.CommBuf;
			if (fault == "cut")
			{
				// The buffer loses its last 3 bytes, and byte 3 is lowered by the same 3.
				Array.Resize(ref buf, buf.Length - 3);
				buf[3] -= 3;
			}
			else if (fault == "unknown")
				buf[4] = (byte)'Z';
			else
				buf = new byte[4];
			PacketComm comm = new PacketComm();
			Assert.True(comm.OpenServer("127.0.0.1", RawServer(buf)));
			string url, key, project, delta;
			int auth, delay;
			// Every fault case, whether a cut packet, a changed byte or four zero bytes, must make
			// the request return -1.
			Assert.Equal(-1, comm.GetDownloadURL_Key_Version_Auth("uid", "HOffice90", "s", 0, 0, false, out url, out key, out project, out delta, out auth, out delay, 2));
			Packet00 empty = new Packet00();
			if (fault == "empty")
				Assert.Equal(-1, comm.SendPacket(ref empty, true));
			comm.Close();
		}
	}
}
