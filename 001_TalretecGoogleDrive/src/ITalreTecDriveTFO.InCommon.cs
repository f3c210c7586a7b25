/*
 * Status codes the connection reports through GetErrorCode, telling no error, user abort, timeout
 * and unknown failures apart.
 */
using System;
using System.Runtime.InteropServices;

namespace Talretec.GoogleDrive
{
	[ComVisible(true)]
	[Guid("B7E7E55D-CF4D-4817-B3F8-25AC32648DFD")]	// uuidgen.exe  // IID_ITalretecGoogleDriveMessageCode
	public enum MessageCode : int
	{
		None = 0,
		Abort = 100,
		Error_TimeOut = 301,
		Error_UnknownException = 999,
	}
}
