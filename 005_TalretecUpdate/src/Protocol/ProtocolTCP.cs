/*
 * Speaks the update protocol over TCP to an update server, whose host name is read from the
 * registry, and fetches files over HTTP from a CDN base path. A caller first runs Initialize, then
 * gets the CDN path and key through GetCDN (one TCP request) and stores them with SetCDN and
 * SetKey. DownloadFile and IsExist build URLs from that stored path plus an optional subdirectory.
 * Each report or query method opens its own TCP connection on a fixed port and closes it on every
 * exit. A server error code saved to the registry by one query is read back and sent along with
 * the next CDN request.
 */
using System;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;

using Microsoft.Win32;

using Talretec.Update.Control;
using Talretec.Update.Protocol.Download;
using Talretec.Update.Util;

namespace Talretec.Update.Protocol
{
	/// <summary>
	/// Holds per-instance CDN path, key and subdirectory, so one instance should stay with one
	/// update session; the force-update flag is instead written to shared static state on
	/// UpdateMain.
	/// </summary>
	class ProtocolTCP : ProtocolBase
	{
		/// <summary>
		/// Subkey under the update registry root whose value, named by _RegistryProtocol.Key.Path,
		/// holds the server host name.
		/// </summary>
		private readonly string REGISTRY_SUBKEY			= @"_protocol\tcp";
		private readonly string DEFAULT_SERVER_PARAM_PRODUCT = "Torrolix";
		private readonly string REG_KEY_LASTUPDATE = "LastUpdate";
		private readonly string REG_KEY_PRODUCTVERSION = "ProductVersion";
		private readonly string REG_KEY_PIDKEY = "Pidkey";

		/// <summary>
		/// Every TCP request in this class connects to this port on the registry host.
		/// </summary>
		private readonly int PORT = 49478;

		private int m_delayTime;

		/// <summary>
		/// Fails fast with Error_Dissconnect_Network when no interface is up, or when the registry
		/// host cannot be resolved. productName is not used here.
		/// </summary>
		public override UpdateServerResult Initialize(string productName)
		{
			if (!NetworkInterface.GetIsNetworkAvailable())
			{
				return UpdateServerResult.Error_Dissconnect_Network;
			}

			string cur_path;

			try
			{
				cur_path = GetRegServerPath();
				// Any exception here counts as a network failure, including an empty host from
				// GetRegServerPath.
				Dns.GetHostEntry(cur_path);
			}
			catch
			{
				return UpdateServerResult.Error_Dissconnect_Network;
			}

			m_subDirectory = String.Empty;

			UpdateServerResult result = UpdateServerResult.OK;

			m_subDirectory = String.Empty;

			return result;
		}

		/// <summary>
		/// Empty until SetCDN is called; GetCDN only fills the caller's ref argument, so downloads
		/// fail with Error_Invalid_Download_Path until the caller passes the result to SetCDN.
		/// </summary>
		private string m_cdnPath = String.Empty;
		private string m_encodingKey = String.Empty;
		/// <summary>
		/// Optional segment placed between the CDN base and the file name; reset to empty by
		/// Initialize.
		/// </summary>
		private string m_subDirectory = String.Empty;
		/// <summary>
		/// Filled only as a side effect of GetServerParameter for one hard-coded product name, and
		/// then sent as the key for the default product.
		/// </summary>
		private string DEFAULT_SERVER_PARAM_PIDKEY = String.Empty;


		/// <summary>
		/// Checks run in order: missing CDN path is reported before empty arguments, so both empty
		/// gives Error_Invalid_Download_Path.
		/// </summary>
		public override UpdateServerResult DownloadFile(string filepath, string localPath)
		{
			if (m_cdnPath.Length == 0)
			{
				// DEBUG
				UpdateLog.WriteLog(true, "DEBUG: in ProtocolTCP.DownloadFile(). m_cdnPath.Length == 0");
				return UpdateServerResult.Error_Invalid_Download_Path;
			}
			if (filepath.Length == 0 || localPath.Length == 0)
			{
				// DEBUG
				UpdateLog.WriteLog(true, "DEBUG: in ProtocolTCP.DownloadFile(). filepath.Length == 0 || localPath.Length == 0");
				return UpdateServerResult.Error_Invalid_Local_Path;
			}

			string url = GetFileUrl(filepath);

			return HttpService.DownloadEx(url, localPath);
		}

		/// <summary>
		/// Same checks as DownloadFile but builds the URL under the BuildFile folder through
		/// DeltaError_GetFileUrl.
		/// </summary>
		public override UpdateServerResult DeltaError_DownloadFile(string filepath, string localPath)
		{
			if (m_cdnPath.Length == 0)
			{
				// DEBUG
				UpdateLog.WriteLog(true, "DEBUG: in ProtocolTCP.DownloadFile(). m_cdnPath.Length == 0");
				return UpdateServerResult.Error_Invalid_Download_Path;
			}
			if (filepath.Length == 0 || localPath.Length == 0)
			{
				// DEBUG
				UpdateLog.WriteLog(true, "DEBUG: in ProtocolTCP.DownloadFile(). filepath.Length == 0 || localPath.Length == 0");
				return UpdateServerResult.Error_Invalid_Local_Path;
			}

			string url = DeltaError_GetFileUrl(filepath);

			return HttpService.DownloadEx(url, localPath);
		}

		/// <summary>
		/// Opens a fresh connection, sends one report and closes. If the request throws, result was
		/// never assigned and Not_Set is returned.
		/// </summary>
		public override UpdateServerResult ReportNetfficeAuthStatus(string uniqueID, string serial, string netfficeID, int timeout)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;
			string cur_path = GetRegServerPath();

			if (!TCPService.OpenServer(cur_path, PORT))
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			try
			{
				result = TCPService.ReportNetfficeAuthStatus(uniqueID, serial, netfficeID, 10);
			}
			catch
			{
				TCPService.Close();
				return result;
			}

			TCPService.Close();
			return result;
		}

		public override UpdateServerResult ReportPatchStatus(string uniqueID, string curPath, bool status, int time)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;
			string cur_path = GetRegServerPath();

			if (!TCPService.OpenServer(cur_path, PORT))
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			try
			{
				result = TCPService.ReportPatchStatus(uniqueID, curPath, status, 10);
			}
			catch
			{
			     TCPService.Close();
			     return result;
			}

			TCPService.Close();
			return result;
		}

		public override UpdateServerResult ReportDownloadStatus(string uniqueID, string curPath, string newPath, bool status, int time)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;
			string cur_path = GetRegServerPath();


			if (!TCPService.OpenServer(cur_path, PORT))
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}
			
			try
			{
			     result = TCPService.ReportDownloadStatus(uniqueID, curPath, newPath, status, 10);
			}
			catch
			{
			     TCPService.Close();
			     return result;
			}

			TCPService.Close();
			return result;
		}

		public override UpdateServerResult ReportUpdateStatus(string uniqueID, string curPath, string newPath, bool status, int time)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;
			string cur_path = GetRegServerPath();


			if (!TCPService.OpenServer(cur_path, PORT))
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}
			
			try
			{
			     result = TCPService.ReportUpdateStatus(uniqueID, curPath, newPath, status, 10);
			}
			catch
			{
			     TCPService.Close();
			     return result;
			}

			TCPService.Close();
			return result;
		}

		public override bool IsExist(string filepath)
		{
			long length = 0;
			return IsExist(filepath, out length);
		}

		/// <summary>
		/// The same two preconditions as DownloadFile, but returned as false with length 0 instead
		/// of an error code.
		/// </summary>
		public override bool IsExist(string filepath, out long length)
		{
			length = 0;

			if (m_cdnPath.Length == 0)
			{
				return false;
			}
			if (filepath.Length == 0)
			{
				return false;
			}

			string url = GetFileUrl(filepath);

			return HttpService.IsExist(url, out length);
		}

		/// <summary>
		/// Joins base, optional subdirectory and file name with AddSlash between them; for example
		/// base "cdn/root", subdirectory "v2" and file "a.bin" give "cdn/root/v2/a.bin" when
		/// AddSlash adds a missing separator. Empty file name yields "".
		/// </summary>
		private string GetFileUrl(string filename)
		{
			if (filename.Length == 0)
			{
				return "";
			}
			string url = m_cdnPath;

			if (m_subDirectory.Length != 0)
			{
				Util.Path.AddSlash(ref url);
				url += m_subDirectory;
			}

			Util.Path.AddSlash(ref url);
			url += filename;

			return url;
		}

		/// <summary>
		/// Inserts the fixed folder "BuildFile" after the base, so base "cdn/root" with
		/// subdirectory "v2" starts "cdn/root/BuildFile/v2".
		/// </summary>
		private string DeltaError_GetFileUrl(string filename)
		{
			if (filename.Length == 0)
			{
				return "";
			}
			string url = m_cdnPath;
			
			Util.Path.AddSlash(ref url);
			url += "BuildFile";

			if (m_subDirectory.Length != 0)
			{
				Util.Path.AddSlash(ref url);
				url += m_subDirectory;
			}

			// No AddSlash is applied before the file name here, so any separator between
			// subdirectory and file must already be in one of them.
			url += filename;

			return url;
		}

		/// <summary>
		/// Returns the CDN path, encoding key and delay only through the ref arguments; instance
		/// fields are left unchanged.
		/// </summary>
		public override UpdateServerResult GetCDN(string productName, ref string cdnPath, ref string encodingKey, ref int delayTime)
		{
			UpdateServerResult updateServerResult = MakeCDNPath(ref cdnPath, ref encodingKey, productName, ref delayTime);

			return updateServerResult;
		}

		public override void SetCDN(string cdnPath)
		{
			m_cdnPath = cdnPath;
		}

		public override string GetKey()
		{
			return m_encodingKey;
		}

		public override void SetKey(string encodingKey)
		{
			m_encodingKey = encodingKey;
		}

		/// <summary>
		/// Collapses the server reply to three outcomes: OK_Delay and OK pass through, and any
		/// other code becomes Error_Unknown_Update_Server after being logged.
		/// </summary>
		private UpdateServerResult MakeCDNPath(ref string cdnPath, ref string encodingKey, string productName, ref int delayTime)
		{
			UpdateLog.WriteLog("DEBUG: in ProtocolTCP.MakeCDNPath(). Make tcp path", productName);
			string url_server = String.Empty;
			url_server = GetRegServerPath();
			
			UpdateServerResult result = GetUrlDownload(url_server, productName, ref cdnPath, ref encodingKey, ref delayTime);
			
			if (result == UpdateServerResult.OK_Delay)
			{
				return UpdateServerResult.OK_Delay;
			}
			
			if (result != UpdateServerResult.OK)
			{
				// Debug
				UpdateLog.WriteLog("DEBUG: in ProtocolTCP.MakeCDNPath(). Ret val of GetUrlDownload() ==", result);

				return UpdateServerResult.Error_Unknown_Update_Server;
			}
			return UpdateServerResult.OK;
		}

		/// <summary>
		/// An empty host gives Error_Unknown_Update_Server before any registry or network access;
		/// an empty product falls back to the default product name.
		/// </summary>
		private UpdateServerResult GetUrlDownload(string urlServer, string product, ref string cdnPath, ref string encodingKey, ref int delayTime)
		{
			if (urlServer.Length == 0)
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			if (product.Length == 0)
			{
				product = DEFAULT_SERVER_PARAM_PRODUCT;
			}

			string lastUpdate = String.Empty;
			string productVersion = String.Empty;
			string pidKey =  String.Empty;
			string errCode =  String.Empty;

			RegistryKey RegErr;
			// A previous failure code saved by GetServerProductUrl_Key_Version is read here and
			// sent with the request, so the server sees the last error.
			RegErr = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate");
			if (RegErr != null)
			{
				if (RegErr.GetValue("ErrCode") != null)
				{
					Object value = RegErr.GetValue("ErrCode");
					errCode = value.ToString();
				}
				RegErr.Close();
			}

			GetServerParameter(ref product, out lastUpdate, out productVersion, out pidKey);

			if (!TCPService.OpenServer(urlServer, PORT))
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			string uniqueID = Util.SystemInfo.GetUniqueID();
			string clientIP = SystemInfo.GetIP();

			// GetServerParameter has already run, so the key stored for the special product, if
			// that product was queried earlier on this instance, replaces the default product's
			// key.
			if (product == DEFAULT_SERVER_PARAM_PRODUCT)
			{
				pidKey = DEFAULT_SERVER_PARAM_PIDKEY;
			}

			UpdateServerResult result = UpdateServerResult.Not_Set;

			// IsForceUpdate
			bool IsForceUpdate;

			try
			{
				UpdateLog.WriteLog(true, string.Format("DEBUG: ProtocolTCP.GetUrlDownload(). product: {1}, uniqueID: {0}", uniqueID, product));
				UpdateLog.WriteLog(true, string.Format("DEBUG: ProtocolTCP.GetUrlDownload(). product: {1}, clientIP: {0}", clientIP, product));

				// The client identifier is the machine unique ID and the local IP joined by a
				// semicolon.
				result = TCPService.GetDownloadKeyAndURL(uniqueID + ";" + clientIP, product, pidKey, errCode, false, out cdnPath, out encodingKey, out delayTime, 10, out IsForceUpdate);
				// Static field shared by the whole update run, so the last CDN request decides the
				// force-update state.
				UpdateMain.m_IsForceUpdate = IsForceUpdate;

				UpdateLog.WriteLog(true, string.Format("DEBUG: ProtocolTCP.GetUrlDownload(). product: {1}, Ret val of GetDownloadKeyAndURL() == {0}", result.ToString(), product));
				UpdateLog.WriteLog(true, string.Format("DEBUG: IsForceUpdate: {0}", UpdateMain.m_IsForceUpdate));
			}
			catch
			{
				TCPService.Close();
				return result;
			}

			TCPService.Close();
			return result;
		}

		/// <summary>
		/// Only OK and OK_Delay continue; OK_Delay is still returned as OK, so callers learn of a
		/// delay only through delayTime. A thrown request maps to Error_Unknown_Update_Server.
		/// </summary>
		public override UpdateServerResult GetServerProductVersion(string urlServer, string product, ref string project, ref string delta, ref int delayTime)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;

			if (urlServer.Length == 0)
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			if (product.Length == 0)
			{
				product = DEFAULT_SERVER_PARAM_PRODUCT;
			}

			string lastUpdate = String.Empty;
			string productVersion = String.Empty;
			string pidKey = String.Empty;

			GetServerParameter(ref product, out lastUpdate, out productVersion, out pidKey);

			if (!TCPService.OpenServer(urlServer, PORT))
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			String uniqueID = Util.SystemInfo.GetUniqueID();
			string clientIP = SystemInfo.GetIP();

			try
			{
				result = TCPService.GetProductVersion(uniqueID + ";" + clientIP, product, pidKey, false, out project, out delta, out delayTime, 10);

				switch (result)
				{
					case UpdateServerResult.OK:
					case UpdateServerResult.OK_Delay:
						break;

					default:
						TCPService.Close();
						return result;
				}
			}
			catch
			{
				TCPService.Close();
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			TCPService.Close();
			return UpdateServerResult.OK;
		}

		/// <summary>
		/// Like GetServerProductVersion but also returns the key and CDN path. On four specific
		/// server errors it records the error name under ErrCode for the next CDN request.
		/// </summary>
		public override UpdateServerResult GetServerProductUrl_Key_Version(string urlServer, string product, ref string project, ref string delta, ref string encodingKey, ref string cdnPath, ref int delayTime)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;

			if (urlServer.Length == 0)
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			if (product.Length == 0)
			{
				product = DEFAULT_SERVER_PARAM_PRODUCT;
			}

			string lastUpdate = String.Empty;
			string productVersion = String.Empty;
			string pidKey = String.Empty;

			GetServerParameter(ref product, out lastUpdate, out productVersion, out pidKey);

			if (!TCPService.OpenServer(urlServer, PORT))
			{
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			String uniqueID = Util.SystemInfo.GetUniqueID();
			string clientIP = SystemInfo.GetIP();

			try
			{
				result = TCPService.GetProductUrl_Key_Version(uniqueID + ";" + clientIP, product, pidKey, false, out project, out delta, out encodingKey, out cdnPath, out delayTime, 10);

				switch (result)
				{
					case UpdateServerResult.OK:
					case UpdateServerResult.OK_Delay:
						break;

					default:
						RegistryKey RegErr;
						RegErr = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate");
						
						switch (result)
						{
							case UpdateServerResult.Error_Send_Packet:
							if (RegErr != null)
							{
								// RegistryKey.ToString gives the full key name, which
								// Registry.SetValue uses to open the key again and write the
								// value.
								Registry.SetValue(RegErr.ToString(), "ErrCode", "Error_Send_Packet", RegistryValueKind.String);
							}
							break;

							case UpdateServerResult.Error_Bad_Serial:
							if (RegErr != null)
							{
								Registry.SetValue(RegErr.ToString(), "ErrCode", "Error_Bad_Serial", RegistryValueKind.String);
							}
							break;

							case UpdateServerResult.Error_Bad_Serial_OR_Key:
							if (RegErr != null)
							{
								Registry.SetValue(RegErr.ToString(), "ErrCode", "Error_Bad_Serial_OR_Key", RegistryValueKind.String);
							}
							break;

							case UpdateServerResult.Error_User_Full:
							if (RegErr != null)
							{
								Registry.SetValue(RegErr.ToString(), "ErrCode", "Error_User_Full", RegistryValueKind.String);
							}
							break;
						}

						// The handle is closed only on this error path; on success the key is
						// never opened.
						if (RegErr != null)
						{
							RegErr.Close();
						}

						TCPService.Close();
						return result;
				}
			}
			catch
			{
				TCPService.Close();
				return UpdateServerResult.Error_Unknown_Update_Server;
			}

			TCPService.Close();
			return UpdateServerResult.OK;
		}

		/// <summary>
		/// Values stay null when the key or value is missing: LastUpdate comes from the update
		/// root, ProductVersion and Pidkey from the product's own subkey.
		/// </summary>
		private void GetServerParameter(ref string product, out string lastUpdate, out string productVersion, out string pidKey)
		{
			RegistryKey sKey = null;
			lastUpdate = null;
			productVersion = null;
			pidKey = null;

			Util.RegistryConfig.OpenUpdateHKLM(ref sKey);
			if (sKey != null)
			{
				Object value = sKey.GetValue(REG_KEY_LASTUPDATE);
				if (value != null)
				{
					lastUpdate = value.ToString();
				}

				sKey.Close();
			}

			Util.RegistryConfig.OpenUpdateHKLM(ref sKey, product);
			if (sKey != null)
			{
				Object value = sKey.GetValue(REG_KEY_PRODUCTVERSION);
				if (value != null)
				{
					productVersion = value.ToString();
				}

				value = sKey.GetValue(REG_KEY_PIDKEY);
				if (value != null)
				{
					pidKey = value.ToString();
				}

				sKey.Close();
			}

			// Side effect on instance state: queries for this product set the key later used for
			// the default product.
			if (product == "TalretecUtils_NEO")
			{
				this.DEFAULT_SERVER_PARAM_PIDKEY = pidKey;
			}
		}

		/// <summary>
		/// Returns "" when the subkey or value is absent, which makes the query methods return
		/// Error_Unknown_Update_Server and Initialize report a network error.
		/// </summary>
		public override string GetRegServerPath()
		{
			string curPath = "";

			RegistryKey regKey = null;

			Util.RegistryConfig.OpenUpdateHKLM(ref regKey, REGISTRY_SUBKEY);
			if (regKey != null)
			{
				object result = regKey.GetValue(_RegistryProtocol.Key.Path.ToString());
				if (result != null)
				{
					curPath = result.ToString();
				}
				regKey.Close();
			}

			return curPath;
		}

		/// <summary>
		/// Affects GetFileUrl and DeltaError_GetFileUrl on later calls; an empty value leaves the
		/// segment out.
		/// </summary>
		public override void SetSubDirectory(string subDirectory)
		{
			m_subDirectory = subDirectory;
		}
	}
}
