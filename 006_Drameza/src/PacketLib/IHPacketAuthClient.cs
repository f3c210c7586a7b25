/*
 * Declares a COM-visible interface, fixed by its GUID, whose callers set two key strings and
 * request authorization for a product and serial, with results returned through out parameters.
 */
using System;
using System.Runtime.InteropServices;

using Drameza.Server;
using Drameza.Server.PacketLib;

namespace PacketLib
{
	[ComVisible(true)]
	[Guid("47EEB4BC-C5CB-4c80-BF99-2140E74D2015")]
	public interface IHPacketAuthClient
	{
		void SetUpdateRegKey(string key);
		void SetAuthRegKey(string key);
		void RequestAuth(
			string product,
			string serial,
			out int res_auth,
			out int res_errCode
			);

	}
}
