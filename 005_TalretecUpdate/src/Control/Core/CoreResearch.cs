/*
 * Checks installed products against the update server's main configuration and builds the list of
 * packages to download. GetUpdateList drives the flow: it stores the protocol in m_protocol and
 * loads installed items into m_installed. For each Precedence entry, MakeUpdateList takes the
 * matching installed item and removes it, then a filter is prepared against the server and
 * packages that have products are collected. A self-update package replaces the collected list and
 * ends the search, after which MakeNewList appends NewRelease products not yet listed.
 * GetUpdateInfo reads through m_protocol, so it depends on GetUpdateList having stored a protocol
 * first.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Xml;

using Talretec.Win32;

using Talretec.Update.Control;
using Talretec.Update;
using Talretec.Update.Filter;
using Talretec.Update.Protocol;
using Talretec.Update.Util;

namespace Talretec.Update.Control.Core
{
    /// <summary>
    /// 업데이트 확인에 관련된 처리를 담당한다.
    /// </summary>
    internal class CoreResearch : CoreCommon
    {
        /// <summary>
        /// 설치된 제품 목록.
        /// </summary>
        private ArrayList m_installed = null;

        /// <summary>
        /// 업데이트 서버와의 프로토콜.
        /// </summary>
        private ProtocolBase m_protocol = null;

        /// <summary>
        /// 네트워크 연결 실패 여부로 실패인 경우 OK_Delay를 반환해야 한다.
        /// </summary>
        private bool m_network_fail = false;

        /// <summary>
        /// 업데이트 리스트를 가져온다.
        /// </summary>
        /// <param name="protocol"></param>
        /// <param name="PackageList"></param>
        /// <param name="updateXmlPath"></param>
        /// <returns></returns>
        public UpdateServerResult GetUpdateList(ProtocolBase protocol, ref ArrayList PackageList, ref string updateXmlPath)
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering CoreResearch.GetUpdateList()", UpdateServerResult.OK);

            // Kept in the field because MakeUpdateList, GetUpdateInfo and MakeUpdateList_Old all
            // work through m_protocol rather than a parameter.
            this.m_protocol = protocol;

            // Abort is checked before the installed scan so a cancelled run does no server work.
            if (this.IsAbortedRun())
            {
                return UpdateServerResult.Error_UserAbort;
            }

            // 인스톨된 정보를 획득한다
            this.m_installed = this.GetInstalledInfo();

            // 설치된 제품이 있는지 검사한다.
            UpdateServerResult ret;
            // IsLatestAll fills nLatestIndex and bDoNotSearch through ref; only its OK and
            // OK_Delay results let the search continue, and any other result is returned to the
            // caller unchanged.
            int nLatestIndex = 0;
            bool bDoNotSearch = false;
            ret = this.IsLatestAll(protocol, m_installed, ref nLatestIndex, ref bDoNotSearch);
            switch (ret)
            {
                case UpdateServerResult.OK:
                case UpdateServerResult.OK_Delay:
                    break;
                default:
                    return ret;
            }

            // When IsLatestAll decides no search is needed, the run ends as no-update before the
            // main configuration is downloaded.
            if (bDoNotSearch)
            {
                return UpdateServerResult.Success_No_Update;
            }

            // 업데이트 설정 파일의 프리세던스 설정까지 얻는다.
            ret = GetDownloadMainConfig(m_protocol, ref updateXmlPath);
            // updateXmlPath is filled by GetDownloadMainConfig through ref and is only valid when
            // it returned OK.
            if (ret != UpdateServerResult.OK)
            {
                return ret;
            }

            // 우선적으로 받아야 하는 릴리스를 찾는다.
            XmlNodeList xnList = XmlManager.getNodes("Main/Precedence", updateXmlPath);
            // With no Precedence entries there is nothing to match against installed products.
            if (xnList.Count == 0)
            {
                UpdateLog.WriteLog(true, "DEBUG: in CoreResearch.GetUpdateList(). xnList.Count == 0. Returning UpdateServerResult.Success_No_Update", UpdateServerResult.OK);
                return UpdateServerResult.Success_No_Update;
            }

            // Reset per run because the field lives on the instance and would otherwise carry a
            // failure over from an earlier call.
            this.m_network_fail = false;

            UpdateItem package = null;
            string product = null;
            FilterInterface filter = null;

            // Precedence order decides the order of PackageList and which self-update package is
            // found first.
            foreach (XmlNode xn in xnList)
            {
                package = null;
                product = XmlManager.getAttribute(xn, "Name");

                // 업데이트 목록을 작성한다.
                ret = MakeUpdateList(updateXmlPath, product, ref package, protocol);
                // MakeUpdateList fails only when updateXmlPath is empty, so this path stops the
                // whole run and raises an error event instead of skipping one product.
                if (ret != UpdateServerResult.OK)
                {
                    UpdateLog.WriteLog("MakeUpdateList Fail", ret);
                    EventManager.GetInstance().RaiseNotifyEvent(ret, UpdateControlEventArgs.States.Error);
                    return ret;
                }

                // package stays null when no installed item of this product is found, when the
                // item is already latest or has a different update version, or when its filter
                // cannot be created.
                if (package != null)
                {
                    UpdateLog.WriteLog("MakePackage Success", package.GetName());

                    // 최신버젼이라면 Skip
                    if (!package.m_isLatest)
                    {
                        if (this.IsAbortedRun())
                        {
                            return UpdateServerResult.Error_UserAbort;
                        }

                        filter = null;
                        filter = package.GetFilter();

                        // 필터가 null 인 경우
                        if (filter == null)
                        {
                            // Items without a stored filter get one built from the shared
                            // protocol; products whose filter still cannot be built are skipped.
                            filter = this.CreateFilter(m_protocol, package);
                            if (filter == null)
                            {
                                UpdateLog.WriteLog("DEBUG: in CoreResearch.GetUpdateList(). Cannot create engine", package.GetProduct());
                                continue;
                            }
                        }

                        // The protocol is shared by every package, so CDN and key must be set
                        // again here before Prepare, or the previous package's settings would be
                        // used.
                        m_protocol.SetCDN(package.GetCDN());
                        m_protocol.SetKey(package.GetKey());

                        //업데이트 서버 리스팅
                        ret = filter.Prepare(m_protocol);
                        // Any Prepare failure skips only this product; OK_Delay additionally marks
                        // a network failure so an otherwise empty result can be deferred.
                        if (ret != UpdateServerResult.OK)
                        {
                            // 실패 대신 나중에 해줘라.
                            if (ret == UpdateServerResult.OK_Delay)
                            {
                                UpdateLog.WriteLog(String.Format("DEBUG: in CoreResearch.GetUpdateList(). result == UpdateServerResult.OK_Delay", package.GetProduct()), ret);
                                m_network_fail = true;
                            }

                            UpdateLog.WriteLog(String.Format("Invalid update product ({0})", package.GetProduct()), ret);
                            continue;
                        }

                        // 업데이트할 항목이 없는 경우
                        if (filter.GetProductList().Count == 0)
                        {
                            UpdateLog.WriteLog(String.Format("No update product ({0})", package.GetProduct()), filter.GetProductList().Count);
                            continue;
                        }

                        // 리스트에 패키지 모델을 추가한다.
                        PackageList.Add(package);
                        UpdateLog.WriteLog("Add update list", package.GetProduct());

                        // 업데이트 시 셀프업데이트가 우선순위일 경우
                        if (filter.GetSelfUpdate())
                        {
                            // 다른 업데이트는 아직 우선순위가 아니므로
                            // 셀프유데이트 반환 타입을 지정하고 이전에 추가된 모든 항목을 삭제하고 현재 항목을 추가 한다.
                            ret = UpdateServerResult.OK_SelfUpdate;
                            // A self-update outranks everything: packages added from earlier
                            // Precedence entries are dropped so the list holds just this package.
                            PackageList.Clear();
                            UpdateLog.WriteLog("Clear update list", ret);
                            PackageList.Add(package);

                            UpdateLog.WriteLog(String.Format("Add SelfUpdate product ({0})", package.GetProduct()), filter.GetProductList().Count);

                            // 그리고 다른 업데이트는 진행하지 않는다.
                            if (filter.GetOnlySelfUpdate())
                            {
                                ret = UpdateServerResult.OK_OnlySelfUpdate;
                                // Both branches leave the loop, so no later Precedence entry is
                                // examined once a self-update is found; only the returned code
                                // differs.
                                break;
                            }
                            break;
                        }
                    }
                }
            }

            // OK 삭제. 업데이트가 있는 경우 OK_SelfUpdate'를 반환하기 때문
            if ((ret != UpdateServerResult.OK_SelfUpdate) && (ret != UpdateServerResult.OK_OnlySelfUpdate))
            {
                // ret is recomputed here because it may still hold a failed Prepare result from a
                // skipped product. Example: if the first product's Prepare returns OK_Delay and
                // the second is added, the result is OK; if none is added, it is OK_Delay.
                if (PackageList.Count > 0)
                {
                    ret = UpdateServerResult.OK;
                }
                else if (m_network_fail)
                {
                    UpdateLog.WriteLog(true, "DEBUG: in CoreResearch.GetUpdateList(). this.m_network_fail == true. Returning UpdateServerResult.OK_Delay", UpdateServerResult.OK);
                    ret = UpdateServerResult.OK_Delay;
                }
                else
                {
                    UpdateLog.WriteLog(true, "DEBUG: in CoreResearch.GetUpdateList(). m_network_fail == false. Returning UpdateServerResult.Success_No_Update", UpdateServerResult.OK);
                    ret = UpdateServerResult.Success_No_Update;
                }

                if (ret == UpdateServerResult.Success_No_Update)
                {
                    UpdateLog.WriteLog(true, "DEBUG: in CoreResearch.GetUpdateList(). PackageList.Count == 0", UpdateServerResult.OK);
                }
            }

            // Runs for self-update results too, so NewRelease products can be appended after the
            // self-update package.
            MakeNewList(updateXmlPath, ref PackageList);

            // A final abort check lets a cancel during the loop win over any computed result.
            if (this.IsAbortedRun())
            {
                return UpdateServerResult.Error_UserAbort;
            }

            return ret;
        }

        /// <summary>
        /// 다운로드 받을 파일 정보를 반환한다.
        /// </summary>
        /// <param name="updateXmlPath"></param>
        /// <param name="info"></param>
        public void GetUpdateInfo(ref UpdateInfo info, string updateXmlPath)
        {
            // Without an info object there is nothing to fill, and m_protocol is not touched.
            if (info == null)
            {
                return;
            }
            // The front notice page address is fixed, while the other three notice addresses come
            // from the protocol's CDN lookup.
            string FrontNoticeUrl = "http://www.vendor.example/viewer/index.html";
            string frontNoticeUri = "";
            string selectNoticeUri = "";
            string endNoticeUri = "";
            string downloadFileName = "";
            int downloadFileSize = 0;

            // File name and size are shared scratch outputs for the three lookups and are not used
            // afterwards.
            m_protocol.GetCDN("FrontNotice", ref frontNoticeUri, ref downloadFileName, ref downloadFileSize);
            m_protocol.GetCDN("SelectNotice", ref selectNoticeUri, ref downloadFileName, ref downloadFileSize);
            m_protocol.GetCDN("EndNotice", ref endNoticeUri, ref downloadFileName, ref downloadFileSize);

            // m_protocol must already be set by GetUpdateList, or these GetCDN calls have no
            // protocol to use.
            info.SetFrontNotice(FrontNoticeUrl);
            info.SetFrontNoticeUrl(frontNoticeUri);
            info.SetSelectNoticeUrl(selectNoticeUri);
            info.SetEndNoticeUrl(endNoticeUri);
        }

        /// <summary>
        /// 업데이트 받아야 하는 리스트를 만든다(현재는 Xml로 리스트를 만든다).
        /// </summary>
        /// <param name="updateXmlPath"></param>
        /// <param name="package"></param>
        /// <param name="protocol"></param>
        private UpdateServerResult MakeUpdateList(string updateXmlPath, string productName, ref UpdateItem package, ProtocolBase protocol)
        {
            // The empty path is the only failure; finding no matching item still returns OK with
            // package left null.
            if (updateXmlPath == string.Empty)
            {
                return UpdateServerResult.Not_Set;
            }

            // Only one installed item is taken per call, and it is removed from m_installed so a
            // later Precedence entry for the same product finds nothing.
            foreach (UpdateItem item in this.m_installed)
            {
                // Installed items are skipped unless their update version equals this literal, so
                // items under other control engines never enter the list.
                if (item.GetUpdateVersion() != "9.6") // 컨트롤 엔진이 다른 버젼은 제외
                {
                    continue;
                }

                if (productName == item.GetProduct())
                {
                    // Items already at the latest version are passed over, leaving package null
                    // for this product.
                    if (item.m_isLatest)
                    {
                        continue;
                    }

                    string url = string.Empty;
                    // The info URL is looked up by product name from the configuration and then
                    // given the language last chosen for notices.
                    CommonMethods.GetUpdateInfoUri(updateXmlPath, item.GetProduct(), this.m_installed, ref url);
                    Uri uri = null;
                    //Update에서 마지막에 선택된 Notice의 Language를 선택한다.
                    url = CommonMethods.SelectInfoUriLanguage(url);

                    // TryCreate leaves uri null on an unparsable or relative URL, so only an
                    // absolute address replaces the item's info URI.
                    Uri.TryCreate(url, UriKind.Absolute, out uri);
                    if (uri != null)
                    {
                        item.SetUpdaetInfoUri(uri);
                    }

                    //CDN정보를 가져오기 위해서 Filter를 생성한다. 
                    string engineSectionName = string.Empty;
                    // The subdirectory is cleared so filter creation does not inherit one from an
                    // earlier product.
                    this.m_protocol.SetSubDirectory(String.Empty);
                    // CreateFilter also returns the engine section name that SetInfoFromXml needs
                    // to load the item's details.
                    FilterInterface filter = this.CreateFilter(m_protocol, item, out engineSectionName);
                    if (filter == null)
                    {
                        UpdateLog.WriteLog("DEBUG: in CoreResearch.MakeUpdateList(). Cannot create engine", item.GetProduct());
                        continue;
                    }

                    m_protocol.SetCDN(item.GetCDN());
                    m_protocol.SetKey(item.GetKey());

                    // CDN and key are taken from the item before SetInfoFromXml reloads it from
                    // that engine section.
                    item.SetInfoFromXml(engineSectionName);
                    package = item;

                    // Removing inside the foreach is followed at once by break, because an
                    // ArrayList enumerator throws if iteration continues after the list changes.
                    m_installed.Remove(item);
                    break;
                }
            }

            return UpdateServerResult.OK;
        }

        /// <summary>
        /// 업데이트 리스트에 해당하는항목을 저장함.
        /// </summary>
        /// <param name="updateXmlPath"></param>
        /// <param name="packageList"></param>
        private void MakeNewList(string updateXmlPath, ref ArrayList packageList)
        {
            // NewRelease entries name products the user may not have installed; each becomes a new
            // package unless already in the list.
            XmlNodeList xnList = XmlManager.getNodes("Main/NewRelease", updateXmlPath);
            foreach (XmlNode xn in xnList)
            {
                string product = XmlManager.getAttribute(xn, "Name");

                if (product == string.Empty)
                {
                    continue;
                }

                // Matching is by product name only, so a product already added as an update is not
                // duplicated.
                bool add = false;
                foreach (UpdateItem item in packageList)
                {
                    if (item.GetProduct() == product)
                    {
                        add = true;
                        break;
                    }
                }

                // Unlike in MakeUpdateList, the URI is set even when TryCreate fails, so the new
                // package may carry a null info URI.
                if (!add)
                {
                    UpdateItem package = new UpdateItem();
                    package.InitializeNewPackage(product, updateXmlPath);
                    Uri uri = null;
                    string url = INIManager.GetString(_IniMain.Section.UpdateInfoPath, product, "", updateXmlPath);
                    Uri.TryCreate(url, UriKind.Absolute, out uri);
                    package.SetUpdaetInfoUri(uri);
                    packageList.Add(package);
                }
            }
        }

        private void MakeUpdateList_Old(string updateIniPath, string precedenceSection, ref ArrayList packageList)
        {
            // Reads how many old packages the precedence section lists; with a missing key the
            // count is 0 and nothing is added.
            int nOldPackageCount = INIManager.GetInt(precedenceSection, _IniMain.Key.OldPackageCount, 0, updateIniPath);

            for (int i = 0; i < nOldPackageCount; i++)
            {
                // Keys are the OldPackage name followed by the index, so a count of 2 reads the
                // keys ending in 0 and 1; an empty value skips that index.
                string oldPackageSectionName = INIManager.GetString(precedenceSection, _IniMain.Key.OldPackage + i.ToString(), string.Empty, updateIniPath);
                if (oldPackageSectionName != string.Empty)
                {
                    ArrayList oldInstallList = new ArrayList();
                    UpdateItem package = new UpdateItem();
                    package.Initialize(oldPackageSectionName, updateIniPath);

                    // An installed item belongs to this old package when the package's section has
                    // a non-empty entry keyed by the item's product.
                    foreach (UpdateItem item in m_installed)
                    {
                        string oldEngineSectionName = INIManager.GetString(oldPackageSectionName, item.GetProduct(), string.Empty, updateIniPath);
                        if (oldEngineSectionName != string.Empty)
                        {
                            FilterInterface filter = package.GetFilter();
                            // The filter is built only for the first matching item; later items
                            // reuse it, and an item whose filter cannot be built is skipped and
                            // not collected.
                            if (filter == null)
                            {
                                string engineSectionName = string.Empty;

                                filter = this.CreateFilter(m_protocol, package, out engineSectionName);
                                if (filter == null)
                                {
                                    UpdateLog.WriteLog("Can not create engine", package.GetProduct());
                                    continue;
                                }

                                package.SetInfoFromXml(engineSectionName);
                            }
                            // Matched items are collected rather than removed here, because
                            // removing from m_installed during this foreach would break the
                            // enumeration.
                            oldInstallList.Add(item);
                        }
                    }

                    // A package is kept only if some installed item produced a filter for it;
                    // otherwise it is dropped along with its matches.
                    if (package.GetFilter() != null)
                    {
                        Uri uri = null;
                        string url = INIManager.GetString(_IniMain.Section.UpdateInfoPath, oldPackageSectionName, "", updateIniPath);
                        Uri.TryCreate(url, UriKind.Absolute, out uri);
                        if (uri != null)
                        {
                            package.SetUpdaetInfoUri(uri);
                        }
                        packageList.Add(package);

                        // The old package now covers its matched installed items, so they are
                        // removed and will not be matched again by a later old package.
                        foreach (UpdateItem item in oldInstallList)
                        {
                            m_installed.Remove(item);
                        }
                        oldInstallList.Clear();
                    }
                }
            }
        }
    }
}
