/*
 * The results the engine hands back and raises to the window. OK is 0: DeltaPhase tests "hr == 0".
 * The last members are the ones only the updater window (007) reads.
 */
namespace Talretec.Update.Control
{
	/// <summary>
	/// Only OK has an explicit value; every later member takes the next integer in declaration
	/// order (NO is 1, TRUE 2, FALSE 3). Inserting or reordering members therefore changes the
	/// number of each member after it.
	/// </summary>
	public enum UpdateServerResult
	{
		OK = 0,
		NO,
		/// <summary>
		/// TRUE and FALSE serve as results here, not booleans: Delta.Patch gives TRUE when every
		/// listed file was patched, and FALSE when the list file is missing or any file failed.
		/// </summary>
		TRUE,
		FALSE,
		Not_Set,
		OK_Delay,
		OK_Download,
		OK_Terminate,
		OK_SelfUpdate,
		OK_OnlySelfUpdate,
		/// <summary>
		/// HttpService.DownloadEx gives this when the file is missing after the transfer or its
		/// length differs from the Content-Length reported by the HEAD request.
		/// </summary>
		NO_Complete,
		Success_No_Update,
		Error_Bad_Serial,
		Error_Bad_Serial_OR_Key,
		Error_User_Full,
		Error_Packet,
		Error_Process_Packet00,
		Error_Send_Packet,
		Error_Recevie_Packet,
		Error_Unknown_Update_Server,
		Error_Cannot_Apply_Cabinet,
		Error_Cannot_Apply_Copy,
		/// <summary>
		/// Given when the HEAD request reaches no server or the HTTP transfer throws a
		/// WebException; ProtocolFTP.DownloadFile also gives it for any WebException.
		/// </summary>
		Error_Cannot_Connect_Network,
		Error_Cannot_Create_Update_Engnie,
		Error_Cannot_Download_MainFile,
		Error_Cannot_Extract_Cabinet,
		Error_Dissconnect_Network,
		Error_Excute_IExplore,
		Error_Fail_Protocol_Initialize,
		Error_Invalid_Digital_Signature,
		/// <summary>
		/// ProtocolFTP gives this when no CDN path has been set, and Error_Invalid_Local_Path below
		/// when a file path or local path is empty.
		/// </summary>
		Error_Invalid_Download_Path,
		Error_Invalid_Local_Path,
		Error_Invalid_Xml_Config,
		Error_No_Cabinet_File,
		Error_No_Exist_Extern_Execute_File,
		Error_No_Exit_Update_Target,
		Error_Not_Enough_Diskspace,
		Error_TimerOver_Terminate_Extern_Execute_File,
		/// <summary>
		/// Delta.Patch gives this when a BeginPatchFile handler sets its abort flag; files patched
		/// before that point stay patched.
		/// </summary>
		Error_UserAbort,
		Error_Fail_FTP_Host,
		/// <summary>
		/// Given by HttpService when the HEAD request is answered with any status other than 200
		/// OK.
		/// </summary>
		Error_Cannot_Download_File,
		Error_Cannot_Apply_Delta,
		Error_NetFail,
		Error_NetFileDown,
		Error_AutoUpdate_Abort,
		NOT_FOUND_CUR_OS,
		NOT_FOUND_LOCAL_CONFIG,
		NOT_FOUND_DIR_DOWNLOADPACK,
		NOT_FOUND_DOWNLOADCONF,
	}

	/// <summary>
	/// Each notice page is handed out as an address string; only the front notice is also offered
	/// as a Uri.
	/// </summary>
	public interface IUpdateInfo
	{
		System.Uri GetFrontNotice();
		string GetFrontNoticeUrl();
		string GetSelectNoticeUrl();
		string GetEndNoticeUrl();
	}
}

namespace Talretec.Update
{
	public enum DoUpdateStep { Download, Apply, Finalize, Done, Execute_Lock }

	/// <summary>Names read as XML elements and attributes of the package configuration.</summary>
	public class _IniPackage
	{
		/// <summary>
		/// Members of these enums are turned into text by ToString or string concatenation and used
		/// as XML names, so renaming a member changes the name that is looked up.
		/// </summary>
		public enum Section { Main, Product, Version }
		public enum Key { Count, Delta, Information, Name, NewVersion, Package, Product, Show, Update, UserSelect }
		public enum Value { Addition, Always, Disable, False, New, True }
	}

	/// <summary>Names read in a product configuration (registry kinds in the XML).</summary>
	public class _IniProduct
	{
		public enum Section { Main }
		public enum Key { Count, Download }
		public enum Value { DWord, QWord, String, True }
	}

	public class _IniMain
	{
		/// <summary>
		/// CommonMethods reads the package information page at the XPath "Main/UpdateInfoPath",
		/// taking the attribute named after the package.
		/// </summary>
		public enum Section { UpdateInfoPath }
		public enum Key { OldPackage, OldPackageCount }
	}

	/// <summary>Registry value names under the update root.</summary>
	public class _RegistryProduct { public enum Key { Delta, FilePath, Path, Project } }
	public class _RegistryPackage { public enum Key { Project, Delta } }
	public class _RegistryUpdateMain { public enum Key { LastUpdate } }
	/// <summary>
	/// ProtocolFTP reads the registry value named "Path" from this member's name under
	/// _protocol\ftp.
	/// </summary>
	public class _RegistryProtocol { public enum Key { Path } }
	public class _RegistryProduct_Old { public enum Key { ProductVersion } }
}

namespace Talretec.Update.Download { }
namespace Talretec.Update.Control.Core.Net { }
namespace Talretec.Update.Control.Core.Net.Enum { }
namespace Talretec.Update.Control.Core.Entity { }
namespace Talretec.Update.Control.Core.Service { }
namespace Talretec.Update.Control.Core.DataBase.MSSQL { }

namespace Talretec.Update.Filter
{
	internal interface IPrdocutItemBase
	{
		bool IsRemoveMark();
		bool IsInstalled();
		bool IsNewReleae();
		string GetInstalledPath();
		string GetProductName();
		int GetDownloadCount();
		long GetDownloadSize();
		bool IsPossibleMain();
		int GetBeginDeltaIndex();
		int GetEndDeltaIndex();
		string GetName();
		bool IsEnableUserSelect();
		bool IsShowItem();
		System.Uri GetUpdateInfoUri();
		string GetOldVersion();
		string GetNewVersion();
	}
}
