using System;
using System.Net;

namespace LPM
{
    // Client of the pack list server; its address is the "ListURL" value of the update registry key.
    public class UpdateClient : DownloadClient
    {
        public UpdateClient()
            : base(LPMRegistry.GetString(LPMRegistryTarget.Update, null, "ListURL"))
        {
        }

        public string ListURL { get { return m_targetUrl; } }

        public bool CheckConnection()
        {
            try
            {
                string text;
                return ReadFromUrl(out text) == HttpStatusCode.OK;
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
