/*
 * Console harness that exercises PacketComm against a server on the local machine. Main runs only
 * TestSingle, which opens one connection and sends a combined URL, key, version and auth request,
 * then a login-status report, each with a 3600-second timeout. TestMulti opens many connections
 * and sends repeated update queries through each one.
 */
using System;
using Drameza.Server;
using Drameza.Update;

namespace TestClient
{
	class Program
	{
		private string server = "127.0.0.1";
		private int port = 49478;
		private string product = "HOffice90";
		private string serial = "XXXXX-XXXXX-XXXXX-XXXXX";
		private string uniqueID = "1234567890-ABCDEFG-KKK";
		private string netfficeID = "user@mail.example";
		private string version = "1.01";
		private string lastDate = "1999,03.01";
		private string encodeKey = "";
		private string ver_major = "";
		private string ver_minor = "";

		void TestSingle()
		{
			Console.WriteLine(server);

			PacketComm comm = new PacketComm();

			int i;
			// The loop runs once; each pass opens a fresh connection on the same object, which
			// replaces the previous socket.
			for(i=0; i < 1; i++)
			{
				if(!comm.OpenServer(server, port))
				{
					Console.WriteLine("Can't connect server");
					return;
				}

				int auth_request = 0;
				int last_checked = 0;
				string url;
				int ret;
				int nextTime;
				int auth_resp;
				// 3600 seconds allows up to 36000 polls of 100 ms in each direction. ret is
				// negative on error, 0 for a requested delay with nextTime set, and 1 when the
				// data arrived.
				ret = comm.GetDownloadURL_Key_Version_Auth(uniqueID, product, serial, auth_request, last_checked, false, out url, out encodeKey, out ver_major, out ver_minor, out auth_resp, out nextTime, 3600);
				if(ret < 0)
				{
					Console.WriteLine("Error : {0}", ret);
				}
				else if(ret == 0)
					Console.WriteLine("Request delay : {0}", nextTime);
				else
					Console.WriteLine("Received [{0}] [{1}] [{2}] [{3}]", url, encodeKey, ver_major, ver_minor);

				ret = comm.ReportNetfficeLoginStatus(uniqueID, serial, netfficeID, 3600);
				if(ret < 0)
				{
					Console.WriteLine("Error : {0}", ret);
				}
				else
					Console.WriteLine("NetfficeLoginStatus Report: OK");
			}
			comm.Close();
		}

		public void TestMulti()
		{
			int testCount = 100;

			PacketComm [] pComm = new PacketComm[testCount];
			int i;
			// Stops at the first failed connect, leaving i as the count of connections that
			// opened; cnt keeps that count for the loops below.
			for(i=0; i < testCount; i++)
			{
				pComm[i] = new PacketComm();
				if(!pComm[i].OpenServer(server, port))
				{
					Console.WriteLine("Can't connect server");
					break;
				}
			}

			int j;
			int cnt = i;
			for(i=0; i < cnt; i++)
			{
				for(j=0; j < 10; j++)
				{
					string url;
					// Each connection sends ten update queries in a row with a 10-second timeout;
					// the serial is passed as the key argument.
					int ret = pComm[i].GetDownloadURL(product, serial, version, lastDate, out url, 10);
					if(ret < 0)
					{
						Console.WriteLine("{1} Error : {0}", ret, i);
					}
					else if(ret == 0)
					{
						Console.WriteLine("{0} There is no update", i);
					}
					else
						Console.WriteLine("{1} Need to update from [{0}]", url, i);
				}
			}

			for(i=0; i < cnt; i++)
			{
				pComm[i].Close();
			}
		}

		static void Main(string[] args)
		{
			Program test = new Program();
			test.TestSingle();
		}
	}
}
