/*
 * Declares the COM contract a host uses to work with cloud storage. The main interface opens and
 * closes the connection and hands out a current-folder object and a transfer object. The
 * current-folder object navigates by path, lists items by index, and creates, deletes or renames
 * items by file id. Each item reports its name, path, URL, id, parent id, size and modification
 * time.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.GoogleDrive
{
	[ComVisible(true)]
	[Guid("EB72567E-11D5-44AE-BE13-78B2902BAF0B")]	// uuidgen.exe  // IID_ITalretecGoogleDriveCurrent
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ITalretecGoogleDriveCurrent
	{
		ITalretecGoogleDriveItem SetCurrentPath(string path);
		string GetCurrentPath();
		bool IsCurrnetPath(string path);
		ITalretecGoogleDriveItem GetCurrentItem();

		void Refresh();
		int GetItemCount();
		ITalretecGoogleDriveItem GetItemAt(int index);
		ITalretecGoogleDriveItem GetItemFromPath(string path);
		ITalretecGoogleDriveItem GetItemFromFileId(string fileId);
		bool CreateFolder(string newFolderName);
		bool Delete(string fileId);
		bool Rename(string fileId, string newName);
	}
	[ComVisible(true)]
	[Guid("03EE50BD-A4F3-40ED-9AF9-1F8A2A7A97A6")]	// uuidgen.exe  // IID_ITalretecGoogleDriveItem
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	    public interface ITalretecGoogleDriveItem
	{
		string GetName();
		string GetPath();
		string GetURL();
		string GetFileId();
		string GetParentFileId();
		bool IsFile();
		/// <summary>
		/// Int64 maps to a 64-bit COM integer, so file sizes beyond 2 GB are not truncated.
		/// </summary>
		Int64 GetSize();
		string GetLastModifiedTime();
	}
	[ComVisible(true)]
	[Guid("1D71F3B7-A9AB-4FDE-A6F9-CB1C7E95AB54")]	// uuidgen.exe  // IID_ITalretecGoogleDriveMain
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	    public interface ITalretecGoogleDriveMain
	{
		bool Open();
		void Close();
		void Abort();
		bool IsOpen();
		/// <summary>
		/// A 64-bit integer holds the window handle for both 32-bit and 64-bit hosts.
		/// </summary>
		void SeParentWin32Handle(Int64 handle);		// HWND
		void SetLCID(Int64 lcid);
		string GetAccountEMail();
		MessageCode GetErrorCode();
		string GetRootURL();
		bool IsExist(string path);
		ITalretecGoogleDriveCurrent GetCurrent();
		ITalretecGoogleDriveFileTransfer GetFileTransfer();
	}

	[ComVisible(true)]
	[Guid("1616F383-FE0D-4DD3-BB3C-2EF7049B8748")]	// uuidgen.exe  // IID_ITalretecGoogleDriveFileTransfer
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	public interface ITalretecGoogleDriveFileTransfer
	{
		bool Upload(
			[MarshalAs(UnmanagedType.BStr)] string localPath,
			[MarshalAs(UnmanagedType.BStr)] string fileId,
			[MarshalAs(UnmanagedType.BStr)] string refToURI,
			bool overwrite);

		bool Download(
			[MarshalAs(UnmanagedType.BStr)] string fileId,
			[MarshalAs(UnmanagedType.BStr)] string localPath,
			bool overwrite);

		string GetLastUploadedItemUrl();
	}
}
