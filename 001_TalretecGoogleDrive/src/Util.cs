/*
 * Static helpers for storage paths and connectivity. Paths come either with the web URL prefix or
 * in a bare "?id" form: ConvertGooglePath strips the prefix and id segments, and GetItemIdFromPath
 * extracts the id. Connectivity is checked locally through WinINet, then by one HTTP probe that
 * another call can abort through a shared static request. One shared NativeWindow wraps the host's
 * window handle.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Net;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace Talretec.GoogleDrive
{
	class Util
	{
		static NativeWindow nativeWindow = null;
		[DllImport("wininet.dll", CharSet = CharSet.Auto)]
		static extern bool InternetGetConnectedState(out int Description, int ReservedValue);
		[Flags]
		enum ConnectionState : int
		{
			INTERNET_CONNECTION_MODEM = 1,
			INTERNET_CONNECTION_LAN = 2,
			INTERNET_CONNECTION_PROXY = 4,
			INTERNET_RAS_INSTALLED = 16,
			INTERNET_CONNECTION_OFFLINE = 32,
			INTERNET_CONNECTION_CONFIGURED = 64
		}

		static public string ConvertGooglePath(string path)
		{
			if (string.IsNullOrEmpty(path) == true)
				return path;

			string trimPath = path;

			// "https://drive.google.com/drive/..."
			int preUrlLen = "https://drive.google.com/drive".Length;
			if (path.IndexOf("https://drive.google.com/drive") == 0)
			{
				trimPath = path.Substring(preUrlLen);
			    if(trimPath.Length == 0)
					return "/";
			}

			int trimLastSlash = trimPath.LastIndexOf("/");
			if (trimPath.LastIndexOf("/") == trimPath.Length - 1)
				trimPath = trimPath.Remove(trimPath.Length - 1);

			if(string.IsNullOrEmpty(trimPath) == true)
				return "/";

			if(trimPath[0] == '?')
				return "";

			// Removes the first "?id/" segment, so "/?id/Docs" becomes "/Docs"; with no slash
			// after the id it cuts from the character before '?', so "/Docs/?id" becomes "/Docs"
			// and "/?id" becomes "/".
			int varIdx = trimPath.IndexOf('?');
			if(varIdx >= 1)
			{
				int slashIdx = trimPath.IndexOf("/", varIdx);
				if(varIdx < slashIdx && slashIdx < trimPath.Length)
				{
					trimPath = trimPath.Remove(varIdx, slashIdx - varIdx + 1);
				}
				else
				{
					trimPath = trimPath.Remove(varIdx-1);
					if (trimPath.Length == 0)
						return "/";
				}
			}

			return trimPath;
		}

		static public string GetItemIdFromPath(string path)
		{
			if (string.IsNullOrEmpty(path) == true)
				return null;

			string trimPath = path;
			if (path[0] == '?')
			{
				return trimPath.Substring(1);
			}

			int trimLastSlash = trimPath.LastIndexOf("/");
			if (trimPath.LastIndexOf("/") == trimPath.Length - 1)
				trimPath = trimPath.Remove(trimPath.Length - 1);

			// The bare prefix, with or without a trailing slash, maps to Define's root id.
			if (trimPath.CompareTo("https://drive.google.com/drive") == 0)
				return Define.RootFileId;

			// The id runs from the last '?' to the next slash or the end, so prefix + "/?abc/Docs" and
			// prefix + "/Docs/?abc" give "abc"; a path with no '?' gives null.
			int varIdx = trimPath.LastIndexOf("?");
			if (varIdx < 0)
				return null;

			varIdx++; // remove "?"

			int slashIdx = trimPath.IndexOf("/", varIdx);
			if (varIdx < slashIdx && slashIdx < trimPath.Length)
				return trimPath.Substring(varIdx, slashIdx - varIdx);
			if (slashIdx < 0 && varIdx < trimPath.Length)
				return trimPath.Substring(varIdx);

			return null;
		}

		static public bool IsGooglePath(string path)
		{
			if (string.IsNullOrEmpty(path))
				return false;

			int idx = path.IndexOf("https://drive.google.com/drive");
			if (idx == 0)
				return true;

			if (path[0] == '?')
				return true;

			return false;
		}

		static public void SetWin32Handle(Int64 handle)
		{
			IntPtr winHandle = (IntPtr)handle;
			if (nativeWindow == null)
			{
				nativeWindow = new NativeWindow();
			}
			else
			{
				nativeWindow.ReleaseHandle();
			}
			// Each call drops any previously wrapped window; a zero handle leaves the wrapper
			// unattached, so GetWin32Handle then returns an empty NativeWindow (it returns null
			// only before the first call).
			if (handle != 0)
                nativeWindow.AssignHandle(winHandle);
		}
		static public IWin32Window GetWin32Handle()
		{
			return nativeWindow;
		}
		static public bool IsReadyToInternet()
		{
			try
			{
				int status;
				bool ret = InternetGetConnectedState(out status, 0);
				// A set offline flag forces false even when the call itself succeeds.
				if ((status & (int)(ConnectionState.INTERNET_CONNECTION_OFFLINE)) != 0)
					ret = false;

				return ret;
			}
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException)
			{
				// No wininet (Mono on Linux): ask the network interfaces instead.
				return NetworkInterface.GetIsNetworkAvailable();
			}
		}
		/// <summary>
		/// The Drive API address, HKCU Software\Talretec\CloudStorage value GoogleDriveApiUrl
		/// (e.g. "http://127.0.0.1:8765/drive/v3/"); null when absent, which keeps Google's own.
		/// </summary>
		static public string GetDriveApiUrl()
		{
			using (RegistryKey key = Registry.CurrentUser.OpenSubKey(@"Software\Talretec\CloudStorage"))
			{
				string value = key?.GetValue("GoogleDriveApiUrl") as string;
				return string.IsNullOrEmpty(value) ? null : value.TrimEnd('/') + "/";
			}
		}
		/// <summary>
		/// Set only while a probe runs, so that AbortkConnectedToGoogleDrive can cancel a blocking
		/// GetResponse; it is cleared on both exits.
		/// </summary>
		static HttpWebRequest httpGoogleRequest;
		static public bool CheckConnectedToGoogleDrive()
		{
			httpGoogleRequest = WebRequest.Create(GetDriveApiUrl() ?? "http://drive.google.com") as HttpWebRequest;

			HttpWebResponse httpResponse;
			try
			{
				// Error statuses and an abort both surface as WebException and give false; any
				// response that returns counts as connected.
				httpResponse = httpGoogleRequest.GetResponse() as HttpWebResponse;
			}
			catch(WebException e)
			{
				Console.WriteLine(e.Message);
				httpGoogleRequest = null;
				return false;
			}
	        if(httpResponse != null)
				httpResponse.Close();
			httpGoogleRequest = null;
			return true;
		}
		static public void AbortkConnectedToGoogleDrive()
		{
			if(httpGoogleRequest != null)
				httpGoogleRequest.Abort();
		}
	}
}
