/*
 * The COM class behind IHPacketAuthClient. The two keys are full registry key names, hive
 * included (e.g. HKEY_LOCAL_MACHINE\Software\Talretec\Shared\TalretecUpdate). The update key
 * holds the server address as the update engine keeps it, in _protocol\tcp value Path (a dotted
 * IP), and there an optional DWORD Port (the update server's port 49478 when absent).
 * RequestAuth sends the Auth packet and writes the answer under the auth key: value Auth "True"
 * only when the server says AuthResponse_Ok, else "False".
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;

using Drameza.Server.PacketLib;
using Drameza.Update;

namespace PacketLib
{
	[ComVisible(true)]
	[Guid("0C7E5D0A-6B1F-4E55-9A43-2F7B8C1D4E61")]
	[ProgId("PacketLib.HPacketAuthClient")]
	[ClassInterface(ClassInterfaceType.None)]
	public class HPacketAuthClient : IHPacketAuthClient
	{
		public const int Port = 49478;
		string m_updateRegKey;
		string m_authRegKey;

		public void SetUpdateRegKey(string key)
		{
			m_updateRegKey = key;
		}

		public void SetAuthRegKey(string key)
		{
			m_authRegKey = key;
		}

		/// <summary>
		/// res_auth is an AuthResponse value (AuthResponse_OnlineFail when the server can't be
		/// reached); res_errCode is the server's ErrCode, or -1 on a local or transport failure.
		/// </summary>
		public void RequestAuth(string product, string serial, out int res_auth, out int res_errCode)
		{
			res_auth = (int)AuthResponse.AuthResponse_OnlineFail;
			res_errCode = -1;
			string server = Registry.GetValue(m_updateRegKey + @"\_protocol\tcp", "Path", null) as string;
			object port = Registry.GetValue(m_updateRegKey + @"\_protocol\tcp", "Port", null);
			PacketComm comm = new PacketComm();
			try
			{
				if (!string.IsNullOrEmpty(server) && comm.OpenServer(server, port is int ? (int)port : Port))
				{
					int auth, delay, errCode;
					if (comm.GetAuth(Environment.MachineName, product, serial, 1, 0, false, out auth, out delay, out errCode, 10) != -1 || errCode != 0)
					{
						res_auth = auth;
						res_errCode = errCode;
					}
				}
			}
			catch (FormatException)
			{
				// the Path value is not a dotted IP address
			}
			finally
			{
				comm.Close();
			}
			if (m_authRegKey != null)
				Registry.SetValue(m_authRegKey, "Auth", res_auth == (int)AuthResponse.AuthResponse_Ok && res_errCode == 0 ? "True" : "False", RegistryValueKind.String);
		}
	}
}
