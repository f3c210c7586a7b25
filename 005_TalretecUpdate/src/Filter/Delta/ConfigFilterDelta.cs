/*
 * Checks a delta update config against the installed state and builds the list of products to
 * update. Prepare must run first: it confirms the config's package name, then builds a
 * DeltaProductList that verifies each product against the server, and records the self-update
 * flags that GetSelfUpdate and GetOnlySelfUpdate later report. IsSameVersion compares the config's
 * project and delta index with the values stored under the update registry key. ExceptItem marks
 * list items so that version writing skips them.
 */
using System;
using Talretec.Update.Control;
using Talretec.Update.Core;
using Talretec.Update.Protocol;
using Talretec.Update.Util;
using Microsoft.Win32;

namespace Talretec.Update.Filter.Delta
{
    /// <summary>
    /// update from config(delta) filter.<para>
    /// This class is filter from config.
    /// </para>
    /// </summary>
    internal class ConfigFilterDelta : FilterInterface
    {
        /// <summary>
        /// Expected package name; Prepare rejects a config whose Package attribute differs from it,
        /// and also rejects it when this is empty.
        /// </summary>
        private string       m_packageName;
        private string       m_downloadPath;
        private string       m_xmlPath;
        /// <summary>
        /// Set only by Prepare and null until then, so GetProductList and ExceptItem depend on
        /// Prepare having run.
        /// </summary>
        private ProductListBase m_productList;
        /// <summary>
        /// Passed to the product list as its add-all flag, which adds every verified product
        /// regardless of its update type or delta range.
        /// </summary>
        private bool         m_newPackage;

        /// <summary>
        /// Both flags are set only when the verified list holds exactly one item, and stay false
        /// otherwise.
        /// </summary>
        private bool m_SelfUpdate;
        private bool m_OnlySelfUpdate;

        public ConfigFilterDelta(string downloadPath, string xmlPath, string packageName, bool newPackage)
        {
            m_downloadPath   = downloadPath;
            m_xmlPath        = xmlPath;
            m_packageName    = packageName;
            m_newPackage     = newPackage;
        }

        public override UpdateServerResult Prepare(ProtocolBase protocol)
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering ConfigFilterDelta.Prepare()");

            string packageName =
                XmlManager.getAttribute("Main/VersionInfo", "Package", m_xmlPath);

            // An empty expected name is rejected even if the config's attribute is also empty.
            if (packageName != m_packageName || m_packageName.Length == 0)
                return UpdateServerResult.Error_Invalid_Xml_Config;

            m_productList    = new DeltaProductList(protocol, packageName, m_newPackage, m_xmlPath, m_downloadPath);
            // An empty list has two causes. If a product check had no protocol to use, the list
            // flags a network failure and the result is OK_Delay. Otherwise nothing needed
            // updating and the result is Success_No_Update.
            if (m_productList.Count == 0)
            {
                UpdateLog.WriteLog(true, "DEBUG: in ConfigFilterDelta.Prepare(). m_productList.Count == 0");
                if (m_productList.m_network_fail==true)
                {
                    UpdateLog.WriteLog(true, "DEBUG: in ConfigFilterDelta.Prepare(). m_productList.m_network_fail == true");
                    return UpdateServerResult.OK_Delay;
                }
                return UpdateServerResult.Success_No_Update;
            }
            else
            {
                // With one item, the self-update flag comes from that item and the
                // only-self-update flag from the list, which sets it when the self-update product
                // was the only one added.
                if (m_productList.Count == 1)
                {
                    DeltaProductItem newItem = (DeltaProductItem)(m_productList[0]);
                    if (newItem.GetSelfUpdate() == true)
                        m_SelfUpdate = true;

                    if (m_productList.GetOnlySelfUpdate() == true)
                        m_OnlySelfUpdate = true;
                }
            }

            return UpdateServerResult.OK;
        }

        public override ProductListBase GetProductList()
        {
            return m_productList;
        }

        public override bool GetSelfUpdate()
        {
            return m_SelfUpdate;
        }

        public override bool GetOnlySelfUpdate()
        {
            return m_OnlySelfUpdate;
        }

        public override bool IsSameVersion(ProtocolBase protocol)
        {
            RegistryKey tmpKey = null;
            RegistryConfig.OpenUpdateHKLM(ref tmpKey, "Update");

            try
            {
                string configProject = string.Empty;
                string project = string.Empty;
                configProject = XmlManager.getAttribute("Main/VersionInfo", "Project", m_xmlPath);
                if (tmpKey != null)
                {
                    object ang = tmpKey.GetValue(_RegistryPackage.Key.Project.ToString());
                    if (ang != null)
                        project = ang.ToString();
                }

                // The installed project must match the config's and be non-empty; otherwise the
                // config counts as a different version.
                if ((configProject != project) || (project == string.Empty))
                    return false;

                if (configProject == string.Empty)
                        return true;

                // A missing registry Delta counts as 0, and Int32.Parse throws on a non-numeric
                // Delta attribute. Same version means the installed delta has reached the
                // config's: installed 4 with config 3 gives true, installed 2 with config 3 gives
                // false.
                int deltaIndex = 0;
                string deltaIndexTxt = XmlManager.getAttribute("Main/VersionInfo", "Delta", m_xmlPath);
                int newDeltaIndex = Int32.Parse(deltaIndexTxt);

                if (tmpKey != null)
                {
                    object ang = tmpKey.GetValue(_RegistryPackage.Key.Delta.ToString());
                    if (ang != null)
                        deltaIndex = Int32.Parse(ang.ToString());
                }

                if (deltaIndex >= newDeltaIndex)
                    return true;

                return false;
            }
            finally
            {
                // The registry key is closed on every return path, including an exception from
                // parsing.
                if (tmpKey != null)
                    tmpKey.Close();
            }
        }

        public override void ExceptItem(object removeSelect, bool except)
        {
            // Objects not in the current list are ignored; a marked item is skipped when product
            // versions are written.
            if (0 <= m_productList.IndexOf(removeSelect))
            {
                DeltaProductItem item = removeSelect as DeltaProductItem;
                item.EnableRemoveMark(except);
            }
        }

    } // end class ConfigFilterDelta
} // end namespace delta
