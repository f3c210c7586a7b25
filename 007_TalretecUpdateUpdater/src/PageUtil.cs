/*
 * Turns an update result code into user-facing text taken from the resources. As a side effect, it
 * also writes a short code name to the ErrCode value under the TalretecUpdate key in LocalMachine.
 * Each call overwrites that value whenever the key can be opened. GetExitTimeout supplies a fixed
 * delay in milliseconds.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using Microsoft.Win32;
using Talretec.Update.Control;

namespace Talretec.Update.Updater
{
	/**
	 *  @class  PageUtil
	 *  @brief  update 작업 중 발생되는 코드를 메시지로 변환해주는 static class
	 */
	class PageUtil
	{
		public static string ErrorCodeToMessage( UpdateServerResult result )
		{
            // OpenSubKey with one argument opens the key read-only. It is used only to see whether
            // the key exists and to get its full name. The write itself goes through
            // Registry.SetValue.
            RegistryKey regBaseKey = Registry.LocalMachine.OpenSubKey("Software\\Talretec\\Shared\\TalretecUpdate");
            // Stays empty for Not_Set, Success_No_Update, OK_Delay and any result without its own
            // case. Those results therefore overwrite an earlier stored code with an empty string.
            string ErrCode = "";
            string string_message = "";

			switch ( result )
			{
                case UpdateServerResult.NO_Complete:
                    // Literal English text rather than a resource string, so this message is not
                    // localised.
                    string_message = "No Completed";
                    ErrCode = "NO_Complete";
                    break;
                case UpdateServerResult.Not_Set:
					string_message = "Not set";
					break;
				case UpdateServerResult.Success_No_Update:
					string_message = Properties.Resources.ResStr_Message_NoUpdate;
					break;
                case UpdateServerResult.OK_Delay:
                    string_message = Properties.Resources.ResStr_Message_Delay;
                    break;
                case UpdateServerResult.Error_Dissconnect_Network:
					string_message = Properties.Resources.ResStr_Error_DisconnectNetwork;
                    ErrCode = "Error_Dissconnect_Network";
                    break;
				// These four results share one message but are told apart only in the stored code.
				// For example, Error_Packet shows the unknown-server message and stores
				// "Error_Packet".
				case UpdateServerResult.Error_Recevie_Packet:
				case UpdateServerResult.Error_Process_Packet00:
				case UpdateServerResult.Error_Packet:
				case UpdateServerResult.Error_Unknown_Update_Server:
					string_message = Properties.Resources.ResStr_Error_UnknownUpdateServer;
                    if (result == UpdateServerResult.Error_Recevie_Packet)  ErrCode = "Error_Recevie_Packet";
                    else if (result == UpdateServerResult.Error_Process_Packet00) ErrCode = "Error_Process_Packet00";
                    else if (result == UpdateServerResult.Error_Packet) ErrCode = "Error_Packet";
                    else if (result == UpdateServerResult.Error_Unknown_Update_Server) ErrCode = "Error_Unknown_Update_Server";
                    break;
				case UpdateServerResult.Error_Invalid_Download_Path:
					string_message = Properties.Resources.ResStr_Error_InvalidDownloadPath;
                    ErrCode = "Error_Invalid_Download_Path";
                    break;
				case UpdateServerResult.Error_Invalid_Local_Path:
					string_message = Properties.Resources.ResStr_Error_InvalidLocalPath;
                    ErrCode = "Error_Invalid_Local_Path";
                    break;
				case UpdateServerResult.Error_Invalid_Xml_Config:
					string_message = Properties.Resources.ResStr_Error_InvalidINIConfig;
                    ErrCode = "Error_Invalid_Xml_Config";
                    break;
				case UpdateServerResult.Error_Cannot_Download_File:
					string_message = Properties.Resources.ResStr_Error_CannotDownloadFile;
                    ErrCode = "Error_Cannot_Download_File";
                    break;
                case UpdateServerResult.Error_Cannot_Download_MainFile:
					string_message = Properties.Resources.ResStr_Error_CannotDownloadMainFile;
                    ErrCode = "Error_Cannot_Download_MainFile";
                    break;
                case UpdateServerResult.Error_No_Exit_Update_Target:
					string_message = Properties.Resources.ResStr_Message_NoExitUpdateTarget;
                    ErrCode = "Error_No_Exit_Update_Target";
                    break;
                case UpdateServerResult.Error_Cannot_Create_Update_Engnie:
					string_message = Properties.Resources.ResStr_Error_CannotCreateEngine;
                    ErrCode = "Error_Cannot_Create_Update_Engnie";
                    break;
				case UpdateServerResult.Error_No_Cabinet_File:
					string_message = Properties.Resources.ResStr_Error_NoCabinetFile;
                    ErrCode = "Error_No_Cabinet_File";
                    break;
                case UpdateServerResult.Error_No_Exist_Extern_Execute_File:
					string_message = Properties.Resources.ResStr_Error_NoExistExternExecuteFile;
                    ErrCode = "Error_No_Exist_Extern_Execute_File";
                    break;
                case UpdateServerResult.Error_TimerOver_Terminate_Extern_Execute_File:
					string_message = Properties.Resources.ResStr_Error_TimeOverTerminateExternExecuteFile;
                    ErrCode = "Error_TimerOver_Terminate_Extern_Execute_File";
                    break;
                case UpdateServerResult.Error_UserAbort:
					// Reuses the cancel text that the end page shows as its head for aborted
					// updates.
					string_message = Properties.Resources.Str_UpdateCancel;
					ErrCode = "Error_UserAbort";
					break;
				case UpdateServerResult.Error_Cannot_Apply_Delta:
					string_message = Properties.Resources.ResStr_Error_ApplyDelta;
					ErrCode = "Error_Cannot_Apply_Delta";
					break;
				case UpdateServerResult.Error_Cannot_Apply_Cabinet:
					string_message = Properties.Resources.ResStr_Error_ApplyCabinet;
					ErrCode = "Error_Cannot_Apply_Cabinet";
					break;
				case UpdateServerResult.Error_Cannot_Extract_Cabinet:
					string_message = Properties.Resources.ResStr_Error_ExtractCabinet;
					ErrCode = "Error_Cannot_Extract_Cabinet";
					break;
				case UpdateServerResult.Error_Cannot_Apply_Copy:
					string_message = Properties.Resources.ResStr_Error_ApplyCopy;
					ErrCode = "Error_Cannot_Apply_Copy";
					break;
				case UpdateServerResult.Error_Not_Enough_Diskspace:
					string_message = Properties.Resources.ResStr_Error_NotEnoughDiskspace;
					ErrCode = "Error_Not_Enough_Diskspace";
					break;
				case UpdateServerResult.Error_Excute_IExplore:
					string_message = Properties.Resources.ResStr_Error_Excute_IExplore;
					ErrCode = "Error_Excute_IExplore";
					break;
                case UpdateServerResult.Error_Fail_FTP_Host:
                    string_message = Properties.Resources.ResStr_Error_Fail_Ftp_Init;
                    ErrCode = "Error_Fail_FTP_Host";
                    break;
                case UpdateServerResult.Error_Fail_Protocol_Initialize:
                    string_message = Properties.Resources.ResStr_Error_Fail_Ftp_Init;
                    // The stored code differs from the enum member name, and the message is the
                    // same as for Error_Fail_FTP_Host. Anything reading the registry value must
                    // expect this exact string.
                    ErrCode = "Error_Fail_FTP_Protocol_Initialize";
                    break;
				default:
					// Results without a case show the enum member's own name as the message and
					// store an empty code.
					string_message = result.ToString();
					break;
			}

            if (regBaseKey != null)
            {
                // RegistryKey.ToString gives the key's full path, including the HKEY_LOCAL_MACHINE
                // root, which Registry.SetValue needs in order to open the key for writing. This
                // bypasses the read-only handle. The handle is closed only on this branch, since
                // it is null otherwise.
                Registry.SetValue(regBaseKey.ToString(), "ErrCode", ErrCode, RegistryValueKind.String);
                regBaseKey.Close();
            }

			return string_message;        
		}

        public static int GetExitTimeout()
        {
            // A constant, not read from any configuration, so changing the exit delay means
            // changing this value.
            return 5000;    // 5초
        }
	}
}
