/*
 * Helpers shared by the check and the install list: the information page of a package, and the
 * language variants of page addresses and registry value names.
 */
using System;
using System.Collections;
using System.Globalization;
using Microsoft.Win32;

namespace Talretec.Update.Util
{
	public static class CommonMethods
	{
		private static readonly string ENGLISH_SUFFIX = "_Enu";

		/// <summary>The information page of a package: Main/UpdateInfoPath@&lt;package&gt; of the main configuration.</summary>
		public static void GetUpdateInfoUri(string listXmlPath, string product, ArrayList installed, ref string uri)
		{
			if (!System.IO.File.Exists(listXmlPath))
				return;
			string value = XmlManager.getAttribute("Main/" + _IniMain.Section.UpdateInfoPath, product, listXmlPath);
			if (value.Length != 0)
				uri = value;
		}

		public static string SelectInfoUriLanguage(string uri)
		{
			return SelectUriLanguage(uri);
		}

		public static string SelectFrontNoticeLanguage(string uri)
		{
			return SelectUriLanguage(uri);
		}

		/// <summary>Language-specific value names: "ProductName_Enu", "Name_Enu" for English.</summary>
		public static void SelectRegValName(ref string productNameValue, ref string nameValue)
		{
			if (!IsEnglish())
				return;
			productNameValue += ENGLISH_SUFFIX;
			nameValue += ENGLISH_SUFFIX;
		}

		/// <summary>For English, the page beside it with "_Enu" before the extension.</summary>
		private static string SelectUriLanguage(string uri)
		{
			if (string.IsNullOrEmpty(uri) || !IsEnglish())
				return uri;
			int slash = uri.LastIndexOf('/');
			int dot = uri.LastIndexOf('.');
			if (dot <= slash)
				return uri;
			return uri.Substring(0, dot) + ENGLISH_SUFFIX + uri.Substring(dot);
		}

		/// <summary>The same choice as the product names: ExecuteOption96\NorthAmerica, else the user locale LCID 1033.</summary>
		private static bool IsEnglish()
		{
			RegistryKey option = Registry.LocalMachine.OpenSubKey("Software\\Talretec\\Shared\\ExecuteOption96");
			if (option != null && option.GetValue("NorthAmerica") != null)
				return true;
			string localeKey = "Software\\TALRETEC\\Global Settings\\9.6\\User Locales";
			object lcid = null;
			RegistryKey key = Registry.CurrentUser.OpenSubKey(localeKey);
			if (key != null)
				lcid = key.GetValue("LCID");
			if (lcid == null && (key = Registry.LocalMachine.OpenSubKey(localeKey)) != null)
				lcid = key.GetValue("LCID");
			int value = lcid != null ? (int)lcid : CultureInfo.InstalledUICulture.LCID;
			return value == 1033;
		}
	}
}
