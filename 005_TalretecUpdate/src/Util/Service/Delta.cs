/*
 * The engine's patcher. Delta.lst lists the files to patch, one path relative to the installed
 * folder a line ("\sub\file.dll"); the delta of each lies at the same relative path under the delta
 * folder, in VCDIFF form, applied by Debian's xdelta3.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Text;
using Talretec.Update.Control;
using Talretec.Update.Control.Core;

namespace Talretec.Update.Util.Service
{
	/// <summary>
	/// Patch walks the list file line by line. For each path it asks BeginPatchFile, decodes the
	/// delta with PatchFile, then raises AfterPatchFile. A failure on one file is recorded and the
	/// loop moves on.
	/// </summary>
	public class Delta
	{
		/// <summary>
		/// A handler returning false skips that file; if it also sets abort, the whole run stops
		/// with Error_UserAbort.
		/// </summary>
		public delegate bool Event_BeginPatchFile(object sender, string file, string filePath, ref bool abort);
		public delegate void Event_AfterPatchFile(object sender, string file, string fullpath);

		public event Event_BeginPatchFile BeginPatchFile;
		public event Event_AfterPatchFile AfterPatchFile;

		/// <summary>Patches every listed file; TRUE when all are patched. Failed files go to DeltaPhase.m_DeltaErrorList.</summary>
		public UpdateServerResult Patch(string installedDir, string deltaFilesDir, string deltaListFile)
		{
			// The flag is reset at the start of each call; the error list is only appended to
			// here.
			DeltaPhase.m_isDeltaError = false;
			if (!File.Exists(deltaListFile))
				return UpdateServerResult.FALSE;

			foreach (string line in File.ReadAllLines(deltaListFile, Encoding.UTF8))
			{
				string relPath = line.Trim();
				if (relPath.Length == 0)
					continue;
				// A leading backslash is added so that "sub\f.dll" and "\sub\f.dll" name the same
				// file.
				if (relPath[0] != '\\')
					relPath = "\\" + relPath;

				// With installedDir "C:\App\" and relPath "\sub\f.dll": installedFile is
				// "C:\App\sub\f.dll", folder is "C:\App\sub" and file is "f.dll".
				string installedFile = Path.RemoveBackslash(installedDir) + relPath;
				int split = installedFile.LastIndexOf('\\');
				string folder = installedFile.Substring(0, split);
				string file = installedFile.Substring(split + 1);

				bool abort = false;
				if (BeginPatchFile != null && !BeginPatchFile(this, file, folder, ref abort))
				{
					if (abort)
						return UpdateServerResult.Error_UserAbort;
					continue;
				}

				// The delta file sits at the same relative path under deltaFilesDir.
				if (!PatchFile(installedFile, Path.RemoveBackslash(deltaFilesDir) + relPath))
				{
					DeltaPhase.m_isDeltaError = true;
					DeltaPhase.m_DeltaErrorList.Add(relPath);
					continue;
				}

				if (AfterPatchFile != null)
					AfterPatchFile(this, file, folder);
			}
			return DeltaPhase.m_isDeltaError ? UpdateServerResult.FALSE : UpdateServerResult.TRUE;
		}

		private static bool PatchFile(string installedFile, string deltaFile)
		{
			string source = ToNative(installedFile);
			string patched = source + ".patched";
			if (!File.Exists(source) || !File.Exists(ToNative(deltaFile)))
				return false;
			try
			{
				ProcessStartInfo info = new ProcessStartInfo("xdelta3",
					string.Format("-d -f -s \"{0}\" \"{1}\" \"{2}\"", source, ToNative(deltaFile), patched));
				info.UseShellExecute = false;
				info.RedirectStandardError = true;
				using (Process process = Process.Start(info))
				{
					// Stderr is read to the end before WaitForExit so the child cannot block on a
					// full pipe.
					process.StandardError.ReadToEnd();
					process.WaitForExit();
					if (process.ExitCode != 0)
						return false;
				}
				File.Copy(patched, source, true);
				File.Delete(patched);
				return true;
			}
			catch (Exception)
			{
				return false;
			}
		}

		private static string ToNative(string path)
		{
			// On systems whose separator is "/", backslashes are converted; on Windows the path is
			// used as given.
			return System.IO.Path.DirectorySeparatorChar == '/' ? path.Replace('\\', '/') : path;
		}
	}
}
