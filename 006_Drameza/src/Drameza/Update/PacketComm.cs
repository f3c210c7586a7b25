/*
 * Runs request and reply exchanges with the update server over one TCP connection. OpenServer (or
 * SetAccept) prepares a non-blocking socket. Each public request method builds a Packet00, pushes
 * it out through SendPacket, then reads the reply into the same packet with ReceivePacket, polling
 * every 100 ms until done or until its timeout in seconds runs out. SendPacket and ReceivePacket
 * keep their progress in instance fields between calls, so one instance carries one exchange at a
 * time and every transfer must start with first=true. Request methods return a negative value on
 * failure and 0 or 1 for the reply's outcome.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Net.NetworkInformation;

using Drameza.Server;
using Drameza.Server.PacketLib;

namespace Drameza.Update
{
	internal class PacketComm
	{
		/// <summary>
		/// Connection used by every send and receive; it is replaced on each OpenServer or
		/// SetAccept call.
		/// </summary>
		Socket m_sock;
		string m_server;
		int m_port;

		/// <summary>
		/// m_opened becomes true only once a connect succeeded or a socket was handed in.
		/// m_accepted marks a socket handed in through SetAccept, which Close leaves open.
		/// </summary>
		bool m_opened;
		bool m_accepted;

		/// <summary>
		/// Send progress kept between SendPacket calls: the next offset into the packet buffer and
		/// the bytes still unsent.
		/// </summary>
		int m_sendIdx;
		int m_sendRestLen;

		/// <summary>
		/// Receive progress kept between ReceivePacket calls: bytes stored so far, the phase (0
		/// while reading the leading bytes, 1 while reading the body) and the bytes still expected
		/// in the current phase.
		/// </summary>
		int m_recvIdx;
		int m_recvStatus;
		int m_recvRestLen;
		
		public PacketComm()
		{
			m_port = 0;
			m_opened = false;
		}

		/// <summary>
		/// Releases the connection if the owner never called Close.
		/// </summary>
		~PacketComm()
		{
			Close();
		}

		/// <summary>
		/// Connects to a server given as a dotted IP address; IPAddress.Parse throws, rather than
		/// returning false, when the string is not an address, such as a host name. The connect
		/// itself blocks, and only afterwards is the socket switched to non-blocking, so every
		/// later Send and Receive returns at once. Returns false when the connect throws a
		/// SocketException.
		/// </summary>
		public bool OpenServer(string server, int port)
		{
			IPAddress address = IPAddress.Parse(server);
			IPEndPoint ep = new IPEndPoint(address, port);

			bool ret = true;
			m_server = server;
			m_port = port;
			m_opened = false;
			m_accepted = false;
			m_sock = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			try
			{
				ret = true;
				m_sock.Connect(ep);
			}
			catch (SocketException e)
			{
				Console.WriteLine("Error :Can't connect {0} {1}", server, port);
				Console.WriteLine(e.ToString());
				ret = false;
				m_sock.Close();
			}

			// m_opened is set only when the connect did not throw and left the socket connected,
			// which is what Close checks before closing.
			if(ret && m_sock.Connected)
			{
				m_opened = true;
			}

			if(ret)
				m_sock.Blocking = false;
			return ret;
		}

		/// <summary>
		/// Adopts a socket connected elsewhere; the caller keeps ownership, because Close never
		/// closes a socket marked as accepted.
		/// </summary>
		public void SetAccept(Socket sock)
		{
			m_sock = sock;
			m_accepted = true;
			m_opened = true;
			m_sock.Blocking = false;
		}

		/// <summary>
		/// Closes the socket only when this object connected it itself, even if it has dropped.
		/// The m_opened test also keeps Close from touching a null socket when it is called before
		/// OpenServer, as the finalizer may do. The flags are cleared in every case, so a second
		/// call does nothing.
		/// </summary>
		public void Close()
		{
			if (!m_accepted && m_opened)
				m_sock.Close();
			m_accepted = false;
			m_opened = false;
		}

		/// <summary>
		/// Sends one packet in pieces on the non-blocking socket. Returns 1 once every byte is out,
		/// 0 while bytes remain (call again with first=false), and -1 on a socket error or an empty
		/// packet. Example: for a 40-byte packet of which Send takes 25, the offset becomes 25 with
		/// 15 bytes left, so the call returns 0 and the next call starts at offset 25.
		/// </summary>
		public int SendPacket(ref Packet00 pk, bool first)
		{
			// first=true starts a new transfer, resetting the offset and taking the length from
			// the packet; later calls must pass false to continue from where the last one stopped.
			if(first)
			{
				m_sendIdx = 0;
				m_sendRestLen = pk.GetDataLength();
				if(m_sendRestLen <= 0)
					return -1;
			}

			// A retry result comes back as 0 bytes, so the transfer simply stays unfinished for
			// this round.
			int n = Net_SendBuf(m_sock, pk.CommBuf, m_sendIdx, m_sendRestLen);
			if(n < 0)
				return -1;	// error

			m_sendIdx += n;
			m_sendRestLen -= n;
			if(m_sendRestLen > 0)
				return 0;	// not finished yet
			return 1;	// succeeded.
		}

		/// <summary>
		/// Reads one reply in two phases. Phase 0 reads the leading bytes, whose length the packet
		/// reports; once they are all in, AnalLeadingBytes gives the body length, the buffer grows
		/// to hold the body plus a trailing null, and 0 is returned. Phase 1 reads the body; when
		/// it is complete, AnalCommBuf parses the buffer and 1 is returned. Any failure gives -1.
		/// Example: with 8 leading bytes and a body of 120, the buffer becomes 8 + 120 + 1 = 129
		/// bytes and 120 more are awaited from offset 8.
		/// </summary>
		public int ReceivePacket(ref Packet00 pk, bool first)
		{
			if(first)
			{
				// The packet object that carried the request is reused for the reply, so its
				// buffer is reset before it is sized for the leading bytes.
				pk.ClearBuf();
				m_recvIdx = 0;
				m_recvStatus = 0;
				m_recvRestLen = pk.LeadingBytesLength();
				pk.ClearBuf();
				if(!pk.SetBufferSize(m_recvRestLen))
					return -1;	// error
			}
			int n = Net_RecvBuf(m_sock, ref pk.CommBuf, m_recvIdx, m_recvRestLen);
			if(n < 0)
				return -1;	// Error

			m_recvRestLen -= n;
			m_recvIdx += n;
			// The data length tracks the bytes stored so far, so AnalLeadingBytes and AnalCommBuf
			// see exactly what has arrived.
			pk.SetDataLength(m_recvIdx);
			if(m_recvRestLen > 0)
				return 0;	// not finished yet!

			if(m_recvStatus == 0)
			{
				int len = pk.AnalLeadingBytes();
				if(len <= 0)	// packet length
					return -1;	// error

				// m_recvIdx still equals the leading-byte count here, so the body is read in
				// directly after those bytes.
				if(!pk.SetBufferSize(m_recvIdx + len + 1))	// packet length + null
					return -1;	// error

				m_recvRestLen = len;
				m_recvStatus++;
				return 0;	// packet length received. He's gonna receive rest of the packet
			}
			else if(m_recvStatus == 1)	// receviing remain buffer
			{
				if(!pk.AnalCommBuf())
					return -1;

				return 1;	// succeeded
			}
			// Only phases 0 and 1 exist; any other phase value is reported as an error.
			return -1;
		}


		/// <summary>
		/// Wraps Socket.Receive. Returns the byte count, 0 for the retry error code, the negated
		/// error code for other socket errors, and -1 for a disposed socket or any other exception,
		/// so callers only need to test for a negative value.
		/// </summary>
		private int Net_RecvBuf(Socket sock, ref byte[] buf, int idx, int n)
		{
			try
			{
				return sock.Receive(buf, idx, n, SocketFlags.None);
			}
			catch(SocketException e)
			{
				int ecode = e.ErrorCode;
				// On the non-blocking socket this code means no data is ready yet; returning 0
				// lets the polling loop try again.
				if(ecode == 10035)	// need to retry
					return 0;
				// Socket error codes are positive, so negating them keeps every failure below
				// zero.
				return -ecode;
			}
			catch(ObjectDisposedException)	// socket was not created
			{
				return -1;
			}
			catch(Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Same contract as Net_RecvBuf, applied to Socket.Send: bytes sent, 0 to retry, negative
		/// on failure.
		/// </summary>
		private int Net_SendBuf(Socket sock, byte[] buf, int idx, int n)
		{
			try
			{
				return sock.Send(buf, idx, n, SocketFlags.None);
			}
			catch(SocketException e)
			{
				int ecode = e.ErrorCode;
				if(ecode == 10035)	// need to retry
					return 0;
				return -ecode;
			}
			catch(Exception)
			{
				return -1;
			}
		}

		/// <summary>
		/// Asks whether a version newer than the given one exists and where to get it. Returns 1
		/// with url filled when an update is offered, 0 when the server reports none, the negated
		/// server error code when the reply carries one, and -1 when building, sending, receiving
		/// or parsing fails. url is set to empty first so it is assigned even on an early return.
		/// </summary>
		public int GetDownloadURL(string product, string key, string version, string lastDate, out string url, int timeout)
		{
			url = "";

			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", product, key, version, lastDate);

			if(!pk.MakeDataRequestURL(product, key, version, lastDate))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;
			
			// The timeout is in seconds and each retry sleeps 100 ms, so timeout*10 bounds the
			// number of calls. Example: timeout 10 allows the first call plus up to 99 retries
			// with 99 pauses, about 10 seconds of waiting; the counter is checked before sleeping,
			// so no pause follows the last call.
			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			// The loop exits only on 1, on a negative result, or on a timeout forced to -1, so any
			// value that is not positive is a failure.
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			// Receiving gets its own poll budget, counted from zero, so one exchange may wait up
			// to about twice the timeout.
			cnt = 0;
			// The Packet00 that carried the request now receives the reply; first=true resets it.
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			bool updateB;
			int errCode;
			// When the reply cannot be read as an update-URL answer, the method returns -1, the
			// same as for a transport failure.
			if(!pk.GetDataUpdateURL(out updateB, out url, out errCode))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			int retCode;
			// A positive server error code takes precedence over the update flag and is returned
			// negated; for example, code 3 becomes -3.
			if(errCode > 0)
			{
				Console.WriteLine("Completed : Received Error Code : {0}", errCode);
				retCode = -errCode;
			}
			else if(!updateB)
			{
				Console.WriteLine("Completed : There is not Update");
				retCode = 0;
			}
			else
			{
				Console.WriteLine("Completed :  Update Path : {0}", url);
				retCode = 1;
			}

			return retCode;
		}

		/// <summary>
		/// Requests the download URL and encoding key for a product and serial. Returns 1 when both
		/// are ready, 0 with delayTime set when the server asks the client to come back later, the
		/// negated server error code on a server error, and -1 on any local or transport failure.
		/// noWaitB goes into the request packet unchanged.
		/// </summary>
		public int GetDownloadKeyAndURL(string uniqueID, string product, string serial, bool noWaitB, out string url, out string encodingKey, out int delayTime, int timeout)
		{
			url = "";
			encodingKey = "";
			delayTime = 0;

			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, product, serial);

			if(!pk.MakeDataRequestKeyAndURL(uniqueID, product, serial, noWaitB))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			int nDelay;
			if(!pk.GetDataUpdateKeyAndURL(out url, out encodingKey, out errCode, out nDelay))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			int retCode;
			if(errCode > 0)
			{
				Console.WriteLine("Completed : Received Error Code : {0}", errCode);
				retCode = -errCode;
			}
			else
			{
				Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}", url, encodingKey);
				// A positive delay takes precedence: the call returns 0 so the caller retries
				// after delayTime, though whatever url and encodingKey the reply carried are still
				// handed back.
				if(nDelay > 0)
				{
					delayTime = nDelay;
					retCode = 0;
				}
				else
					retCode = 1;
			}

			return retCode;
		}

		/// <summary>
		/// Same exchange as GetDownloadKeyAndURL, but the reply carries the two version strings;
		/// return values follow the same scheme of 1, 0 with a delay, a negated error code, or -1.
		/// </summary>
		public int GetProductVersion(string uniqueID, string product, string serial, bool noWaitB, out string ver_major, out string ver_minor, out int delayTime, int timeout)
		{
			ver_major = "";
			ver_minor = "";
			delayTime = 0;

			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, product, serial);

			if(!pk.MakeDataRequestProductVersion(uniqueID, product, serial, noWaitB))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			int nDelay;
			if(!pk.GetDataProductVersion(out ver_major, out ver_minor, out errCode, out nDelay))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			int retCode;
			if(errCode > 0)
			{
				Console.WriteLine("Completed : Received Error Code : {0}", errCode);
				retCode = -errCode;
			}
			else
			{
				Console.WriteLine("Completed :  Project : {0}  Delta {1}", ver_major, ver_minor);
				if(nDelay > 0)
				{
					delayTime = nDelay;
					retCode = 0;
				}
				else
					retCode = 1;
			}

			return retCode;
		}


		/// <summary>
		/// Combines the URL, encoding key and version request in one exchange; results and return
		/// codes follow GetDownloadKeyAndURL.
		/// </summary>
		public int GetDownloadURL_Key_Version(string uniqueID, string product, string serial, bool noWaitB, out string url, out string encodingKey, out string ver_major, out string ver_minor, out int delayTime, int timeout)
		{
			url = "";
			encodingKey = "";
			ver_major = "";
			ver_minor = "";
			delayTime = 0;

			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, product, serial);

			if(!pk.MakeDataRequestURL_Key_Version(uniqueID, product, serial, noWaitB))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			int nDelay;
			if(!pk.GetDataURL_Key_Version(out url, out encodingKey, out ver_major, out ver_minor, out errCode, out nDelay))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			int retCode;
			if(errCode > 0)
			{
				Console.WriteLine("Completed : Received Error Code : {0}", errCode);
				retCode = -errCode;
			}
			else
			{
				Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}  Project {2} Delta {3}", url, encodingKey, ver_major, ver_minor);
				if(nDelay > 0)
				{
					delayTime = nDelay;
					retCode = 0;
				}
				else
					retCode = 1;
			}

			return retCode;
		}

		/// <summary>
		/// Like GetDownloadURL_Key_Version, but it also sends auth_request and last_checked and
		/// returns the server's auth_resp value; the return codes are the same.
		/// </summary>
		public int GetDownloadURL_Key_Version_Auth(string uniqueID, string product, string serial, int auth_request, int last_checked, bool noWaitB, out string url, out string encodingKey, out string ver_major, out string ver_minor, out int auth_resp, out int delayTime, int timeout)
		{
			url = "";
			encodingKey = "";
			ver_major = "";
			ver_minor = "";
			delayTime = 0;
			auth_resp = 0;

			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2} {3}]", uniqueID, product, serial, auth_request);

			if(!pk.MakeDataRequestURL_Key_Version_Auth(uniqueID, product, serial, auth_request, last_checked, noWaitB))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			int nDelay;
			if(!pk.GetDataURL_Key_Version_Auth(out url, out encodingKey, out ver_major, out ver_minor, out auth_resp, out errCode, out nDelay))
			{
				// The packet's command and kind fields are printed as characters to show what
				// actually arrived.
				Console.WriteLine("Error : Invalid or Unknown Packet Received {0} {1}", (char)pk.m_command, (char)pk.m_kind);
				return -1;
			}

			int retCode;
			if(errCode > 0)
			{
				Console.WriteLine("Completed : Received Error Code : {0}", errCode);
				retCode = -errCode;
			}
			else
			{
				Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}  Project {2} Delta {3} Auth {4}", url, encodingKey, ver_major, ver_minor, auth_resp);
				if(nDelay > 0)
				{
					delayTime = nDelay;
					retCode = 0;
				}
				else
					retCode = 1;
			}

			return retCode;
		}

		/// <summary>
		/// Sends the last error text with the request and gets back the URL, the encoding key and a
		/// forceUpdate flag; return codes follow GetDownloadKeyAndURL.
		/// </summary>
		public int GetDownloadURLKeyFF(string uniqueID, string product, string serial, string lastError, bool noWaitB, out string url, out string encodeKey, out bool forceUpdate, out int delayTime, int timeout)
		{
			url = "";
			encodeKey = "";
			forceUpdate = false;
			delayTime = 0;

			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", uniqueID, product, serial, lastError);

			if(!pk.MakeDataRequestURLKeyFF(uniqueID, product, serial, lastError, noWaitB))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			int nDelay;
			if(!pk.GetDataUpdateURLKeyFF(out url, out encodeKey, out forceUpdate, out errCode, out nDelay))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			int retCode;
			if(errCode > 0)
			{
				Console.WriteLine("Completed : Received Error Code : {0}", errCode);
				retCode = -errCode;
			}
			else
			{
				Console.WriteLine("Completed :  Update Path : {0}  encodeKey {1}  forceUpdate {2}", url, encodeKey, forceUpdate);
				if(nDelay > 0)
				{
					delayTime = nDelay;
					retCode = 0;
				}
				else
					retCode = 1;
			}

			return retCode;
		}




		/// <summary>
		/// Silent form of the auth exchange: nothing is written to the console, and the server
		/// error code is also handed back through errCode. Returns 1 when the response is final, 0
		/// with delayTime when the server asks for a later retry, the negated error code on a
		/// server error, and -1 on a local or transport failure. After a build, send or receive
		/// failure, errCode stays 0.
		/// </summary>
		public int GetAuth(string uniqueID, string product, string serial, int auth_request, int last_checked, bool noWaitB, out int auth_response, out int delayTime, out int errCode, int timeout)
		{
			auth_response = 0;
			delayTime = 0;
			errCode = 0;

			Packet00 pk = new Packet00();

			if(!pk.MakeDataRequestAuth(uniqueID, product, serial, auth_request, last_checked, noWaitB))
			{
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				return -1;
			}

			int nDelay;
			if(!pk.GetDataResponseAuth(out auth_response, out errCode, out nDelay))
			{
				return -1;
			}

			int retCode;
			if(errCode > 0)
			{
				// A server error takes precedence over any delay, and delayTime then stays 0.
				retCode = -1 * errCode;
			}
			else if (nDelay > 0)
			{
				delayTime = nDelay;
				retCode = 0;
			}
			else
				retCode = 1;

			return retCode;
		}

		/// <summary>
		/// Reports the current patch and whether one is needed, then waits for the server's echo.
		/// Returns 1 only when the echo carries error code 0. Every other outcome, including a
		/// server error code, gives -1, so the report methods never return 0.
		/// </summary>
		public int ReportPatchStatus(string uniqueID, string curPatch, bool needPatch, int timeout)
		{
			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, curPatch, needPatch);

			if(!pk.MakeDataReportPatchStatus(uniqueID, curPatch, needPatch))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			if(!pk.GetDataEcho(out errCode))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			// Unlike in the request methods, the server's code is not passed back; only the
			// console shows it.
			if(errCode != 0)
			{
				Console.WriteLine("Error : code : {0}", errCode);
				return -1;
			}

			return 1;
		}

		/// <summary>
		/// Reports whether downloading from curPatch to newPatch succeeded; it uses the same echo
		/// exchange and 1 or -1 result as ReportPatchStatus.
		/// </summary>
		public int ReportDownloadStatus(string uniqueID, string curPatch, string newPatch, bool downStatus, int timeout)
		{
			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", uniqueID, curPatch, newPatch, downStatus);

			if(!pk.MakeDataReportDownloadStatus(uniqueID, curPatch, newPatch, downStatus))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			if(!pk.GetDataEcho(out errCode))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			if(errCode != 0)
			{
				Console.WriteLine("Error : code : {0}", errCode);
				return -1;
			}

			return 1;
		}

		/// <summary>
		/// Reports the outcome of updating from curPatch to newPatch; it uses the same echo
		/// exchange and 1 or -1 result as ReportPatchStatus.
		/// </summary>
		public int ReportUpdateStatus(string uniqueID, string curPatch, string newPatch, bool updateStatus, int timeout)
		{
			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}] [{3}]", uniqueID, curPatch, newPatch, updateStatus);

			if(!pk.MakeDataReportUpdateStatus(uniqueID, curPatch, newPatch, updateStatus))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			if(!pk.GetDataEcho(out errCode))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			if(errCode != 0)
			{
				Console.WriteLine("Error : code : {0}", errCode);
				return -1;
			}

			return 1;
		}

		/// <summary>
		/// Reports a login for the unique ID and serial together with the account ID; it uses the
		/// same echo exchange and 1 or -1 result as ReportPatchStatus.
		/// </summary>
		public int ReportNetfficeLoginStatus(string uniqueID, string serial, string netfficeID, int timeout)
		{
			Packet00 pk = new Packet00();
			Console.WriteLine("Request : [{0}] [{1}] [{2}]", uniqueID, serial, netfficeID);

			if(!pk.MakeDataReportNetfficeLoginStatus(uniqueID, serial, netfficeID))
			{
				Console.WriteLine("Error : Can;t make a packet");
				return -1;
			}

			int ret;
			int cnt;

			cnt = 0;
			ret = SendPacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				Console.WriteLine("Retry Send packet");
				cnt++;
				if(cnt == (timeout * 10)) // timeout
				{
					ret = -1;	// Error (timeout)
					break;
				}
				
				System.Threading.Thread.Sleep(100);
				ret = SendPacket(ref pk, false);
			} 
			if(ret <= 0)	// can't send packet, error.
			{
				Console.WriteLine("Error : can't send a packet");
				return -1;
			}

			cnt = 0;
			ret = ReceivePacket(ref pk, true);
			while(ret == 0)	// retry (not finished)
			{
				cnt++;
				if(cnt == (timeout * 10))	// timeout
				{
					ret = -1;	// error
					break;
				}
				System.Threading.Thread.Sleep(100);
				ret = ReceivePacket(ref pk, false);
			}

			if(ret < 0)	// can't receive packet
			{
				Console.WriteLine("Error : can't receive a reply packet");
				return -1;
			}

			int errCode;
			if(!pk.GetDataEcho(out errCode))
			{
				Console.WriteLine("Error : Invalid or Unknown Packet Received");
				return -1;
			}

			if(errCode != 0)
			{
				Console.WriteLine("Error : code : {0}", errCode);
				return -1;
			}

			return 1;
		}


	}
}
