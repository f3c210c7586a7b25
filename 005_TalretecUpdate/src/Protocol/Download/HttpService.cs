/*
 * HTTP downloads from the CDN: a GET into "<local>.part" that resumes with a Range request, then a
 * move into place; and a HEAD request that tells whether a file is there and its length.
 */
using System;
using System.IO;
using System.Net;
using Talretec.Update.Control;
using Talretec.Update.Control.Core;

namespace Talretec.Update.Protocol.Download
{
	internal static class HttpService
	{
		private static readonly int TIMEOUT = 30000;

		/// <summary>OK, NO_Complete when the transfer broke off (the part is kept for the next try),
		/// Error_Cannot_Connect_Network when the server can't be reached, Error_Cannot_Download_File otherwise.</summary>
		public static UpdateServerResult DownloadEx(string url, string localPath)
		{
			DeltaPhase.m_ReadByteException = false;
			string partPath = localPath + ".part";
			try
			{
				Directory.CreateDirectory(new FileInfo(localPath).DirectoryName);
				long have = File.Exists(partPath) ? new FileInfo(partPath).Length : 0;

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
				request.Timeout = TIMEOUT;
				request.ReadWriteTimeout = TIMEOUT;
				if (have > 0)
					request.AddRange(have);

				using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
				{
					bool append = have > 0 && response.StatusCode == HttpStatusCode.PartialContent;
					long expected = response.ContentLength < 0 ? -1 : response.ContentLength + (append ? have : 0);
					using (Stream input = response.GetResponseStream())
					using (FileStream output = new FileStream(partPath, append ? FileMode.Append : FileMode.Create))
					{
						byte[] buffer = new byte[65536];
						int read;
						try
						{
							while ((read = input.Read(buffer, 0, buffer.Length)) > 0)
							{
								output.Write(buffer, 0, read);
							}
						}
						catch (IOException)
						{
							DeltaPhase.m_ReadByteException = true;
							return UpdateServerResult.NO_Complete;
						}
						if (expected >= 0 && output.Length != expected)
							return UpdateServerResult.NO_Complete;
					}
				}
				if (File.Exists(localPath))
				{
					File.SetAttributes(localPath, FileAttributes.Normal);
					File.Delete(localPath);
				}
				File.Move(partPath, localPath);
				return UpdateServerResult.OK;
			}
			catch (WebException e)
			{
				if (e.Status == WebExceptionStatus.ProtocolError)
				{
					HttpWebResponse response = e.Response as HttpWebResponse;
					if (response != null && response.StatusCode == HttpStatusCode.RequestedRangeNotSatisfiable && File.Exists(partPath))
					{
						File.Delete(partPath);
						return DownloadEx(url, localPath);
					}
					return UpdateServerResult.Error_Cannot_Download_File;
				}
				return UpdateServerResult.Error_Cannot_Connect_Network;
			}
			catch (IOException)
			{
				return UpdateServerResult.Error_Invalid_Local_Path;
			}
		}

		/// <summary>True when the server has the file; length is its Content-Length.</summary>
		public static bool IsExist(string url, out long length)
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
					return response.StatusCode == HttpStatusCode.OK;
				}
			}
			catch (WebException)
			{
				return false;
			}
		}
	}
}
