/*
 * Opens registry keys under one of three fixed roots in the 32-bit view of LocalMachine. It also
 * offers small helpers that read, write or delete one string value. OpenKey turns any failure into
 * null, so each helper returns null or does nothing when the key cannot be opened.
 */
using System;
using Microsoft.Win32;
using System.Security.Principal;


namespace LPM
{
    public class LPMRegistry
    {
        /// <summary>
        /// The root comes from regTarget, and subPath is appended when it is not empty. The key is
        /// opened writable and is created only when create is true. The base key is disposed here,
        /// but the caller owns and must dispose the returned key.
        /// </summary>
        public static RegistryKey OpenKey(LPMRegistryTarget regTarget, string subPath,
            bool create = false)
        {
            try
            {
                using (RegistryKey baseKey = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    String rootPath = null;
                    if (regTarget == LPMRegistryTarget.Update)
                    {
                        rootPath = Constants.UpdateRegistrySubKey;
                    }
                    else if (regTarget == LPMRegistryTarget.Download)
                    {
                        rootPath = Constants.DownloadRegistrySubKey;
                    }
                    else if (regTarget == LPMRegistryTarget.Installation)
                    {
                        rootPath = Constants.InstallInformationSubKey;
                    }

                    if (rootPath == null) return null;

                    if (!String.IsNullOrEmpty(subPath))
                    {
                        rootPath = rootPath + "\\" + subPath;
                    }

                    RegistryKey rk = baseKey.OpenSubKey(rootPath, true);
                    if (rk == null)
                    {
                        if (create) rk = baseKey.CreateSubKey(rootPath);
                    }

                    return rk;
                }
            }
            catch (Exception)
            {
                // Covers an unknown target as well as errors such as missing access rights.
                return null;
            }
        }

        public static string GetString(LPMRegistryTarget regTarget, string subPath, string name)
        {
            using (RegistryKey rk = OpenKey(regTarget, subPath))
            {
                if (rk == null) return null;
                // Returns null when the value does not exist.
                return (string)rk.GetValue(name);
            }
        }

        /// <summary>
        /// Creates the key path if needed before writing.
        /// </summary>
        public static void SetString(LPMRegistryTarget regTarget, string subPath, string name, string value)
        {
            using (RegistryKey rk = OpenKey(regTarget, subPath, true))
            {
                if (rk == null) return;
                rk.SetValue(name, value);
            }
        }

        public static void DeleteValue(LPMRegistryTarget regTarget, string subPath, string name)
        {
            using (RegistryKey rk = OpenKey(regTarget, subPath, true))
            {
                if (rk == null) return;
                // The false argument makes a missing value a no-op instead of an exception.
                rk.DeleteValue(name, false);
            }
        }
    }
}
