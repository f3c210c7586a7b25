/*
 * Downloads the files of one update package phase from an update server, checks them, and applies
 * them to an installation directory while recording rollback entries. SetDirectory derives the
 * rollback, install-temp and temp paths from the download path. Download then runs once per
 * product: it reads the product's configuration cabinet, fetches each listed file and its optional
 * verify list, checks each file's Authenticode signature, and keeps a ProductInfoItem for the
 * product. Apply walks those records. It first lets a self-update take over; otherwise it applies
 * each file by delta patch, copy, cabinet or font extraction, checks sizes and MD5 hashes, then
 * writes registry values and runs the listed programs. Finalize deletes the paths the
 * configuration lists, and the Get*Count methods give progress step totals for each stage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using Microsoft.Win32;
using System.Diagnostics;
using System.Runtime.InteropServices;
using CabLib;
using Talretec.Update.Util;
using Talretec.Update.Core;
using Talretec.Update.Filter;
using Talretec.Update.Control.Core.Net;
using Talretec.Update.Control.Core.Net.Enum;
using Talretec.Update.Control.Core.Entity;
using Talretec.Update.Control.Core.Service;
using Talretec.Update.Control.Core.DataBase.MSSQL;
using Talretec.Update.Util.Service;
using System.Security.Cryptography;
using Talretec.Update.Control;
using System.Security.Cryptography.X509Certificates;
using Talretec.Win32;
using Talretec.Update;
using Talretec.Update.Protocol;
using Path = Talretec.Update.Util.Path;

namespace Talretec.Update.Control.Core
{
    /// <summary>
    /// 패키지를 DownLoad, Apply 처리한다.
    /// </summary>
    class DeltaPhase
    {
        #region Var
        /// <summary>
        /// Subfolder inside a delta cabinet whose entries are the patch inputs;
        /// delta_extract_evBeforeCopyFile compares entries against it case-insensitively, with a
        /// trailing backslash.
        /// </summary>
        private readonly static string DELTA_FolderName = "Delta";
        /// <summary>
        /// Name of the list file that ApplyDelta extracts on its own first and then passes to
        /// Delta.Patch.
        /// </summary>
        private readonly static string DELTA_ListFileName = "Delta.lst";

        /// <summary>
        /// Static, so it is shared by every DeltaPhase instance. ApplyDelta reads it after
        /// Delta.Patch to decide whether to download the entries collected in m_DeltaErrorList
        /// again.
        /// </summary>
        public static bool m_isDeltaError = false;
        /// <summary>
        /// Relative entries of files that failed to patch. ApplyDelta clears the list before
        /// patching and walks it afterwards to fetch each whole file again.
        /// </summary>
        public static ArrayList m_DeltaErrorList = new ArrayList();
        /// <summary>
        /// Chooses which ErrCode text Download writes to the registry when an item ends as
        /// NO_Complete.
        /// </summary>
        public static bool m_ReadByteException = false;
        #endregion

        #region member
        /// <summary>
        /// Set by SetDirectory to the download path plus "_Rollback". Rollback copies mirror the
        /// installed relative paths under it.
        /// </summary>
        private string m_rollbackDirectory;
        /// <summary>
        /// Target of the self-update cabinet extraction. Apply also installs into it for a new
        /// package that has no installed path.
        /// </summary>
        private string m_installTempDirectory;
        /// <summary>
        /// Base of every installed path. Apply may fill it in when it is null, and
        /// ApplySpecialSelfUpdate may strip its trailing backslash.
        /// </summary>
        private string m_installedDirectory;
        private string m_rollbackFile;
        private string m_package;
        /// <summary>
        /// Download path with the package name cut off its end. ApplyDelta and ExecuteFile append
        /// package + "\BuildFile\" to it for fallback downloads.
        /// </summary>
        private string m_TempDirecotry;

        /// <summary>
        /// Given to Apply. Each apply step registers a rollback record before it changes a file,
        /// key or value, then calls ClearTmpRec.
        /// </summary>
        private Rollback m_rollback;

        /// <summary>
        /// Holds one ProductInfoItem per product whose Download call completed. Apply, Finalize and
        /// the count methods iterate it.
        /// </summary>
        private ArrayList m_productInfo = new ArrayList();        
        /// <summary>
        /// Last protocol passed to Download that reached the item loop. The fallback downloads in
        /// ApplyDelta and ExecuteFile depend on it having been set.
        /// </summary>
        Talretec.Update.Protocol.ProtocolBase m_Protocol;

        /// <summary>
        /// One file listed under Main/DownLoad in a product's configuration, with where it was
        /// saved locally and how Apply should treat it.
        /// </summary>
        private class DownloadItem
        {
            /// <summary>
            /// class 데이터 설정
            /// </summary>
            /// <param name="productName">제품 명</param>
            /// <param name="node">XML 노드</param>
            /// <param name="downloadPath">다운로드 형재 경로</param>
            public DownloadItem(string productName, XmlNode node, string downloadPath, string path)
            {
                // Both flags start false. Download sets IsProgress around the transfer and sets
                // IsDownloadOK from the transfer's result.
                this.IsDownloadOK = false;
                this.IsProgress = false;

                // Remote and local names are relative to the product. For example, productName
                // "Prod", Name "Pkg.cab" and downloadPath "D:\dl\P1" give Filename "Prod\Pkg.cab"
                // and DownloadPath "D:\dl\P1\Prod\Pkg.cab".
                this.Filename = productName + "\\";
                this.Filename += XmlManager.getAttribute(node, "Name");
                this.DownloadPath = Path.AddBackslash(downloadPath) + this.Filename;

                // An empty Verify attribute leaves both verify fields empty. Download then skips
                // the verify download, and IsVerifyApplyedFile returns OK without checking.
                string verifyValue = XmlManager.getAttribute(node, "Verify");
                if (verifyValue != string.Empty)
                {
                    this.VerifyFilename = productName + "\\" + verifyValue;
                    this.VerifyDownloadPath = Path.AddBackslash(downloadPath) + this.VerifyFilename;
                }
                else
                {
                    this.VerifyFilename = string.Empty;
                    this.VerifyDownloadPath = string.Empty;
                }

                // Mode and Extract are read from attributes of the same node; text GetMode does
                // not recognize falls back to Cabinet.
                string mode = XmlManager.getAttribute(node, "Mode");
                this.Mode = GetMode(mode);

                mode = XmlManager.getAttribute(node, "Extract");
                this.Extract = IsExtract(mode);
            }

            /// <summary>
            /// Compares against the enum member names exactly and case-sensitively, so a missing or
            /// unmatched Mode such as "copy" yields Cabinet.
            /// </summary>
            private Mode GetMode(string mode)
            {
                if (mode == Mode.Delta.ToString())
                {
                    return Mode.Delta;
                }
                else if (mode == Mode.Copy.ToString())
                {
                    return Mode.Copy;
                }
                else if (mode == Mode.Cabinet.ToString())
                {
                    return Mode.Cabinet;
                }
                else if (mode == Mode.Special_SelfUpdate.ToString())
                {
                    return Mode.Special_SelfUpdate;
                }
                else if (mode == Mode.Special_FontInstall.ToString())
                {
                    return Mode.Special_FontInstall;
                }
                return Mode.Cabinet;
            }

            /// <summary>
            /// Only the exact text "True" enables extraction. "true" or an empty value gives false,
            /// which makes Apply skip Delta, Cabinet and font items.
            /// </summary>
            private bool IsExtract(string mode)
            {
                if (mode != "True")
                {
                    return false;
                }
                return true;
            }


            /// <summary>
            /// 파일, 이름
            /// </summary>
            public string Filename { get; set; }

            /// <summary>
            /// 다운로드 파일 경로
            /// </summary>
            public string DownloadPath { get; protected set; }

            /// <summary>
            /// 다운로드 OK 여부
            /// </summary>
            public bool IsDownloadOK { get; set; }

            /// <summary>
            /// 프로그래스바 표시 여부
            /// </summary>
            public bool IsProgress { get; set; }

            /// <summary>
            /// 압츅 여부
            /// </summary>
            public bool Extract { get; set; }

            /// <summary>
            /// 처리 모드
            /// </summary>
            public Mode Mode { get; protected set; }

            /// <summary>
            /// 검증 파일명
            /// </summary>
            public string VerifyFilename { get; protected set; }

            /// <summary>
            /// 검증 파일 다운로드 경로
            /// </summary>
            public string VerifyDownloadPath { get; protected set; }
        }
        
        /// <summary>
        /// Per-product record kept by Download: the local configuration cabinet that the XML
        /// queries read, the downloaded items, and the release identifiers passed on to a
        /// self-updater.
        /// </summary>
        private class ProductInfoItem
        {
            #region member
            public ArrayList DownloadItemList = new ArrayList();
            public string Path = String.Empty;
            public int RleaseDelta;
            public string ReleaseProejct = string.Empty;
            public string ProductName = String.Empty;
            #endregion
        }

        /// <summary>
        /// How Apply handles an item. Special_SelfUpdate items are handled only in SpecialApply and
        /// have no case in Apply's switch.
        /// </summary>
        private enum Mode
        {
            Delta,
            Copy,
            Cabinet,
            Special_SelfUpdate,
            Special_FontInstall,
        }
        #endregion
                
        #region Download
        /// <summary>
        /// 파일경로를 설정한다.
        /// </summary>
        /// <param name="package">package 명</param>
        /// <param name="phase">phase 명</param>
        /// <param name="downloadPath">다운로드 경로</param>
        /// <param name="installedPath">Update하는 경로</param>
        public void SetDirectory(string package, string phase, string downloadPath, string installedPath)
        {
            this.m_package = package;                        
            this.m_installedDirectory = installedPath;
           
            // With downloadPath "C:\Tmp\PkgA" and phase "P1", the rollback directory is
            // "C:\Tmp\PkgA_Rollback", the rollback file is "C:\Tmp\PkgA_Rollback.rec" and the
            // install temp is "C:\Tmp\PkgA_InstallTemp\P1".
            this.m_rollbackDirectory = downloadPath + "_Rollback";
            this.m_rollbackFile = this.m_rollbackDirectory + ".rec";
            this.m_installTempDirectory = downloadPath + "_InstallTemp\\" + phase;
            // Cuts package.Length characters off the end, so package "PkgA" leaves "C:\Tmp\". This
            // relies on downloadPath ending with the package name, and Substring throws if
            // downloadPath is shorter than the package name.
            this.m_TempDirecotry = downloadPath.Substring(0,downloadPath.Length-package.Length);
        }

        /// <summary>
        /// 패키지 설치 설정을 읽어 패키지 파일을 다운로드한다.
        /// </summary>
        /// <param name="protocol">프로토콜 종류</param>
        /// <param name="phase">phase 명</param>
        /// <param name="releaseProject">License ID or TCBID 또는 UPID</param>
        /// <param name="releaseDelta">DeltaVersion</param>
        /// <param name="product">패키지 XML 정보</param>
        /// <param name="downloadPath">다운로드 경로</param>
        public UpdateServerResult Download(ProtocolBase protocol,
                                           string phase,
                                           string releaseProject, 
                                           int releaseDelta, 
                                           IPrdocutItemBase product, 
                                           string downloadPath)
        {
            // Checked before any network work, so an abort raised earlier stops the phase at once.
            if (Interrupter.IsAbortedRun_WithEvent())
            {
                return UpdateServerResult.Error_UserAbort;
            }            

            // Remote names below resolve inside the phase subdirectory until it is reset to "" at
            // the end of a successful run; the early returns leave it set.
            protocol.SetSubDirectory(phase);
            UpdateLog.WriteLogResumePoint(true, string.Format("Download directory {0}", phase), UpdateServerResult.OK);

            // Local files land under downloadPath\phase, mirroring the remote subdirectory.
            Path.AddBackslash(ref downloadPath);
            downloadPath += phase;

            // A product marked for removal downloads nothing and adds no ProductInfoItem, so Apply
            // and Finalize do nothing for it.
            if (product.IsRemoveMark())
            {
                UpdateLog.WriteLog(true, string.Format("Remove mark {0}", product.GetProductName()), UpdateServerResult.OK);
                return UpdateServerResult.OK;
            }

            UpdateServerResult hr;
            string remoteName;
            string localName;

            ProductInfoItem nProductInfo = new ProductInfoItem();
            
            // The product's configuration is a cabinet named after the product, for example
            // "Prod.cab" saved as downloadPath\P1\Prod.cab.
            remoteName = product.GetProductName() + ".cab";
            localName = downloadPath;
            localName += "\\" + product.GetProductName() + ".cab";

            hr = UpdateServerResult.OK;
            // A product with no configuration cabinet on the server is logged and skipped with OK
            // instead of failing the phase.
            if (protocol.IsExist(remoteName)) // 상태파일은 다운로드 스킵이 가능함
            {
                // The configuration is fetched again when IsProgressOK is true or when no local
                // copy exists; otherwise the existing local copy is reused.
                if (UpdateLog.IsProgressOK() == true || System.IO.File.Exists(localName) == false)
                {
                    hr = protocol.DownloadFile(remoteName, localName);
                    if (hr != UpdateServerResult.OK)
                    {
                        // NO_Complete is logged as a partial download and every other result as a
                        // failed one; both are returned to the caller.
                        if (hr == UpdateServerResult.NO_Complete)
                        {
                            UpdateLog.WriteLog(false, string.Format("Partial Download update file {0}", remoteName), hr);
                        }
                        else
                        {
                            UpdateLog.WriteLog(false, string.Format("Fail Download update file {0}", remoteName), hr);
                        }
                        return hr;
                    }
                }

                // Passes the local file and the protocol's key to XmlManager.addXml before the XML
                // queries below read from the file.
                string key = protocol.GetKey();
                XmlManager.addXml(localName, key);

                UpdateLog.WriteLogResumePoint(true, string.Format("Update config file {0}", remoteName), UpdateServerResult.OK);

                // Filled in here, but added to m_productInfo only after every item has downloaded
                // and passed its checks.
                nProductInfo.Path = localName;
                nProductInfo.ProductName = product.GetProductName();
                nProductInfo.ReleaseProejct = releaseProject;
                nProductInfo.RleaseDelta = releaseDelta;
            }
            else
            {
                UpdateLog.WriteLog(false, string.Format("Update config file {0}", remoteName), hr);
                return UpdateServerResult.OK;
            }     

            // Each Main/DownLoad node becomes one DownloadItem, downloaded, signature-checked and,
            // when named, followed by its verify list.
            XmlNodeList nodeList = XmlManager.getNodes("Main/DownLoad", localName);   // 다운로드할 파일들의 정보를 가져옴
            foreach (XmlNode node in nodeList)
            {
                if (Interrupter.IsAbortedRun_WithEvent())
                {
                    return UpdateServerResult.Error_UserAbort;
                }

                DownloadItem item = new DownloadItem(product.GetProductName(), node, downloadPath, localName);
                item.IsProgress = true;
                // Remembered for ApplyDelta and ExecuteFile, which make fallback downloads after
                // Download has returned.
                this.m_Protocol = protocol;
                hr = protocol.DownloadFile(item.Filename, item.DownloadPath);
                item.IsDownloadOK = hr == UpdateServerResult.OK ? true : false;
                item.IsProgress = false;

                // Any item failure returns at once. nProductInfo is then discarded, so the product
                // contributes nothing to Apply, not even the items already downloaded.
                if (hr != UpdateServerResult.OK)
                {
                    if (hr == UpdateServerResult.NO_Complete)
                    {
                        UpdateLog.WriteLog(false, string.Format("Partial Download update file {0}", item.Filename), hr);

                        // Error_ReadByteException 오류를 레지스트리에 기록
                        RegistryKey nReg;
                        // On a partial transfer, an ErrCode string is left under the shared update
                        // key in HKLM. Nothing is written if the key cannot be opened.
                        // Registry.SetValue gets the key's full name from nReg.ToString().
                        nReg = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate");
                        if (nReg != null)
                        {
                            if (m_ReadByteException == false)
                            {
                                Registry.SetValue(nReg.ToString(), "ErrCode", "Error_Partial_Download_No_Complete", RegistryValueKind.String);
                            }
                            else
                            {
                                Registry.SetValue(nReg.ToString(), "ErrCode", "Error_ReadByteException", RegistryValueKind.String);
                            }
                            nReg.Close();
                        }
                    }
                    else
                    {
                        UpdateLog.WriteLog(false, string.Format("Fail Download update file {0}", item.Filename), hr);
                    }

                    return hr;
                }

                // 다운로드한 cab 파일의 서명검사 진行
                RegistryKey nnReg;

                // Every downloaded item, whatever its Mode, must pass IsVerifyDigitalSignature
                // before its verify list is fetched. A failure records an ErrCode and stops the
                // product.
                if (!IsVerifyDigitalSignature(item.DownloadPath))
                {
                    nnReg = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate");
                    if (nnReg != null)
                    {
                        Registry.SetValue(nnReg.ToString(), "ErrCode", "Error_Invalid_Digital_Signature", RegistryValueKind.String);
                        nnReg.Close();
                    }
                    return UpdateServerResult.Error_Invalid_Digital_Signature;
                }

                // The verify list is downloaded only when the node named one. Its lines are
                // checked against the installed files after apply, by IsVerifyApplyedFile.
                if (item.VerifyFilename != string.Empty && item.VerifyDownloadPath != string.Empty)
                {
                    hr = protocol.DownloadFile(item.VerifyFilename, item.VerifyDownloadPath);
                    if (hr != UpdateServerResult.OK)
                    {
                        if (hr == UpdateServerResult.NO_Complete)                        
                        {
                            UpdateLog.WriteLog(false, string.Format("Partial Download update file {0}", item.VerifyFilename), hr);
                        }
                        else
                        {
                            UpdateLog.WriteLog(false, string.Format("Fail Download update file {0}", item.VerifyFilename), hr);
                        }

                        return hr;
                    }
                }

                // One progress step is raised per item; GetDownloadCount counts the same steps.
                UpdateLog.WriteLogResumePoint(item.IsDownloadOK, string.Format("Download update file {0}", item.Filename), hr);
                EventManager.RaiseNotifyProgress();

                // For Copy items, Filename becomes the bare Name, for example "Pkg.cab" instead of
                // "Prod\Pkg.cab", so ApplyCopy installs the file directly under the installed
                // directory. DownloadPath keeps the product folder.
                if (item.Mode == Mode.Copy)
                {
                    // install될 파일 이름으로 저장해 준다.
                    item.Filename = XmlManager.getAttribute(node, "Name");
                }

                nProductInfo.DownloadItemList.Add(item);
            }

            this.m_productInfo.Add(nProductInfo);
            
            // Reset so that later calls on the same protocol do not resolve inside this phase.
            protocol.SetSubDirectory("");
            return UpdateServerResult.OK;
        }
        #endregion

        /// <summary>
        /// 다운로드 횟수를 가져온다.
        /// </summary>
        public int GetDownloadCount()
        {
            // Equals the number of RaiseNotifyProgress calls Download made for the products it
            // kept.
            int nCount = 0;
            foreach (ProductInfoItem item in this.m_productInfo)
            {
                nCount += item.DownloadItemList.Count;
            }
            return nCount;
        }

        /// <summary>
        /// 적용 횟수를 가져온다.
        /// </summary>
        public int GetApplyCount()
        {
            // Totals Apply's progress steps: one per file extracted from each item's cabinet, plus
            // two per product for the registry and execute notifications.
            int nCount = 0;
            foreach (ProductInfoItem product in this.m_productInfo)            
            {
                foreach (DownloadItem item in product.DownloadItemList)
                {  
                    #region Cab파일 파일 갯수
                    Extract nExtract = new Extract();
                    CabLib.Extract.kHeaderInfo nKHeaderInfo;
                    // Reads only the cabinet header; u16_Files is its entry count. A cabinet with
                    // 5 entries adds 4, leaving out the one list file named in the trailing
                    // comment.
                    nExtract.IsFileCabinet(item.DownloadPath, out nKHeaderInfo);

                    int nFileCount = nKHeaderInfo.u16_Files - 1; // cab 파일 갯수 - Control.lst
                    #endregion
                    nCount += nFileCount;
                }
                // Matches the two RaiseNotifyProgress calls that Apply makes for each product,
                // after ApplyRegistry and after ExecuteFile.
                nCount += 2; // 레지스트리 갯수 + 실행파일필 
            }
            return nCount;
        }

        /// <summary>
        /// 완료 횟수를 가져온다.
        /// </summary>
        public int GetFinalizeCount()
        {
            // Finalize raises exactly one progress notification, however many products there are.
            return 1;
        }

        public string GetPackage()
        {
            return this.m_package;
        }
                
        #region Apply
        /// <summary>
        /// 다운로드한 패키지를 적용한다.
        /// </summary>
        public UpdateServerResult Apply(bool newPackage, Rollback rollback)
        {
            UpdateServerResult hr = UpdateServerResult.OK;

            // A self-update is tried first. OK_Terminate means an updater process took over, so
            // the normal apply is skipped. SpecialApply returns Not_Set when no item ended that
            // way, and that result falls through to the normal pass.
            hr = this.SpecialApply();
            switch (hr)
            {
                case UpdateServerResult.OK:
                    return hr;

                case UpdateServerResult.OK_Terminate:
                    return hr;
            }

            hr = UpdateServerResult.OK;
            // The rollback is stored before any apply step, because the extraction handlers and
            // registry steps use it.
            this.m_rollback = rollback;
            // For a new package with no installed path, files go into the install-temp directory
            // instead.
            if (newPackage && this.m_installedDirectory == null)
            {
                this.m_installedDirectory = this.m_installTempDirectory;
            }

            UpdateLog.WriteLog(this.m_package, "Begin apply file");
            foreach (ProductInfoItem info in this.m_productInfo)
            {
                foreach (DownloadItem item in info.DownloadItemList)
                {
                    if (Interrupter.IsAbortedRun_WithEvent())
                    {
                        return UpdateServerResult.Error_UserAbort;
                    }

                    hr = UpdateServerResult.OK;
                    // When IsProgressOK is false, the item's file work and verification are
                    // skipped and hr stays OK, so only its resume point is logged.
                    if (UpdateLog.IsProgressOK() == true)
                    {
                        switch (item.Mode)
                        {
                            case Mode.Delta:
                                // Items with Extract false are skipped entirely, including the
                                // resume point. Copy items are applied whatever their Extract
                                // value, and Special_SelfUpdate items match no case and go
                                // straight to verification.
                                if (item.Extract == false)
                                {
                                    continue;
                                }
                                hr = ApplyDelta(item);
                                break;
                            case Mode.Copy:
                                hr = ApplyCopy(item);
                                break;
                            case Mode.Cabinet:
                                if (item.Extract == false)
                                {
                                    continue;
                                }
                                hr = ApplyCabinet(item);
                                break;
                            case Mode.Special_FontInstall:
                                if (item.Extract == false)
                                {
                                    continue;
                                }
                                hr = ApplyFont(item);
                                break;
                        }
                        // Verification runs only after a successful apply step. It checks the size
                        // and MD5 of each installed file named in the item's verify list.
                        if (hr == 0)
                        {
                            hr = IsVerifyApplyedFile(item);
                        }
                    }

                    // The first failing item ends Apply; the registry and execute steps for that
                    // product then never run.
                    if (hr != UpdateServerResult.OK)
                    {
                        UpdateLog.WriteLog(false, string.Format("{0}_Path:{1}", item.Mode, item.Filename), hr);
                        return hr;
                    }
                    UpdateLog.WriteLogResumePoint(true, string.Format("{0}_Path:{1}", item.Mode, item.Filename), hr);
                }

                UpdateLog.WriteLog(this.m_package, "End apply file");

                UpdateLog.WriteLog(this.m_package, "Begin apply registry");
                // Registry and execute steps run per product, after all of its files, and each
                // raises one progress step that GetApplyCount counts.
                ApplyRegistry(info);
                UpdateLog.WriteLog(this.m_package, "End apply registry");
                EventManager.RaiseNotifyProgress();

                UpdateLog.WriteLog(this.m_package, "Begin execute file");
                hr = ExecuteFile(info);
                UpdateLog.WriteLog(this.m_package, "End execute file");
                EventManager.RaiseNotifyProgress();
                // A failed execute step stops Apply before any later product is processed.
                if (hr != UpdateServerResult.OK)
                {
                    return hr;
                }
            }

            return hr;
        }
        #endregion
                
        #region Finalize
        /// <summary>
        /// 패키지 다운로드 및 적용을 마친후 필요한 건수를 수행한다...
        /// </summary>
        public void Finalize()
        {
            // delete
            foreach (ProductInfoItem productInfo in this.m_productInfo)
            {
                // Main/Delete paths use the same product-prefixed syntax as Execute paths and are
                // resolved by XmlPathToLocalPath.
                XmlNodeList nodeList = XmlManager.getNodes("Main/Delete", productInfo.Path);   // 삭제할 파일들의 정보를 가져옴
                foreach (XmlNode node in nodeList)
                {
                    string path = XmlManager.getAttribute(node, "Path");
                    path = XmlPathToLocalPath(path);

                    // Files are made writable before deletion. Directories are deleted recursively
                    // after the read-only flags in the tree are cleared. A path that exists as
                    // neither is ignored.
                    if (File.Exists(path) == true)
                    {
                        Talretec.Update.Util.Path.UncheckReadonly(path);
                        File.SetAttributes(path, FileAttributes.Normal);
                        File.Delete(path);
                    }
                    else if (Directory.Exists(path) == true)
                    {
                        Talretec.Update.Util.Path.UncheckReadonly(path, true);
                        Directory.Delete(path, true);
                    }
                }
                UpdateLog.WriteLog(this.m_package, productInfo.Path);
            }
            EventManager.RaiseNotifyProgress();
        }
        #endregion
                
        #region 전자서명 검증
       
        // 전자서명 비교
        private static readonly String SIGNATURE_O = "O=\"SAMPLESOFT. INC,\"";
        /// <summary>
        /// Both the O= and the CN= fragment must appear in the signer's subject name for
        /// IsVerifyDigitalSignature to accept a file.
        /// </summary>
        private static readonly String SIGNATURE_CN = "CN=\"SAMPLESOFT. INC,\"";
        
        /// <summary>
        /// Win32 trust check. A return value of 0 means the file's signature and certificate chain
        /// were accepted.
        /// </summary>
        [DllImport("wintrust.dll", CharSet = CharSet.Unicode)]
        private static extern int WinVerifyTrust(IntPtr hwnd, ref Guid pgActionID, IntPtr pWVTData);

        // Authenticode 서명 및 인증서 체인 검증 (WINTRUST_ACTION_GENERIC_VERIFY_V2)
        private static bool IsAuthenticodeValid(string filePath)
        {
            // Off Windows the check is delegated to Authenticode.Verify; the unmanaged structures
            // below are built only on Windows.
            if (!Authenticode.IsWindows)
            {
                return Authenticode.Verify(filePath);
            }
            // Sizes and offsets depend on the pointer size p. WINTRUST_FILE_INFO takes four
            // pointer-sized slots, 16 or 32 bytes. The union pointer in WINTRUST_DATA follows
            // three pointers and three DWORDs: 3*4+12=24 on 32-bit, and 3*8+12=36 rounded up to 40
            // for 8-byte alignment on 64-bit.
            int p = IntPtr.Size;
            int fileInfoSize = 4 * p;
            int dataSize = (p == 8) ? 80 : 48;
            int fileOffset = (p == 8) ? 40 : 24;

            // The three blocks are unmanaged, so they stay in place during the native call; the
            // finally block frees them even if the call throws.
            IntPtr pPath = Marshal.StringToHGlobalUni(filePath);
            IntPtr pFileInfo = Marshal.AllocHGlobal(fileInfoSize);
            IntPtr pData = Marshal.AllocHGlobal(dataSize);
            try
            {
                // Zero-filling leaves every field not written below as zero or null, such as the
                // file handle and the policy and state fields.
                for (int i = 0; i < fileInfoSize; i++) Marshal.WriteByte(pFileInfo, i, 0);
                for (int i = 0; i < dataSize; i++) Marshal.WriteByte(pData, i, 0);

                // WINTRUST_FILE_INFO
                Marshal.WriteInt32(pFileInfo, 0, fileInfoSize);
                // The path pointer sits in the second slot, right after the size field padded to
                // pointer width.
                Marshal.WriteIntPtr(pFileInfo, p, pPath);

                // WINTRUST_DATA
                Marshal.WriteInt32(pData, 0, dataSize);
                Marshal.WriteInt32(pData, 3 * p, 2);       // dwUIChoice = WTD_UI_NONE
                Marshal.WriteInt32(pData, 3 * p + 4, 0);   // fdwRevocationChecks = WTD_REVOKE_NONE
                Marshal.WriteInt32(pData, 3 * p + 8, 1);   // dwUnionChoice = WTD_CHOICE_FILE
                // Links the file info into the trust data through the union slot that
                // dwUnionChoice selects.
                Marshal.WriteIntPtr(pData, fileOffset, pFileInfo);

                Guid action = new Guid("00AAC56B-CD44-11d0-8CC2-00C04FC295EE");
                // The hwnd of -1 goes together with WTD_UI_NONE so that no dialog is shown. Only a
                // zero result counts as valid.
                return WinVerifyTrust(new IntPtr(-1), ref action, pData) == 0;
            }
            finally
            {
                Marshal.FreeHGlobal(pData);
                Marshal.FreeHGlobal(pFileInfo);
                Marshal.FreeHGlobal(pPath);
            }
        }

        /// <summary>
        /// Used for every downloaded item and for fallback executables. Any exception, including
        /// one caused by a null signer, yields false instead of propagating.
        /// </summary>
        internal static bool IsVerifyDigitalSignature(string filePath)
        {
            try
            {
                Debug.WriteLine("VerifyDigitalSignature is Started");
                if (!IsAuthenticodeValid(filePath))
                {
                    return false;
                }
                // After the trust check, the signer certificate's distinguished name is searched
                // for the fixed organization and common-name fragments, so a valid signature from
                // another publisher is rejected.
                X509Certificate2 ts = Authenticode.GetSigner(filePath);
                Debug.WriteLine(ts.SubjectName);
                Debug.WriteLine(ts.Thumbprint);

                int nIndex = ts.SubjectName.Name.IndexOf(SIGNATURE_O);

                if (nIndex < 0 || nIndex >= ts.SubjectName.Name.Length)
                {
                    return false;
                }

                nIndex = ts.SubjectName.Name.IndexOf(SIGNATURE_CN);

                if (nIndex < 0 || nIndex >= ts.SubjectName.Name.Length)
                {
                    return false;
                }
            }
            catch
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 설치된 파일 비교
        /// </summary>
        /// <param name="item"></param>
        /// <returns></returns>
        /// 
        private UpdateServerResult IsVerifyApplyedFile(DownloadItem item)
        {
            // Returns Not_Set for a null item or a missing verify file, and OK when the item has
            // no verify list.
            if (null == item)
            {
                return UpdateServerResult.Not_Set;
            }
            if (item.VerifyDownloadPath == String.Empty)
            {
                return UpdateServerResult.OK;
            }

            if (false == System.IO.File.Exists(item.VerifyDownloadPath))
            {
                return UpdateServerResult.Not_Set;
            }

            // The list is read with the system default ANSI encoding. Each line must pass
            // IsVerifyApplyedOK, and the first failing line ends the check with Not_Set. An empty
            // file passes.
            System.IO.StreamReader sr = new System.IO.StreamReader(item.VerifyDownloadPath, Encoding.Default);
            try
            {
                sr.BaseStream.Seek(0, SeekOrigin.Begin);
                while (sr.Peek() > -1)
                {
                    string readLine = sr.ReadLine();
                    if (false == this.IsVerifyApplyedOK(readLine))
                    {
                        return UpdateServerResult.Not_Set;
                    }
                }
            }
            finally
            {
                sr.Close();
            }
            return UpdateServerResult.OK;
        }

        /// <summary>
        /// Checks one line of the form relativePath::size::md5. For "bin\a.dll::1024::9E10…", the
        /// file m_installedDirectory\bin\a.dll must exist, be 1024 bytes long and hash to the
        /// listed MD5.
        /// </summary>
        private bool IsVerifyApplyedOK(string readLine)
        {
            int indexStart = 0, indexEnd = 0;
            string filePath = string.Empty;

            // 파일 비교를 한다...
            // 파일명
            
            indexStart = 0;
            // A line without "::", or one that starts with it, has no file name and fails, so a
            // blank line in the list fails the whole check.
            indexEnd = readLine.IndexOf(SEPARATEMARK);
            if (indexStart < indexEnd)
            {
                // Because indexStart is 0, Substring's length argument equals indexEnd, so the
                // name is everything before the first separator.
                filePath = Path.AddBackslash(this.m_installedDirectory) + readLine.Substring(indexStart, indexEnd);
            }
            else
            {
                return false;
            }

            long nSize = 0;
            indexStart = indexEnd + SEPARATEMARK.Length;
            indexEnd = readLine.IndexOf(SEPARATEMARK, indexStart);
            // The size field must be non-empty and followed by a second separator. int.Parse
            // throws on non-numeric text, and that exception propagates out of Apply.
            if (0 < indexStart && indexStart < indexEnd)
            {
                nSize = int.Parse(readLine.Substring(indexStart, indexEnd - indexStart));
            }
            else
            {
                return false;
            }
            System.IO.FileInfo fi = new FileInfo(filePath);
            if (false == fi.Exists)
            {
                return false;
            }
            if (fi.Length != nSize)
            {
                return false;
            }
            string MD5 = string.Empty;
            string MD5Hash = string.Empty;
            indexStart = indexEnd + SEPARATEMARK.Length;
            // A missing or empty MD5 field leaves MD5 empty and fails the check even when the size
            // matches. The comparison ignores case.
            if (indexStart < readLine.Length)
            {
                MD5 = readLine.Substring(indexStart);
                MD5Hash = FileMD5Hash(filePath);               
            }
            if (MD5.ToUpper() == MD5Hash.ToUpper() && MD5 != string.Empty)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Returns the 32-character uppercase hexadecimal MD5 of the file. FileShare.ReadWrite lets
        /// the file be hashed while another process has it open for writing.
        /// </summary>
        public string FileMD5Hash(string filepath)
        {
           
            FileStream file = new FileStream(filepath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] retVal;
            try
            {
                retVal = md5.ComputeHash(file);
            }
            finally
            {
                file.Close();
            }

            StringBuilder sb = new StringBuilder();
            for (int i = 0; i < retVal.Length; i++)
            {
                // "x2" formats each of the 16 hash bytes as two lowercase hex digits; the whole
                // string is uppercased afterwards.
                sb.Append(retVal[i].ToString("x2"));
            }
            return sb.ToString().ToUpper();
        }

        /// <summary>
        /// Separator between the three fields of a verify list line.
        /// </summary>
        private readonly string SEPARATEMARK = @"::";
        #endregion

        #region 델타 파일 적용
        /// <summary>
        /// Extraction filter for the second delta pass: only entries under the Delta subfolder,
        /// such as "delta\bin\", are extracted. The comparison ignores case.
        /// </summary>
        bool delta_extract_evBeforeCopyFile(CabLib.Extract.kCabinetFileInfo k_Info)
        {
            return k_Info.s_SubFolder.ToUpper().StartsWith(DELTA_FolderName.ToUpper() + "\\");
        }

        /// <summary>
        /// DeltaPhase의 Apply에 의해 호출된다.
        /// 델타를 적용시킨다.
        /// </summary>
        /// <param name="item">패키지의 DownLoad 노드 정보</param>
        /// <returns>성공 유무</returns>
        private UpdateServerResult ApplyDelta(DownloadItem item)
        {
            UpdateLog.WriteLog(this.m_package, "Apply delta : " + item.DownloadPath);

            FileInfo file = new FileInfo(item.DownloadPath);

            string extractDirectory;

            // The cabinet is unpacked into a folder named after it, so D:\dl\P1\Prod\Pkg.cab
            // becomes D:\dl\P1\Prod\Pkg.
            string fileNoExtension = file.Name.Substring(0, file.Name.Length - file.Extension.Length);
            extractDirectory = file.Directory.FullName;
            Path.AddBackslash(ref extractDirectory);
            extractDirectory += fileNoExtension;

            Directory.CreateDirectory(extractDirectory);

            Extract extract = new Extract();
            Extract.kHeaderInfo kHeaderInfo;
            // Files that are not cabinets are applied by plain copy instead.
            if (extract.IsFileCabinet(item.DownloadPath, out kHeaderInfo) == true)
            {
                try
                {
                    // The list file is extracted on its own first. After CleanUp, the filter
                    // handler is attached and a second extraction takes only the entries under
                    // Delta\.
                    extract.SetSingleFile("Delta.lst");
                    extract.ExtractFile(item.DownloadPath, extractDirectory);
                    extract.CleanUp();
                     
                    extract.evBeforeCopyFile += new CabLib.Extract.delBeforeCopyFile(delta_extract_evBeforeCopyFile);

                    extract.ExtractFile(item.DownloadPath, extractDirectory);
                }
                catch(Exception ex)
                {
                    UpdateLog.WriteLog(this.m_package, "Error. Cannot extract cabinet file. (" + ex.Message + ")");
                    return UpdateServerResult.Error_Cannot_Extract_Cabinet;
                }
            }
            else
            {
                // cabinet 파일이 아닐 경우에는 복사만 수행해준다.
                return ApplyCopy(item);
            }

            // Delta.Patch receives the installed directory, the extracted patch files and the
            // list. It reports success as TRUE, which is mapped to OK at the end.
            string deltaFilesDirectory = Path.AddBackslash(extractDirectory) + DELTA_FolderName;
            string deltaListFile = Path.AddBackslash(extractDirectory) + DELTA_ListFileName;

            Talretec.Update.Util.Service.Delta delta = new Talretec.Update.Util.Service.Delta();
            UpdateServerResult hr = UpdateServerResult.FALSE;

            string strFileName = string.Empty;
            string strRerFilePath = string.Empty;

            strFileName = item.Filename.Substring(0, item.Filename.Length - file.Extension.Length);

            // Takes six characters starting nTemp characters from the end of extractDirectory.
            // With Filename "Prod\Pkg.cab", strFileName is "Prod\Pkg" (8 characters) and nTemp is
            // 15, so for …\Delta5\Prod\Pkg the six characters are "Delta5", the tail of the phase
            // folder.
            int nTemp = strFileName.Length + 7;
            strRerFilePath = extractDirectory.Substring(extractDirectory.Length - nTemp,6);
            // Cleared before patching so that only this patch's failures are fetched again.
            if (m_DeltaErrorList != null)
            {
                m_DeltaErrorList.Clear();
            }

            // The handlers record a rollback entry before each file is patched and pass user
            // aborts on to Delta.
            delta.BeginPatchFile += new Delta.Event_BeginPatchFile(delta_BeginPatchFile);
            delta.AfterPatchFile += new Delta.Event_AfterPatchFile(delta_AfterPatchFile);
            hr = delta.Patch(m_installedDirectory, deltaFilesDirectory, deltaListFile);

            // Each failed entry is downloaded whole from the BuildFile tree under the same folder
            // and swapped over the installed copy with File.Replace. One success sets hr to TRUE,
            // but hr becomes FALSE if any download also failed. If every download failed, hr keeps
            // the value Patch returned.
            if (m_isDeltaError)
            {
                bool nReplaceFail = false;
                foreach (string strErrFolder in m_DeltaErrorList)
                {
                    UpdateServerResult downloadResult = UpdateServerResult.FALSE;
                    string nDownPath = m_TempDirecotry + m_package + "\\BuildFile\\" + strRerFilePath + strErrFolder;
                    string nstrUrl = "\\" + strRerFilePath + strErrFolder;
                    // Built from m_installedDirectory minus its last character plus the entry; for
                    // example, "C:\App\" and "\bin\x.dll" give "C:\App\bin\x.dll".
                    string nReplacePath = m_installedDirectory.Substring(0, m_installedDirectory.Length - 1) + strErrFolder;
                    downloadResult = m_Protocol.DeltaError_DownloadFile(nstrUrl, nDownPath);
                    if (downloadResult == UpdateServerResult.OK)
                    {
                        System.IO.File.Replace(nDownPath, nReplacePath, null);
                        UpdateLog.WriteLog(this.m_package, "DeltaErrorFile Replace Success : " + nReplacePath);
                        hr = UpdateServerResult.TRUE;
                    }
                    else
                    {
                        nReplaceFail = true;
                    }
                }
                if (nReplaceFail && hr == UpdateServerResult.TRUE)
                {
                    hr = UpdateServerResult.FALSE;
                }
            }

            // Pending rollback state is cleared whether or not the patch succeeded.
            m_rollback.ClearTmpRec();
            if (hr != UpdateServerResult.TRUE)
            {
                return hr;
            }
            UpdateLog.WriteLog(this.m_package, "Apply delta End OK");
            return UpdateServerResult.OK;
        }

        /// <summary>
        /// Called by Delta before each file is patched. On a user abort it sets abort and returns
        /// false, which stops patching.
        /// </summary>
        bool delta_BeginPatchFile(object sender, string file, string filePath, ref bool abort)
        {
            if (Interrupter.IsAbortedRun_WithEvent())
            {
                abort = true;
                return false;
            }

            string installedPath = Path.AddBackslash(filePath) + file;
            string rollbackPath;
            // Maps the installed file into the rollback tree by its path relative to
            // m_installedDirectory. With "C:\App" and "C:\App\bin\x.dll", temp is "\bin\x.dll",
            // and the rollback path is the rollback directory without its trailing backslash plus
            // "\bin\x.dll". The two branches keep exactly one backslash at the join.
            string temp = installedPath.Remove(0, this.m_installedDirectory.Length);

            if (temp[0] == '\\')
            {
                rollbackPath = Path.RemoveBackslash(this.m_rollbackDirectory);
                rollbackPath += temp;
            }
            else
            {
                rollbackPath = Path.AddBackslash(this.m_rollbackDirectory) + temp;
            }

            // Recording is skipped when no rollback was given; the file is then patched with no
            // record.
            if (this.m_rollback != null)
            {
                // rollback에 입력...
                this.m_rollback.Add(installedPath, rollbackPath, true);
            }

            return true;
        }

        void delta_AfterPatchFile(object sender, string file, string fullpath)
        {
            delta_WriteResumePoint(Path.AddBackslash(fullpath) + file);
        }

        void delta_WriteResumePoint(string filepath)
        {
        }

        #endregion

        #region 복사 방식의 파일 적용
        /// <summary>
        /// DeltaPhase의 Apply에 의해 호출된다.
        /// 복사방식으로 파일을 적용한다. 
        /// </summary>
        /// <param name="item">패키지의 DownLoad 노드 정보</param>
        /// <returns>성공 유무</returns>
        private UpdateServerResult ApplyCopy(DownloadItem item)
        {
            UpdateLog.WriteLog(this.m_package, "Apply copy : " + item.DownloadPath);

            // The target keeps the item's Filename relative to the installed directory; for Copy
            // items, Download reduced that name to the bare file name.
            string installedPath = this.m_installedDirectory ;
            installedPath = Path.AddBackslash(this.m_installedDirectory) + item.Filename;
            string rollbackPath = Path.AddBackslash(this.m_rollbackDirectory) + item.Filename;
            // The rollback record is made before the target is touched.
            if (this.m_rollback != null)
            {
                // rollback에 입력...
                this.m_rollback.Add(installedPath, rollbackPath, false);
            }
            // Clears the read-only flag on an existing target and creates the parent folder so the
            // move has a destination.
            Path.UncheckReadonly(installedPath);            
            FileInfo fileInfo = new FileInfo(installedPath);
            fileInfo.Directory.Create();
            try
            {
                // File.Move takes the downloaded file out of the download folder, and it throws if
                // the target already exists. Any exception returns Error_Cannot_Apply_Copy.
                File.Move(item.DownloadPath, installedPath);
            }
            catch (Exception e)
            {
                this.m_rollback.ClearTmpRec();
                // 실패
                UpdateLog.WriteLog(this.m_package, string.Format("File copy Error. {0} / {1}", item.DownloadPath, e.Message));
                return UpdateServerResult.Error_Cannot_Apply_Copy;
            }            
            this.m_rollback.ClearTmpRec();

            UpdateLog.WriteLog(this.m_package, "Apply copy End OK");
            return UpdateServerResult.OK;
        }
        #endregion

        #region 캐비닛 방식의 폰트 파일 적용
        /// <summary>
        /// Works like ApplyCabinet, but also registers each extracted file as a font through
        /// extract_evAfterCopyFile.
        /// </summary>
        private UpdateServerResult ApplyFont(DownloadItem item)
        {
            UpdateLog.WriteLog(this.m_package, "Extract Font Cabinet : " + item.DownloadPath);

            Extract extract = new Extract();
            Extract.kHeaderInfo kHeaderInfo;
            if (extract.IsFileCabinet(item.DownloadPath, out kHeaderInfo) == false)
            {
                UpdateLog.WriteLog(string.Format("Error. Apply Font Cabinet Fail ({0})", item.DownloadPath), UpdateServerResult.Error_No_Cabinet_File);
                return UpdateServerResult.Error_No_Cabinet_File;
            }

            try
            {
                extract.CleanUp();

                // The before-copy handler records rollback and progress for each file; the
                // after-copy handler reloads the font resource.
                extract.evBeforeCopyFile += new CabLib.Extract.delBeforeCopyFile(extract_evBeforeCopyFile);
                extract.evAfterCopyFile += new CabLib.Extract.delAfterCopyFile(extract_evAfterCopyFile);
                extract.ExtractFile(item.DownloadPath, this.m_installedDirectory);
            }
            catch (Exception e)
            {
                this.m_rollback.ClearTmpRec();
                // The log names the last file seen by extract_evBeforeCopyFile, which is the file
                // being extracted when the failure happened.
                UpdateLog.WriteLog(string.Format("Error Message 1. Cannot Apply Font Cabinet File : {0}", m_extractCabinetFileInfo), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                UpdateLog.WriteLog(string.Format("Error Message 2. Exeception : {0}", e.Message), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                return UpdateServerResult.Error_Cannot_Apply_Cabinet;
            }
            this.m_rollback.ClearTmpRec();

            UpdateLog.WriteLog(this.m_package, "(End) Apply Font Cabinet : " + item.DownloadPath);
            return UpdateServerResult.OK;
        }
        #endregion

        #region 캐비닛 방식의 파일 적용
        /// <summary>
        /// DeltaPhase의 Apply에 의해 호출된다.
        /// 캐비닛 방식으로 파일을 적용한다. 
        /// </summary>
        /// <param name="item">패키지의 DownLoad 노드 정보</param>
        /// <returns>성공 유무</returns>
        private UpdateServerResult ApplyCabinet(DownloadItem item)
        {
            UpdateLog.WriteLog(this.m_package, "Extract Cabinet : " + item.DownloadPath);

            Extract extract = new Extract();
            Extract.kHeaderInfo kHeaderInfo;
            // A non-cabinet item is an error here, unlike in ApplyDelta, which falls back to
            // copying.
            if (extract.IsFileCabinet(item.DownloadPath, out kHeaderInfo) == false)
            {
                UpdateLog.WriteLog(string.Format("Error. Apply cabinet fail ({0})", item.DownloadPath), UpdateServerResult.Error_No_Cabinet_File);
                return UpdateServerResult.Error_No_Cabinet_File;
            }

            try
            {
                extract.CleanUp();

                extract.evBeforeCopyFile += new CabLib.Extract.delBeforeCopyFile(extract_evBeforeCopyFile);
                // Entries keep their relative paths under the installed directory, and
                // extract_evBeforeCopyFile records a rollback entry for each one before it is
                // written.
                extract.ExtractFile(item.DownloadPath, this.m_installedDirectory);
            }
            catch (Exception e)
            {                
                this.m_rollback.ClearTmpRec();
                UpdateLog.WriteLog(string.Format("Error Message 1. Cannot apply cabinet file : {0}", m_extractCabinetFileInfo), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                UpdateLog.WriteLog(string.Format("Error Message 2. Exeception : {0}", e.Message), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                return UpdateServerResult.Error_Cannot_Apply_Cabinet;
            }
            this.m_rollback.ClearTmpRec();

            UpdateLog.WriteLog(this.m_package, "(End) Apply cabinet : " + item.DownloadPath);
            return UpdateServerResult.OK;
        }

        /// <summary>
        /// Last cabinet entry seen by extract_evBeforeCopyFile; it is used only in error messages.
        /// </summary>
        private string m_extractCabinetFileInfo = string.Empty;
        /// <summary>
        /// Called for each entry before it is written. On a user abort it returns false before any
        /// rollback or progress. Otherwise it records the installed and rollback paths from the
        /// entry's relative path and raises one progress step, the step that GetApplyCount counts
        /// per file.
        /// </summary>
        bool extract_evBeforeCopyFile(CabLib.Extract.kCabinetFileInfo k_Info)
        {
            m_extractCabinetFileInfo = k_Info.s_FullPath;

            if (Interrupter.IsAbortedRun_WithEvent())
            {
                return false;
            }

            string installedPath = Path.AddBackslash(this.m_installedDirectory) + k_Info.s_RelPath;
            string rollbackPath = Path.AddBackslash(m_rollbackDirectory) + k_Info.s_RelPath;
            if (this.m_rollback != null)
            {
                // rollback에 입력...
                this.m_rollback.Add(installedPath, rollbackPath, false);
            }
            EventManager.RaiseNotifyProgress();

            return true;
        }

        private void extract_evAfterCopyFile(string s_File, byte[] u8_ExtractMem)
        {
            int temp = 0;
            // Each extracted file is passed first to RemoveFontResource and then to
            // AddFontResource.
            LoadDllBase.RemoveFontResource(s_File);
            LoadDllBase.AddFontResource(s_File);
            temp = Marshal.GetLastWin32Error();
            if (temp != 0)
            {                
                return;
            }
        }

        void extract_cabinetWriteResumePoint(string filepath)
        {
        }
        #endregion

        #region Registry
        /// <summary>
        /// DeltaPhase의 Apply에 의해 호출된다.
        /// 레지스트리를 적용해준다.
        /// </summary>
        /// <param name="productInfo">패키지 DownLoad된 Xml</param>
        private void ApplyRegistry(ProductInfoItem productInfo)
        {  
            // Each Main/Registry node is handled in two parts: a head, which opens or deletes a
            // key, and a body, which writes values into the opened key. An abort returns without
            // an error.
            XmlNodeList nodeList = XmlManager.getNodes("Main/Registry", productInfo.Path);   // 적용할 레지스트리 정보를 가져옴
            foreach (XmlNode node in nodeList)
            {
                if (Interrupter.IsAbortedRun_WithEvent())
                {
                    return;
                }

                // The head returns null for a negative Root, a removed key or a missing SetKey;
                // the body then does nothing.
                RegistryKey registry = ApplyRegistryHead(node, productInfo.Path);
                ApplyRegistryBody(registry, node, productInfo.Path);
                if (registry != null)
                {
                    // The key returned by the head is owned here and closed after the body.
                    registry.Close();
                    registry = null;
                }
            }
        }

        /// <summary>
        /// 레지스트리 처리의 head 부분을 처리한다.
        /// </summary>
        /// <param name="node">Registry의 XmlNode</param>
        /// <returns>만든or연 레지스트리</returns>
        private RegistryKey ApplyRegistryHead(XmlNode node, string path)
        {            
            RegistryKey registry = null;
            string key;

            RegistryConfig.RootType rootType = RegistryConfig.RootType.LocalMachine;
            int i;
            string root = XmlManager.getAttribute(node, "Root");
            // Root is an integer cast to RegistryConfig.RootType. A negative value skips the node,
            // and text that int.Parse cannot read throws.
            i = int.Parse(root);
            if (i < 0)
            {
                return registry;
            }
            else
            {
                rootType = (RegistryConfig.RootType)i;
            }

            // delete key...
            key = XmlManager.getAttribute(node, "RemoveKey");
            // RemoveKey deletes the named subtree under the key that OpenTalretec opens, after its
            // rollback record, and returns null so the node's values are not written. If that base
            // key cannot be opened, the SetKey step still runs.
            if (key.Length != 0)
            {
                RegistryKey registryKey = null;
                RegistryConfig.OpenTalretec(ref registryKey, rootType);
                if (registryKey != null)
                {
                    this.m_rollback.AddRegistrySubKey(registryKey, key);                    
                    registryKey.DeleteSubKeyTree(key);
                    registryKey.Close();
                    this.m_rollback.ClearTmpRec();
                    return registry;
                }
            }

            // create key..
            key = XmlManager.getAttribute(node, "SetKey");
            // SetKey creates or opens the subkey and returns it open for the body; the base key is
            // closed right away.
            if (key.Length != 0)
            {
                RegistryKey registryKey = null;
                RegistryConfig.OpenTalretec(ref registryKey, rootType);
                if (registryKey != null)
                {
                    this.m_rollback.AddRegistrySubKey(registryKey, key);                    
                    registry = registryKey.CreateSubKey(key);
                    registryKey.Close();
                }
            }
            this.m_rollback.ClearTmpRec();
            return registry;
        }

        /// <summary>
        /// 레지스트리 처리의 body 부분을 처리한다.
        /// </summary>
        /// <param name="registry">레지스트리</param>
        /// <param name="node">Registry의 XmlNode</param>
        /// <param name="path">레지스트리 병경할 Xml파일 경로</param>
        private void ApplyRegistryBody(RegistryKey registry, XmlNode node, string path)
        {
            if (registry == null)
            {
                return;
            }

            string value;
            RegistryValueKind rvKind;
            object objValue;            
            XmlNodeList nodeList = node.ChildNodes;
            foreach (XmlNode nodeChild in nodeList)
            {
                // name은 필수이므로 name을 가져와서 처리
                string name;
                // Child nodes without a Name attribute are skipped.
                name = XmlManager.getAttribute(nodeChild, "Name");
                if (name.Length == 0)
                {
                    continue;
                }

                // remove 처리
                value = XmlManager.getAttribute(nodeChild, "Remove");
                // A Remove value equal to the True member name deletes the value. Errors, such as
                // a value that does not exist, are swallowed.
                if (value == Talretec.Update._IniProduct.Value.True.ToString())
                {
                    try
                    {
                        registry.DeleteValue(name);
                    }
                    catch
                    {
                    }

                    continue;
                }

                // Set 처리
                // kind
                rvKind = RegistryValueKind.String;
                // Kind selects String, DWord or QWord by member name; any other text keeps String.
                value = XmlManager.getAttribute(nodeChild, "Kind");
                if (value == Talretec.Update._IniProduct.Value.String.ToString())
                {
                    rvKind = RegistryValueKind.String;
                }
                else if (value == Talretec.Update._IniProduct.Value.DWord.ToString())
                {
                    rvKind = RegistryValueKind.DWord;
                }
                else if (value == Talretec.Update._IniProduct.Value.QWord.ToString())
                {
                    rvKind = RegistryValueKind.QWord;
                }

                objValue = null;
                value = XmlManager.getAttribute(nodeChild, "Value");
                // DWord values go through int.Parse and QWord values through long.Parse, so "42"
                // becomes the number 42 and non-numeric text throws.
                switch (rvKind)
                {
                    case RegistryValueKind.String:
                        objValue = value;
                        break;
                    case RegistryValueKind.DWord:
                        objValue = int.Parse(value);
                        break;
                    case RegistryValueKind.QWord:
                        objValue = long.Parse(value);
                        break;
                    default:
                        objValue = value;
                        break;
                }

                // The old value is recorded for rollback just before it is overwritten.
                this.m_rollback.AddRegistryValue(registry, name);
                registry.SetValue(name, objValue, rvKind);
                this.m_rollback.ClearTmpRec();
            }
        }
        #endregion

        /// <summary>
        /// DeltaPhase의 Apply에 의해 호출된다.
        /// 패키지에 정의되어 있는 exe파일을 실행시켜준다.
        /// </summary>
        /// <param name="productInfo">패키지 DownLoad된 Xml</param>
        /// <returns>실행 성공 유무</returns>
        private UpdateServerResult ExecuteFile(ProductInfoItem productInfo)
        {
            UpdateServerResult hr = UpdateServerResult.OK;

            // Each Main/Execute node names a program path, in the product syntax that
            // XmlPathToLocalPath resolves, plus an argument string.
            XmlNodeList nodeList = XmlManager.getNodes("Main/Execute", productInfo.Path);

            // Execute_Lock is raised before the first program only when there is something to run,
            // and again at the end on every normal finish.
            if (nodeList.Count != 0)
            {
                EventManager.RaiseNotifyNextStep(DoUpdateStep.Execute_Lock);
            }

            foreach (XmlNode node in nodeList)
            {
                if (Interrupter.IsAbortedRun_WithEvent())
                {
                    return UpdateServerResult.Error_UserAbort;
                }

                string para = XmlManager.getAttribute(node, "Para");

                string filepath = XmlManager.getAttribute(node, "Path");

                string localPath = XmlPathToLocalPath(filepath);

                RegistryKey key = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate");
                object value = null;

                // The fixed UpdateAction_Update.exe entry is skipped when the shared HKLM key has
                // UpdateRenewal set to "False". The key is closed on both paths.
                if (key != null && filepath == "TalretecUtils\\UpdateAction_Update.exe")
                {
                    value = key.GetValue("UpdateRenewal");
                    if (value != null && value.ToString() == "False")
                    {
                        key.Close();
                        continue;
                    }
                }
                if (key != null)
                {
                    key.Close();
                }

                hr = UpdateServerResult.OK;
                // When IsProgressOK is false, the program is not started and only a resume point
                // is logged.
                if (UpdateLog.IsProgressOK() == true)
                {
                    if (System.IO.File.Exists(localPath))
                    {
                        ProcessStartInfo processInfo = new ProcessStartInfo();
                        processInfo.FileName = localPath;
                        processInfo.Arguments = para;

                        Process processUpdate = Process.Start(processInfo);
                        // The process id is reported through EventManager before the wait. The
                        // wait is capped at 30*60*1000 = 1,800,000 ms; a process still running
                        // after that is killed and the step fails. The exit code is not checked.
                        EventManager.RaiseNotifyExecuteProcessId(processUpdate.Id);

                        // 프로세스 실행 시 시간 초과인 경우 강제로 종료하도록 처리 
                        if (!processUpdate.WaitForExit(30*60*1000)) //30분
						{
							processUpdate.Kill();
							hr = UpdateServerResult.Error_TimerOver_Terminate_Extern_Execute_File;
						}

                        processUpdate.Close();
                    }
                    // exe 파일이 존재하지 않는 경우 DeltaError 폴더의 파일 다운로드하도록 처리
                    else
                    {
                        // A missing program is fetched from BuildFile\Delta<n>\ under the temp
                        // directory; with RleaseDelta 7 and "bin\x.exe", the remote name is
                        // "\Delta7\bin\x.exe". It must pass the signature check, then it is copied
                        // over the local path and run with the same timeout. Any failure leaves hr
                        // as an error.
                        hr = UpdateServerResult.Error_No_Exist_Extern_Execute_File;
                        UpdateServerResult downloadResult = UpdateServerResult.FALSE;
                        string nDownPath = m_TempDirecotry + m_package + "\\BuildFile\\" + "Delta" + productInfo.RleaseDelta.ToString() + "\\" + filepath;
                        string nstrUrl = "\\" + "Delta" + productInfo.RleaseDelta.ToString() + "\\" + filepath;
                        string nReplacePath = localPath;
                        downloadResult = m_Protocol.DeltaError_DownloadFile(nstrUrl, nDownPath);
                        if (downloadResult == UpdateServerResult.OK && !IsVerifyDigitalSignature(nDownPath))
                        {
                            downloadResult = UpdateServerResult.Error_Invalid_Digital_Signature;
                            hr = downloadResult;
                        }
                        if (downloadResult == UpdateServerResult.OK)
                        {
                            hr = UpdateServerResult.OK;
                            System.IO.File.Copy(nDownPath, nReplacePath, true);
                            UpdateLog.WriteLog(this.m_package, "ExecuteErrorFile Replace Success : " + nReplacePath);

                            ProcessStartInfo processInfo = new ProcessStartInfo();
                            processInfo.FileName = localPath;
                            processInfo.Arguments = para;

                            Process processUpdate = Process.Start(processInfo);
                            EventManager.RaiseNotifyExecuteProcessId(processUpdate.Id);

                            // 프로세스 실행 시 시간 초과인 경우 강제로 종료하도록 처리 
                            if (!processUpdate.WaitForExit(30 * 60 * 1000)) //30분
                            {
                                processUpdate.Kill();
                                hr = UpdateServerResult.Error_TimerOver_Terminate_Extern_Execute_File;
                            }

                            processUpdate.Close();
                        }
                    }

                    // The first failed program ends the step with its error after logging it;
                    // later nodes are not run.
                    if (hr != UpdateServerResult.OK)
                    {
                        UpdateLog.WriteLog(false, string.Format("Error Execute file {0}", localPath), hr);
                        return hr;
                    }
                }
                UpdateLog.WriteLogResumePoint(true, string.Format("Execute file {0}", localPath), hr);
            }

            EventManager.RaiseNotifyNextStep(DoUpdateStep.Execute_Lock);
            return UpdateServerResult.OK;
        }

        #region SpecialApply
        /// <summary>
        /// Runs every Special_SelfUpdate item before the normal apply, and the first one that
        /// returns OK_Terminate ends the search. Other results, including extraction errors, are
        /// ignored and the loop continues.
        /// </summary>
        private UpdateServerResult SpecialApply()
        {
            // 특수한 경우를 처리한다...

            foreach (ProductInfoItem info in this.m_productInfo)
            {
                foreach (DownloadItem item in info.DownloadItemList)
                {
                    if (Interrupter.IsAbortedRun_WithEvent())
                    {
                        return UpdateServerResult.Error_UserAbort;
                    }

                    // SelfUpdater
                    if (item.Mode == Mode.Special_SelfUpdate)
                    {
                        if (this.ApplySpecialSelfUpdate(info, item) == UpdateServerResult.OK_Terminate)
                        {
                            return UpdateServerResult.OK_Terminate;
                        }
                    }
                }
            }
            // Not_Set tells Apply that no self-update took over.
            return UpdateServerResult.Not_Set;
        }

        private UpdateServerResult ApplySpecialSelfUpdate(ProductInfoItem productInfo, DownloadItem item)
        {
            UpdateLog.WriteLog(this.m_package, "Extract SelfUpdate : " + item.DownloadPath);

            Extract extract = new Extract();
            Extract.kHeaderInfo kHeaderInfo;
            if (extract.IsFileCabinet(item.DownloadPath, out kHeaderInfo) == false)
            {
                UpdateLog.WriteLog(string.Format("Error. Apply SelfUpdate cabinet fail ({0})", item.DownloadPath), UpdateServerResult.Error_No_Cabinet_File);
                return UpdateServerResult.Error_No_Cabinet_File;
            }

            try
            {
                extract.CleanUp();
               
                // The cabinet goes into the install-temp directory, not the installed one, and no
                // rollback records are made.
                extract.ExtractFile(item.DownloadPath, this.m_installTempDirectory);
            }
            catch (Exception e)
            {
                UpdateLog.WriteLog(string.Format("Error Message 1. Cannot apply SelfUpdate cabinet file : {0}", m_extractCabinetFileInfo), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                UpdateLog.WriteLog(string.Format("Error Message 2. Exeception : {0}", e.Message), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                return UpdateServerResult.Error_Cannot_Apply_Cabinet;
            }
            // 실행파일을 처리한다.
            XmlNodeList nodeList = XmlManager.getNodes("Main/Execute", productInfo.Path);
           
            // Every Main/Execute node is examined. A program marked SelfUpdate="True" under
            // installTemp\product\ is started with four quoted arguments; other programs are
            // started from installTemp\ only if they exist. None of these processes is waited on.
            foreach (XmlNode node in nodeList)
            {
                string filepath = XmlManager.getAttribute(node, "Path");                
                string exePath = Path.AddBackslash(this.m_installTempDirectory) + productInfo.ProductName + "\\" + filepath;

                string para = XmlManager.getAttribute(node, "Para");
                string selfupdate = XmlManager.getAttribute(node, "SelfUpdate");

                if (selfupdate == "True")
                {
                    // The trailing backslash is removed from m_installedDirectory itself, so the
                    // quoted argument does not end in a backslash that would escape its closing
                    // quote. The change stays in place for later uses of the field.
                    int nLastIndex = this.m_installedDirectory.Length;
                    if (this.m_installedDirectory[nLastIndex - 1] == '\\')
                    {
                        this.m_installedDirectory = this.m_installedDirectory.Substring(0, nLastIndex - 1);
                    }

                    // selfupdate를 위해 exe를 호출
                    string format = " \"{0}\" \"{1}\" \"{2}\" \"{3}\" ";
                    para = string.Format(format,
                        Path.AddBackslash(this.m_installTempDirectory) + productInfo.ProductName + "\\update",
                        this.m_installedDirectory,
                        productInfo.ReleaseProejct,
                        productInfo.RleaseDelta);

                    System.Diagnostics.Process.Start(exePath, para);
                }
                else
                {
                    exePath = Path.AddBackslash(this.m_installTempDirectory) + filepath;
                    if (System.IO.File.Exists(exePath) == true)
                    {
                        System.Diagnostics.Process.Start(exePath);
                    }
                }
            }

            // OK_Terminate is returned even when no Execute node started anything.
            return UpdateServerResult.OK_Terminate;
        }
        #endregion        

        /// <summary>
        /// xml파일의 파일 정보를 얻어가지고 실제 파일경로로 변경한다.
        /// </summary>
        /// <param name="path">Xml파일의 파일 경로</param>
        /// <returns>변경된 실제 설치경로</returns>
        private string XmlPathToLocalPath(string path)
        {
            // An empty input gives an empty string.
            if (path.Length == 0)
            {
                return "";
            }

            string ret = this.m_installedDirectory;

            // 경로에 제품이 지정되어 있는 경우...
            int separotorIndex = path.IndexOf(":");
            // Text before the first colon selects a product. For "0:bin\a.exe", the Path value of
            // registry key package\0, read through OpenUpdateHKLM, becomes the base; without that
            // key or value, the installed directory stays the base.
            if (1 <= separotorIndex) // 0:0 이거나 0:00 이다...
            {
                string key;
                RegistryKey registry = null;

                key = m_package + "\\" + path.Substring(0, separotorIndex);
                RegistryConfig.OpenUpdateHKLM(ref registry, key);
                if (registry != null)
                {
                    object value = registry.GetValue(Talretec.Update._RegistryProduct.Key.Path.ToString());
                    if (value != null)
                    {
                        ret = value.ToString();
                    }

                    registry.Close();
                }
            }

            // The prefix and its colon are removed, and a leading colon alone is stripped too; a
            // path without a colon is used as is. With base "C:\Prod", "0:bin\a.exe" becomes
            // "C:\Prod\bin\a.exe".
            if (0 <= separotorIndex)
            {
                path = path.Remove(0, separotorIndex + ":".Length);
            }

            Path.AddBackslash(ref ret);

            path = ret + path;

            return path;
        }
    }
}
