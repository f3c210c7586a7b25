/*
 * What the engine tells the update server about this machine.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;

namespace Talretec.Update.Util
{
	public static class SystemInfo
	{
		/// <summary>A stable id of this machine, derived from its name.</summary>
		public static string GetUniqueID()
		{
			byte[] hash = MD5.Create().ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName));
			return BitConverter.ToString(hash, 0, 8).Replace("-", "");
		}

		/// <summary>The first IPv4 address of this machine.</summary>
		public static string GetIP()
		{
			try
			{
				foreach (IPAddress address in Dns.GetHostAddresses(Dns.GetHostName()))
					if (address.AddressFamily == AddressFamily.InterNetwork)
						return address.ToString();
			}
			catch (SocketException)
			{
			}
			return IPAddress.Loopback.ToString();
		}
	}
}
