/*
 * Runs one update client session: it picks a transfer protocol from the registry, asks the server
 * which installed packages need updating, checks that the update can go ahead, runs it, reports
 * the outcome, and can also roll back or launch a self-update package. The shared state is
 * m_packageList and m_protocol, which Research fills; IsPrepareDoUpdate, RunUpdate, SelfUpdate and
 * DoRollback then read them, so Research (or the silent research that RunUpdate and DoRollback
 * start) has to come first. Progress and results go out through the EventManager singleton, which
 * this class passes on to its own Notify subscribers. m_run tracks whether an operation is
 * running.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.Management;
using Talretec.Update.Control.Core;
using Talretec.Update.Control.Prepare;
using Talretec.Update.Filter;
using Talretec.Update.Protocol;
using Talretec.Update.Util;
using Microsoft.Win32;
using Talretec.Update.Core;
using System.IO;
using System.Security.Principal;
using System.Xml;
using System.Collections.Generic;
using Path = Talretec.Update.Util.Path;

namespace Talretec.Update.Control
{
	public class UpdateMain
	{
		/// <summary>
		/// Static values read only by SelfUpdate. The URI is what gets downloaded. The project and
		/// delta strings, with the two utils fields below, are passed as quoted arguments to the
		/// self-update executable. Nothing in this class assigns them.
		/// </summary>
		public static string m_SelfUpdateUri = null;
		public static string m_SelfUpdateProject = null;
		public static string m_SelfUpdateDelta = null;
        public static string m_UtilsProject = null;
        public static string m_UtilsDelta = null;

		/// <summary>
		/// Holds UpdateItem objects. Research fills it through CoreResearch.GetUpdateList, and the
		/// preparation checks, RunUpdate and SelfUpdate read it. It is cleared at the start of
		/// Research, after the research in IsResumeDoUpdate, and at the end of DoRollback.
		/// </summary>
		private ArrayList m_packageList;
		/// <summary>
		/// Null until SetProtocol first runs. After that the same object is only re-initialized on
		/// later calls. IsOccurUpdate sets it back to null on failure, so the next call rebuilds it
		/// from the registry.
		/// </summary>
		private ProtocolBase m_protocol;
		/// <summary>
		/// Rooted at the download temp path and handed to every CoreRunUpdate. This lets
		/// DoRollback, IsAbnormalStopped and ClearTmpRec work on the records those runs leave
		/// behind.
		/// </summary>
		private Rollback m_rollback;
		/// <summary>
		/// Counts RunUpdate calls; it is used only in trace output.
		/// </summary>
		private int m_callUpdateCnt;
		/// <summary>
		/// Set by SetAlwaysRollbackMode. It makes DoRollback roll back even when the logged action
		/// was neither Apply nor Finalize, and it is reset after that one rollback.
		/// </summary>
		private bool m_alwaysRollback;
		/// <summary>
		/// Result that Research raises as a success notification whenever the static m_No_Update
		/// flag is set.
		/// </summary>
		public static UpdateServerResult m_No_Update_Result;
		/// <summary>
		/// True while a research, run or rollback is in progress. It is changed only while events
		/// are enabled, so the silent nested Research inside RunUpdate and DoRollback cannot end
		/// the outer run state.
		/// </summary>
		private bool m_run;
		/// <summary>
		/// Filled by Research through CoreResearch.GetUpdateInfo and returned by GetInformation.
		/// Before any research it is a fresh, empty UpdateInfo.
		/// </summary>
		private UpdateInfo m_info = new UpdateInfo();
		/// <summary>
		/// Cleared after the first login authentication report, so Research sends that report at
		/// most once per instance.
		/// </summary>
		private bool Report_Netffice_Login = true;
		/// <summary>
		/// Registry value that names the protocol. If the value is absent, tcp is assumed; see
		/// SetProtocol for the other cases.
		/// </summary>
		private readonly string REG_KEY_PROTOCOL = "Protocol";
		private readonly string SERVERTYPE_FTP = "ftp";
		private readonly string SERVERTYPE_TCP = "tcp";
		/// <summary>
		/// Name of the list cabinet in the download temp folder that GetInstallList uses to look up
		/// info URIs.
		/// </summary>
		private static readonly string DOWNLOAD_LISTCAB_FILENAME = "hupdate.cab";

		public UpdateMain()
		{
			// The singleton keeps a delegate to this instance, so every notification raised
			// anywhere through EventManager reaches this object's Notify subscribers.
			EventManager.GetInstance().Notify += UpdateServer_Notify;

			m_packageList = new ArrayList();
			m_rollback = new Rollback(Path.GetDownloadTempPath());

			// An aborted log action is left as it is, so IsAbortUpdate still reports it; any other
			// action is reset to None.
			if (!UpdateLog.IsAbort())
			{
				UpdateLog.SetAction(UpdateLog.LogAction.None);
			}
		}

		// SelfUpdate(), No problem.
		public static bool m_No_Update = false;
		/// <summary>
		/// Set to true by Research when m_No_Update is set.
		/// </summary>
		public static bool m_FrontNotice = false;

		// From Netffice
		public static bool Netffice_Login = false;
		/// <summary>
		/// Login ID sent with the one-time authentication report in Research when the login flag is
		/// set.
		/// </summary>
		public static string Netffice_ID = String.Empty;

		// Aquired from server link.
		public static bool m_IsForceUpdate = false;

		// Setup를 체크하기위한 변수
		public static bool m_IsChecker = false;

		/// <summary>
		/// Notify Event 함수 (실제 call되는 함수)
		/// </summary>
		private void UpdateServer_Notify(UpdateControlEventArgs e)
		{
			// Forwards each EventManager notification to whoever subscribed to Notify on this
			// instance; with no subscribers it does nothing.
			if (m_notify != null)
			{
				m_notify(e);
			}
		}

		//
		// Summary:
		//     delegate used to receive activity notifications.
		//
		// Parameters:
		//   e:
		//     EventArgs object containing event arguments.
		public delegate void Event_Notify(UpdateControlEventArgs e);

		// Event 핸들러 mutex 동기화시에 사용하는 변수
		private Event_Notify m_notify;
		/// <summary>
		/// The add and remove accessors use a compare-exchange loop instead of a lock. If another
		/// thread replaces m_notify between the read and the swap, the exchange fails and the loop
		/// retries with the new value, so concurrent subscriptions never overwrite each other.
		/// </summary>
		public event Event_Notify Notify
		{
			add
			{
				Event_Notify event_Notify = m_notify;
				Event_Notify event_Notify2;
				do
				{
					event_Notify2 = event_Notify;
					Event_Notify value2 = (Event_Notify)Delegate.Combine(event_Notify2, value);
					event_Notify = System.Threading.Interlocked.CompareExchange<Event_Notify>(ref m_notify, value2, event_Notify2);
				} while ((object)event_Notify != (object)event_Notify2);
			}
			remove
			{
				Event_Notify event_Notify = m_notify;
				Event_Notify event_Notify2;
				do
				{
					event_Notify2 = event_Notify;
					Event_Notify value2 = (Event_Notify)Delegate.Remove(event_Notify2, value);
					event_Notify = System.Threading.Interlocked.CompareExchange<Event_Notify>(ref m_notify, value2, event_Notify2);
				} while ((object)event_Notify != (object)event_Notify2);
			}
		}

		~UpdateMain()
		{
		}

		/// <summary>
		/// True only when the current Windows identity is in the built-in Administrators role.
		/// RunUpdate passes this flag to CoreRunUpdate.RunUpdate.
		/// </summary>
		public bool IsAdmin()
		{
			WindowsIdentity current = WindowsIdentity.GetCurrent();
			if (current != null)
			{
				WindowsPrincipal windowsPrincipal = new WindowsPrincipal(current);
				bool isInRole = windowsPrincipal.IsInRole(WindowsBuiltInRole.Administrator);
				return isInRole;
			}
			return false;
		}

		/// <summary>
		/// Check-only mode: it turns the log action Off and sets m_IsChecker. It returns 1 when
		/// protocol setup or the server check fails, -1 when every installed item is already
		/// latest, and otherwise the priority from CoreCheck. Example: IsLatestAll returns OK with
		/// IsLatestAll false and nPriority 3, so an OK success event is raised and 3 is returned.
		/// </summary>
		public int IsOccurUpdate()
		{
			UpdateLog.SetAction(UpdateLog.LogAction.Off);
			m_IsChecker = true;

			UpdateServerResult result = SetProtocol();
			if (result != UpdateServerResult.OK)
			{
				EventManager.GetInstance().RaiseNotifyEvent(result, UpdateControlEventArgs.States.Error);
				m_protocol = null;
				return 1;
			}

            Int32 nPriority = 0;
			Boolean IsLatestAll = true;

			CoreCheck check = new CoreCheck();
			// Installed items come from the update registry subkeys; see GetInstalledInfo.
			ArrayList List = GetInstalledInfo();
			result = check.IsLatestAll(m_protocol, List, ref nPriority, ref IsLatestAll);
			switch (result)
			{
				case UpdateServerResult.OK:
				// OK_Delay is handled exactly like OK here.
				case UpdateServerResult.OK_Delay:
					if (IsLatestAll)
					{
						EventManager.GetInstance().RaiseNotifyEvent(UpdateServerResult.Success_No_Update, UpdateControlEventArgs.States.Success);
						return -1;
					}
					else
					{
						EventManager.GetInstance().RaiseNotifyEvent(UpdateServerResult.OK, UpdateControlEventArgs.States.Success);
						return nPriority;
					}
                default:
                    EventManager.GetInstance().RaiseNotifyEvent(result, UpdateControlEventArgs.States.Error);
                    return 1;
			}

			return -1;
		}

		public bool IsAbortUpdate()
		{
			return UpdateLog.IsAbort();
		}

        /// <summary>
        /// 기타 공통 부분 수정.
        /// </summary>
        public UpdateServerResult Research()
        {
            // Rebuilds the package list from the server and maps the result to a notification
            // state. The result is also returned, so IsResumeDoUpdate can stop on anything but OK.
            UpdateLog.WriteLog(true, "DEBUG: Entering UpdateMain.Research()", UpdateServerResult.OK);

            // When the static no-update flag is set, the stored result is announced as a success
            // first, but the research below still runs.
            if (m_No_Update)
            {
                m_FrontNotice = true;
                UpdateLog.WriteLog("Update check", m_No_Update_Result);

                EventManager.GetInstance().RaiseNotifyEvent(
                    m_No_Update_Result, UpdateControlEventArgs.States.Success);
            }

            // The list is cleared before it is refilled so that entries from a previous research
            // never mix with the new ones.
            m_packageList.Clear();

            // research 시작
            SetRunStateProgress();
            // research 작업 상태 변경 시작

            // log에 Check.설정. situation->done
            if ((UpdateLog.GetAction() != UpdateLog.LogAction.Apply) &&
                (UpdateLog.GetAction() != UpdateLog.LogAction.Download))
            {
                // The action is switched to Check only when no Apply or Download is recorded;
                // otherwise that recorded action would be overwritten.
                UpdateLog.SetAction(UpdateLog.LogAction.Check);
            }

            CoreResearch cr = new CoreResearch();
            UpdateServerResult result = SetProtocol();
            UpdateLog.WriteLog("SetProtocol", result);

            switch (result)
            {
                case UpdateServerResult.OK:
                case UpdateServerResult.OK_Delay:
                    // The list and update info are fetched only for a plain OK. With OK_Delay the
                    // list stays empty and the OK_Delay result is still reported as a success
                    // below.
                    if(result == UpdateServerResult.OK)
                    {
                        // 최초 라이센스 검증 REPORT
                        String uniqueID = SystemInfo.GetUniqueID();
                        String IP = SystemInfo.GetIP();

                        // Sends the authentication report once, using the unique ID and the PidKey
                        // value read from HKLM, then clears Report_Netffice_Login.
                        if (Netffice_Login && Report_Netffice_Login)
                        {
                            RegistryKey LibraryMap = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate\TalretecUtils_NEO");
                            object PidKeyPacket = LibraryMap.GetValue("PidKey");
                            m_protocol.ReportNetfficeAuthStatus(uniqueID, PidKeyPacket.ToString(), Netffice_ID, 10);
                            UpdateLog.WriteLog("ReportNetfficeAuthStatus : ", UpdateServerResult.OK);
                            UpdateLog.WriteLog(true, String.Format("uniqueID : {0}, Netffice_ID : {1}", uniqueID, Netffice_ID), UpdateServerResult.OK);
                            Report_Netffice_Login = false;
                        }

                        string updateinfoUri = string.Empty;
                        // GetUpdateInfo runs whatever GetUpdateList returned, using whatever URI
                        // it produced. The GetUpdateList result then picks the event state:
                        // success, self-update, only-self-update, abort or error.
                        result = cr.GetUpdateList(m_protocol, ref m_packageList, ref updateinfoUri);
                        cr.GetUpdateInfo(ref m_info, updateinfoUri);
                    }


                    if (result == UpdateServerResult.OK ||
                        result == UpdateServerResult.Success_No_Update ||
                        result == UpdateServerResult.OK_Delay)
                    {
                        UpdateLog.WriteLog("Update check", result);

                        EventManager.GetInstance().RaiseNotifyEvent(
                            result, UpdateControlEventArgs.States.Success);
                    }
                    else if (result == UpdateServerResult.OK_SelfUpdate)
                    {
                        UpdateLog.WriteLog("SelfUpdate", result);
                        EventManager.GetInstance().RaiseNotifyEvent(
                            result, UpdateControlEventArgs.States.SelfUpdate);
                    }
                    else if (result == UpdateServerResult.OK_OnlySelfUpdate)
                    {
                        UpdateLog.WriteLog("OnlySelfUpdate", result);
                        EventManager.GetInstance().RaiseNotifyEvent(
                            result, UpdateControlEventArgs.States.OnlySelfUpdate);
                    }
                    else if (result == UpdateServerResult.Error_UserAbort)
                    {
                        UpdateLog.WriteLog("User Abort", result);
                        EventManager.GetInstance().RaiseNotifyEvent(
                            result, UpdateControlEventArgs.States.Abort);
                    }
                    else
                    {
                        UpdateLog.WriteLog("Update List error", result);
                        EventManager.GetInstance().RaiseNotifyEvent(
                            result, UpdateControlEventArgs.States.Error);
                    }

                    break;
                // Protocol setup failed: the error is raised, the run state is ended, and the
                // method returns without touching m_info.
                default:
                    EventManager.GetInstance().RaiseNotifyEvent(result, UpdateControlEventArgs.States.Error);
                    SetRunStateEnd();
                    return result;
            }

            // research 작업 상태 변경 종료
            SetRunStateEnd();
            return result;
        }

		public UpdateServerResult IsResumeDoUpdate()
		{
			// Decides whether an interrupted update needs its preparation checks and research
			// redone before it continues. It returns the first non-OK result, otherwise OK.
			TraceUtil.OutLine("Start IsResumeDoUpdate() in UpdateMain");
			SetRunStateProgress();
			CoreRunUpdate runUpdate = new CoreRunUpdate(m_rollback);
			if (runUpdate.IsPreliminaryResearch())
			{
				TraceUtil.OutLine("runUpdate.IsPreliminaryResearch() == true in IsResumeDoUpdate() in UpdateMain");

				// resume 상태에서는 productmap의 복구가 필요하기 때문에
				// 재시작시에도 isprepareupdate를 해주어야한다.
				// recovery시에 productmap을 원래상태로 돌려놓는 부분이 필요
				UpdateServerResult result = IsPrepareDoUpdate();
				// The preparation checks run on the current package list, which may still be empty
				// here. In that case only the process, IE and disk checks over that list take
				// effect.
				if (result != UpdateServerResult.OK)
				{
					return result;
				}

				result = Research();
				// The researched list is thrown away. RunUpdate does its own silent research when
				// CoreRunUpdate asks for it.
				m_packageList.Clear();
				if (result != UpdateServerResult.OK)
				{
					return result;
				}
			}
			else
			{
				TraceUtil.OutLine("runUpdate.IsPreliminaryResearch() == false in IsResumeDoUpdate() in UpdateMain");
			}
			return UpdateServerResult.OK;
		}

		public ArrayList GetUpdateList()
		{
			// Returns the live list rather than a copy, so a caller's changes affect later calls.
			return m_packageList;
		}

		public ArrayList GetInstallList()
		{
			// Builds one InstallItem per installed product that has an update registry key,
			// together with its components, their file versions and the info URI. The URI lookup
			// reads hupdate.cab from the download temp folder.
			UpdateLog.WriteLog(true, String.Format("DEBUG: Entering UpdateMain.GetInstallList()..."), UpdateServerResult.OK);

			string uifPath = Path.GetDownloadTempPath();
			Path.AddBackslash(ref uifPath);
            string listCabName = uifPath + DOWNLOAD_LISTCAB_FILENAME;

			ArrayList list = new ArrayList();
			ArrayList datalist = GetInstalledInfo();
			foreach (UpdateItem item in datalist)
			{
				// Only items whose update version string is exactly "9.6" are listed.
				if (item.GetUpdateVersion() != "9.6")
					continue;

				InstallItem info = new InstallItem();

				string infoUri = string.Empty;
				CommonMethods.GetUpdateInfoUri(listCabName, item.GetProduct(), datalist, ref infoUri);
				infoUri = CommonMethods.SelectInfoUriLanguage(infoUri);
				Uri uri;
				// If the URI fails to parse, uri stays null. The item then gets no info URI, and
				// its components are added with a null URI.
				Uri.TryCreate(infoUri, UriKind.Absolute, out uri);
				if (uri != null)
					info.SetUpdateInfoUri(uri);

				RegistryKey DataKey = null;
				RegistryConfig.OpenUpdateHKLM(ref DataKey, item.GetProduct());

				if (DataKey != null)
				{
					string platformProductName = "ProductName";
					string subProductName = "Name";
					// The default value names are passed by ref and may be replaced. If the chosen
					// product-name value is missing, the plain ProductName value is read instead.
					CommonMethods.SelectRegValName(ref platformProductName, ref subProductName);

					object regValue = DataKey.GetValue(platformProductName);
					if (regValue != null)
						info.SetPackageName(regValue.ToString());
					else
						info.SetPackageName(Convert.ToString(DataKey.GetValue("ProductName")));
					// Each subkey describes one component. It is added only if its FilePath exists
					// on disk, with the version taken from that file's FileVersion resource.
					string[] names = DataKey.GetSubKeyNames();
					foreach (string subkey in names)
					{
						RegistryKey ProductKey = DataKey.OpenSubKey(subkey);

						if (ProductKey != null)
						{
							string strPath = Convert.ToString(ProductKey.GetValue("FilePath"));
							string version = string.Empty;
							if (File.Exists(strPath))
							{
								FileVersionInfo info1 = FileVersionInfo.GetVersionInfo(strPath);
								version = info1.FileVersion;

								string strName = string.Empty;
								regValue = ProductKey.GetValue(subProductName);
								if (regValue != null)
									strName = regValue.ToString();
								else
									strName = ProductKey.GetValue("Name").ToString();

                                // for V3iNet Client
                                string strVisible = string.Empty;
                                bool visible = true;
                                // GetValue returns null for a missing Visible value, so ToString
                                // throws and the catch leaves strVisible empty. Visible ends up
                                // true only when the stored text is exactly "True".
                                try
                                {
                                    strVisible = ProductKey.GetValue("Visible").ToString();
                                }
                                catch { visible = true; }
                                if (strVisible == "True")
                                    visible = true;
                                else
                                    visible = false;                                
								info.AddProduct(strName, version, uri, visible);
							}
							ProductKey.Close();
						}
					}
					DataKey.Close();
					// The item is added even when none of its components had an existing file.
					list.Add(info);
				}
			}
			UpdateLog.WriteLog(true, String.Format("DEBUG: Leaving UpdateMain.GetInstallList()..."), UpdateServerResult.OK);
			return list;
		}

		public UpdateServerResult IsPrepareDoUpdate()
		{
			// Checks run in this order and the first failure is logged and returned: running
			// target processes, loaded IE modules, disk space, then update engines. The earlier
			// checks skip items with no engine, so a missing engine is reported only once those
			// checks pass.
			if (!CheckSolutionOff())
			{
				UpdateLog.WriteLog("Is prepare do update", UpdateServerResult.Error_No_Exit_Update_Target);
				return UpdateServerResult.Error_No_Exit_Update_Target;
			}

			if (!IECheck())
			{
                UpdateLog.WriteLog("Is prepare do update", UpdateServerResult.Error_Excute_IExplore);
				return UpdateServerResult.Error_Excute_IExplore;
			}
			if (!CheckSpace())
			{
                UpdateLog.WriteLog("Is prepare do update", UpdateServerResult.Error_Not_Enough_Diskspace);
				return UpdateServerResult.Error_Not_Enough_Diskspace;
			}
			foreach (UpdateItem item in m_packageList)
			{
				if (item.GetFilter() == null)
				{
                    UpdateLog.WriteLog("Is prepare do update", UpdateServerResult.Error_Cannot_Create_Update_Engnie);
					return UpdateServerResult.Error_Cannot_Create_Update_Engnie;
                }                
			}
            
			return UpdateServerResult.OK;
		}

		private bool CheckSolutionOff()
		{
			// 실행중인 base 솔루션 리스트 조사, Module에 다 있으니 이것만 확인해봐도 충분 할 듯.
			UpdateLog.WriteLog("Check solution", "Begin");
			ArrayList baselist = new ArrayList();
			Process[] plist = Process.GetProcesses();
			foreach (Process process in plist)
			{
				string strPath = string.Empty;
				string strName = string.Empty;
				try
				{
                    int procID = process.Id;
					// Executable paths come from WMI. Processes with no readable path, or whose
					// lookup throws, are skipped.
					strPath = GetMainModuleFilepath(procID);
					if (strPath == null)
						continue;
					strName = strPath.Substring(strPath.LastIndexOf('\\') + 1);
				}
				catch
				{
					continue;
				}


				// for safe.
				if (strName.ToLower().CompareTo("hncupdate96.exe") == 0 ||
                    strName.ToLower().CompareTo("hnccheck96.exe") == 0
                    )
					continue;

				// Each path is stored once, however many instances of it are running.
				int index = baselist.IndexOf(strPath);
				if (index < 0)
				{
					baselist.Add(strPath);
				}
			}

			// 하위 Component중에 실행되는 것이 있는 지 여부는 상위로는 설치 경로가 겹치지 않는 한 무관.
			foreach (UpdateItem item in m_packageList)
			{
				// Items marked Except are not checked at all.
				if (item.Except)
					continue;
				FilterInterface Engine = item.GetFilter();
				if (Engine == null)
				{
					UpdateLog.WriteLog(false, string.Format("Engine null {0}", item.GetProduct()), UpdateServerResult.Error_Cannot_Create_Update_Engnie);
					continue;
				}

				string path = item.GetPath();
				foreach (string basrunelet in baselist)
				{
					if (Path.IsIncludedPath(path, basrunelet))
					{
						UpdateLog.WriteLog(false, string.Format("No exit {0}, {1}", path, basrunelet), UpdateServerResult.Not_Set);
						return false;
					}
				}

                // Components are checked against their own installed paths, which may differ from
                // the package path checked above.
                foreach (Object comp in Engine.GetProductList())
                {
                    IPrdocutItemBase compitem = comp as IPrdocutItemBase;
                    if (compitem.IsRemoveMark())
						continue;

					if (!compitem.IsInstalled())
						continue;

					if (compitem.IsNewReleae())
						continue;

					path = compitem.GetInstalledPath();
					if (path == null)
						continue;

					foreach (string basrunelet in baselist)
					{
						if (Path.IsIncludedPath(path, basrunelet))
						{
							UpdateLog.WriteLog(false, string.Format("No exit {0}, {1}", path, basrunelet), UpdateServerResult.Not_Set);
							return false;
						}
					}
				}
			}

			UpdateLog.WriteLog("Check solution", "Ok");
			return true;
		}

		private string GetMainModuleFilepath(int processId)
		{
			// Queries WMI for one process ID and returns the first non-null ExecutablePath. Both
			// no match and any WMI exception give null.
			string wmiQuery = "SELECT ProcessId, ExecutablePath FROM Win32_Process WHERE ProcessId = " + processId;
			using (ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery))
			try
			{
				using (ManagementObjectCollection collection = searcher.Get())
				foreach (ManagementObject item in collection)
				{
					if (item["ExecutablePath"] != null)
					{
						var result = item["ExecutablePath"].ToString();
						return result;
					}
				}
			}
			catch
			{
			}

			return null;
		}

		private bool IECheck()
		{
			// 실행중인 base 솔루션 리스트 조사, Module에 다 있으니 이것만 확인해봐도 충분 할 듯.
			List<string> baselist = new List<string>();
			Process[] plist = Process.GetProcesses();
			foreach (Process process in plist)
			{
				string strName = string.Empty;
				try
				{
                    int procID = process.Id;
					if (GetMainModuleFilepath(procID) == null)
						continue;
					string strPath = GetMainModuleFilepath(procID);
					strName = strPath.Substring(strPath.LastIndexOf('\\') + 1);
				}
				catch
				{
					continue;
				}

				if (strName.ToLower().CompareTo("iexplore.exe") == 0)
				{
                    int modCount = 0;
					try
					{
						// Reading a process's module list can throw, for example without access
						// rights; such a process is skipped.
						modCount = process.Modules.Count;
					}
					catch
					{
						continue;
					}

					for (int i = 0; i < modCount; i++)
					{
						baselist.Add(process.Modules[i].FileName);
					}
				}
			}

			foreach (UpdateItem item in m_packageList)
			{
				if (item.Except)
					continue;
				FilterInterface Engine = item.GetFilter();
				if (Engine == null)
					continue;

				string path = item.GetPath();
				foreach (string basrunelet in baselist)
				{
					if (Path.IsIncludedPath(path, basrunelet))
					{
						UpdateLog.WriteLog(false, string.Format("IE No exit {0}, {1}", path, basrunelet), UpdateServerResult.Not_Set);
						return false;
					}
				}
			}
			UpdateLog.WriteLog("IE Check", "Ok");
			return true;
		}

		private bool CheckSpace()
		{
			// 여유 공간 검사 object 생성
			CheckDiskSpace diskspace = new CheckDiskSpace();

			//Object가 실제 호출
			foreach (UpdateItem item in m_packageList)
			{
				if (item.Except)
					continue;
				FilterInterface Engine = item.GetFilter();
				if (Engine == null)
					continue;
				foreach (Object comp in Engine.GetProductList())
				{
					diskspace.AddTarget(comp);
				}
			}

			return diskspace.IsOK();
		}

        public UpdateServerResult RunUpdate()
        {
				// Runs the update for the current list, reports each package's status to the
				// server, clears the temporary rollback records, and raises one event for the
				// outcome. The result is returned unchanged.
				TraceUtil.OutLine("Start RunUpdate() - {0}\n", m_callUpdateCnt);
				m_callUpdateCnt++;

            // Run 상태로 설정 시작
            SetRunStateProgress();
            // Run 상태로 설정 종료

            CoreRunUpdate runUpdate = new CoreRunUpdate(m_rollback);
            if (runUpdate.IsPreliminaryResearch()) // preliminary research
            {
					TraceUtil.OutLine("runUpdate.IsPreliminaryResearch() == true\n");
                // Events are switched off around the silent Research. SetRunStateProgress and
                // SetRunStateEnd inside it therefore leave m_run at true for this outer run.
                EventManager.GetInstance().EnableEvent(false);
                Research();
                UpdateLog.RecoveryProductList();
                EventManager.GetInstance().EnableEvent(true);
			}
			else
			{
					TraceUtil.OutLine("runUpdate.IsPreliminaryResearch() == false\n");
			}
            // Driver Update시 필요
            bool admin = IsAdmin();
            UpdateServerResult result = runUpdate.RunUpdate(m_protocol, m_packageList, admin);

            string uniqueID = SystemInfo.GetUniqueID();
            string IP = SystemInfo.GetIP();
            // If the key or the Project value is missing, Project stays null. Convert.ToString
            // then gives an empty string, so the reported ID reads "uid;ip;".
            RegistryKey LibraryMap = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate\TalretecUtils_NEO\TalretecUpdate");
            object Project = null;
            if (LibraryMap != null && LibraryMap.GetValue("Project") != null)
            {
                Project = LibraryMap.GetValue("Project");
            }
            if (LibraryMap != null)
                LibraryMap.Close();


            switch (result)
            {
                case UpdateServerResult.OK_Terminate:
                case UpdateServerResult.OK:
                    foreach (UpdateItem item in m_packageList)
                    {
                        // Every package in the list is reported with the success flag true, for
                        // OK, OK_Terminate, OK_Download and OK_SelfUpdate alike. Other results
                        // send no report.
                        m_protocol.ReportUpdateStatus(uniqueID + ";" + IP+ ";" + Convert.ToString(Project),
                            item.GetInstallVersion(), item.GetUpdateVersion(), true, 10);
                    }
                    break;
                case UpdateServerResult.OK_Download:
                    foreach (UpdateItem item in m_packageList)
                    {
                        m_protocol.ReportUpdateStatus(uniqueID + ";" + IP + ";" + Convert.ToString(Project),
                            item.GetInstallVersion(), item.GetUpdateVersion(), true, 10);
                    }
                    break;
                // 언제 올까? Update 시 Reboot이 발생할 때
                case UpdateServerResult.OK_SelfUpdate:
                    foreach (UpdateItem item in m_packageList)
                    {
                        m_protocol.ReportUpdateStatus(uniqueID + ";" + IP + ";" + Convert.ToString(Project),
                            item.GetInstallVersion(), item.GetUpdateVersion(), true, 10);
                    }
                    break;
            }
            // Temporary rollback records are cleared after every run, whatever the result.
            m_rollback.ClearTmpRec();

            switch (result)
            {
                // OK_Terminate and OK_Download are announced with result OK but their own states.
                // NO_Complete and any other result both raise Error.
                case UpdateServerResult.OK:
                    EventManager.GetInstance().RaiseNotifyEvent(UpdateServerResult.OK, UpdateControlEventArgs.States.Success);
                    break;
                case UpdateServerResult.OK_Terminate:
                    EventManager.GetInstance().RaiseNotifyEvent(UpdateServerResult.OK, UpdateControlEventArgs.States.Terminate);
                    break;
                case UpdateServerResult.OK_Download:
                    EventManager.GetInstance().RaiseNotifyEvent(UpdateServerResult.OK, UpdateControlEventArgs.States.Download);
                    break;
                case UpdateServerResult.Error_UserAbort:
                    // Only the abort case passes the extra true argument.
                    EventManager.GetInstance().RaiseNotifyEvent(result, UpdateControlEventArgs.States.Abort, true);
                    break;
                case UpdateServerResult.NO_Complete:
                    EventManager.GetInstance().RaiseNotifyEvent(result, UpdateControlEventArgs.States.Error);
                    break;
                default:
                    EventManager.GetInstance().RaiseNotifyEvent(result, UpdateControlEventArgs.States.Error);
                    break;
            }

            SetRunStateEnd();
            return result;
        }

        public void SetAlwaysRollbackMode(bool set)
        {
            // Consumed by the next DoRollback that reaches the rollback branch.
            m_alwaysRollback = set;
        }

        public UpdateServerResult DoRollback()
        {
            // Runs the same process and IE checks as IsPrepareDoUpdate, but no disk check, and
            // raises an error event on failure. The rollback itself runs only when it is forced or
            // when the logged action was Apply or Finalize. Otherwise the method just clears the
            // list and reports success.
            if(!CheckSolutionOff())
            {
                UpdateLog.WriteLog("Is prepare do Rollback", UpdateServerResult.Error_No_Exit_Update_Target);
                EventManager.GetInstance().RaiseNotifyEvent(UpdateServerResult.Error_No_Exit_Update_Target, 
                    UpdateControlEventArgs.States.Error);
                return UpdateServerResult.Error_No_Exit_Update_Target;
            }
            if (!IECheck())
            {
                UpdateLog.WriteLog("Is prepare do Rollback", UpdateServerResult.Error_Excute_IExplore);
                EventManager.GetInstance().RaiseNotifyEvent(
                    UpdateServerResult.Error_Excute_IExplore, UpdateControlEventArgs.States.Error);
                return UpdateServerResult.Error_Excute_IExplore;
            }
            // research 시작 
            SetRunStateProgress();
            // research 시작 종료

            UpdateLog.LogAction action = UpdateLog.GetAction();
            // action is done change to research
            UpdateLog.SetAction(UpdateLog.LogAction.Rollback);

            if (m_alwaysRollback ||
                action == UpdateLog.LogAction.Apply ||
                action == UpdateLog.LogAction.Finalize)
            {
                // The forced mode applies to this one rollback only.
                m_alwaysRollback = false;
                // preliminary research & recovery
                if (m_packageList.Count == 0)
                {
                    // With an empty list, a silent research rebuilds it and the product list is
                    // recovered before the rollback.
                    EventManager.GetInstance().EnableEvent(false);
                    Research();
                    UpdateLog.RecoveryProductList();
                    EventManager.GetInstance().EnableEvent(true);
                }
                // 자신이 받은 동작을 기록으로 부터 롤백
                m_rollback.DoRollback();
            }
            // 롤백을 했으므로 체크 정보를 초기화 한다.
            m_packageList.Clear();
            // Forces a garbage collection after the list is dropped.
            System.GC.Collect();
            // research 중지. 시작
            SetRunStateEnd();
            // research 중지. 종료
            EventManager.GetInstance().RaiseNotifyEvent(UpdateServerResult.OK, UpdateControlEventArgs.States.Success);
            // Always returns OK and raises success, including when no rollback was performed.
            return UpdateServerResult.OK;
        }

        public void Clear()
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering UpdateMain.Clear()", UpdateServerResult.OK);
            ClearTemp();
        }

        #region Private 함수
        private void ClearTemp()
        {
            // The log is cleared first. The temp download folder is deleted only if the log action
            // then reads Done. Read-only flags are removed first so the recursive delete can
            // remove such files, and any exception is only logged.
            UpdateLog.Clear();
            if (UpdateLog.GetAction() == UpdateLog.LogAction.Done)
            {
                string uifPath = Path.GetDownloadTempPath();
                try
                {
                    Path.UncheckReadonly(uifPath, true);
                    Path.RemoveDirectory(uifPath, true);
                }
                catch (Exception ex)
                {
                    UpdateLog.WriteLog(true, String.Format("DEBUG: UpdateMain.ClearTemp(): Exception: {0}", ex.ToString()), UpdateServerResult.OK);
                }
            }
        }

        private UpdateServerResult SetProtocol()
        {
            // 다시 넣어줌. 원래 빼 놓은 걸로 기억
            if (m_protocol != null)
                return m_protocol.Initialize();

            string protocol = string.Empty;
            RegistryKey serverKey = null;
            // The value "ftp" selects FTP, and "tcp" or no value selects TCP. Comparison is
            // case-sensitive, so "FTP" matches neither and leaves m_protocol null. A missing key
            // leaves the name empty with the same effect, giving Error_Fail_Protocol_Initialize.
            RegistryConfig.OpenUpdateHKLM(ref serverKey);
            if (serverKey != null)
            {
                object regProtocol = serverKey.GetValue(REG_KEY_PROTOCOL);
                if (regProtocol != null)
                    protocol = regProtocol.ToString();
                else
                    protocol = SERVERTYPE_TCP;
                serverKey.Close();
            }

            if (protocol == SERVERTYPE_FTP)
            {
                m_protocol = new ProtocolFTP();
                UpdateLog.WriteLog("SetProtocol", typeof(ProtocolFTP));
            }
            else if (protocol == SERVERTYPE_TCP)
            {
                m_protocol = new ProtocolTCP();
                UpdateLog.WriteLog("SetProtocol", typeof(ProtocolTCP));
            }

            if (m_protocol == null)
                return UpdateServerResult.Error_Fail_Protocol_Initialize;
            return m_protocol.Initialize();
        }

        private ArrayList GetInstalledInfo()
        {
            ArrayList clientItem = new ArrayList();
            RegistryKey infoKey = null;
            // Each subkey name of the update key is passed to UpdateItem.Initialize, and only
            // items that initialize are kept. With no key the list is empty.
            RegistryConfig.OpenUpdateHKLM(ref infoKey);
            if (infoKey != null)
            {
                string[] subKeyNames = infoKey.GetSubKeyNames();
                foreach (string subKeyName in subKeyNames)
                {
                    UpdateItem m_Item = new UpdateItem();
                    if (m_Item.Initialize(subKeyName))
                        clientItem.Add(m_Item);
                }
                infoKey.Close();
            }
            return clientItem;
        }

        #region 변경된 함수
        // 이후 추가되는 것들
        // 내부 update를 취소 할 수 있도록 하는 부분
        // - 다운로드 중지...
        // 내부 Update를 숨길 수 있는 API 필요
        public void HoldUpdate()
        {
            // HoldUpdate, ContinueUpdate, SetContinueUpdate and Abort just forward to static
            // Interrupter calls; this instance keeps no state for them.
            Interrupter.Hold();
        }

        public void ContinueUpdate()
        {
            Interrupter.Continue();
        }

        public void SetContinueUpdate()
        {
            Interrupter.SetContinue();
        }

        public void Abort()
        {
            Interrupter.SetAbort();
        }

        public bool IsRun()
        {
            // Reflects m_run, which only changes while events are enabled.
            return m_run;
        }

        private bool IsAbortedRun()
        {
            // When Interrupter reports that the run cannot go on, it ends the run state, logs the
            // abort and returns true.
            if (!Interrupter.IsRunConditoinOK())
            {
                SetRunStateEnd();
                UpdateLog.WriteLog("[Abort]", "Abort");
                return true;
            }
            return false;
        }


        #endregion

        private void SetRunStateProgress()
        {
            // Both run-state setters do nothing while events are disabled.
            if (EventManager.GetInstance().IsEnableEvent())
                m_run = true;
        }

        private void SetRunStateEnd()
        {
            if (EventManager.GetInstance().IsEnableEvent())
                m_run = false;
        }
        #endregion

        public IUpdateInfo GetInformation()
        {
            // Returns the same object that Research fills in place.
            return m_info;
        }

        public void SelfUpdate(bool onlySelfUpdate)
        {
            // Needs a non-empty package list whose first item has a non-empty product list, plus
            // m_protocol set by an earlier research. It downloads the self-update cabinet to
            // PrepareInstallTemp, checks its signature, extracts the filtered entries, then
            // launches the Execute entries. Each failure is logged and ends the method silently.
            UpdateItem item = (UpdateItem)m_packageList[0];
            UpdateItem p_item = (UpdateItem)item.GetProductList()[0];
			
            long remoteFileSize;
            if (!m_protocol.IsExist(m_SelfUpdateUri, out remoteFileSize))
            {
                UpdateLog.WriteLog(true, String.Format("DEBUG: in DeltaProductItem.VerifyUpdateFile(). SelfUpdateFile. protocol.IsExist() == false"), UpdateServerResult.OK);
                return;
            }
            string localPath = Path.GetDownloadTempPath();
            Path.AddBackslash(ref localPath);
			// The cabinet is saved as PrepareInstallTemp\<product>.cab under the download temp
			// path.
			localPath = localPath + "PrepareInstallTemp" + '\\' + p_item.GetProduct() + ".cab";
			UpdateServerResult result = m_protocol.DownloadFile(m_SelfUpdateUri, localPath);
			if (result != UpdateServerResult.OK)
			{
				UpdateLog.WriteLog(true, String.Format("DEBUG: in DeltaProductItem.VerifyUpdateFile(). m_SelfUpdate == true. protocol.DownloadFile() != UpdateServerResult.OK"), UpdateServerResult.OK);
				return;
			}			
			if (!DeltaPhase.IsVerifyDigitalSignature(localPath))
			{
				UpdateLog.WriteLog(string.Format("Error. SelfUpdate cabinet signature fail ({0})", localPath), UpdateServerResult.Error_Invalid_Digital_Signature);
				return;
			}
			
            string uifPath = Path.GetDownloadTempPath();
            Path.AddBackslash(ref uifPath);
			uifPath += "PrepareInstallTemp\\";
            // Same file as localPath, the cabinet just downloaded.
            string tmpCabPath = uifPath + p_item.GetProduct() + ".cab";

            string real_path = Path.GetDownloadTempPath();
            Path.AddBackslash(ref real_path);
            // The Execute list is read from this PrepareTemp path, not from the PrepareInstallTemp
            // folder the cabinet went to.
            real_path = real_path + "PrepareTemp" + '\\' + p_item.GetProduct() + ".cab";

            string nSelfProject = UpdateMain.m_SelfUpdateProject;
            string nSelfDelta = UpdateMain.m_SelfUpdateDelta;

            string nUtilsProject = UpdateMain.m_UtilsProject;
            string nUtilsDelta = UpdateMain.m_UtilsDelta;

            UpdateLog.WriteLog(item.GetProduct(), "Extract SelfUpdate : " + p_item.GetProduct());
            CabLib.Extract extractor = new CabLib.Extract();
            CabLib.Extract.kHeaderInfo info;
            if (!extractor.IsFileCabinet(tmpCabPath, out info))
            {
                UpdateLog.WriteLog(string.Format("Error. Apply SelfUpdate cabinet fail ({0})", tmpCabPath), UpdateServerResult.Error_No_Cabinet_File);
                return;
            }
            try
            {
                extractor.CleanUp();
                // The handler runs for each file in the cabinet and decides by subfolder name; see
                // extract_evBeforeCopyFile.
                extractor.evBeforeCopyFile += new CabLib.Extract.delBeforeCopyFile(extract_evBeforeCopyFile);
                extractor.ExtractFile(tmpCabPath, uifPath);
            }
            catch (Exception e)
            {
                UpdateLog.WriteLog(string.Format("Error Message 1. Cannot apply SelfUpdate cabinet file : {0}", uifPath), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                UpdateLog.WriteLog(string.Format("Error Message 2. Exeception : {0}", e.Message), UpdateServerResult.Error_Cannot_Apply_Cabinet);
                return;
            }

            XmlNodeList execList = XmlManager.getNodes("Main/Execute", real_path);
            UpdateLog.WriteLog(true, String.Format("SelfUpdate(). onlySelfUpdate: {0}", onlySelfUpdate), UpdateServerResult.OK);
            foreach (XmlNode node in execList)
            {
                string path = XmlManager.getAttribute(node, "Path");
                // The path is resolved under the product's subfolder of the extraction folder.
                string fullpath = Path.AddBackslash(uifPath) + p_item.GetProduct() + "\\" + path;
				string para = XmlManager.getAttribute(node, "Para");
                string strSelfUpdate = XmlManager.getAttribute(node, "SelfUpdate");

                // Only the exact text "True" selects the self-update launch. The trailing
                // backslash is stripped and then re-added, so the first argument is
                // "…\PrepareInstallTemp\<product>". uifPath stays stripped for later nodes, which
                // call AddBackslash again.
                if (strSelfUpdate == "True")
                {
                    int len = uifPath.Length;
                    if (uifPath[len - 1] == '\\')
                    {
                        uifPath = uifPath.Substring(0, len - 1);
                    }

                    // Six quoted arguments: folder, self project, self delta, utils project, utils
                    // delta, and onlySelfUpdate written as True or False.
                    string strPara = " \"{0}\" \"{1}\" \"{2}\" \"{3}\" \"{4}\" \"{5}\"";

                    string resPara = string.Format(strPara, Path.AddBackslash(uifPath) + p_item.GetProduct(), nSelfProject, nSelfDelta, nUtilsProject, nUtilsDelta, onlySelfUpdate);
                    Process.Start(System.IO.Path.GetFullPath(fullpath), resPara);
                }
                else
                {
                    // Other entries are resolved from the extraction root and started with their
                    // Para attribute, but only if the file exists. Self-update entries are started
                    // without an existence check.
                    fullpath = Path.AddBackslash(uifPath) + path;
                    if (File.Exists(fullpath))
                    {
                        Process.Start(System.IO.Path.GetFullPath(fullpath), para);
                    }
                }
            }
        }

        private bool extract_evBeforeCopyFile(CabLib.Extract.kCabinetFileInfo k_Info)
        {
            // Returns true when the uppercased subfolder starts with the given prefix followed by
            // a backslash. CabLib receives this value for each file.
            return k_Info.s_SubFolder.ToUpper().StartsWith("TALRETECUPDATE" + "\\");
        }

        public bool IsAbnormalStopped()
        {
            // Returns whatever Rollback.RecoverRecFile reports for the records under the download
            // temp path.
            bool result = m_rollback.RecoverRecFile();
            return result;
        }

        public bool IsRollbackStatus()
        {
            // Answers from the update log, not from this instance's state.
            return UpdateLog.IsRollback();
        }
    }
}
