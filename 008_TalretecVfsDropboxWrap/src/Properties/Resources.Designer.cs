namespace Talretec.Vfs.DropboxWrap.Properties
{
    using System.Globalization;
    using System.Resources;

    /// <summary>
    /// Strongly typed access to Properties/Resources.resx.
    /// </summary>
    internal class Resources
    {
        private static ResourceManager resourceMan;

        internal static ResourceManager ResourceManager
        {
            get
            {
                if (resourceMan == null)
                {
                    resourceMan = new ResourceManager("Talretec.Vfs.DropboxWrap.Properties.Resources", typeof(Resources).Assembly);
                }
                return resourceMan;
            }
        }

        internal static CultureInfo Culture { get; set; }

        internal static string IDS_Download
        {
            get { return ResourceManager.GetString("IDS_Download", Culture); }
        }

        internal static string IDS_Upload
        {
            get { return ResourceManager.GetString("IDS_Upload", Culture); }
        }
    }
}
