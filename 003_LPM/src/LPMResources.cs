/*
 * Loads localized UI strings on first use. It picks an embedded resource assembly that matches the
 * current UI culture, loads it from bytes, and reads one .resources stream from it into a static
 * dictionary. The properties at the end look up fixed keys, and every failure yields null.
 */
using System;
using System.Resources;
using System.IO;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Linq;
using System.Reflection;
using System.Globalization;

namespace LPM
{
    public class LPMResources
    {
        static Dictionary<string, string> strings;

        /// <summary>
        /// Tries three names in order. First it looks for any name containing the full IETF tag
        /// with underscores, so "ja-JP" is searched as "ja_JP". Next it tries the base name plus
        /// the two-letter language. Last it falls back to the English assembly. It returns null
        /// when the chosen resource stream does not exist.
        /// </summary>
        private static Assembly LoadResourceAssembly(CultureInfo ci)
        {
            string assemblyBaseName = "LPM.EmbeddedResources";
            string assemblyNameEn = assemblyBaseName + ".LanguagePackSetupTool.Resources.dll";

            string assemblyName = null;
            string langName = ci.IetfLanguageTag.Replace("-", "_");
            Assembly asm = Assembly.GetExecutingAssembly();
            string[] arNames = asm.GetManifestResourceNames();

            assemblyName = (from x in arNames where x.Contains(langName) select x).FirstOrDefault();

            if (assemblyName == null)
            {
                assemblyName = (from x in arNames where x.Contains(assemblyBaseName + "." + ci.TwoLetterISOLanguageName) select x).FirstOrDefault();
            }

            if (assemblyName == null)
            {
                assemblyName = assemblyNameEn;
            }

            using (Stream stream = asm.GetManifestResourceStream(assemblyName))
            {
                if (stream == null) return null;
                byte[] ba = new BinaryReader(stream).ReadBytes((int)stream.Length);
                return Assembly.Load(ba);
            }
        }

        /// <summary>
        /// Inside the loaded assembly it tries the full IETF tag, then the two-letter language,
        /// then en-US, then a fixed English name. The dictionary is assigned before loading, so a
        /// load that throws leaves it empty. GetString then returns null for every key without
        /// reloading.
        /// </summary>
        private static void LoadStrings(CultureInfo ci)
        {
            strings = new Dictionary<string, string>();

            string resourceBaseName = "LanguagePackSetupTool";
            String resourceNameEn = resourceBaseName + ".Resources.LanguagePackSetupTool.resources";
            Assembly res = LoadResourceAssembly(ci);
            string[] arNames = res.GetManifestResourceNames();

            string resourceName = null;

            resourceName = (from x in arNames where x.Contains(resourceBaseName + "." + ci.IetfLanguageTag) select x).FirstOrDefault();

            if (resourceName == null)
            {
                resourceName = (from x in arNames where x.Contains(resourceBaseName + "." + ci.TwoLetterISOLanguageName) select x).FirstOrDefault();
            }

            if (resourceName == null)
            {
                resourceName = (from x in arNames where x.Contains(resourceBaseName + ".en-US") select x).FirstOrDefault();
            }

            if (resourceName == null)
            {
                resourceName = resourceNameEn;
            }

            using (ResourceReader reader = new ResourceReader(
                res.GetManifestResourceStream(resourceName)
            ))
            {
                IDictionaryEnumerator e = reader.GetEnumerator();
                while (e.MoveNext())
                {
                    var key = e.Key as string;
                    var val = e.Value as string;
                    strings.Add(key, val);
                }
            }
        }


        /// <summary>
        /// Loads the strings for CurrentUICulture on the first call. A missing key returns null,
        /// and any exception is logged and also gives null.
        /// </summary>
        public static string GetString(string key)
        {
            try
            {
                if (strings == null) LoadStrings(CultureInfo.CurrentUICulture);
                if (strings == null) return null;
                if (!strings.Keys.Contains(key)) return null;
                return strings[key];
            }
            catch(Exception e)
            {
                Program.WriteLine(e.ToString());
                return null;
            }
        }

        /// <summary>
        /// Each property reads one fixed key through GetString, so it is null when that key is
        /// absent.
        /// </summary>
        public static string Message_Fail { get { return GetString("IDS_MSG_FAIL"); } }
        public static string Message_Fail_PostInstall { get { return GetString("IDS_MSG_FAIL_POSTINSTALL"); } }
        public static string Message_Progress { get { return GetString("IDS_MSG_PROGRESS"); } }
        public static string AppName { get { return GetString("IDS_APP_NAME"); } }
        public static string Caption_Fail { get { return GetString("IDS_CAPTION_FAIL"); } }
    }
}
