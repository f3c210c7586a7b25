/*
 * An installed package, read from its subkey of the update root, or a package the main
 * configuration offers as a new release. Its products are UpdateItems too, one for each item of
 * the filter that the check made for the package.
 */
using System;
using System.Collections;
using Microsoft.Win32;
using Talretec.Update.Filter;
using Talretec.Update.Util;
using Talretec.Win32;

namespace Talretec.Update.Control
{
	public class UpdateItem
	{
		private static readonly string REG_PRODUCT_NAME = "ProductName";
		private static readonly string REG_UPDATE_VERSION = "Version";

		private string m_product = string.Empty;
		private string m_name = string.Empty;
		private string m_path = string.Empty;
		private string m_updateVersion = string.Empty;
		private string m_installVersion = string.Empty;
		private string m_oldVersion = string.Empty;
		private string m_newVersion = string.Empty;
		private string m_cdnPath = string.Empty;
		private string m_encodingKey = string.Empty;
		private bool m_newRelease;
		private bool m_except;
		private Uri m_updateInfoUri;
		private FilterInterface m_filter;
		private ArrayList m_productList;

		/// <summary>
		/// m_package and m_productItem are set only by the private constructor, so they are
		/// non-null for product entries and null for packages; the getters below branch on this.
		/// </summary>
		private UpdateItem m_package;
		private IPrdocutItemBase m_productItem;

		/// <summary>
		/// Only InitializeNewPackage sets this field here, to false.
		/// </summary>
		public bool m_isLatest;

		public UpdateItem()
		{
		}

		/// <summary>
		/// GetProductList uses this to wrap each filter item, copying its names, path, URI and
		/// new-release flag once, at creation.
		/// </summary>
		private UpdateItem(UpdateItem package, IPrdocutItemBase productItem)
		{
			m_package = package;
			m_productItem = productItem;
			m_product = productItem.GetProductName();
			m_name = productItem.GetName();
			m_path = productItem.GetInstalledPath();
			m_updateInfoUri = productItem.GetUpdateInfoUri();
			m_newRelease = productItem.IsNewReleae();
		}

		/// <summary>Reads the package under the update root; false for a subkey that is no package.</summary>
		public bool Initialize(string pkgSubKey)
		{
			RegistryKey key = null;
			// OpenUpdateHKLM fills key by ref, and null means the subkey could not be opened.
			RegistryConfig.OpenUpdateHKLM(ref key, pkgSubKey);
			if (key == null)
				return false;
			try
			{
				// A subkey without a ProductName value is not a package, and the finally block
				// still closes the key on this early return.
				if (key.GetValue(REG_PRODUCT_NAME) == null)
					return false;

				m_product = pkgSubKey;
				string productNameValue = REG_PRODUCT_NAME;
				string nameValue = _IniPackage.Key.Name.ToString();
				// SelectRegValName may change either name by ref, and if the value it picks is
				// absent, the next line falls back to ProductName; Convert.ToString turns any
				// missing value into an empty string.
				CommonMethods.SelectRegValName(ref productNameValue, ref nameValue);
				m_name = Convert.ToString(key.GetValue(productNameValue) ?? key.GetValue(REG_PRODUCT_NAME));
				m_path = Convert.ToString(key.GetValue(_RegistryProduct.Key.Path.ToString()));
				m_updateVersion = Convert.ToString(key.GetValue(REG_UPDATE_VERSION));
				string project = Convert.ToString(key.GetValue(_RegistryPackage.Key.Project.ToString()));
				string delta = Convert.ToString(key.GetValue(_RegistryPackage.Key.Delta.ToString()));
				// For name "Tool", project "3" and delta "12", this gives "Tool;3;12" and
				// m_oldVersion "3.12".
				m_installVersion = string.Format("{0};{1};{2}", m_name, project, delta);
				m_oldVersion = project + "." + delta;
				return true;
			}
			finally
			{
				key.Close();
			}
		}

		/// <summary>A package of the old (INI) configuration: its section of the main configuration.</summary>
		public bool Initialize(string section, string iniPath)
		{
			// Path, install version and old version stay empty for a package read this way.
			m_product = section;
			m_name = INIManager.GetString(section, _IniPackage.Key.Name, section, iniPath);
			m_updateVersion = "9.6";
			return true;
		}

		/// <summary>A package the main configuration offers for the first time (Main/NewRelease).</summary>
		public void InitializeNewPackage(string product, string xmlPath)
		{
			m_product = product;
			m_name = product;
			m_updateVersion = "9.6";
			m_newRelease = true;
			m_isLatest = false;
		}

		/// <summary>The new release of the package, from its configuration: "project.delta".</summary>
		public void SetInfoFromXml(string pkgCabXmlPath)
		{
			string project = XmlManager.getAttribute("Main/VersionInfo", _RegistryPackage.Key.Project.ToString(), pkgCabXmlPath);
			string delta = XmlManager.getAttribute("Main/VersionInfo", _RegistryPackage.Key.Delta.ToString(), pkgCabXmlPath);
			// When Project is empty, m_newVersion keeps its earlier value, which starts empty.
			if (project.Length != 0)
				m_newVersion = project + "." + delta;
		}

		public string GetUpdateVersion() { return m_updateVersion; }
		public string GetProduct() { return m_product; }
		public string GetName() { return m_name; }
		public string GetPath() { return m_path; }

		/// <summary>"name;project;delta" of the installed package.</summary>
		public string GetInstallVersion() { return m_installVersion; }

		public bool Except
		{
			get { return m_except; }
			set
			{
				// On a product entry, the flag is also passed to the parent package's filter with
				// this entry's filter item. On a package, or before the parent has a filter, the
				// flag is only stored.
				m_except = value;
				if (m_package != null && m_package.m_filter != null)
					m_package.m_filter.ExceptItem(m_productItem, value);
			}
		}

		internal FilterInterface GetFilter() { return m_filter; }

		internal void SetFilter(FilterInterface filter)
		{
			m_filter = filter;
			// Clearing the cache makes the next GetProductList rebuild the list from the new
			// filter.
			m_productList = null;
		}

		public string GetCDN() { return m_cdnPath; }
		public string GetKey() { return m_encodingKey; }
		public void SetCDNPath(string cdnPath) { m_cdnPath = cdnPath; }
		public void SetEncodingKey(string encodingKey) { m_encodingKey = encodingKey; }

		public bool IsNewRelease() { return m_newRelease; }
		public void SetUpdaetInfoUri(Uri uri) { m_updateInfoUri = uri; }
		public Uri GetUpdaetInfoUri() { return m_updateInfoUri; }

		/// <summary>
		/// Packages have no product item, so they are always selectable and shown.
		/// </summary>
		public bool IsEnableUserSelect() { return m_productItem == null || m_productItem.IsEnableUserSelect(); }
		public bool IsShow() { return m_productItem == null || m_productItem.IsShowItem(); }
		/// <summary>
		/// Product entries take both versions from their filter item, while packages use the
		/// registry value for the old version and the configuration value for the new one.
		/// </summary>
		public string GetOldVersion() { return m_productItem != null ? m_productItem.GetOldVersion() : m_oldVersion; }
		public string GetNewVersion() { return m_productItem != null ? m_productItem.GetNewVersion() : m_newVersion; }

		/// <summary>The products of the package that the check found, as UpdateItems.</summary>
		public ArrayList GetProductList()
		{
			// The list is built once per filter and then returned from the cache. It ignores later
			// changes in the filter's list until SetFilter runs again. With no filter, it is
			// empty, and filter entries that are not IPrdocutItemBase are skipped.
			if (m_productList == null)
			{
				m_productList = new ArrayList();
				if (m_filter != null && m_filter.GetProductList() != null)
					foreach (object item in m_filter.GetProductList())
						if (item is IPrdocutItemBase)
							m_productList.Add(new UpdateItem(this, (IPrdocutItemBase)item));
			}
			return m_productList;
		}
	}
}
