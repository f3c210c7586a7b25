/*
 * Path helpers of the engine: its work folder and the backslash-separated paths it builds.
 */
using System;
using System.IO;

namespace Talretec.Update.Util
{
	public static class Path
	{
		private static readonly string WORK_FOLDER = "TalretecUpdate";

		/// <summary>The engine's work folder: logs, the rollback record and downloads.</summary>
		public static string GetDownloadTempPath()
		{
			// Path.Combine inserts a separator after the temp path when one is missing, giving for
			// example "<temp>\TalretecUpdate".
			return System.IO.Path.Combine(System.IO.Path.GetTempPath(), WORK_FOLDER);
		}

		public static void AddBackslash(ref string path)
		{
			path = AddBackslash(path);
		}

		public static string AddBackslash(string path)
		{
			// An empty path stays empty rather than becoming "\". A path already ending in either
			// separator is left as is, so "C:\a" becomes "C:\a\" but "C:\a/" is unchanged.
			if (path.Length == 0 || path.EndsWith("\\") || path.EndsWith("/"))
				return path;
			return path + "\\";
		}

		public static void AddSlash(ref string url)
		{
			// Only "/" counts as a terminator here, so a URL ending in "\" still gets "/"
			// appended.
			if (!url.EndsWith("/"))
				url += "/";
		}

		public static string RemoveBackslash(string path)
		{
			// All trailing separators of both kinds are removed, so "C:\a\\" becomes "C:\a"; Delta
			// relies on this before appending a relative path that starts with "\".
			return path.TrimEnd('\\', '/');
		}

		public static void MakeDirectory(string path)
		{
			Directory.CreateDirectory(path);
		}

		public static void UncheckReadonly(string path)
		{
			UncheckReadonly(path, false);
		}

		public static void UncheckReadonly(string path, bool recursive)
		{
			if (File.Exists(path))
				File.SetAttributes(path, FileAttributes.Normal);
			else if (Directory.Exists(path))
				UncheckReadonly(new DirectoryInfo(path), recursive);
		}

		public static void UncheckReadonly(DirectoryInfo dir, bool recursive)
		{
			if (!dir.Exists)
				return;
			// Setting Normal clears every attribute (hidden and system as well as read-only).
			// Subfolders are processed only when recursive is true.
			dir.Attributes = FileAttributes.Normal;
			foreach (FileInfo file in dir.GetFiles())
				file.Attributes = FileAttributes.Normal;
			if (recursive)
				foreach (DirectoryInfo sub in dir.GetDirectories())
					UncheckReadonly(sub, true);
		}

		public static void RemoveDirectory(string path, bool recursive)
		{
			// Does nothing when the folder is missing.
			if (Directory.Exists(path))
				Directory.Delete(path, recursive);
		}

		/// <summary>True when filePath lies under dir (case-insensitive, either separator).</summary>
		public static bool IsIncludedPath(string dir, string filePath)
		{
			if (string.IsNullOrEmpty(dir) || string.IsNullOrEmpty(filePath))
				return false;
			// Appending the backslash keeps "C:\app" from matching "C:\apps\x.dll", while
			// "c:/APP/x.dll" still matches.
			string d = AddBackslash(dir.Replace('/', '\\')).ToLowerInvariant();
			return filePath.Replace('/', '\\').ToLowerInvariant().StartsWith(d);
		}
	}
}
