/*
 * Stand-in for the update and licence server that PacketComm (006) and TCPService (005) talk to.
 * Console program: mono UpdateServer.exe <catalog file> [port]   (port 49478 by default)
 * It listens on 127.0.0.1 only and answers every request of PacketLib/Packet.cs, request after
 * request on one connection until the client closes it. Reports get their echo (errCode 0).
 * It is also the licence server and refuses every licence: auth answers are always
 * AuthResponse_Fail (the Auth request also carries ErrCode_BadSerialOrKey), for every serial.
 *
 * Catalog file: one line per product, fields separated by spaces or tabs:
 *   product  url  key  project  delta
 * '#' starts a comment line, '-' stands for an empty field, missing trailing fields are empty.
 * A product that the catalog lacks gets empty url, key and versions (no update on the server).
 * Example:  HOffice90  http://127.0.0.1:8080/HOffice90  -  9.0.1.100  3
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

using Drameza.Server.PacketLib;
using Drameza.Update;

namespace Drameza.Server
{
	public class UpdateServer
	{
		public const int DefaultPort = 49478;
		readonly Dictionary<string, string[]> m_catalog;
		readonly TcpListener m_listener;

		public UpdateServer(string catalogPath, int port)
		{
			m_catalog = ReadCatalog(catalogPath);
			m_listener = new TcpListener(IPAddress.Loopback, port);
		}

		/// <summary>
		/// The port actually bound (useful when started on port 0).
		/// </summary>
		public int Port { get { return ((IPEndPoint)m_listener.LocalEndpoint).Port; } }

		/// <summary>
		/// product -> url, key, project, delta.
		/// </summary>
		public static Dictionary<string, string[]> ReadCatalog(string path)
		{
			Dictionary<string, string[]> catalog = new Dictionary<string, string[]>();
			foreach (string line in File.ReadAllLines(path))
			{
				string[] f = line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
				if (f.Length == 0 || f[0].StartsWith("#"))
					continue;
				catalog[f[0]] = Enumerable.Range(1, 4).Select(i => i < f.Length && f[i] != "-" ? f[i] : "").ToArray();
			}
			return catalog;
		}

		public void Start()
		{
			m_listener.Start();
			new Thread(AcceptLoop) { IsBackground = true }.Start();
		}

		public void Stop()
		{
			m_listener.Stop();
		}

		void AcceptLoop()
		{
			try
			{
				while (true)
				{
					Socket sock = m_listener.AcceptSocket();
					new Thread(() => Serve(sock)) { IsBackground = true }.Start();
				}
			}
			catch (SocketException) { }
			catch (ObjectDisposedException) { }
		}

		/// <summary>
		/// Answers requests until the client closes, sends a packet that can't be read, or stops
		/// for 10 s in the middle of one.
		/// </summary>
		void Serve(Socket sock)
		{
			PacketComm comm = new PacketComm();
			comm.SetAccept(sock);
			try
			{
				while (true)
				{
					Packet00 pk = new Packet00();
					int ret = 0, waits = 0;
					for (bool first = true; ret == 0; first = false)
					{
						while (!sock.Poll(100000, SelectMode.SelectRead))
							if (!first && ++waits == 100)
								return;
						if (sock.Available == 0)
							return;	// closed by the client
						ret = comm.ReceivePacket(ref pk, first);
					}
					if (ret < 0)
						return;
					Packet00 reply = Answer(pk);
					ret = comm.SendPacket(ref reply, true);
					for (waits = 0; ret == 0 && waits < 100; waits++)
					{
						Thread.Sleep(100);
						ret = comm.SendPacket(ref reply, false);
					}
					if (ret <= 0)
						return;
				}
			}
			finally
			{
				sock.Close();
			}
		}

		/// <summary>
		/// The reply to one parsed request.
		/// </summary>
		public Packet00 Answer(Packet00 request)
		{
			Packet00 reply = new Packet00();
			char command = (char)request.m_command;
			object[] f = request.m_fields;
			if (request.m_kind != Packet00.KindRequest || f == null || command == 'E')
			{
				Console.WriteLine("unknown request {0} {1}", command, (char)request.m_kind);
				reply.MakeData('E', Packet00.KindReply, (int)ErrCode.ErrCode_UnknownCommand);
				return reply;
			}
			Console.WriteLine("{0} [{1}]", command, string.Join("] [", f));

			string[] e = null;
			if ("UKVWXFA".IndexOf(command) >= 0)
				m_catalog.TryGetValue((string)f[command == 'U' ? 0 : 1], out e);
			bool found = e != null;
			e = e ?? new[] { "", "", "", "" };
			int fail = (int)AuthResponse.AuthResponse_Fail;
			switch (command)
			{
				case 'U':
					bool has = found && e[2] != (string)f[2];
					reply.MakeData(command, Packet00.KindReply, has, has ? e[0] : "", 0);
					break;
				case 'K': reply.MakeData(command, Packet00.KindReply, e[0], e[1], 0, 0); break;
				case 'V': reply.MakeData(command, Packet00.KindReply, e[2], e[3], 0, 0); break;
				case 'W': reply.MakeData(command, Packet00.KindReply, e[0], e[1], e[2], e[3], 0, 0); break;
				case 'X': reply.MakeData(command, Packet00.KindReply, e[0], e[1], e[2], e[3], fail, 0, 0); break;
				case 'F': reply.MakeData(command, Packet00.KindReply, e[0], e[1], false, 0, 0); break;
				case 'A': reply.MakeData(command, Packet00.KindReply, fail, (int)ErrCode.ErrCode_BadSerialOrKey, 0); break;
				default: reply.MakeData(command, Packet00.KindReply, 0); break;	// report echo
			}
			return reply;
		}

		static void Main(string[] args)
		{
			if (args.Length < 1)
			{
				Console.WriteLine("usage: UpdateServer.exe <catalog file> [port]");
				Environment.Exit(2);
			}
			UpdateServer server = new UpdateServer(args[0], args.Length > 1 ? int.Parse(args[1]) : DefaultPort);
			server.Start();
			Console.WriteLine("UpdateServer listening on 127.0.0.1:{0}", server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
