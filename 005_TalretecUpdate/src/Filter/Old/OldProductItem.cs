/*
 * Describes one product entry of an old-style package INI, combining INI settings with what the
 * update registry records about the local install. The constructor reads the registry first,
 * because the update-type and selection rules depend on whether the product is installed. It then
 * resolves the user-select and show flags. VerifyConfig decides whether the item belongs in a
 * list: its INI version must exceed the registry version, and every file named in its downloaded
 * INI must exist on the server. The sizes of those files are added to the download totals.
 */
using System;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Talretec.Update.Control;
using Talretec.Update.Util;
using Talretec.Win32;

namespace Talretec.Update.Filter.Old
{
	internal class OldProductItem : IPrdocutItemBase
	{
		#region Public Methods

		/// <summary>
		/// SetRegistryInfo must run before SetUpdateType, which reads m_installed.
		/// SetEnableUserSelect must run before the flag rules below, which override it.
		/// </summary>
		public OldProductItem( string productName, int beginDeltaIdx, string iniPath )
		{
			m_productName = productName;
			
			SetRegistryInfo(iniPath);
			SetName(iniPath);
			SetNewFileVersion(iniPath);
			SetUpdateType(iniPath);
			SetShow(iniPath);
			SetProductVersion(iniPath);
			SetEnableUserSelect(iniPath);
			SetUpdateInfoUrl(iniPath);

			// Each rule can override the previous one. A new release that is not installed becomes
			// selectable, an always-update item does not, a selectable item is shown, and an
			// addition is both selectable and shown. For example, Update=Addition ends up
			// selectable even if UserSelect is disabled.
			if(m_newRelease && !m_installed)
			{
				m_userSelect = true;
			}
			if(m_alwaysUpdate)
			{
				m_userSelect = false;
			}
			if(m_userSelect)
			{
				m_show = true;
			}

			if(m_addition)
			{
				m_userSelect = true;
				m_show = true;
			}

			// When no install path was found and the item is neither new nor installed, the Path
			// value under the registry key named by the INI's Main Package entry is used.
			if(m_installedPath == String.Empty && !m_newRelease && !m_installed)
			{
				string key = INIManager.GetString
					(_IniPackage.Section.Main.ToString(), _IniPackage.Key.Package.ToString(), "", iniPath);
				Microsoft.Win32.RegistryKey reg = null;
				RegistryConfig.OpenUpdateHKLM(ref reg, key);
				if (reg != null)
				{
					object value = reg.GetValue(_RegistryProduct.Key.Path.ToString());
					if (value != null)
					{
						m_installedPath = value.ToString();
					}
					reg.Close();
				}
			}
		}

		public virtual string GetProductName()
		{
			return m_productName;
		}

		public virtual bool IsEnableUserSelect()
		{
			return m_userSelect;
		}

		/// <summary>
		/// Zero-based and clamped: a stored 0 or 1 gives 0, and a stored 3 gives 2.
		/// </summary>
		public virtual int GetBeginDeltaIndex()
		{
			int index = m_beginDeltaIndex - 1;
			if(index < 0)
			{
				index = 0;
			}
			return index;
		}

		public virtual int GetEndDeltaIndex()
		{
			// Not clamped: a stored 0 gives -1.
			return m_endDeltaIndex - 1;
		}
		
		public virtual int GetBeginDeltaOrgIndex()
		{
			return m_beginDeltaIndex;
		}

		public virtual int GetEndDeltaOrgIndex()
		{
			return m_endDeltaIndex;
		}

		public virtual bool IsPossibleMain()
		{
			if(m_beginDeltaIndex != 0)
			{
				return false;
			}
			return true;
		}

		public virtual bool IsInstalled()
		{
			return m_installed;
		}

		public virtual bool IsNewReleae()
		{
			return m_newRelease;
		}

		public virtual string GetName()
		{
			return m_name;
		}
		
		public virtual void EnableRemoveMark(bool enable)
		{
			m_enableRemoveMark = enable;
		}

		public virtual bool IsRemoveMark()
		{
			return m_enableRemoveMark;
		}

		public virtual string GetInstalledPath()
		{
			return m_installedPath;
		}

		public int ProductVersion { get; protected set; }

		#endregion
		#region Downloader Class Method

		public virtual int GetDownloadCount()
		{
			return m_downloadCount;
		}

		public virtual long GetDownloadSize()
		{
			return m_downloadSize;
		}

		public virtual bool IsAlwaysUpdate()
		{
			return m_alwaysUpdate;
		}
		public virtual bool IsShowItem()
		{
			return m_show;
		}
		public virtual bool IsAddition()
		{
			return m_addition;
		}
		public virtual Uri GetUpdateInfoUri()
		{
			return m_updateInfoUri;
		}
		public virtual string GetOldVersion()
		{
			return m_oldVersion;
		}
		public virtual string GetNewVersion()
		{
			return m_newVersion;
		}
		public virtual bool GetSelfUpdate()
		{
			return m_SelfUpdate;
		}

		#endregion
		#region Private Methods

		private void SetEnableUserSelect(string iniPath)
		{
			string value = INIManager.GetString(m_productName, _IniPackage.Key.UserSelect.ToString(), "", iniPath);
			// Any value other than the Disable name, including a missing key, leaves selection
			// enabled.
			m_userSelect = (value == _IniPackage.Value.Disable.ToString()) ? false : true;
		}

		/// <summary>
		/// The product counts as installed only if its key exists and FilePath names an existing
		/// file; otherwise the method returns before reading any path. The path comes from
		/// ProductPath, or else from the Path value under the package key.
		/// </summary>
		private void SetRegistryInfo(string iniPath)
		{			
			string key = INIManager.GetString
				(_IniPackage.Section.Main.ToString(), _IniPackage.Key.Package.ToString(), "", iniPath);
			Microsoft.Win32.RegistryKey reg = null;
			RegistryConfig.OpenUpdateHKLM(ref reg, m_productName);
			if (reg != null)
			{
				object value = reg.GetValue(_RegistryProduct.Key.FilePath.ToString());
				if (value != null && SetFileVersionInfo(iniPath, value.ToString()))
				{
					m_installed = true;
				}
				else
				{
					m_installed = false;
					reg.Close();
					return;
				}

				value = reg.GetValue("ProductPath");
				if(value != null)
				{
					m_installedPath = value.ToString();
				}
				else
				{
					Microsoft.Win32.RegistryKey reg2 = null;
					RegistryConfig.OpenUpdateHKLM(ref reg2, key);
					if(reg2 != null)
					{
						value = reg2.GetValue(_RegistryProduct.Key.Path.ToString());
						if (value != null)
						{
							m_installedPath = value.ToString();
						}
						reg2.Close();
					}
				}

				reg.Close();
			}
			else
			{
				m_installed = false;
			}
		}

		private bool SetFileVersionInfo(string iniPath, string filePath)
		{
			FileInfo fi = new FileInfo(filePath);
			if(fi.Exists)
			{
				//원래 버전 정보 얻어오기.
				FileVersionInfo info = FileVersionInfo.GetVersionInfo(fi.FullName);
				m_oldVersion = info.FileVersion ?? String.Empty;
				m_oldVersion = m_oldVersion.Replace(",", ".");
				m_oldVersion = m_oldVersion.Replace(" ", "");

				//새로운 버전 정보 얻어오기.
				m_newVersion = INIManager.GetString(m_productName,
					_IniPackage.Key.NewVersion.ToString(), "", iniPath);

			}
			else
			{
				return false;
			}
			return true;
		}

		private void SetName(string iniPath)
		{
			// Falls back from the INI Name entry to the registry ProductName value, and finally to
			// the product key itself.
			m_name = INIManager.GetString(m_productName, _IniPackage.Key.Name.ToString(), "", iniPath);
			if(m_name.Length == 0)
			{
				string key = INIManager.GetString
					(_IniPackage.Section.Main.ToString(), _IniPackage.Key.Package.ToString(), "", iniPath);
				Microsoft.Win32.RegistryKey reg = null;
				RegistryConfig.OpenUpdateHKLM(ref reg, m_productName);
				if (reg != null)
				{
					object value = reg.GetValue("ProductName");
					if(value != null)
					{
						m_name = value.ToString();
					}
					reg.Close();
				}
			}
			if(m_name.Length == 0)
			{
				m_name = m_productName;
			}
		}

		private void SetNewFileVersion(string iniPath)
		{
			m_newVersion = INIManager.GetString(m_productName, 
				_IniPackage.Key.NewVersion.ToString(), "", iniPath);
		}

		private void SetUpdateType(string iniPath)
		{
			m_alwaysUpdate = false;
			string value = INIManager.GetString(m_productName,
				_IniPackage.Key.Update.ToString(), "", iniPath);
			// The value is compared case-sensitively with the Always, New and Addition names. New
			// marks a new release only if the product is not installed.
			if (value.Length != 0)
			{
				if(_IniPackage.Value.Always.ToString() == value)
				{
					m_alwaysUpdate = true;
					return;
				}															
				else if(_IniPackage.Value.New.ToString() == value)
				{
					m_alwaysUpdate = false;
					if(!m_installed)
					{
						m_newRelease = true;
					}
				}
				else if(_IniPackage.Value.Addition.ToString() == value)
				{
					m_addition = true;
				}
			}
		}

		private void SetShow(string iniPath)
		{
			m_show = true;
			string value = INIManager.GetString(m_productName,
				_IniPackage.Key.Show.ToString(), "", iniPath);
			if (value.Length != 0)
			{
				// Only a case-insensitive match with the False name hides the item.
				if(_IniPackage.Value.False.ToString().ToLower() == value.ToLower())
				{
					m_show = false;
				}
			}
		}
		
		private void SetProductVersion(string iniPath)
		{
			ProductVersion = INIManager.GetInt(_IniPackage.Section.Version.ToString(),
				m_productName, 0, iniPath);
		}

		private void SetUpdateInfoUrl(string iniPath)
		{
			string url = INIManager.GetString(m_productName,
				_IniPackage.Key.Information.ToString(), "", iniPath);
			if(url != String.Empty)
			{
				Uri uri;
				// If the URL is not a valid absolute URI, uri stays null and the item gets no info
				// link.
				Uri.TryCreate( url, UriKind.Absolute, out uri );
				m_updateInfoUri = uri;
			}
		}
		#endregion

		public bool VerifyConfig(Update.Protocol.ProtocolBase protocol)
		{
			//Invalid Pointer Check.			
			if (protocol == null)
			{
				return false;
			}			
			if (!VerifyVersion())
			{
				return false;
			}
			if (!VerifyUpdateFile
				(protocol, _IniPackage.Section.Main.ToString()))
			{
				return false;
			}			
			return true;
		}

	
		private bool VerifyVersion()
		{
			int version = 0;
			RegistryKey reg = null;
			RegistryConfig.OpenUpdateHKLM(ref reg, m_productName);
			if (reg != null)
			{
				object value = reg.GetValue("ProductVersion");
				if (value != null)
				{
					// int.Parse throws on a non-numeric value. A missing value counts as 0, so an
					// INI version of 0 never passes; registry 5 with INI 6 does.
					version = int.Parse(value.ToString());
				}
				reg.Close();
			}
			if (version >= this.ProductVersion)
			{
				return false;
			}
			return true;
		}

		private bool VerifyUpdateFile(Update.Protocol.ProtocolBase protocol, string phase)
		{
			//tempPath에 접두사 붙이기.
			string tempPath = Update.Util.Path.GetDownloadTempPath();
			Update.Util.Path.AddBackslash(ref tempPath);
			string subPath = m_productName + ".ini";
			// Any earlier copy is deleted first. Its attributes are reset to Normal so that a
			// read-only copy can be removed.
			string destTemp = tempPath + @"PrepareTemp\" + subPath;
			if (File.Exists(destTemp))
			{
				//속성 플래그를 Normal로 변경한다.
				FileAttributes attr = File.GetAttributes(destTemp);
				if ((int)attr != (int)FileAttributes.Normal)
				{
					File.SetAttributes(destTemp, FileAttributes.Normal);
				}
				File.Delete(destTemp);
			}

			protocol.SetSubDirectory(phase);
			UpdateServerResult re = protocol.DownloadFile(subPath, destTemp);
			if (re != UpdateServerResult.OK)
			{
				return false;
			}

			// Every numbered Download entry, from 0 to Count-1, must exist on the server as
			// <product>/<name>. A single missing file fails the check.
			int count = INIManager.GetInt
				(_IniProduct.Section.Main.ToString(), _IniProduct.Key.Count.ToString(), 0, destTemp);
			long fileSize = 0;
			for (int i = 0; i < count; i++)
			{
				string name = INIManager.GetString
					(_IniProduct.Section.Main.ToString(), _IniProduct.Key.Download.ToString() + i.ToString(), "", destTemp);
				
				string findFileName = String.Format("{0}/{1}", GetProductName(), name );
				long tempSize = 0;
				if(!protocol.IsExist(findFileName, out tempSize))
				{
					return false;
				}
				fileSize += tempSize;
			}
			// The totals are added to only after all files are found, and repeated checks
			// accumulate.
			m_downloadCount += count;
			m_downloadSize += fileSize;
			return true;
		}

		#region Product

		private int m_beginDeltaIndex = 0;
		private int m_endDeltaIndex = 0;

		private string m_productName = String.Empty;
		private string m_name = String.Empty;
		private bool m_userSelect;
		private bool m_installed;
		private bool m_newRelease;
		private String m_installedPath = String.Empty;
		
		#endregion
		#region Bottom

		private string m_oldVersion = String.Empty;
		private string m_newVersion = String.Empty;
		private bool m_SelfUpdate;
		private bool m_alwaysUpdate;
		private bool m_addition;
		private bool m_show = true;
		private Uri m_updateInfoUri;
		private int m_downloadCount = 0;
		private long m_downloadSize = 0;

		#endregion
		#region Bottom

		/// <summary>
		/// Set through EnableRemoveMark. The disk space check skips marked items.
		/// </summary>
		private bool m_enableRemoveMark = false;
		#endregion

	}
}
