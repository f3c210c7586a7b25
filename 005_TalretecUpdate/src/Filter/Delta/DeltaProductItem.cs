/*
 * Represents one product from a delta config, combining its XML attributes with what the registry
 * and the installed file say about it. The constructor fills every field through the Set methods
 * in a fixed order, then resolves selection and visibility from the results. VerifyConfig then
 * asks the server, phase by phase, whether the product's cab files exist. It narrows the end delta
 * index to the last phase that checked out and adds up the download count and size. Delta indexes
 * are stored one above the delta number, so a stored 0 stands for the main release.
 */
using System;
using System.IO;
using System.Xml;
using Talretec.Update.Control;
using Talretec.Update.Protocol;
using Talretec.Update.Util;
using Microsoft.Win32;
using PathLib = Talretec.Update.Util.Path;

namespace Talretec.Update.Filter.Delta
{
    /// <summary>
    /// This is item of product list.<para>
    /// Value of this class is from config for product list.
    /// </para>
    /// </summary>
    internal class DeltaProductItem : IPrdocutItemBase
    {
        /// <summary>
        /// Node name under Main/Product; used as the XML path element, the registry subkey and the
        /// cab file name.
        /// </summary>
        private string  m_productName  = string.Empty;
        private string  m_name         = string.Empty;
        /// <summary>
        /// Starts from the UserSelect attribute and is then overridden by the update type in the
        /// constructor.
        /// </summary>
        private bool    m_userSelect;
        private bool    m_installed;
        private string  m_installedPath    = string.Empty;
        private string  m_oldVersion       = string.Empty;
        private string  m_newVersion       = string.Empty;

        /// <summary>
        /// Set only when the Update attribute says New and the product is not installed.
        /// </summary>
        private bool    m_newRelease;
        private bool    m_SelfUpdate;
        private bool    m_alwaysUpdate;
        private bool    m_addition;
        private bool    m_show = true;
        private string  m_project = string.Empty;
        private Uri     m_updateInfoUri;
        /// <summary>
        /// Both indexes hold a delta number plus one, parsed from the Begin and End attributes,
        /// with 0 meaning the project release itself. Example: if the prefix text from
        /// _IniPackage.Key.Delta is Delta, an End of Delta5 gives 6.
        /// </summary>
        private int     m_beginDeltaIndex;
        private int     m_endDeltaIndex;
        /// <summary>
        /// Accumulated over every phase VerifyUpdateFile accepts, so they cover the cab files of
        /// all verified phases.
        /// </summary>
        private int     m_downloadCount;
        private long    m_downloadSize;
        private bool    m_enableRemoveMark;

        /// <summary>
        /// Set by VerifyConfig only when it has no protocol to check with; the owning list copies
        /// it to report a network failure.
        /// </summary>
        public bool m_network_fail;

        /// <summary>
        /// The Set methods run in an order that matters: SetRegistryInfo must come before
        /// SetUpdateType, which reads m_installed, and the selection rules below need every flag
        /// already set.
        /// </summary>
        public DeltaProductItem(string productName, int beginDeltaIdx, string path) 
        {
            m_productName  = productName;

            SetRegistryInfo(path);
            SetName(path);
            SetNewFileVersion(path);
            SetSelfUpdate(path);
            SetProject(path);
            SetUpdateType(path);
            SetShow(path);
            SetDeltaIndex(path);
            SetEnableUserSelect(path);
            SetUpdateInfoUrl(path);

            // Selection rules applied in order: a new release that is not installed is selectable,
            // an always-update product is not, anything selectable is shown, and an addition is
            // both selectable and shown.
            if (m_newRelease && !m_installed)
                m_userSelect = true;
            if (m_alwaysUpdate)
                m_userSelect = false;
            if (m_userSelect)
                m_show       = true;

            if (m_addition)
            {
                m_userSelect = true;
                m_show = true;
            }

            // A product with no installed file still gets an install path from the package-level
            // registry key, unless it is a new release.
            if (m_installedPath == string.Empty && !m_newRelease && !m_installed)
            {
                string regKey;
                Microsoft.Win32.RegistryKey key = null;

                regKey = XmlManager.getAttribute("Main/VersionInfo", "Package", path);

                RegistryConfig.OpenUpdateHKLM(ref key, regKey);

                if (key != null)
                {
                    object value = key.GetValue(_RegistryProduct.Key.Path.ToString());
                    if (value != null)
                        m_installedPath = value.ToString();

                    key.Close();
                }
            }
            
        }

        public virtual string GetProductName()
        {
            return m_productName;
        }

        public virtual bool IsEnableUserSelect()
        {
            return m_userSelect;
        }

        /// <summary>
        /// Converts the stored begin index to a delta number, clamped at 0: stored 3 gives 2, and
        /// both 0 and 1 give 0.
        /// </summary>
        public virtual int GetBeginDeltaIndex()
        {
            int deltaIdx = m_beginDeltaIndex - 1;

            if (deltaIdx < 0)
                deltaIdx = 0;

            return deltaIdx;
        }

        /// <summary>
        /// Returns the delta number of the last delta to apply; a stored 0 gives -1.
        /// </summary>
        public virtual int GetEndDeltaIndex()
        {
            return m_endDeltaIndex - 1;
        }

        public virtual int GetBeginDeltaOrgIndex()
        {
            return m_beginDeltaIndex;
        }

        public virtual int GetEndDeltaOrgIndex()
        {
            return m_endDeltaIndex;
        }

        public virtual string GetProject()
        {
            return m_project;
        }

        /// <summary>
        /// True when the begin index stayed 0 after SetDeltaIndex, which makes the main release the
        /// first phase VerifyConfig checks.
        /// </summary>
        public virtual bool IsPossibleMain()
        {
            if (m_beginDeltaIndex != 0)
                return false;

            return true;
        }

        public virtual bool IsInstalled()
        {
            return m_installed;
        }

        public virtual bool IsNewReleae()
        {
            return m_newRelease;
        }

        public virtual string GetName()
        {
            return m_name;
        }

        public virtual void EnableRemoveMark(bool enable)
        {
            m_enableRemoveMark = enable;
        }

        public virtual bool IsRemoveMark()
        {
            return m_enableRemoveMark;
        }

        public virtual string GetInstalledPath()
        {
            return m_installedPath;
        }

        public virtual int GetDownloadCount()
        {
            return m_downloadCount;
        }

        public virtual long GetDownloadSize()
        {
            return m_downloadSize;
        }

        public virtual bool IsAlwaysUpdate()
        {
            return m_alwaysUpdate;
        }

        public virtual bool IsShowItem()
        {
            return m_show;
        }

        public virtual bool IsAddition()
        {
            return m_addition;
        }

        public virtual Uri GetUpdateInfoUri()
        {
            return m_updateInfoUri;
        }

        public virtual string GetOldVersion()
        {
            return m_oldVersion;
        }

        public virtual string GetNewVersion()
        {
            return m_newVersion;
        }

        public virtual bool GetSelfUpdate()
        {
            return m_SelfUpdate;
        }

        /// <summary>
        /// Begin and End attributes take the form prefix plus number, where the prefix is the text
        /// of _IniPackage.Key.Delta. A value equal to the product's Project attribute means the
        /// project release, index 0.
        /// </summary>
        private void SetDeltaIndex(string path)
        {
            string beginTxt;
            string endTxt;
            string project = XmlManager.getAttribute("Main/Product/" + m_productName, "Project", path);
            endTxt = _IniPackage.Key.Delta.ToString();

            m_beginDeltaIndex = 0;
            string deltaEndIndexTxt = XmlManager.getAttribute("Main/Product/" + m_productName, "End", path);
            // A value no longer than the prefix is not parsed and leaves the index unchanged.
            if (deltaEndIndexTxt != project && endTxt.Length < deltaEndIndexTxt.Length)
                m_endDeltaIndex = Int32.Parse(deltaEndIndexTxt.Substring(endTxt.Length)) + 1;
            beginTxt = XmlManager.getAttribute("Main/Product/" + m_productName, "Begin", path);
            if (beginTxt == project)
            {
                m_beginDeltaIndex = 0;
            }
            else
            {
                // With prefix Delta, a Begin of Delta0 gives 1, marking delta 0 as the first to
                // apply.
                if (endTxt.Length < beginTxt.Length)
                    m_beginDeltaIndex = Int32.Parse(beginTxt.Substring(endTxt.Length)) + 1;
            }

            string packageName =
                XmlManager.getAttribute("Main/VersionInfo", "Package", path);

            // When the product's registry Project matches, its registry Delta moves the begin past
            // what is already installed: registry 2 with a begin of 1 gives 3. A begin already
            // above the registry value is kept.
            if (packageName != string.Empty)
            {
                Microsoft.Win32.RegistryKey key = null;
                RegistryConfig.OpenUpdateHKLM(ref key, packageName + "\\" + m_productName);

                if (key != null)
                {
                    object value = key.GetValue(_RegistryProduct.Key.Project.ToString());

                    if (value != null && value.ToString() == project)
                    {
                        value = key.GetValue(_RegistryProduct.Key.Delta.ToString());
                        if (value != null)
                        {
                            int deltaIndex = Int32.Parse(value.ToString());

                            if (m_beginDeltaIndex <= deltaIndex)
                                m_beginDeltaIndex = deltaIndex + 1;
                        }
                    }
                    key.Close();
                }
            }

            // End equal to the project means only the project release itself is offered, so the
            // end index is 0.
            beginTxt = XmlManager.getAttribute("Main/Product/" + m_productName, "End", path);
            if (beginTxt == project)
            {
                m_endDeltaIndex = 0;
                return;
            }

            if (endTxt.Length < beginTxt.Length)
                m_endDeltaIndex = Int32.Parse(beginTxt.Substring(endTxt.Length)) + 1;
        }

        private void SetEnableUserSelect(string path)
        {
            string userSelectTxt = 
                XmlManager.getAttribute("Main/Product/" + m_productName, "UserSelect", path);
            // Any value other than the Disable text, including an empty one, leaves the product
            // user-selectable; the comparison is case-sensitive.
            m_userSelect = (_IniPackage.Value.Disable.ToString() == userSelectTxt) ? false : true;
        }

        /// <summary>
        /// A product counts as installed only when its registry key has a FilePath value naming an
        /// existing file. Installed products also get an old and new version and an install path,
        /// read from the product key or else the package key.
        /// </summary>
        private void SetRegistryInfo(string path)
        {
            string regKey;
            Microsoft.Win32.RegistryKey key = null;

            regKey = XmlManager.getAttribute("Main/VersionInfo", "Package", path);

            RegistryConfig.OpenUpdateHKLM(ref key, regKey + "\\" + m_productName);

            if (key != null)
            {
                object filePath = key.GetValue(_RegistryProduct.Key.FilePath.ToString());
                if (filePath != null)
                {
                    if (SetFileVersionInfo(path, filePath.ToString()))
                    {
                        m_installed = true;
                    }
                    else
                    {
                        m_installed = false;
                        key.Close();
                        return;
                    }
                }
                else
                {
                    m_installed = false;
                    key.Close();
                    return;
                }

                filePath = key.GetValue(_RegistryProduct.Key.Path.ToString());
                if (filePath != null)
                    m_installedPath = filePath.ToString();
                else
                {
                    Microsoft.Win32.RegistryKey key1 = null;
                    RegistryConfig.OpenUpdateHKLM(ref key1, regKey);

                    if (key1 != null)
                    {
                        filePath = key1.GetValue(_RegistryProduct.Key.Path.ToString());
                        if (filePath != null)
                            m_installedPath = filePath.ToString();

                        key1.Close();
                    }
                }

                key.Close();
            }
            else
                m_installed = false;
        }

        /// <summary>
        /// Returns false when the file is missing. A file without a version resource gets old
        /// version 0; otherwise separators are normalized, so 1, 0, 2, 5 becomes 1.0.2.5.
        /// </summary>
        private bool SetFileVersionInfo(string path, string filePath)
        {
            FileInfo fi = new FileInfo(filePath);
            if (fi.Exists == true)
            {
                System.Diagnostics.FileVersionInfo fvi =
                    System.Diagnostics.FileVersionInfo.GetVersionInfo(fi.FullName);

                if (fvi.FileVersion == null)
                {
                    m_oldVersion = "0";
                    m_newVersion = XmlManager.getAttribute(
                        "Main/Product/" + m_productName, "NewVersion", path);
                    return true;
                }

                m_oldVersion = fvi.FileVersion;
                m_oldVersion = m_oldVersion.Replace(",", ".");
                m_oldVersion = m_oldVersion.Replace(" ", "");

                m_newVersion = XmlManager.getAttribute(
                    "Main/Product/" + m_productName, "NewVersion", path);
            }
            else
                return false;

            return true;
        }

        private void SetProject(string path)
        {
            m_project = XmlManager.getAttribute("Main/Product/" + m_productName, "Project", path);
        }

        /// <summary>
        /// Chooses which registry value holds the display name: Name_Enu when a machine-wide
        /// NorthAmerica value exists, otherwise by locale ID. The product node name is used when no
        /// name value is found.
        /// </summary>
        private void SetName(string path)
        {
            string regKey;
            Microsoft.Win32.RegistryKey key = null;
            string registryKey;
            object tmpList = null;
            string languageKey = string.Empty;

            regKey = XmlManager.getAttribute("Main/VersionInfo", "Package", path);
            RegistryConfig.OpenUpdateHKLM(ref key, regKey + "\\" + m_productName);

            if (key != null)
            {
                RegistryKey tmpKey = Registry.LocalMachine.OpenSubKey("Software\\Talretec\\Shared\\ExecuteOption96");
                if (tmpKey != null)
                {
                    tmpList = tmpKey.GetValue("NorthAmerica");
                    tmpKey.Close();
                }

                if (tmpList == null)
                {
                    registryKey = "Software\\TALRETEC\\Global Settings\\9.6\\User Locales";
                    RegistryKey userLocalKey = Registry.CurrentUser.OpenSubKey(registryKey);
                    registryKey = "Software\\TALRETEC\\Global Settings\\9.6\\User Locales";
                    RegistryKey localMachineUserLocalKey = Registry.LocalMachine.OpenSubKey(registryKey);

                    object userLocalList = null;
                    object localMachineUserLocalList = null;
                    System.Globalization.CultureInfo uiLanguage = System.Globalization.CultureInfo.InstalledUICulture;

                    if (userLocalKey != null)
                    {
                        userLocalList = userLocalKey.GetValue("LCID");
                        userLocalKey.Close();
                    }

                    if (localMachineUserLocalKey != null)
                    {
                        localMachineUserLocalList = localMachineUserLocalKey.GetValue("LCID");
                        localMachineUserLocalKey.Close();
                    }

                    // Locale precedence is the current user's LCID, then the machine's, then the
                    // installed UI culture. The casts expect DWORD values; other value kinds throw
                    // InvalidCastException.
                    int userLocalValue = 0;

                    if (userLocalList == null && localMachineUserLocalList == null)
                        userLocalValue = uiLanguage.LCID;

                    else if (userLocalList != null)
                        userLocalValue = (int)userLocalList;

                    else if (localMachineUserLocalList != null)
                        userLocalValue = (int)localMachineUserLocalList;

                    // Only 1033 selects Name_Enu; 1042 and every other locale read the plain Name
                    // value.
                    switch (userLocalValue)
                    {
                        case 1033:  //LANG_ENGLISH   English
                            languageKey = "Name_Enu";
                            break;
                        case 1042:
	                        languageKey = "Name";
	                        break;
                        default:
	                        languageKey = "Name";
                            break;
                    }
                }
                else 
                    languageKey = "Name_Enu";

                tmpList = key.GetValue(languageKey);

                // Falls back to Name when the language-specific value is absent.
                if (tmpList != null)
                    m_name = tmpList.ToString();
                else
                {
                    tmpList = key.GetValue("Name");

                    if (tmpList != null)
                        m_name = tmpList.ToString();
                }

                key.Close();
            }

            if ( m_name.Length == 0 )
                m_name = m_productName;
        }

        private void SetNewFileVersion(string path)
        {
            m_newVersion = XmlManager.getAttribute("Main/Product/" + m_productName, "NewVersion", path);
        }

        /// <summary>
        /// Self-update only when the attribute exactly matches the True text; case matters here,
        /// unlike in SetShow.
        /// </summary>
        private void SetSelfUpdate(string path)
        {
            string selfTxt = 
                XmlManager.getAttribute("Main/Product/" + m_productName, "SelfUpdate", path);

            m_SelfUpdate = (_IniPackage.Value.True.ToString() == selfTxt) ? true : false;
        }

        /// <summary>
        /// Always forces the update, New marks a new release only when nothing is installed, and
        /// Addition marks an add-on. An empty or other value leaves all three flags off.
        /// </summary>
        private void SetUpdateType(string path)
        {
            m_alwaysUpdate = false;
            string updateTxt = 
                XmlManager.getAttribute("Main/Product/" + m_productName, "Update", path);

            if (updateTxt.Length != 0)
            {
                if (_IniPackage.Value.Always.ToString() == updateTxt)
                {
                    m_alwaysUpdate = true;
                    return;
                }
                else if (_IniPackage.Value.New.ToString() == updateTxt)
                {
                    m_alwaysUpdate = false;
                    if (!m_installed)
                    {
                        m_newRelease = true;
                        return;
                    }
                }
                else if (_IniPackage.Value.Addition.ToString() == updateTxt)
                {
                    m_addition = true;
                }
            }
        }

        /// <summary>
        /// Hidden only when Show equals the False text ignoring case; a missing or any other value
        /// shows the item.
        /// </summary>
        private void SetShow(string path)
        {
            m_show = true;
            string showTxt = XmlManager.getAttribute("Main/Product/" + m_productName, "Show", path);

            if (showTxt.Length != 0)
            {
                if (_IniPackage.Value.False.ToString().ToLower() == showTxt.ToLower())
                {
                    m_show = false;
                }
            }
        }

        /// <summary>
        /// A value that is not an absolute URI leaves m_updateInfoUri null, since TryCreate sets
        /// its out argument to null on failure.
        /// </summary>
        private void SetUpdateInfoUrl(string path)
        {
            string infoTxt = XmlManager.getAttribute("Main/Product/" + m_productName, "Information", path);
            if (infoTxt != string.Empty)
            {
                Uri.TryCreate(infoTxt, UriKind.Absolute, out m_updateInfoUri);
            }
        }

        /// <summary>
        /// check for files in delta config.<para>
        /// if file exist in server, hash download count and size.
        /// </para>
        /// </summary>
        /// <param name="protocol"></param>
        /// <returns></returns>
        public bool VerifyConfig(ProtocolBase protocol)
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering DeltaProductItem.VerifyConfig()");

            // Without a protocol nothing can be checked, and this is flagged as a network failure
            // so the list reports a delay rather than no update.
            m_network_fail = false;
            if (protocol == null)
            {
                UpdateLog.WriteLog(true, "DEBUG: in DeltaProductItem.VerifyConfig(). protocol == null");
                m_network_fail=true;
                return false;
            }

            // begin is the last delta number already covered and end the last one offered.
            // Example: stored begin 3 and end 6 give begin 2 and end 5, so phases 3, 4 and 5 are
            // checked.
            int begin = GetBeginDeltaIndex();
            int end = m_endDeltaIndex - 1;

            // possible main
            if (IsPossibleMain() == true)
            {
                // When the main release is possible it must verify, and if no delta lies past
                // begin the product is done.
                if (VerifyUpdateFile(protocol, _IniPackage.Section.Main.ToString()) == false)
                {
                    UpdateLog.WriteLog(true, "DEBUG: in DeltaProductItem.VerifyConfig(). VerifyUpdateFile() == false");
                    return false;
                }

                if (end <= begin)
                    return true;
            }

            bool success = false;

            // possible each delta
            while (begin < end)
            {
                // Each phase is checked even after a failure, and m_endDeltaIndex moves to the
                // latest phase that verified. If phases 3 and 4 pass and 5 fails, it becomes 5, so
                // GetEndDeltaIndex reports 4.
                begin++;

                string phase = string.Empty;
                phase += string.Format("{0}{1}", _IniPackage.Key.Delta, begin);
                    
                if (VerifyUpdateFile(protocol, phase) == true)
                {
                    m_endDeltaIndex = begin + 1;
                    success = true;
                }
            }

            // Returns false when no delta phase verified, even if the main release did.
            if (success == true)
                return true;

            UpdateLog.WriteLog(true, "DEBUG: Leaving DeltaProductItem.VerifyConfig()");

            return false;
        }

        private bool VerifyUpdateFile(ProtocolBase protocol, string phase)
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering DeltaProductItem.VerifyUpdateFile().");

            // download product cab file
            UpdateServerResult result;
            // Downloads the product's cab for one phase into a fixed temp file and deletes any
            // earlier copy first; resetting the attributes lets Delete work on a read-only file.
            string temp = PathLib.GetDownloadTempPath();
            PathLib.AddBackslash(ref temp);
            temp = temp + @"PrepareTemp\" + m_productName + ".cab";
            if (File.Exists(temp) == true)
            {
                File.SetAttributes(temp, FileAttributes.Normal);
                File.Delete(temp);
            }

            // The phase name selects the server subdirectory for this download and the existence
            // checks below.
            protocol.SetSubDirectory(phase);

            result = protocol.DownloadFile(m_productName + ".cab", temp);
            if (result != UpdateServerResult.OK)
            {
                UpdateLog.WriteLog(true, "DEBUG: in DeltaProductItem.VerifyUpdateFile(). protocol.DownloadFile() != UpdateServerResult.OK");
                return false;
            }

            // The downloaded cab is loaded into XmlManager with the protocol's key and then read
            // through its temp path for the DownLoad nodes.
            string key = protocol.GetKey();
            XmlManager.addXml(temp, key);

            long fileTotalSize = 0;

            // ctb에 connectFile의 수 만큼 download size count 한다.
            XmlNodeList list = XmlManager.getNodes("Main/DownLoad", temp);
            foreach (XmlNode node in list)
            {
                long fileSize = 0;
                string productName = string.Empty;

                string cabName = XmlManager.getAttribute(node, "Name");

                // Every listed file must exist on the server under product/cabName, and one
                // missing file fails the whole phase. The fixed self-update cab path skips that
                // check and adds nothing to the size.
                productName = string.Format(@"{0}/{1}", GetProductName(), cabName);
                if (productName != @"TalretecUpdate/TalretecUpdate.cab" && protocol.IsExist(productName, out fileSize) == false)
                {
                    UpdateLog.WriteLog(true, "DEBUG: in DeltaProductItem.VerifyUpdateFile(). protocol.IsExist() == false");
                    return false;
                }
                else
                {
                    fileTotalSize += fileSize;

                    // For a self-update product, the shared UpdateMain.m_SelfUpdateUri ends up
                    // holding the last listed path.
                    if (m_SelfUpdate == true)
                    {
                        UpdateMain.m_SelfUpdateUri = productName;
                    }
                }
            }
            
            // Counts and sizes add up across phases, so a product verified over several deltas
            // reports their sum.
            m_downloadCount += list.Count;
            m_downloadSize += fileTotalSize;

            UpdateLog.WriteLog(true, "DEBUG: Leaving DeltaProductItem.VerifyUpdateFile().");

            return true;
        }

    } // end class DeltaProductItem
} // end namespace delta
