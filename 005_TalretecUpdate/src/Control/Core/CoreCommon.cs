/*
 * Shared base logic for the update control: it lists installed products from the update registry
 * key, asks the update server whether each one is current, and downloads per-product and main list
 * cab files. GetInstalledInfo builds the UpdateItem objects that IsLatestAll and IsLatestProduct
 * compare with server versions. Those checks store the CDN path, encoding key and latest flag back
 * on each item. CreateFilter downloads a product's cab, registers it with XmlManager and picks a
 * filter class from its Version attribute. GetDownloadMainConfig fetches the main list cab once
 * per instance and caches its path.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Talretec.Win32;
using Talretec.Update;
using Talretec.Update.Filter;
using Talretec.Update.Protocol;
using Talretec.Update.Download;
using Talretec.Update.Util;

namespace Talretec.Update.Control.Core
{
	/// <summary>
	/// Summary description for CoreCommon.
	/// </summary>
	 internal class CoreCommon
	{
		#region Protected Methods

		/// <summary>
		/// Each subkey of the update HKLM key becomes an UpdateItem only if Initialize succeeds.
		/// The list comes back empty when the key cannot be opened.
		/// </summary>
		protected ArrayList GetInstalledInfo()
		{
			ArrayList installed = new ArrayList();
			//Version 프로그램 키 읽어오기.
			Microsoft.Win32.RegistryKey reg = null;
			RegistryConfig.OpenUpdateHKLM(ref reg);
			if (reg != null)
			{
				//하위 폴더를 검색한다.
				foreach (string uninstTop in reg.GetSubKeyNames())
				{
					UpdateItem item = new UpdateItem();
					if (item.Initialize(uninstTop))
					{
						installed.Add(item);
					}
				}
				reg.Close();
			}
			return installed;
		}

		/// <summary>
		/// Logs an abort entry and returns true once Interrupter reports the run condition no
		/// longer holds, so a caller can stop its loop.
		/// </summary>
		protected bool IsAbortedRun()
		{
			if (!Interrupter.IsRunConditoinOK())
			{
				//사용자 취소
				UpdateLog.WriteLog
					("[Abort]", "Abort");
				
				return true;
			}
			return false;
		}
		

		protected FilterInterface CreateFilter(ProtocolBase protocol, UpdateItem item)
		{
			string cabFilePath = String.Empty;
			return CreateFilter(protocol, item, out cabFilePath);
		}

		/// <summary>
		/// For product ABC, the cab is downloaded to &lt;temp&gt;\ABC\ABC.cab, and that path is
		/// also returned through path. Any download result other than OK returns null. The
		/// protocol's CDN and key are overwritten with the item's values first, so the protocol
		/// keeps them after this call.
		/// </summary>
		public FilterInterface CreateFilter(ProtocolBase protocol, UpdateItem item, out string path)
		{
			//파일의 위치는 항상 temp/제품이름이다. 예외는 없다.
			string installFilePath = Path.GetDownloadTempPath();
			Path.AddBackslash(ref installFilePath);
			installFilePath += item.GetProduct();

			//cab File Name
			path = installFilePath;
			Path.AddBackslash(ref path);
			path = path + item.GetProduct() + FILEEXT_CAB;

			//폴더 없으면 생성해준다.
			Path.MakeDirectory(installFilePath);

			//CDN을 세팅한다.
			protocol.SetCDN(item.GetCDN());
			//암호화 키를 세팅한다.
			protocol.SetKey(item.GetKey());

			//파일 존재
			UpdateServerResult re = protocol.DownloadFile(item.GetProduct() + FILEEXT_CAB, path);
			if (re != UpdateServerResult.OK)
			{
				//업데이트 파일이 없는 경우...
				return null;
			}

			//promote에서 추가한 자료를 가져온다.
			string szKey = protocol.GetKey();
			// The cab is registered with XmlManager under the protocol's current key before
			// getAttribute reads from the same path.
			XmlManager.addXml( path, szKey );

			//버전을 읽는다.
			//주버전, 하위버전에 따라서 명령을 다르게 가져가야한다.			
			FilterInterface filter;
			
			string srtVersion = XmlManager.getAttribute("Main/VersionInfo", "Version", path);
			// int.Parse throws if the attribute is not an integer. Only 96 selects the delta
			// filter; 30 and every other value get the old filter.
			int version = int.Parse( srtVersion );
			if( version == 96)
			{
				Filter.Delta.ConfigFilterDelta config = new Filter.Delta.ConfigFilterDelta
					(installFilePath, path, item.GetProduct(), item.IsNewRelease());

				filter = config;
			}
			else if (version == 30)
			{
				Filter.Old.ConfigFilterOld configOld = new Filter.Old.ConfigFilterOld(installFilePath,
					path, item.GetProduct());
				filter = configOld;
			}
			else
			{
				Filter.Old.ConfigFilterOld configOld = new Filter.Old.ConfigFilterOld(installFilePath,
					path, item.GetProduct());
				filter = configOld;
			}


			item.SetFilter(filter);
			return filter;
		}

		/// <summary>
		/// Only items whose update version is exactly "9.6" are checked. Any one of them behind the
		/// server clears isLatestAll. The first result other than OK or OK_Delay is returned at
		/// once, and later items are left unchecked.
		/// </summary>
		public UpdateServerResult IsLatestAll(ProtocolBase protocol,
			ArrayList installed, ref int delayTime, ref bool isLatestAll)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;

			isLatestAll = true;
			bool isLatest = true;

			foreach (UpdateItem item in installed)
			{
				if (item.GetUpdateVersion() != "9.6")
				{
					continue;
				}

				result = IsLatestProduct(protocol, item, ref delayTime, ref isLatest);
				switch (result)
				{
					case UpdateServerResult.OK:
					case UpdateServerResult.OK_Delay:
						if (!isLatest)
						{
							isLatestAll = false;
						}
						break;
					default:
						return result;
				}
			}
			return UpdateServerResult.OK;
		}

		/// <summary>
		/// Splits the local install string, of the form product;project;delta, and compares its
		/// parts with the server's values. For "ABC;12;3" against server project 12 and delta 4,
		/// isLatest becomes false. A string with fewer than three parts counts as latest without
		/// contacting the server.
		/// </summary>
		public static UpdateServerResult IsLatestProduct(ProtocolBase protocol,
			UpdateItem item, ref int delayTime, ref bool isLatest)
		{
			UpdateServerResult result = UpdateServerResult.Not_Set;

			//상품버전 (local)
			string installVer = item.GetInstallVersion();

			string[] splitString = installVer.Split(';');
			if (splitString.Length < 3)
			{
				isLatest = true;
				return UpdateServerResult.OK;
			}
			
			string product = installVer.Split(';')[0];
			string projectLocal = installVer.Split(';')[1];
			string deltaLocal = installVer.Split(';')[2];

			UpdateLog.WriteLog(
				String.Format( "DEBUG: CoreCommon.IsLatestProduct(). product == {0}, projectLocal == {1}, deltaLocal == {2}",
							item.GetProduct(), 
							projectLocal, deltaLocal), "" );

			// server 값
			string projectServer = String.Empty;
			string deltaServer = String.Empty;
			string encodingKey = String.Empty;
			string cdnPath = String.Empty;
			result = protocol.GetServerProductUrl_Key_Version(
				protocol.GetRegServerPath(), 
				item.GetProduct(), 
				ref projectServer, ref deltaServer, ref encodingKey, ref cdnPath,
				ref delayTime);

			UpdateLog.WriteLog(
				String.Format( "DEBUG: CoreCommon.IsLatestProduct(). product == {0}, cdnPath == {1}",
							item.GetProduct(), 
							cdnPath), "" );

			UpdateLog.WriteLog(
				String.Format( "DEBUG: CoreCommon.IsLatestProduct(). product == {0}, projectServer == {1}, deltaServer == {2}",
							item.GetProduct(), 
							projectServer, deltaServer), "" );

			UpdateLog.WriteLog(true, 
				"DEBUG: in CoreCommon.IsLatestProduct(). retval of protocol.GetServerProductUrl_Key_Version() => " + result.ToString(), 
				UpdateServerResult.OK);

			// The CDN path and key are stored on the item before the result is examined, so they
			// are set even on error.
			item.SetCDNPath(cdnPath);
			item.SetEncodingKey(encodingKey);

			switch (result)
			{
				case UpdateServerResult.OK:
				case UpdateServerResult.OK_Delay:
					break;
				case UpdateServerResult.Error_Process_Packet00:
				case UpdateServerResult.Error_Unknown_Update_Server:
				case UpdateServerResult.Error_Recevie_Packet:
					// Only these three errors abort. Other results fall through to the version
					// comparison, where server strings left empty count as latest.
					return result;
				default:
					break;
			}

			// If the server gives no versions, the product counts as latest. Otherwise project and
			// delta must both match; a difference in either marks it outdated.
			if (projectServer == String.Empty || deltaServer == String.Empty)
			{
				//프로그램 서버에 없는 경우
				UpdateLog.WriteLog(
				String.Format( "DEBUG: CoreCommon.IsLatestProduct(). product == {0}, product not exists in server",
							item.GetProduct(), 
							projectServer, deltaServer), "" );

				item.m_isLatest = true;
				isLatest = true;
			}
			else if(projectLocal == projectServer && deltaLocal == deltaServer) 
			{
				//프로그램이 최신버전인 경우
				UpdateLog.WriteLog(
				String.Format( "DEBUG: CoreCommon.IsLatestProduct(). product == {0}, product is latest",
							item.GetProduct(), 
							projectServer, deltaServer), "" );
				item.m_isLatest = true;
				isLatest = true;
			}
			else
			{
				//프로그램이 최신버전이 아닌 경우
				UpdateLog.WriteLog(
				String.Format( "DEBUG: CoreCommon.IsLatestProduct(). product == {0}, product is not latest",
							item.GetProduct(), 
							projectServer, deltaServer), "" );

				item.m_isLatest = false;
				isLatest = false;
			}
			
			return UpdateServerResult.OK;
		}

		/// <summary>
		/// Downloads the main list cab only until one call succeeds. After that, the cached path is
		/// returned without contacting the server.
		/// </summary>
		protected UpdateServerResult GetDownloadMainConfig(ProtocolBase protocol, ref string path)
		{			
			if (m_configPath == String.Empty)
			{
				string updateServer = String.Empty;
				string path1 = String.Empty;
				int delayTime = 0;

				//Download 서버를 가져온다.
				UpdateServerResult re = protocol.GetCDN(String.Empty, ref updateServer, ref path1, ref delayTime);
				switch (re)
				{
					case UpdateServerResult.OK:
					case UpdateServerResult.OK_Delay:
						break;
					default:
						return re;
				}

				protocol.SetCDN(updateServer);
				protocol.SetKey(path1);

				string targetPath = Path.GetDownloadTempPath();
				Path.MakeDirectory(targetPath);
				Path.AddBackslash(ref targetPath);
				string cabPath = targetPath + DOWNLOAD_LISTCAB_FILENAME;

				// Up to three attempts are made, retrying only on Error_Cannot_Connect_Network.
				for (int i = 0; i < 3; i++)
				{
					re = protocol.DownloadFile(DOWNLOAD_LISTCAB_FILENAME, cabPath);
					if (re != UpdateServerResult.Error_Cannot_Connect_Network)
					{
						break;
					}
				}
				// Any final result other than OK, including three network failures, is reported as
				// Error_Cannot_Download_MainFile.
				if (re != UpdateServerResult.OK)
				{
					return UpdateServerResult.Error_Cannot_Download_MainFile;
				}
				
				// The path is cached only after success, so a failed call leaves it empty and the
				// next call tries again.
				m_configPath = cabPath;

				string szKey = protocol.GetKey();
				XmlManager.addXml( cabPath, szKey );
			}
			path = m_configPath;
			return UpdateServerResult.OK;
		}

		#endregion
		#region Private Methods

		#endregion

		#region Private Fields
		private string m_configPath = String.Empty;
		
		#endregion
		private static readonly string DOWNLOAD_LISTCAB_FILENAME = "hupdate.cab";
		private static readonly string FILEEXT_CAB = ".cab";

	}
}
