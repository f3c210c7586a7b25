/*
 * Drives one update run through three phases: download, apply and finalize. RunUpdate first either
 * resumes an interrupted run, trimming the package and product lists to what the update log
 * recorded, or logs a fresh target list. It then reports status to the server for each item and
 * downloads the main and delta sections into DeltaPhase objects kept in m_processPhase. Only when
 * admin is true does it apply those phases, after checking that no running process or Internet
 * Explorer module lies under a target path, and then finalize versions and registry values while
 * recording earlier values for rollback. Because m_processPhase is filled only while downloading,
 * the apply and finalize steps and their progress counts depend on the download step having run
 * first.
 */
using System;
using System.IO;
using System.Collections;
using System.Management;
using System.Diagnostics;
using System.Collections.Generic;

using Microsoft.Win32;
using Talretec.Update;
using Talretec.Win32;
using Talretec.Update.Core;
using Talretec.Update.Util;
using Talretec.Update.Protocol;

namespace Talretec.Update.Control.Core
{
	/// <summary>
	/// process to update 
	/// </summary>
	internal class CoreRunUpdate : CoreCommon
	{
		/// <summary>
		/// Holds the same list object the caller passed to RunUpdate, so items that
		/// RecoveryUpdateTarget removes also disappear from the caller's list.
		/// </summary>
		private ArrayList		  m_packageList;
		private ProtocolBase	  m_protocol;

		/// <summary>
		/// DeltaPhase objects with a nonzero download count, in the order they were downloaded:
		/// main phases for a product list first, then delta phases by ascending index. Apply and
		/// finalize walk this list in that order, filtered by package.
		/// </summary>
		private ArrayList		  m_processPhase     = new ArrayList();

		/// <summary>
		/// Receives each registry value before it is overwritten, and is passed on to
		/// DeltaPhase.Apply and DeltaProductList.WriteUpdateVersion.
		/// </summary>
		private Rollback		  m_rollback;

		public CoreRunUpdate( Rollback rollback )
		{
			m_rollback = rollback;
		}

		/// <summary>
		/// Returns false only when the log reports progress as OK and not aborted. Any other
		/// combination counts as an interrupted run that should be resumed.
		/// </summary>
		private bool IsContinueUpdate()
		{
			if( UpdateLog.IsProgressOK() && !UpdateLog.IsAbort() ) return false;
			return true;
		}


		/// <summary>
		/// Public form of the same resume test, so a caller can ask before calling RunUpdate.
		/// </summary>
		public bool IsPreliminaryResearch()
		{
			return IsContinueUpdate();
		}

		/// <summary>
		/// Returns OK_Download after the download phase when admin is false. Otherwise it runs
		/// apply and finalize and returns OK, OK_Terminate, Error_UserAbort or the first failing
		/// result.
		/// </summary>
		public UpdateServerResult RunUpdate( Talretec.Update.Protocol.ProtocolBase protocol, ArrayList packageList, bool admin )
		{
			m_packageList   = packageList;
			m_protocol      = protocol;
			UpdateServerResult result;

			// Joined with the release project by semicolons, these form the client identity sent
			// in every status report. If the Project value is absent, the part after the last
			// semicolon is empty.
			string mac = SystemInfo.GetUniqueID();
			string ip = SystemInfo.GetIP();
		
			// Must run before any progress count, because recovery can shrink both the package
			// list and each filter's product list.
			if( this.IsContinueUpdate() )
				this.RecoveryUpdateTarget();
			else
				this.WriteUpdateTarget();

			int nMaxProgress = 0;

			RegistryKey key = Registry.LocalMachine.OpenSubKey("Software\\Talretec\\Shared\\TalretecUpdate\\TalretecUtils_NEO\\TalretecUpdate");
			object relesaeProject = null;
			if(key != null && key.GetValue("Project") != null)
			{
				relesaeProject = key.GetValue("Project");
			}
			if( key != null ) key.Close();

			// Sends one patch status report per item before any download starts.
			foreach( UpdateItem item in m_packageList )
			{
				Talretec.Update.Util.TraceUtil.OutLine( "UpdateItem : {0} {1} in CoreRunUpdate.RunUpdate()\n",item.GetName(),item.GetPath() );
				m_protocol.ReportPatchStatus(mac+";"+ip+";"+relesaeProject,item.GetInstallVersion(),true,10);
			}

			UpdateLog.SetAction( UpdateLog.LogAction.Download );
			EventManager.RaiseNotifyNextStep( DoUpdateStep.Download );
			if( IsAbortedRun() ) return UpdateServerResult.Error_UserAbort;

			// Counts come from the filters here, because m_processPhase is filled only by the
			// download loop below.
			nMaxProgress = GetMaxProgress( DoUpdateStep.Download );
			EventManager.SetMaxProgress( nMaxProgress );
			UpdateLog.WriteLog( "Download file count", nMaxProgress );

			foreach( UpdateItem item in m_packageList )
			{
				if( IsAbortedRun() ) return UpdateServerResult.Error_UserAbort;

				// At the first failing item, a failed download status is reported and the run
				// stops, so later items are not downloaded.
				result = _RunUpdateDownload( item );
				if( result != UpdateServerResult.OK )
				{
					m_protocol.ReportDownloadStatus(mac+";"+ip+";"+relesaeProject,item.GetInstallVersion(),item.GetUpdateVersion(),false,10);
					return result;
				}

				if(result == UpdateServerResult.OK)
				{
					m_protocol.ReportDownloadStatus(mac+";"+ip+";"+relesaeProject,item.GetInstallVersion(),item.GetUpdateVersion(),true,10);
				}
			}
			// Without admin rights the run ends here, with files downloaded but nothing applied or
			// finalized.
			if( !admin )
				return UpdateServerResult.OK_Download;

			/////// Apply //////

			UpdateLog.SetAction( UpdateLog.LogAction.Apply );
			EventManager.RaiseNotifyNextStep( DoUpdateStep.Apply );

			// Sum of apply counts over the phases collected while downloading.
			nMaxProgress = GetMaxProgress( DoUpdateStep.Apply );
			EventManager.SetMaxProgress( nMaxProgress );

			if( IsAbortedRun() ) return UpdateServerResult.Error_UserAbort;
			foreach( UpdateItem item in m_packageList )
			{
				if( IsAbortedRun() ) return UpdateServerResult.Error_UserAbort;
				result = RunUpdateApply( item );

				// OK_Terminate ends the whole run as Done and skips finalize for every item.
				if( result == UpdateServerResult.OK_Terminate )
				{
					EventManager.RaiseNotifyNextStep( DoUpdateStep.Done );
					UpdateLog.SetAction( UpdateLog.LogAction.Done );
					return result;
				}
				else if( result != UpdateServerResult.OK )
				{
					return result;
				}
			}

			/////// Finalize //////

			UpdateLog.SetAction( UpdateLog.LogAction.Finalize );
			EventManager.RaiseNotifyNextStep( DoUpdateStep.Finalize );

			if( IsAbortedRun() ) return UpdateServerResult.Error_UserAbort;

			nMaxProgress = GetMaxProgress( DoUpdateStep.Finalize );
			// The extra step covers the single RaiseNotifyProgress call after all items are
			// finalized.
			EventManager.SetMaxProgress( nMaxProgress + 1 );

			foreach( UpdateItem item in m_packageList )
				this.RunUpdateFinalize( item );

			// Broadcasts a font-change message and a shell association-change notice, so that
			// fonts and file associations changed by the apply step are seen.
			LoadDllBase.PostMessage( LoadDllBase.HWND_BROADCAST, LoadDllBase.WM_FONTCHANGE, IntPtr.Zero, IntPtr.Zero );
			LoadDllBase.SHChangeNotify( LoadDllBase.SHCNE_ASSOCCHANGED, LoadDllBase.SHCNF_FLUSH, IntPtr.Zero, IntPtr.Zero );

			RegistryKey packageKey = null;
			RegistryConfig.OpenWriteUpdateHKLM( ref packageKey );
			if( packageKey != null )
			{
				// The old LastUpdate value is saved to rollback before it is overwritten.
				m_rollback.AddRegistryValue( packageKey, _RegistryUpdateMain.Key.LastUpdate.ToString() );

				DateTime nowDate = System.DateTime.Now;
				// Packs the date into one integer whose decimal digits read as year, two-digit
				// month and two-digit day, stored as a DWORD.
				int currentDate = nowDate.Year*10000 + nowDate.Month*100 + nowDate.Day;
			    // sets lastUpdate 
				packageKey.SetValue( _RegistryUpdateMain.Key.LastUpdate.ToString(), currentDate, RegistryValueKind.DWord );

				packageKey.Close();
			}

			EventManager.RaiseNotifyProgress();
			EventManager.RaiseNotifyNextStep( DoUpdateStep.Done );
			UpdateLog.SetAction( UpdateLog.LogAction.Done );

			return UpdateServerResult.OK;
		}

		/// <summary>
		/// Records each product and product name that is not marked for removal, skipping items
		/// without a filter, and then saves the list. A later interrupted run restores this same
		/// target set from it.
		/// </summary>
		private void WriteUpdateTarget()
		{
			foreach( UpdateItem item in m_packageList )
			{
				Talretec.Update.Filter.FilterInterface filter = item.GetFilter();
				if( filter == null ) continue;

				foreach( Talretec.Update.Filter.IPrdocutItemBase productItem in filter.GetProductList() )
				{
					if( productItem.IsRemoveMark() ) continue;
					UpdateLog.SetUpateProductList( item.GetProduct(), productItem.GetProductName() );
				}
			}
			UpdateLog.WriteUpdateProductList();
		}

		/// <summary>
		/// An ArrayList cannot be changed while foreach walks it, so after each removal both loops
		/// break and start over until a full pass removes nothing. Items whose product is not in
		/// the log are dropped. For the items kept, product entries whose name is not logged are
		/// removed from the list that GetProductList returns. Items without a filter are left as
		/// they are.
		/// </summary>
		private void RecoveryUpdateTarget()
		{
			bool bRepeat = false;

			while( !bRepeat )
			{
				bRepeat = true;
				foreach( UpdateItem item in m_packageList )
				{
					Talretec.Update.Filter.FilterInterface filter = item.GetFilter();
					if( filter == null ) continue;

					if( !UpdateLog.IsUpateProductList( item.GetProduct() ) )
					{
						m_packageList.Remove( item );
						bRepeat = false;
						break;
					}

					bool bRepeat1 = false;
					while( !bRepeat1 )
					{
						bRepeat1 = true;
						ArrayList productList = filter.GetProductList();
						foreach( object tempItem in productList )
						{
							Talretec.Update.Filter.IPrdocutItemBase productItem = tempItem as Talretec.Update.Filter.IPrdocutItemBase;

							if( !UpdateLog.IsUpateProductList( item.GetProduct(), productItem.GetProductName() ) )
							{
								productList.Remove( tempItem );
								bRepeat1 = false;
								break;
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Download sums GetDownloadCount over the products not marked for removal. Apply and
		/// Finalize sum the phase counts for each item's product. For example, two phases of one
		/// product with apply counts 3 and 5 contribute 8.
		/// </summary>
		private int GetMaxProgress( DoUpdateStep step )
		{
			int nMaxProgress = 0;

			foreach( UpdateItem item in m_packageList )
			{
				switch( step )
				{
					case DoUpdateStep.Download:
					{
						// This break leaves only the switch case, so counting goes on with the
						// next item.
						if( item.GetFilter() == null ) break;
						foreach( Talretec.Update.Filter.IPrdocutItemBase productItem in item.GetFilter().GetProductList() )
						{
							if( productItem.IsRemoveMark() ) continue;
							nMaxProgress += productItem.GetDownloadCount();
						}
						break;
					}

					case DoUpdateStep.Apply:
					{
						foreach( DeltaPhase phase in m_processPhase )
						{
							if( item.GetProduct() != phase.GetPackage() ) continue;
							nMaxProgress += phase.GetApplyCount();
						}
						break;
					}

					case DoUpdateStep.Finalize:
					{
						foreach( DeltaPhase phase in m_processPhase )
						{
							if( item.GetProduct() != phase.GetPackage() ) continue;
							nMaxProgress += phase.GetFinalizeCount();
						}
						break;
					}
				}
			}
			return nMaxProgress;
		}

		/// <summary>
		/// Sets the CDN and key on the shared protocol before each item, so every item downloads
		/// with its own settings. A missing filter yields Error_Cannot_Create_Update_Engnie.
		/// </summary>
		private UpdateServerResult _RunUpdateDownload( UpdateItem item )
		{
			m_protocol.SetCDN( item.GetCDN() );
			m_protocol.SetKey( item.GetKey() );

			UpdateServerResult result;

			Talretec.Update.Filter.FilterInterface filter = item.GetFilter();

			if( filter == null ) return UpdateServerResult.Error_Cannot_Create_Update_Engnie;
			
			result = DownloadFile( m_protocol, filter.GetProductList() );
			if( result != UpdateServerResult.OK ) return result;

			return UpdateServerResult.OK;
		}

		/// <summary>
		/// The delta sections download only after the main sections succeed. NO_Complete is logged
		/// as a partial download, and any other non-OK result is logged as an error.
		/// </summary>
		private UpdateServerResult DownloadFile( ProtocolBase protocol, Talretec.Update.Filter.ProductListBase productList )
		{
			UpdateLog.WriteLog( "(Begin) Download Solution", productList.PackageName );

			UpdateServerResult result = DownloadMain( protocol, productList );
			if( result == UpdateServerResult.OK ) result = DownloadDelta( protocol, productList );

			if( result != UpdateServerResult.OK )
			{
				if( result == UpdateServerResult.NO_Complete )
					UpdateLog.WriteLog( string.Format( "(End) Download Solution. Partial Download ({0})", productList.PackageName ), result );
				else
					UpdateLog.WriteLog( string.Format( "(End) Download Solution. Error ({0})", productList.PackageName ), result );

				return result;
			}
			UpdateLog.WriteLog( "(End) Download Solution", productList.PackageName );
			
			return UpdateServerResult.OK;
		}

		/// <summary>
		/// Builds one DeltaPhase with delta index 0 for each product that is not marked for removal
		/// and can take the Main section. It stops at the first failure, and phases added before
		/// that failure stay in m_processPhase.
		/// </summary>
		private UpdateServerResult DownloadMain( ProtocolBase protocol, Talretec.Update.Filter.ProductListBase productList )
		{
			UpdateServerResult result;
			string sectionMain = _IniPackage.Section.Main.ToString();
			string releaseProject = Talretec.Update.Util.Path.AddBackslash( productList.DownloadRoot ) + productList.ReleaseProject;

			foreach( Talretec.Update.Filter.IPrdocutItemBase item in productList )
			{
				if( item.IsRemoveMark() ) continue;

				if( item.IsPossibleMain() )
				{
					DeltaPhase deltaPhase = new DeltaPhase();
					deltaPhase.SetDirectory( productList.PackageName, sectionMain, productList.DownloadRoot, item.GetInstalledPath() );

					result = deltaPhase.Download( protocol, sectionMain, productList.ReleaseProject, 0, item, releaseProject );
					if( result != UpdateServerResult.OK ) return result;

					// Phases with nothing downloaded are not kept, so apply and finalize never see
					// them.
					if( deltaPhase.GetDownloadCount() != 0 )
						m_processPhase.Add( deltaPhase );
				}
			}

			return UpdateServerResult.OK;
		}

		private UpdateServerResult DownloadDelta( ProtocolBase protocol, Talretec.Update.Filter.ProductListBase productList )
		{
			string releaseProject = Talretec.Update.Util.Path.AddBackslash( productList.DownloadRoot ) + productList.ReleaseProject;

			// Each product joins the delta passes inside its range: above its begin index and up
			// to its end index. For example, begin 2 and end 4 give the passes for 3 and 4.
			// Because the outer loop runs by delta, all phases for delta 3 are added before any
			// for delta 4.
			int endDelta = productList.GetPossibleEndDelta();
			UpdateServerResult result;
			
			for( int delta = 1; delta <= endDelta; delta++ )
			{
				foreach( Talretec.Update.Filter.IPrdocutItemBase item in productList )
				{
					string sectionDelta = string.Empty;
					if( item.IsRemoveMark() ) continue;

					if( item.GetBeginDeltaIndex() < delta && item.GetEndDeltaIndex() >= delta )
					{
						// The section name is the Delta key's text followed by the pass index.
						sectionDelta += string.Format( "{0}{1}", _IniPackage.Key.Delta, delta );

						DeltaPhase deltaPhase = new DeltaPhase();
						deltaPhase.SetDirectory( productList.PackageName, sectionDelta, productList.DownloadRoot, item.GetInstalledPath() );

						result = deltaPhase.Download( protocol, sectionDelta, productList.ReleaseProject, item.GetEndDeltaIndex(), item, releaseProject );
						if( result != UpdateServerResult.OK ) return result;

						if( deltaPhase.GetDownloadCount() != 0 )
							m_processPhase.Add( deltaPhase );
					}
				}
			}

			return UpdateServerResult.OK;
		}

		#region Solution process check methods

		/// <summary>
		/// Gathers the distinct executable paths of running processes and skips any process whose
		/// path cannot be read. It returns false as soon as one of them lies under an item's path,
		/// or under the installed path of a product that is installed, not a new release and not
		/// marked for removal. Items marked Except are skipped.
		/// </summary>
		private bool CheckSolutionOff()
		{
			UpdateLog.WriteLog( "Check solution", "Begin" );
			ArrayList processList = new ArrayList();
			Process[] processes = System.Diagnostics.Process.GetProcesses();

			foreach( Process item in processes )
			{
				string name       = string.Empty;
				string fileName   = string.Empty;

				try
				{
					int   processId = item.Id;

					name = GetMainModuleFilepath( processId );

					if( name == null ) continue;

					fileName = name.Substring( name.LastIndexOf( '\\' ) + 1 );
				}
				catch { continue; }

				// Processes with these two file names are never counted as blocking.
				if( fileName.ToLower().CompareTo( "hncupdate96.exe" ) == 0 ||
					fileName.ToLower().CompareTo( "hnccheck96.exe" ) == 0 )
				{
					continue;
				}
				else
				{
					int at = processList.IndexOf( name );
					if( at < 0 ) processList.Add( name );
				}
			}

			foreach( UpdateItem item in m_packageList )
			{
				if( item.Except ) continue;

				Talretec.Update.Filter.FilterInterface filter = item.GetFilter();
				if( filter == null )
				{
					UpdateLog.WriteLog( false, string.Format( "Engine null {0}", item.GetProduct() ), UpdateServerResult.Error_Cannot_Create_Update_Engnie );
					continue;
				}

				string entirePath = item.GetPath();

				foreach( string exeName in processList )
				{
					if( Talretec.Update.Util.Path.IsIncludedPath( entirePath, exeName ) )
					{
						UpdateLog.WriteLog( false, string.Format( "No exit {0}, {1}", entirePath, exeName ), UpdateServerResult.Not_Set );
						return false;
					}
				}

				foreach( object tempProductItem in filter.GetProductList() )
				{
					Talretec.Update.Filter.IPrdocutItemBase productItem = tempProductItem as Talretec.Update.Filter.IPrdocutItemBase;

					if( productItem.IsRemoveMark() || !productItem.IsInstalled() || productItem.IsNewReleae() ) continue;

					entirePath = productItem.GetInstalledPath();
					if( entirePath == null ) continue;

					foreach( string exeName in processList )
					{
						if( Talretec.Update.Util.Path.IsIncludedPath( entirePath, exeName ) )
						{
							UpdateLog.WriteLog( false, string.Format( "No exit {0}, {1}", entirePath, exeName ), UpdateServerResult.Not_Set );
							return false;
						}
					}
				}
			}


			UpdateLog.WriteLog( "Check solution", "Ok" );
			return true;
		}
		/// <summary>
		/// Queries WMI for this process id and returns the first non-null ExecutablePath. It
		/// returns null when nothing matches or the query throws, and the searcher is disposed in
		/// every case.
		/// </summary>
		private string GetMainModuleFilepath(int processId)
		{
			string wmiQueryString = "SELECT ProcessId, ExecutablePath FROM Win32_Process WHERE ProcessId = " + processId;
			var searcher = new ManagementObjectSearcher(wmiQueryString);

			string ReturnValue;

			try
			{
				using (ManagementObjectCollection results = searcher.Get())
				foreach (var process in results)
				{
					if (process["ExecutablePath"] != null)
					{
						string filepath = process["ExecutablePath"].ToString();
						ReturnValue = filepath;
						return ReturnValue;
					}
				}
			}
			catch { }
			finally { searcher.Dispose(); }

			return null;
		}

		/// <summary>
		/// Collects the file name of every module loaded into iexplore.exe processes, and returns
		/// false when any of them lies under a non-excepted item's path. A process whose module
		/// list cannot be read is skipped.
		/// </summary>
		private bool IECheck()
		{
			List<string> processList = new List<string>();
			Process[] processes = System.Diagnostics.Process.GetProcesses();

			foreach( Process item in processes )
			{
				string name       = string.Empty;

				try
				{
					int   processId = item.Id;
					// The WMI query runs twice for each process: once to test for null and once to
					// use the path.
					if (GetMainModuleFilepath(processId) == null) continue;
					string filepath = GetMainModuleFilepath(processId);
					name = filepath.Substring(filepath.LastIndexOf('\\') + 1);
				}
				catch { continue; }

				if( name.ToLower().CompareTo( "iexplore.exe" ) == 0 )
				{
					int count = 0;
					try{
						count = item.Modules.Count;
					} catch { continue; }
					for( int i = 0; i < count; i++ )
					{
						processList.Add( item.Modules[i].FileName );
					}
				}
			}

			foreach( UpdateItem item in m_packageList )
			{
				if( item.Except ) continue;

				Talretec.Update.Filter.FilterInterface filter = item.GetFilter();
				if( filter == null ) continue;

				string entirePath = item.GetPath();

				foreach( string exeName in processList )
				{
					if( Talretec.Update.Util.Path.IsIncludedPath( entirePath, exeName ) )
					{
						UpdateLog.WriteLog( false, string.Format( "IE No exit {0}, {1}", entirePath, exeName ), UpdateServerResult.Not_Set );
						return false;
					}
				}
			}

			UpdateLog.WriteLog( "IE Check", "Ok" );
			return true;
		}
		#endregion

		/// <summary>
		/// Runs both process checks again before each of this item's phases is applied, so an item
		/// without phases skips the checks and returns OK. It stops at the first phase that fails.
		/// </summary>
		private UpdateServerResult RunUpdateApply( UpdateItem item )
		{
			Talretec.Update.Filter.ProductListBase productList = item.GetFilter().GetProductList();

			UpdateLog.WriteLog( "(Begin) Apply Solution", productList.PackageName );

			foreach( DeltaPhase phase in m_processPhase )
			{
				if( item.GetProduct() != phase.GetPackage() ) continue;

				
				if( !this.CheckSolutionOff() )
				{
					UpdateLog.WriteLog( "Is prepare do update", UpdateServerResult.Error_No_Exit_Update_Target );
					return UpdateServerResult.Error_No_Exit_Update_Target;
				}
				
				if( !this.IECheck() )
				{
					UpdateLog.WriteLog( "Is prepare do update", UpdateServerResult.Error_Excute_IExplore );
					return UpdateServerResult.Error_Excute_IExplore;
				}


				UpdateServerResult result = phase.Apply(item.IsNewRelease(), m_rollback );
				if( result != UpdateServerResult.OK )
				{
					UpdateLog.WriteLog( string.Format( "(Error) Apply Solution ({0})", productList.PackageName ), result );
					return result;
				}
			}

			UpdateLog.WriteLog( "(End) Apply Solution", productList.PackageName );

			return UpdateServerResult.OK;
		}

		/// <summary>
		/// Finalizes this item's phases and writes the update version. It then stores Project and
		/// Delta in the package key after saving their earlier values to rollback. The two execute
		/// options are set to 1 only when missing, and existing values are left unchanged.
		/// </summary>
		private void RunUpdateFinalize( UpdateItem item )
		{
			Talretec.Update.Filter.ProductListBase productList = item.GetFilter().GetProductList();
			UpdateLog.WriteLog( "(Begin) Finialize Solution", productList.PackageName );

			foreach( DeltaPhase phase in m_processPhase )
			{
				if( item.GetProduct() != phase.GetPackage() ) continue;
				phase.Finalize();
			}

			// An exact type match, so a subclass of DeltaProductList takes the else branch and
			// writes without rollback.
			if( productList.GetType() == typeof( Talretec.Update.Filter.Delta.DeltaProductList ) )
			{
				Talretec.Update.Filter.Delta.DeltaProductList deltaDelta = (Talretec.Update.Filter.Delta.DeltaProductList)productList;
				deltaDelta.WriteUpdateVersion( m_rollback );
			}
			else 
			{
				productList.WriteUpdateVersion();
			}
			
			RegistryKey packageKey = null;
			RegistryConfig.OpenWriteUpdateHKLM( ref packageKey, productList.PackageName );
			if( packageKey != null )
			{
				m_rollback.AddRegistryValue( packageKey, ((_RegistryPackage.Key)_RegistryPackage.Key.Project).ToString() );
				m_rollback.AddRegistryValue( packageKey, ((_RegistryPackage.Key)_RegistryPackage.Key.Delta).ToString() );

				packageKey.SetValue( ((_RegistryPackage.Key)_RegistryPackage.Key.Project).ToString() , productList.ReleaseProject , RegistryValueKind.String );
				packageKey.SetValue( ((_RegistryPackage.Key)_RegistryPackage.Key.Delta).ToString() , productList.ReleaseDelta , RegistryValueKind.DWord );

				packageKey.Close();
			}


			// Opened without write access, so the values are written through Registry.SetValue
			// instead.
			RegistryKey RunMAnager_LogKey			= Registry.LocalMachine.OpenSubKey(@"Software\TALRETEC\Shared\ExecuteOption96");
			if(RunMAnager_LogKey != null)
			{
				object RunBF = null;
				object RunAS = null;

				RunBF = RunMAnager_LogKey.GetValue("RunBlackFort");
				RunAS = RunMAnager_LogKey.GetValue("RunAppShield");

				if(RunBF == null)
				{
					// RegistryKey.ToString gives the full key name, including the
					// HKEY_LOCAL_MACHINE root, which Registry.SetValue needs.
					Microsoft.Win32.Registry.SetValue(RunMAnager_LogKey.ToString(), "RunBlackFort", 1, RegistryValueKind.DWord);
				}

				if(RunAS == null)
				{
					Microsoft.Win32.Registry.SetValue(RunMAnager_LogKey.ToString(), "RunAppShield", 1, RegistryValueKind.DWord);
				}

				RunMAnager_LogKey.Close();
			}


			UpdateLog.WriteLog( "(End) Finialize Solution", productList.PackageName );
		}
	}
}
