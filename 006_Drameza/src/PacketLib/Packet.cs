/*
 * The packet of the update server protocol, shared by the client (PacketComm, 005's TCPService)
 * and the server side. Wire layout, the same for requests and replies:
 *   4 bytes  body length N (big-endian, N > 0)
 *   N bytes  body: command byte, kind byte ('Q' request, 'R' reply), then the fields in order.
 * Field types: int = 4 bytes big-endian; bool = 1 byte (0/1); string = int byte count + UTF-8.
 * The command letter names the exchange; Layouts lists the fields of each command and kind.
 * A reply to a command the server does not know is command 'E', kind 'R', one int errCode.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Drameza.Server.PacketLib
{
	/// <summary>
	/// Server error codes; 0 means no error, the client negates the positive ones.
	/// </summary>
	public enum ErrCode
	{
		ErrCode_None = 0,
		ErrCode_BadSerialOrKey = 101,
		ErrCode_AllFull = 102,
		ErrCode_UnknownCommand = 103,
	}

	/// <summary>
	/// Licence answers; 0 is the default when no serial was checked.
	/// </summary>
	public enum AuthResponse
	{
		AuthResponse_NoSerial = 0,
		AuthResponse_Ok,
		AuthResponse_Fail,
		AuthResponse_TryFail,
		AuthResponse_NeedKeyUpdate,
		AuthResponse_OnlineFail,
	}

	public class Packet00
	{
		public const byte KindRequest = (byte)'Q';
		public const byte KindReply = (byte)'R';
		public const int MaxPacketSize = 1 << 20;

		/// <summary>
		/// Field types per command: request layout, reply layout (s string, i int, b bool).
		/// </summary>
		public static readonly Dictionary<char, string[]> Layouts = new Dictionary<char, string[]>
		{
			{ 'U', new[] { "ssss", "bsi" } },		// RequestURL: product, key, version, lastDate / has, url, err
			{ 'K', new[] { "sssb", "ssii" } },		// KeyAndURL: uid, product, serial, noWait / url, key, err, delay
			{ 'V', new[] { "sssb", "ssii" } },		// ProductVersion / project, delta, err, delay
			{ 'W', new[] { "sssb", "ssssii" } },	// URL_Key_Version / url, key, project, delta, err, delay
			{ 'X', new[] { "sssiib", "ssssiii" } },	// URL_Key_Version_Auth: + authReq, lastChecked / + authResp
			{ 'F', new[] { "ssssb", "ssbii" } },	// URLKeyFF: + lastError / url, key, forceUpdate, err, delay
			{ 'A', new[] { "sssiib", "iii" } },		// Auth / authResp, err, delay
			{ 'P', new[] { "ssb", "i" } },			// ReportPatchStatus: uid, curPatch, need / echo err
			{ 'D', new[] { "sssb", "i" } },			// ReportDownloadStatus: uid, cur, new, status / echo err
			{ 'S', new[] { "sssb", "i" } },			// ReportUpdateStatus: uid, cur, new, status / echo err
			{ 'L', new[] { "sss", "i" } },			// ReportNetfficeLoginStatus: uid, serial, netfficeID / echo err
			{ 'E', new[] { "", "i" } },				// error reply to an unknown command
		};

		public byte[] CommBuf;
		public byte m_command;
		public byte m_kind;
		/// <summary>
		/// Fields of the last packet made or parsed; null when the command is unknown.
		/// </summary>
		public object[] m_fields;
		int m_dataLength;

		public Packet00()
		{
			ClearBuf();
		}

		public int GetDataLength() { return m_dataLength; }
		public void SetDataLength(int len) { m_dataLength = len; }
		public int LeadingBytesLength() { return 4; }

		public void ClearBuf()
		{
			CommBuf = new byte[0];
			m_dataLength = 0;
		}

		/// <summary>
		/// Grows or shrinks the buffer, keeping its content; false past MaxPacketSize.
		/// </summary>
		public bool SetBufferSize(int size)
		{
			if (size < 0 || size > MaxPacketSize)
				return false;
			Array.Resize(ref CommBuf, size);
			return true;
		}

		/// <summary>
		/// Body length read from the leading bytes, or -1 when they are not all in.
		/// </summary>
		public int AnalLeadingBytes()
		{
			if (m_dataLength < 4)
				return -1;
			return (CommBuf[0] << 24) | (CommBuf[1] << 16) | (CommBuf[2] << 8) | CommBuf[3];
		}

		/// <summary>
		/// Parses the received body into m_command, m_kind and m_fields. False when the body is
		/// shorter than its leading length says, has no command and kind, or does not hold exactly
		/// the fields of a known command. An unknown command parses with m_fields null.
		/// </summary>
		public bool AnalCommBuf()
		{
			m_fields = null;
			int len = AnalLeadingBytes();
			if (len < 2 || m_dataLength < 4 + len)
				return false;
			m_command = CommBuf[4];
			m_kind = CommBuf[5];
			string[] layout;
			if (!Layouts.TryGetValue((char)m_command, out layout) || (m_kind != KindRequest && m_kind != KindReply))
				return true;
			string types = layout[m_kind == KindRequest ? 0 : 1];
			object[] fields = new object[types.Length];
			int pos = 6, end = 4 + len;
			for (int i = 0; i < types.Length; i++)
			{
				int size = types[i] == 'b' ? 1 : 4;
				if (pos + size > end)
					return false;
				if (types[i] == 'b')
					fields[i] = CommBuf[pos] != 0;
				else
				{
					int n = (CommBuf[pos] << 24) | (CommBuf[pos + 1] << 16) | (CommBuf[pos + 2] << 8) | CommBuf[pos + 3];
					if (types[i] == 'i')
						fields[i] = n;
					else
					{
						if (n < 0 || pos + size + n > end)
							return false;
						fields[i] = Encoding.UTF8.GetString(CommBuf, pos + size, n);
						size += n;
					}
				}
				pos += size;
			}
			if (pos != end)
				return false;
			m_fields = fields;
			return true;
		}

		/// <summary>
		/// Fills the buffer with one packet of the given command and kind; the values must match
		/// the command's layout in number and type.
		/// </summary>
		public bool MakeData(char command, byte kind, params object[] values)
		{
			string[] layout;
			if (!Layouts.TryGetValue(command, out layout))
				return false;
			string types = layout[kind == KindRequest ? 0 : 1];
			if (values.Length != types.Length)
				return false;
			MemoryStream body = new MemoryStream();
			body.WriteByte((byte)command);
			body.WriteByte(kind);
			for (int i = 0; i < types.Length; i++)
			{
				if (types[i] == 'b' && values[i] is bool)
					body.WriteByte((byte)((bool)values[i] ? 1 : 0));
				else if (types[i] == 'i' && values[i] is int)
					WriteInt(body, (int)values[i]);
				else if (types[i] == 's' && values[i] is string)
				{
					byte[] text = Encoding.UTF8.GetBytes((string)values[i]);
					WriteInt(body, text.Length);
					body.Write(text, 0, text.Length);
				}
				else
					return false;
			}
			MemoryStream packet = new MemoryStream();
			WriteInt(packet, (int)body.Length);
			body.WriteTo(packet);
			if (packet.Length > MaxPacketSize)
				return false;
			CommBuf = packet.ToArray();
			m_dataLength = CommBuf.Length;
			m_command = (byte)command;
			m_kind = kind;
			m_fields = values;
			return true;
		}

		/// <summary>
		/// The fields of a parsed packet, when it is the given command and kind.
		/// </summary>
		public bool GetData(char command, byte kind, out object[] fields)
		{
			fields = null;
			if (m_fields == null || m_command != (byte)command || m_kind != kind)
				return false;
			fields = m_fields;
			return true;
		}

		static void WriteInt(Stream s, int n)
		{
			s.WriteByte((byte)(n >> 24));
			s.WriteByte((byte)(n >> 16));
			s.WriteByte((byte)(n >> 8));
			s.WriteByte((byte)n);
		}

		// Request builders (client side).
		public bool MakeDataRequestURL(string product, string key, string version, string lastDate)
		{ return MakeData('U', KindRequest, product, key, version, lastDate); }
		public bool MakeDataRequestKeyAndURL(string uniqueID, string product, string serial, bool noWait)
		{ return MakeData('K', KindRequest, uniqueID, product, serial, noWait); }
		public bool MakeDataRequestProductVersion(string uniqueID, string product, string serial, bool noWait)
		{ return MakeData('V', KindRequest, uniqueID, product, serial, noWait); }
		public bool MakeDataRequestURL_Key_Version(string uniqueID, string product, string serial, bool noWait)
		{ return MakeData('W', KindRequest, uniqueID, product, serial, noWait); }
		public bool MakeDataRequestURL_Key_Version_Auth(string uniqueID, string product, string serial, int authRequest, int lastChecked, bool noWait)
		{ return MakeData('X', KindRequest, uniqueID, product, serial, authRequest, lastChecked, noWait); }
		public bool MakeDataRequestURLKeyFF(string uniqueID, string product, string serial, string lastError, bool noWait)
		{ return MakeData('F', KindRequest, uniqueID, product, serial, lastError, noWait); }
		public bool MakeDataRequestAuth(string uniqueID, string product, string serial, int authRequest, int lastChecked, bool noWait)
		{ return MakeData('A', KindRequest, uniqueID, product, serial, authRequest, lastChecked, noWait); }
		public bool MakeDataReportPatchStatus(string uniqueID, string curPatch, bool needPatch)
		{ return MakeData('P', KindRequest, uniqueID, curPatch, needPatch); }
		public bool MakeDataReportDownloadStatus(string uniqueID, string curPatch, string newPatch, bool downStatus)
		{ return MakeData('D', KindRequest, uniqueID, curPatch, newPatch, downStatus); }
		public bool MakeDataReportUpdateStatus(string uniqueID, string curPatch, string newPatch, bool updateStatus)
		{ return MakeData('S', KindRequest, uniqueID, curPatch, newPatch, updateStatus); }
		public bool MakeDataReportNetfficeLoginStatus(string uniqueID, string serial, string netfficeID)
		{ return MakeData('L', KindRequest, uniqueID, serial, netfficeID); }

		// Reply readers (client side).
		public bool GetDataUpdateURL(out bool hasUpdate, out string url, out int errCode)
		{
			object[] f;
			bool ok = GetData('U', KindReply, out f);
			hasUpdate = ok && (bool)f[0];
			url = ok ? (string)f[1] : "";
			errCode = ok ? (int)f[2] : 0;
			return ok;
		}

		public bool GetDataUpdateKeyAndURL(out string url, out string key, out int errCode, out int delay)
		{
			return GetTwoStrings('K', out url, out key, out errCode, out delay);
		}

		public bool GetDataProductVersion(out string project, out string delta, out int errCode, out int delay)
		{
			return GetTwoStrings('V', out project, out delta, out errCode, out delay);
		}

		bool GetTwoStrings(char command, out string a, out string b, out int errCode, out int delay)
		{
			object[] f;
			bool ok = GetData(command, KindReply, out f);
			a = ok ? (string)f[0] : "";
			b = ok ? (string)f[1] : "";
			errCode = ok ? (int)f[2] : 0;
			delay = ok ? (int)f[3] : 0;
			return ok;
		}

		public bool GetDataURL_Key_Version(out string url, out string key, out string project, out string delta, out int errCode, out int delay)
		{
			object[] f;
			bool ok = GetData('W', KindReply, out f);
			url = ok ? (string)f[0] : "";
			key = ok ? (string)f[1] : "";
			project = ok ? (string)f[2] : "";
			delta = ok ? (string)f[3] : "";
			errCode = ok ? (int)f[4] : 0;
			delay = ok ? (int)f[5] : 0;
			return ok;
		}

		public bool GetDataURL_Key_Version_Auth(out string url, out string key, out string project, out string delta, out int authResponse, out int errCode, out int delay)
		{
			object[] f;
			bool ok = GetData('X', KindReply, out f);
			url = ok ? (string)f[0] : "";
			key = ok ? (string)f[1] : "";
			project = ok ? (string)f[2] : "";
			delta = ok ? (string)f[3] : "";
			authResponse = ok ? (int)f[4] : 0;
			errCode = ok ? (int)f[5] : 0;
			delay = ok ? (int)f[6] : 0;
			return ok;
		}

		public bool GetDataUpdateURLKeyFF(out string url, out string key, out bool forceUpdate, out int errCode, out int delay)
		{
			object[] f;
			bool ok = GetData('F', KindReply, out f);
			url = ok ? (string)f[0] : "";
			key = ok ? (string)f[1] : "";
			forceUpdate = ok && (bool)f[2];
			errCode = ok ? (int)f[3] : 0;
			delay = ok ? (int)f[4] : 0;
			return ok;
		}

		public bool GetDataResponseAuth(out int authResponse, out int errCode, out int delay)
		{
			object[] f;
			bool ok = GetData('A', KindReply, out f);
			authResponse = ok ? (int)f[0] : 0;
			errCode = ok ? (int)f[1] : 0;
			delay = ok ? (int)f[2] : 0;
			return ok;
		}

		/// <summary>
		/// Reads the echo that answers any of the four reports.
		/// </summary>
		public bool GetDataEcho(out int errCode)
		{
			errCode = 0;
			if (m_kind != KindReply || m_fields == null || "PDSL".IndexOf((char)m_command) < 0)
				return false;
			errCode = (int)m_fields[0];
			return true;
		}
	}
}
