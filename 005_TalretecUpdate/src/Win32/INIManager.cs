/*
 * INI files, read and written in managed code with the rules of the Windows profile calls:
 * section and key names are matched without case, a missing file or key gives the default.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Talretec.Win32
{
	/// <summary>
	/// Every call rereads the whole file, and SetString rewrites it. The lock orders these calls
	/// only within this process.
	/// </summary>
	public static class INIManager
	{
		private static readonly object s_lock = new object();

		public static string GetString(object section, object key, string def, string file)
		{
			lock (s_lock)
			{
				string[] lines = Read(file);
				int index = FindKey(lines, section.ToString(), key.ToString());
				if (index < 0)
					return def;
				string line = lines[index];
				// The value is everything after the first '=', trimmed, so "Key = a=b" gives
				// "a=b"; quotes and comments are not stripped.
				return line.Substring(line.IndexOf('=') + 1).Trim();
			}
		}

		public static int GetInt(object section, object key, int def, string file)
		{
			int value;
			// A missing key or non-numeric text such as "12abc" gives def.
			return int.TryParse(GetString(section, key, string.Empty, file), out value) ? value : def;
		}

		public static void SetString(string section, string key, string value, string file)
		{
			lock (s_lock)
			{
				List<string> lines = new List<string>(Read(file));
				int index = FindKey(lines.ToArray(), section, key);
				string entry = key + "=" + value;
				if (index >= 0)
				{
					lines[index] = entry;
				}
				else
				{
					int sectionIndex = FindSection(lines.ToArray(), section);
					if (sectionIndex < 0)
					{
						// A section that does not exist yet is appended at the end of the file
						// together with the new entry.
						lines.Add("[" + section + "]");
						lines.Add(entry);
					}
					else
					{
						int end = sectionIndex + 1;
						while (end < lines.Count && !lines[end].TrimStart().StartsWith("["))
							end++;
						// The entry goes after the last non-blank line of the section, before the
						// blank lines that separate it from the next header.
						while (end > sectionIndex + 1 && lines[end - 1].Trim().Length == 0)
							end--;
						lines.Insert(end, entry);
					}
				}
				// The whole file is rewritten as UTF-8; Encoding.UTF8 writes a byte order mark.
				File.WriteAllLines(file, lines.ToArray(), Encoding.UTF8);
			}
		}

		private static string[] Read(string file)
		{
			return File.Exists(file) ? File.ReadAllLines(file, Encoding.UTF8) : new string[0];
		}

		private static int FindSection(string[] lines, string section)
		{
			for (int i = 0; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				// Header names are trimmed and compared without case, so "[ Main ]" matches
				// "main"; the first matching header wins.
				if (line.StartsWith("[") && line.EndsWith("]") &&
					string.Compare(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			return -1;
		}

		private static int FindKey(string[] lines, string section, string key)
		{
			int start = FindSection(lines, section);
			if (start < 0)
				return -1;
			for (int i = start + 1; i < lines.Length; i++)
			{
				string line = lines[i].Trim();
				// The search ends at the next header. A line whose '=' is its first character is
				// never matched, and the first matching key wins.
				if (line.StartsWith("["))
					break;
				int eq = line.IndexOf('=');
				if (eq > 0 && string.Compare(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase) == 0)
					return i;
			}
			return -1;
		}
	}
}
