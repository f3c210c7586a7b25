/*
 * What is installed, for the updater's last page: a package with its information page and its products.
 */
using System;
using System.Collections;

namespace Talretec.Update.Control
{
	public class InstallItem
	{
		private Uri m_updateInfoUri;
		private string m_packageName = string.Empty;
		/// <summary>
		/// Holds Product objects in the order AddProduct was called; GetProductList returns this
		/// same list, so a caller that changes it changes this item.
		/// </summary>
		private ArrayList m_productList = new ArrayList();

		/// <summary>
		/// m_updateInfoUri stays null until this is called.
		/// </summary>
		public void SetUpdateInfoUri(Uri uri) { m_updateInfoUri = uri; }
		public Uri GetUpdateInfoUri() { return m_updateInfoUri; }
		public void SetPackageName(string name) { m_packageName = name; }
		public string GetPackageName() { return m_packageName; }

		public void AddProduct(string name, string version, Uri uri, bool visible)
		{
			m_productList.Add(new Product(name, version, uri, visible));
		}

		/// <summary>The products, as Product.</summary>
		public ArrayList GetProductList() { return m_productList; }
	}

	public class Product
	{
		private string m_name;
		private string m_version;
		private Uri m_updateInfoUri;
		private bool m_show;

		/// <summary>
		/// The show flag is the visible argument of AddProduct, and isShow returns it unchanged.
		/// </summary>
		public Product(string name, string version, Uri uri, bool show)
		{
			m_name = name;
			m_version = version;
			m_updateInfoUri = uri;
			m_show = show;
		}

		public Uri GetUpdateInfoUri() { return m_updateInfoUri; }
		public string GetProductName() { return m_name; }
		public string GetNewVersion() { return m_version; }
		public bool isShow() { return m_show; }
	}
}
