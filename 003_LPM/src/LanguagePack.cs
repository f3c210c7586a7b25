namespace LPM
{
    public class LanguagePack
    {
        public LanguagePack(string langTag)
        {
            LangTag = langTag;
        }

        public string LangTag { get; private set; }
        public string Product { get; set; }
        // the installer on the pack server (from the pack list)
        public string UpdateURL { get; internal set; }
        // the installed version, or the version on the list when the pack is not installed
        public string CurrentVersion { get; internal set; }
        public string UpdateVersion { get; internal set; }
        public bool Installed { get; internal set; }
    }
}
