/*
 * The FTP protocol, chosen when the update root's "Protocol" is "ftp": the files come from the FTP
 * folder named by _protocol\ftp "Path" (an ftp:// address). There is no update server to ask.
 */
using System;
using System.IO;
using System.Net;
using Microsoft.Win32;
using Talretec.Update.Control;

namespace Talretec.Update.Protocol
{
	/// <summary>
	/// Addresses are built from m_cdnPath, which is set only through SetCDN. GetCDN hands back the
	/// registry folder, and a caller must pass it to SetCDN before DownloadFile or IsExist. Until
	/// then, DownloadFile gives Error_Invalid_Download_Path and IsExist gives false.
	/// </summary>
	class ProtocolFTP : ProtocolBase
	{
		private readonly string REGISTRY_SUBKEY = @"_protocol\ftp";

		private string m_cdnPath = String.Empty;
		private string m_encodingKey = String.Empty;
		private string m_subDirectory = String.Empty;

		public ProtocolFTP() { }

		public override UpdateServerResult Initialize(string productName)
		{
			// Clearing the subdirectory keeps a subfolder set for one product from carrying over
			// into the next; productName is not read.
			m_subDirectory = String.Empty;
			Uri uri;
			if (!Uri.TryCreate(GetRegServerPath(), UriKind.Absolute, out uri) || uri.Scheme != Uri.UriSchemeFtp)
				return UpdateServerResult.Error_Fail_Protocol_Initialize;
			return UpdateServerResult.OK;
		}

		public override UpdateServerResult DownloadFile(string filepath, string localPath)
		{
			if (m_cdnPath.Length == 0)
				return UpdateServerResult.Error_Invalid_Download_Path;
			if (filepath.Length == 0 || localPath.Length == 0)
				return UpdateServerResult.Error_Invalid_Local_Path;
			try
			{
				FtpWebRequest request = (FtpWebRequest)WebRequest.Create(GetFileUrl(filepath));
				request.Method = WebRequestMethods.Ftp.DownloadFile;
				// The target folder is created first. File.Create then truncates any existing file
				// at localPath before the bytes are copied in.
				Directory.CreateDirectory(new FileInfo(localPath).DirectoryName);
				using (WebResponse response = request.GetResponse())
				using (Stream input = response.GetResponseStream())
				using (FileStream output = File.Create(localPath))
					input.CopyTo(output);
				return UpdateServerResult.OK;
			}
			catch (WebException)
			{
				// Only WebException is mapped to a result; exceptions of other kinds from the file
				// calls reach the caller.
				return UpdateServerResult.Error_Cannot_Connect_Network;
			}
		}

		public override bool IsExist(string filepath)
		{
			long length;
			return IsExist(filepath, out length);
		}

		public override bool IsExist(string filepath, out long length)
		{
			length = 0;
			if (m_cdnPath.Length == 0 || filepath.Length == 0)
				return false;
			try
			{
				FtpWebRequest request = (FtpWebRequest)WebRequest.Create(GetFileUrl(filepath));
				// SIZE returns the length without transferring the file. A missing file makes the
				// server answer with an error status, which surfaces as a WebException and so
				// gives false.
				request.Method = WebRequestMethods.Ftp.GetFileSize;
				using (FtpWebResponse response = (FtpWebResponse)request.GetResponse())
					length = response.ContentLength;
				return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		/// <summary>Every file lies in the one FTP folder: it is the CDN of all products.</summary>
		public override UpdateServerResult GetCDN(string productName, ref string cdnPath, ref string encodingKey, ref int delayTime)
		{
			// delayTime is left as the caller passed it, and the key is emptied because FTP hands
			// none out.
			cdnPath = GetRegServerPath();
			encodingKey = String.Empty;
			return UpdateServerResult.OK;
		}

		public override void SetSubDirectory(string subDirectory) { m_subDirectory = subDirectory; }
		public override void SetCDN(string cdnPath) { m_cdnPath = cdnPath; }
		public override string GetKey() { return m_encodingKey; }
		public override void SetKey(string encodingKey) { m_encodingKey = encodingKey; }

		public override string GetRegServerPath()
		{
			RegistryKey regKey = null;
			Util.RegistryConfig.OpenUpdateHKLM(ref regKey, REGISTRY_SUBKEY);
			// A missing subkey gives an empty path, which Initialize then rejects.
			if (regKey == null)
				return String.Empty;
			// A missing value converts to an empty string, so the method never returns null.
			string path = Convert.ToString(regKey.GetValue(_RegistryProtocol.Key.Path.ToString()));
			regKey.Close();
			return path;
		}

		private string GetFileUrl(string filename)
		{
			string url = m_cdnPath;
			if (m_subDirectory.Length != 0)
			{
				Util.Path.AddSlash(ref url);
				url += m_subDirectory;
			}
			Util.Path.AddSlash(ref url);
			return url + filename;
		}
	}
}
