/*
 * Opens the engine's registry keys: the update root under HKLM and the Talretec key of a chosen hive.
 */
using Microsoft.Win32;

namespace Talretec.Update.Util
{
	public static class RegistryConfig
	{
		/// <summary>Hives in the numbering of the XML "Root" attribute (the HKEY_ order).</summary>
		public enum RootType { ClassesRoot, CurrentUser, LocalMachine, Users, PerformanceData, CurrentConfig }

		private static readonly string UPDATE_ROOT = @"Software\Talretec\Shared\TalretecUpdate";
		private static readonly string TALRETEC_ROOT = @"Software\Talretec";

		public static void OpenUpdateHKLM(ref RegistryKey key)
		{
			OpenUpdateHKLM(ref key, null);
		}

		/// <summary>Read-only update root (or a subkey of it); null when missing.</summary>
		public static void OpenUpdateHKLM(ref RegistryKey key, string subKey)
		{
			key = Registry.LocalMachine.OpenSubKey(Combine(subKey), false);
		}

		public static void OpenWriteUpdateHKLM(ref RegistryKey key)
		{
			OpenWriteUpdateHKLM(ref key, null);
		}

		/// <summary>Writable update root (or a subkey of it), created when missing.</summary>
		public static void OpenWriteUpdateHKLM(ref RegistryKey key, string subKey)
		{
			key = Registry.LocalMachine.CreateSubKey(Combine(subKey));
		}

		/// <summary>Writable Software\Talretec under the chosen hive.</summary>
		public static void OpenTalretec(ref RegistryKey key, RootType root)
		{
			RegistryKey hive;
			switch (root)
			{
				case RootType.ClassesRoot: hive = Registry.ClassesRoot; break;
				case RootType.CurrentUser: hive = Registry.CurrentUser; break;
				case RootType.Users: hive = Registry.Users; break;
				case RootType.CurrentConfig: hive = Registry.CurrentConfig; break;
				default: hive = Registry.LocalMachine; break;
			}
			key = hive.CreateSubKey(TALRETEC_ROOT);
		}

		private static string Combine(string subKey)
		{
			return string.IsNullOrEmpty(subKey) ? UPDATE_ROOT : UPDATE_ROOT + "\\" + subKey;
		}
	}
}
