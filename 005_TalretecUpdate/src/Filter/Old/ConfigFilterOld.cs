/*
 * Filter for the older package format: it checks the package name in the INI file, builds an
 * OldProductList, and lets items be marked for removal.
 */
using System;
using System.Text;
using Talretec.Win32;
using Talretec.Update.Control;
using Talretec.Update.Protocol;

namespace Talretec.Update.Filter.Old {
	class ConfigFilterOld : FilterInterface {
		string m_packageName;
		string m_downloadPath;
		string m_iniPath;
		OldProductList m_productList;
		System.Collections.ArrayList m_featureList = new System.Collections.ArrayList();

		public ConfigFilterOld(string downloadPath, string iniPath, string packageName) {
			m_downloadPath = downloadPath;
			m_iniPath = iniPath;
			m_packageName = packageName;
		}

		public override UpdateServerResult Prepare(Talretec.Update.Protocol.ProtocolBase protocol) {
			string packageName = INIManager.GetString(_IniPackage.Section.Main, _IniPackage.Key.Package, "", m_iniPath);
			// A package name in the INI that differs from the expected one, or an empty expected
			// name, is rejected as an invalid config.
			if ((packageName != m_packageName) || m_packageName.Length == 0) {
				return UpdateServerResult.Error_Invalid_Xml_Config;
			}

			m_productList = new OldProductList(protocol, packageName, m_iniPath, m_downloadPath);
			// No products means there is nothing to update, which is reported as
			// Success_No_Update.
			if (m_productList.Count == 0) {
				Talretec.Update.Control.UpdateLog.WriteLog(true, "DEBUG: in ConfigFilterOld.Prepare(). m_productList", Talretec.Update.Control.UpdateServerResult.OK);
				return UpdateServerResult.Success_No_Update;
			}
			return UpdateServerResult.OK;
		}
		public override ProductListBase GetProductList() {
			return m_productList;
		}
		/// <summary>
		/// Needs Prepare first, because the list is only built there; items not in the list are
		/// left untouched.
		/// </summary>
		public override void ExceptItem(object removeSelect, bool except) {
			if (0 <= m_productList.IndexOf(removeSelect)) {
				OldProductItem select = removeSelect as OldProductItem;
				select.EnableRemoveMark(except);
			}
		}
	}
}
