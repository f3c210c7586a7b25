/*
 * HTTP downloads from the CDN. The transfer is 003's LPM.DownloadClient (GET into a temporary file that
 * resumes with a Range request, then a move into place); HttpService asks the length first with a HEAD
 * request, which also tells whether the file is there, and checks the length of what arrived.
 */
using System;
using System.IO;
using System.Net;
using LPM;
using Talretec.Update.Control;
using Talretec.Update.Control.Core;

namespace Talretec.Update.Protocol.Download
{
	internal static class HttpService
	{
		private static readonly int TIMEOUT = 30000;

		/// <summary>OK; NO_Complete when the transfer broke off; Error_Cannot_Connect_Network when the
		/// server can't be reached; Error_Cannot_Download_File when it has no such file.</summary>
		public static UpdateServerResult DownloadEx(string url, string localPath)
		{
			DeltaPhase.m_ReadByteException = false;
			long length;
			HttpStatusCode? status = Head(url, out length);
			if (status == null)
				return UpdateServerResult.Error_Cannot_Connect_Network;
			if (status != HttpStatusCode.OK)
				return UpdateServerResult.Error_Cannot_Download_File;

			DownloadClient client = new DownloadClient(url);
			try
			{
				long written;
				client.DownloadFromUrl(localPath, out written, DownloadClient.DownloadOption.OverwriteFile | DownloadClient.DownloadOption.Resume);
			}
			catch (WebException)
			{
				return UpdateServerResult.Error_Cannot_Connect_Network;
			}
			catch (IOException)
			{
				return UpdateServerResult.Error_Invalid_Local_Path;
			}

			FileInfo file = new FileInfo(localPath);
			if (!file.Exists || (length >= 0 && file.Length != length))
			{
				DeltaPhase.m_ReadByteException = true;
				if (file.Exists)
					file.Delete();
				return UpdateServerResult.NO_Complete;
			}
			return UpdateServerResult.OK;
		}

		/// <summary>True when the server has the file; length is its Content-Length.</summary>
		public static bool IsExist(string url, out long length)
		{
			return Head(url, out length) == HttpStatusCode.OK;
		}

		/// <summary>The status of a HEAD request; null when the server can't be reached.</summary>
		private static HttpStatusCode? Head(string url, out long length)
		{
			length = 0;
			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Method = "HEAD";
				request.Timeout = TIMEOUT;
				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					length = response.ContentLength;
					return response.StatusCode;
				}
			}
			catch (WebException e)
			{
				HttpWebResponse response = e.Response as HttpWebResponse;
				return response == null ? (HttpStatusCode?)null : response.StatusCode;
			}
		}
	}
}
