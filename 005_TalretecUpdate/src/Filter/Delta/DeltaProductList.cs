/*
 * Builds the list of products a delta config offers for this installation and writes their applied
 * versions back to the registry. The constructor first works out which delta range could apply,
 * using the config's Delta and the package's registry Project and Delta. It then creates a
 * DeltaProductItem for each child of Main/Product and keeps those that verify against the server
 * and qualify. When a self-update product is present, the list is narrowed to it. After an update,
 * WriteUpdateVersion records each unmarked item's project and last delta under the package key,
 * and later runs read these back as their starting point.
 */
using System;
using System.Xml;
using Microsoft.Win32;
using Talretec.Update.Control;
using Talretec.Update.Core;
using Talretec.Update.Protocol;
using Talretec.Update.Util;

namespace Talretec.Update.Filter.Delta
{
    /// <summary>
    /// This is list of product item as delta.<para>
    /// There are items as productItem class in this class.
    /// </para>
    /// </summary>
    internal class DeltaProductList : ProductListBase
    {
        /// <summary>
        /// True when the registry project differs from the config's, meaning the main release can
        /// apply.
        /// </summary>
        private bool m_applyPossibleMain;
        /// <summary>
        /// Stored as delta number plus one, like the item indexes; see SetApplyPossible.
        /// </summary>
        private int m_applyPossibleBeginDelta;
        private int m_applyPossibleEndDelta;
        private bool m_OnlySelfUpdate;

        public DeltaProductList(
            ProtocolBase protocol,
            string packageName, 
            bool addAll, 
            string path, 
            string downloadRoot)
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering DeltaProductList()");
            PackageName = packageName;
            DownloadRoot = downloadRoot;

            SetApplyPossible(path);

            // applying type(pacth, service pack) or not
            int tmpBeginDeltaIdx = m_applyPossibleBeginDelta;

            string configProject = XmlManager.getAttribute("Main/VersionInfo", "Project", path);

            RegistryKey tmpKey = null;
            RegistryConfig.OpenUpdateHKLM(ref tmpKey, packageName);
            if (tmpKey != null)
            {
                tmpBeginDeltaIdx = 0;

                object ang = tmpKey.GetValue(_RegistryPackage.Key.Project.ToString());
                if (ang != null)
                {
                    if (ang.ToString() == configProject)
                        tmpBeginDeltaIdx = m_applyPossibleBeginDelta;
                }
                tmpKey.Close();
            }

            // product
            XmlNode productsNode = XmlManager.getNode("Main/Product", path);
            XmlNodeList productList = productsNode.ChildNodes;

            bool containsselfUpdate = false;
            DeltaProductItem pItem = null;

            foreach (XmlNode productNode in productList)
            {
                string nodeName = productNode.Name;

                DeltaProductItem item = new DeltaProductItem(nodeName, tmpBeginDeltaIdx, path);

                // Items that fail verification are dropped even with addAll; only a missing
                // protocol turns that into a list-level network failure.
                if (item.VerifyConfig(protocol) == false)
                {
                    if (item.m_network_fail==true)
                    {
                        UpdateLog.WriteLog(true, string.Format("DEBUG: in DeltaProductList.DeltaProductList(). item.m_network_fail == true. item: {0}", item.ToString()));
                        m_network_fail = true;
                    }
                    continue;
                }
                // If several products are self-update, the last verified one is kept.
                if (item.GetSelfUpdate() == true)
                {
                    containsselfUpdate = true;
                    pItem = item;
                }

                // && binds tighter than ||, so with addAll every verified item is added. Otherwise
                // the item must be always-update, installed, new or an addition, and its end index
                // must be above its begin.
                if ((addAll == true || (item.IsAlwaysUpdate() || item.IsInstalled() || item.IsNewReleae() || item.IsAddition()) && item.GetEndDeltaOrgIndex() > item.GetBeginDeltaOrgIndex()))
                    this.Add(item);
            }

            ReleaseProject = XmlManager.getAttribute("Main/VersionInfo", "Project", path);

            string releaseDelta = XmlManager.getAttribute("Main/VersionInfo", "Delta", path);
            // Int32.Parse throws if the config's Delta is not a number.
            ReleaseDelta = Int32.Parse(releaseDelta);

            if (containsselfUpdate == true)
            {
                string tmpProject = XmlManager.getAttribute("Main/Product/TalretecUpdate", "Project", path);
                string tmpDelta = "0";

                // A self-update product alone in the list sets the only-self-update flag. With any
                // other count, including zero, the list is replaced by the self-update item alone.
                if (Count == 1)
                    m_OnlySelfUpdate = true;
                else
                {
                    Clear();
                    Add(pItem);
                }

                // Publishes the self-update project, a fixed delta of 0, and the release project
                // and delta to static fields on UpdateMain.
                UpdateMain.m_SelfUpdateProject = tmpProject;
                UpdateMain.m_SelfUpdateDelta = tmpDelta;
                UpdateMain.m_UtilsProject = ReleaseProject;
                UpdateMain.m_UtilsDelta = releaseDelta;
                
            }
        }

        /// <summary>
        /// Example: a registry Delta of 2 is stored as 3 and returned as 2; a stored 0 or 1 returns
        /// 0.
        /// </summary>
        public override int GetPossibleBeginDelta()
        {
            int deltaIdx = m_applyPossibleBeginDelta - 1;

            if (deltaIdx < 0)
                deltaIdx = 0;

            return deltaIdx;
        }

        public override bool GetOnlySelfUpdate()
        {
            return m_OnlySelfUpdate;
        }

        /// <summary>
        /// Last delta number in the config: a config Delta of 5 is stored as 6 and returned as 5.
        /// </summary>
        public override int GetPossibleEndDelta()
        {
            return m_applyPossibleEndDelta - 1;
        }

        /// <summary>
        /// Same as the parameterless overload, but each product key's current Project and Delta
        /// values are recorded with the rollback before they are overwritten.
        /// </summary>
        public void WriteUpdateVersion(Rollback rollback)
        {
            // write to product begin
            RegistryKey key = null;

            RegistryConfig.OpenWriteUpdateHKLM(ref key, PackageName);
            if (key == null)
                return;

            foreach (DeltaProductItem item in this)
            {
                // Items marked through EnableRemoveMark are skipped, so their stored version stays
                // as it was.
                if (item.IsRemoveMark() == false)
                {
                    RegistryKey productKey = null;
                    productKey = key.OpenSubKey(item.GetProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (productKey == null)
                        productKey = key.CreateSubKey(item.GetProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree);

                    rollback.AddRegistryValue(productKey, _RegistryProduct.Key.Project.ToString());
                    rollback.AddRegistryValue(productKey, _RegistryProduct.Key.Delta.ToString());

                    if (productKey != null)
                    {
                        productKey.SetValue(_RegistryProduct.Key.Project.ToString(), item.GetProject(), RegistryValueKind.String);
                        // Writes the end delta number, which the item's SetDeltaIndex reads on the
                        // next run to start one past it: writing 4 makes the next begin 5.
                        productKey.SetValue(_RegistryProduct.Key.Delta.ToString(), item.GetEndDeltaIndex(), RegistryValueKind.DWord);

                        productKey.Close();
                    }
                }
            }

            key.Close();
            // write to product end
        }

        public override void WriteUpdateVersion()
        {
            // write to product begin
            RegistryKey key = null;

            RegistryConfig.OpenWriteUpdateHKLM(ref key, PackageName);
            if (key == null)
                return;

            foreach (DeltaProductItem item in this)
            {
                // Marked items are skipped here as in the rollback overload.
                if (item.IsRemoveMark() == false)
                {
                    RegistryKey productKey = null;
                    productKey = key.OpenSubKey(item.GetProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree);
                    if (productKey == null)
                        productKey = key.CreateSubKey(item.GetProductName(), RegistryKeyPermissionCheck.ReadWriteSubTree);

                    if (productKey != null)
                    {
                        productKey.SetValue(_RegistryProduct.Key.Project.ToString(), item.GetProject(), RegistryValueKind.String);
                        productKey.SetValue(_RegistryProduct.Key.Delta.ToString(), item.GetEndDeltaIndex(), RegistryValueKind.DWord);

                        productKey.Close();
                    }
                }
            }

            key.Close();
        }

        /// <summary>
        /// Without a registry Project the stored project is empty, so any non-empty config project
        /// makes the main release applicable. The begin becomes the registry Delta plus one only
        /// when the projects match; for example, config Delta 5 and registry Delta 2 give begin 3
        /// and end 6.
        /// </summary>
        private void SetApplyPossible(string path)
        {
            string packageName;
            string lastProject;

            packageName = XmlManager.getAttribute("Main/VersionInfo", "Package", path);
            lastProject = XmlManager.getAttribute("Main/VersionInfo", "Project", path);

            string configProject = "";

            RegistryKey key = null;
            RegistryConfig.OpenUpdateHKLM(ref key, packageName);
            if (key != null)
            {
                object ang = null;
                ang = key.GetValue(_RegistryPackage.Key.Project.ToString());
                if (ang != null)
                    configProject = ang.ToString();
                key.Close();
                key = null;
            }

            m_applyPossibleMain = (lastProject != configProject) ? true : false;

            string endDeltaIndex = XmlManager.getAttribute("Main/VersionInfo", "Delta", path);
            m_applyPossibleEndDelta = Int32.Parse(endDeltaIndex) + 1;
            m_applyPossibleBeginDelta = 0;

            if (m_applyPossibleMain == false)
            {
                RegistryKey key1 = null;
                RegistryConfig.OpenUpdateHKLM(ref key1, packageName);

                if (key1 != null)
                {
                    object val = key1.GetValue(_RegistryPackage.Key.Delta.ToString());
                    if (val != null)
                        m_applyPossibleBeginDelta = Int32.Parse(val.ToString()) + 1;

                    key1.Close();
                }
            }
        }
    } // end class DeltaProductList
} // end namespace delta
