/*
 * Stand-in for the CabLib cabinet library (a Windows mixed-mode DLL over cabinet.dll, not served here).
 * Only the members the update engine calls. The header is read here; the extraction is handed to
 * Debian's cabextract, then each file is offered to evBeforeCopyFile and copied into place.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace CabLib
{
	public class Extract
	{
		public struct kHeaderInfo
		{
			public UInt16 u16_Files;
		}

		public struct kCabinetFileInfo
		{
			/// <summary>The folder of the file inside the cabinet, with a trailing '\' ("" at the top).</summary>
			public string s_SubFolder;
			/// <summary>The path of the file inside the cabinet.</summary>
			public string s_RelPath;
			/// <summary>The path the file is extracted to.</summary>
			public string s_FullPath;
		}

		/// <summary>Return false to skip the file.</summary>
		public delegate bool delBeforeCopyFile(kCabinetFileInfo k_Info);
		public delegate void delAfterCopyFile(string s_File, byte[] u8_ExtractMem);

		public event delBeforeCopyFile evBeforeCopyFile;
		public event delAfterCopyFile evAfterCopyFile;

		private string m_singleFile;

		/// <summary>True when the file starts with a cabinet header; h tells its file count.</summary>
		public bool IsFileCabinet(string s_CabFile, out kHeaderInfo k_HeaderInfo)
		{
			k_HeaderInfo = new kHeaderInfo();
			try
			{
				byte[] header = new byte[36];
				using (FileStream stream = File.OpenRead(s_CabFile))
					if (stream.Read(header, 0, header.Length) < header.Length)
						return false;
				if (header[0] != 'M' || header[1] != 'S' || header[2] != 'C' || header[3] != 'F')
					return false;
				k_HeaderInfo.u16_Files = BitConverter.ToUInt16(header, 28);
				return true;
			}
			catch (IOException)
			{
				return false;
			}
			catch (UnauthorizedAccessException)
			{
				return false;
			}
		}

		/// <summary>The next extraction takes only this file (path inside the cabinet) until CleanUp.</summary>
		public void SetSingleFile(string s_File)
		{
			m_singleFile = s_File;
		}

		public void CleanUp()
		{
			m_singleFile = null;
		}

		/// <summary>Extracts the cabinet into s_Folder; throws when the cabinet can't be read.</summary>
		public void ExtractFile(string s_CabFile, string s_Folder)
		{
			string work = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "cablib_" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(work);
			try
			{
				Run("-q -d \"" + work + "\" \"" + Native(s_CabFile) + "\"");
				string folder = Native(s_Folder).TrimEnd('/', '\\');
				foreach (string relPath in List(s_CabFile))
				{
					if (m_singleFile != null && string.Compare(relPath, m_singleFile, StringComparison.OrdinalIgnoreCase) != 0)
						continue;
					int split = relPath.LastIndexOf('\\');
					kCabinetFileInfo info = new kCabinetFileInfo();
					info.s_RelPath = relPath;
					info.s_SubFolder = split < 0 ? string.Empty : relPath.Substring(0, split + 1);
					info.s_FullPath = folder + "/" + relPath.Replace('\\', '/');
					string extracted = System.IO.Path.Combine(work, relPath.Replace('\\', '/'));
					if (evBeforeCopyFile != null && !evBeforeCopyFile(info))
						continue;
					Directory.CreateDirectory(System.IO.Path.GetDirectoryName(info.s_FullPath));
					File.Copy(extracted, info.s_FullPath, true);
					if (evAfterCopyFile != null)
						evAfterCopyFile(info.s_FullPath, null);
				}
			}
			finally
			{
				Directory.Delete(work, true);
			}
		}

		/// <summary>The paths inside the cabinet, in its order, with '\' separators.</summary>
		private static List<string> List(string cabFile)
		{
			List<string> names = new List<string>();
			string[] lines = Run("-l \"" + Native(cabFile) + "\"").Split('\n');
			foreach (string line in lines)
			{
				string[] columns = line.Split('|');
				if (columns.Length == 3 && columns[0].Trim().Length > 0 && char.IsDigit(columns[0].Trim()[0]))
					names.Add(columns[2].Trim().Replace('/', '\\'));
			}
			return names;
		}

		private static string Run(string arguments)
		{
			ProcessStartInfo start = new ProcessStartInfo("cabextract", arguments);
			start.UseShellExecute = false;
			start.RedirectStandardOutput = true;
			start.RedirectStandardError = true;
			using (Process process = Process.Start(start))
			{
				string output = process.StandardOutput.ReadToEnd();
				string error = process.StandardError.ReadToEnd();
				process.WaitForExit();
				if (process.ExitCode != 0)
					throw new IOException("cabextract: " + error.Trim());
				return output;
			}
		}

		private static string Native(string path)
		{
			return System.IO.Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
		}
	}
}
