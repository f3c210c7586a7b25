// Stand-in for a language pack installer (a Windows setup program that can't run here).
// A copy of this exe named {Product}_{Version}_{LangTag}.exe is a pack: "/install" records the pack
// in the Installation registry key where LanguagePackSetupTool reads it, "/uninstall" removes it.
using System;
using System.IO;
using System.Reflection;
using Microsoft.Win32;

namespace LanguagePackInstaller
{
    internal static class Program
    {
        private const string InstallInformationSubKey = @"SOFTWARE\Talretec\LanguagePack\Installation";

        private static int Main(string[] args)
        {
            string path = Assembly.GetEntryAssembly().Location;
            string[] parts = Path.GetFileNameWithoutExtension(path).Split('_');
            if (parts.Length < 3)
            {
                Console.Error.WriteLine("not a pack: " + path);
                return 1;
            }
            string langTag = parts[parts.Length - 1];
            string version = parts[parts.Length - 2];
            string product = string.Join("_", parts, 0, parts.Length - 2);
            string key = InstallInformationSubKey + "\\" + product + "\\" + langTag;
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
            {
                if (Array.IndexOf(args, "/uninstall") >= 0)
                {
                    baseKey.DeleteSubKeyTree(key, false);
                    Console.WriteLine("uninstalled " + product + " " + langTag);
                    return 0;
                }
                using (RegistryKey rk = baseKey.CreateSubKey(key))
                {
                    rk.SetValue("Version", version);
                    rk.SetValue("Installer", path);
                }
                Console.WriteLine("installed " + product + " " + version + " " + langTag);
                return 0;
            }
        }
    }
}
