/*
 * Records update activity through one static instance in an INI-format Update.log in the download
 * temp folder, and uses that log to tell whether a previous run stopped mid-update. Each entry
 * goes into a section named after the current LogAction under a timestamp key, while the LastLog
 * section tracks the latest action, key and resume hash. On start the last resume hash is read
 * back; until a replayed WriteLogResumePoint produces that same hash, writes are suppressed and
 * IsProgressOK reports false. A Target section persists which products of each solution are being
 * updated.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.IO;
using Talretec.Win32;
using Talretec.Update.Util;
using Microsoft.Win32;

namespace Talretec.Update.Control {
	public class UpdateLog {
		#region Static Member
		static UpdateLog s_this = new UpdateLog();
		/// <summary>
		/// Shared by all callers; each entry pairs a solution name with its products.
		/// </summary>
		static System.Collections.ArrayList m_targetList = new System.Collections.ArrayList();

		private class _UpdateTarget {
			private string m_solution;
			System.Collections.ArrayList m_productList = new System.Collections.ArrayList();
			public _UpdateTarget(string solution) {
				m_solution = solution;
			}
			public string GetSolution() {
				return m_solution;
			}
			public void AddProduct(string product) {
				if (product == null) return;
				if (product.Length == 0) return;

				// Duplicates are ignored, so each product appears once per solution.
				if (m_productList.IndexOf(product) < 0) {
					m_productList.Add(product);
				}
			}
			public bool IsAdded(string product) {
				if (m_productList.IndexOf(product) >= 0) {
					return true;
				}
				return false;
			}
			/// <summary>
			/// Every item is followed by a comma, as in "a,b,", which is the form SetProductList
			/// parses back.
			/// </summary>
			public string GetProductList() {
				string result = "";
				foreach (string product in m_productList) {
					result += product+",";
				}
				return result;
			}
			/// <summary>
			/// Reads only comma-terminated items: "a,b," adds a and b, "a,b" drops b, and a leading
			/// comma stops parsing at once.
			/// </summary>
			public void SetProductList(string list) {
				int s;
				if (list == null) return;

				s = list.IndexOf(",");
				while (0 < s) {
					AddProduct(list.Substring(0, s));
					list = list.Remove(0, s+1);
					s = list.IndexOf(",");
				}
			}
		}
		#endregion // Static Member
		#region Public Type
		public enum LogAction {
			None = 0,
			Off,
			Check,
			Download,
			Apply,
			Finalize,
			Rollback,
			Done,
		}
		#endregion // Public Type
		#region Private Type
		enum _IniSection { LastLog, Target }
		private enum _IniKey { Action, Key, Resume, Count, Solution, Product }
		UpdateLog.LogAction m_action;
		string m_logFile;
		/// <summary>
		/// Last timestamp key handed out, and the suffix counter for repeats within the same tick.
		/// </summary>
		string m_key;int m_keyCount;
		/// <summary>
		/// Number of resume hashes made so far; it is part of each hash, so the order of
		/// WriteLogResumePoint calls matters.
		/// </summary>
		int m_resumeCount;
		/// <summary>
		/// Hash from the previous run to wait for; while it is non-null, _WriteLog writes nothing.
		/// </summary>
		string m_resumePoint=null;
		string m_tmpLogFile;
		bool m_tmpSave = true;
		#endregion //Private Type
		#region Constructor
		UpdateLog() {
			m_logFile = Talretec.Update.Util.Path.GetDownloadTempPath();
			Talretec.Update.Util.Path.AddBackslash(ref m_logFile);
			m_logFile += "Update.log";
			m_tmpLogFile = m_logFile+".tmp";
			m_tmpSave = true;
			m_action = UpdateLog.LogAction.Done;
			m_key = "";
			m_keyCount = 0;
			m_resumePoint = INIManager.GetString(_IniSection.LastLog, _IniKey.Resume, "", m_logFile);
			if (m_resumePoint.Length == 0) {
				m_resumePoint = null;
			}
			// Only Apply, Download and Finalize are kept from the last run; any other or unknown
			// value becomes Done.
			string action = INIManager.GetString(_IniSection.LastLog, _IniKey.Action, UpdateLog.LogAction.Done.ToString(), m_logFile);
			if (action == UpdateLog.LogAction.Apply.ToString()) {
				m_action = UpdateLog.LogAction.Apply;
			}
			else if (action == UpdateLog.LogAction.Download.ToString()) {
				m_action = UpdateLog.LogAction.Download;
			}
			else if (action == UpdateLog.LogAction.Finalize.ToString()) {
				m_action = UpdateLog.LogAction.Finalize;
			}
			else {
				m_action = UpdateLog.LogAction.Done;
			}
		}
		~UpdateLog() {
		}
		#endregion // Constructor
		#region Public Method
		public static bool RecoverLogFile() {
			FileInfo info = new FileInfo(s_this.m_tmpLogFile);
			if(info.Exists==false) return false;
			if(info.Length == 0) {
				info.Delete();
				return false;
			}
			return false;
		}
		/// <summary>
		/// Writes one entry under the old action's section, switches to the new action and restarts
		/// the key suffix, then writes a second entry under the new section.
		/// </summary>
		public static void SetAction(UpdateLog.LogAction action) {
			if (s_this.m_action == action) return;

			string msg = string.Format("End to ({0})", action);
			_WriteLog(msg, null);
			msg = string.Format("Begin from ({0})", s_this.m_action);
			s_this.m_action = action;
			s_this.m_keyCount = 0;
			_WriteLog(msg, null);
		}
		/// <summary>
		/// A missing Action entry becomes Off, which then blocks all writes in _WriteLog; an
		/// unparsable one becomes None.
		/// </summary>
		public static void SetLastAction() {
			string action = INIManager.GetString(_IniSection.LastLog, _IniKey.Action, UpdateLog.LogAction.Off.ToString(), s_this.m_logFile);
			UpdateLog.LogAction newAction = UpdateLog.LogAction.None;
			try {
				object objaction = null;
				objaction = Enum.Parse(typeof(UpdateLog.LogAction), action);
				if (objaction is UpdateLog.LogAction) {
					newAction = (UpdateLog.LogAction)objaction;
				}
			}
			catch {
				newAction = UpdateLog.LogAction.None;
			}
			s_this.m_action = newAction;
		}
		public static LogAction GetAction() {
			return s_this.m_action;
		}
		public static void WriteLog(string message, object result) {
			_WriteLog(message+" : "+result.ToString(), null);
		}
		public static void WriteLog(bool success, string message) {
			WriteLog(success, message, UpdateServerResult.OK);
		}
		public static void WriteLog(bool success, string message, UpdateServerResult result) {
			string state = string.Format("({0})_{1}//{2}", success?"S":"F", message, result.ToString());
			_WriteLog(state, null);
		}
		/// <summary>
		/// Uses the same entry format as WriteLog, but also records a resume hash for this message
		/// so a later run can skip forward to this point.
		/// </summary>
		public static void WriteLogResumePoint(bool success, string message, UpdateServerResult result) {
			string state = string.Format("({0})_{1}//{2}", success?"S":"F", message, result.ToString());
			_WriteLog(state, MakeResumePoint(message));
		}
		#endregion // Public Method
		#region Private Method
		/// <summary>
		/// Timestamp key to a ten-thousandth of a second; repeats within the same tick get a
		/// suffix, so three quick calls give K, then K_0, then K_1.
		/// </summary>
		static string GetKey() {
			string newKey;
			newKey = string.Format("{0}",
				DateTime.Now.ToString("MMdd_HHmmss.ffff"));
			if (newKey != s_this.m_key) {
				s_this.m_keyCount = 0;
				s_this.m_key = newKey;
			}
			else {
				newKey = newKey+"_"+s_this.m_keyCount.ToString();
				s_this.m_keyCount++;
			}
			return newKey;
		}
		/// <summary>
		/// Hashes "::{n}" followed by the message as ASCII, n being the running resume count, so
		/// count 3 and message "x" give "::{3}x". The first of the 16 MD5 bytes is dropped, leaving
		/// 30 hex characters, and the count then advances.
		/// </summary>
		static string MakeResumePoint(string message) {
			System.Text.StringBuilder sb = new StringBuilder();
			System.Text.Encoding oEnc = System.Text.Encoding.ASCII;
			byte[] enlog = oEnc.GetBytes("::{" + s_this.m_resumeCount + "}"+message);
			System.Security.Cryptography.MD5CryptoServiceProvider md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
			byte[] result = md5.ComputeHash( enlog );
			// 첫 1Byte를 절단
			for (int i=1 ; i<result.Length; ++i) {
				sb.Append( result[i].ToString("X2"));
			}
			s_this.m_resumeCount++;
			return sb.ToString();
		}
		/// <summary>
		/// With no resume hash pending, nothing is written if the action is Off; otherwise the
		/// folder is created if needed, the entry is written, and LastLog gets the action, the key
		/// and any resume hash. With a hash pending, only a matching resumeKey clears it, and that
		/// matching call still writes nothing.
		/// </summary>
		static void _WriteLog(string value, string resumeKey) {
			if(s_this.m_resumePoint==null) {
				if (s_this.m_action == UpdateLog.LogAction.Off) return;
				if (File.Exists(s_this.m_logFile)==false) {
					FileInfo info = new FileInfo(s_this.m_logFile);
					info.Directory.Create();
				}
				string key = GetKey();
				if (resumeKey==null) {
					INIManager.SetString(s_this.m_action.ToString(), key, value, s_this.m_logFile);
				}
				else {
					// MakeResumePoint has already advanced m_resumeCount, so minus one is the
					// count inside this hash; the value reads like "2%HASH%::(S)_msg//OK".
					string resumeInfo = string.Format("{0}%{1}%::{2}", s_this.m_resumeCount-1, resumeKey, value);
					INIManager.SetString(s_this.m_action.ToString(), key, resumeInfo, s_this.m_logFile);
				}
				INIManager.SetString(_IniSection.LastLog.ToString(), _IniKey.Action.ToString(), s_this.m_action.ToString(), s_this.m_logFile);
				INIManager.SetString(_IniSection.LastLog.ToString(), _IniKey.Key.ToString(), key, s_this.m_logFile);
				if (resumeKey!=null) {
					INIManager.SetString(_IniSection.LastLog.ToString(), _IniKey.Resume.ToString(), resumeKey, s_this.m_logFile);
				}
			}
			else {
				if (resumeKey == s_this.m_resumePoint) {
					s_this.m_resumePoint = null;
				}
			}
		}
		/// <summary>
		/// True only when the log exists and its last recorded action is Rollback.
		/// </summary>
		public static bool IsRollback() {
			if (File.Exists(s_this.m_logFile) == false)
				return false;

			string action = INIManager.GetString(_IniSection.LastLog, _IniKey.Action, UpdateLog.LogAction.Off.ToString(), s_this.m_logFile);
			UpdateLog.LogAction newAction = UpdateLog.LogAction.None;
			try {
				object objaction = null;
				objaction = Enum.Parse(typeof(UpdateLog.LogAction), action);
				if (objaction is UpdateLog.LogAction) {
					newAction = (UpdateLog.LogAction)objaction;
				}
			}
			catch {
				newAction = UpdateLog.LogAction.None;
			}
			if (LogAction.Rollback == newAction) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// 마지막으로 업데이트 도중 취소된 경우
		/// 3 : download, 4 : apply, 5 : finalize
		/// </summary>
		/// <returns>true = abort, false = 정상종료</returns>
		public static bool IsAbort() {
			// A last action of Download, Apply or Finalize means the run stopped mid-update; a
			// missing file, Off, Done or an unparsable value counts as not aborted.
			if (File.Exists(s_this.m_logFile) == false)
				return false;

			string action = INIManager.GetString(_IniSection.LastLog, _IniKey.Action, UpdateLog.LogAction.Off.ToString(), s_this.m_logFile);
			UpdateLog.LogAction newAction = UpdateLog.LogAction.None;
			try {
				object objaction = null;
				objaction = Enum.Parse(typeof(UpdateLog.LogAction), action);
				if (objaction is UpdateLog.LogAction) {
					newAction = (UpdateLog.LogAction)objaction;
				}
			}
			catch {
				newAction = UpdateLog.LogAction.None;
			}
			switch (newAction) {
			case UpdateLog.LogAction.Download:	return true;
			case UpdateLog.LogAction.Apply:		return true;
			case UpdateLog.LogAction.Finalize:	return true;
			default:							return false;
			}
		}
		/// <summary>
		/// If OpenUpdateHKLM gives a key for "_Dev" that has a Log value, the log is first copied
		/// there as UpdateLog_ followed by a yyyyMMdd_HHmmss stamp; a failed copy is only logged.
		/// </summary>
		public static void Clear() {
			RegistryKey key=null;
			Talretec.Update.Util.RegistryConfig.OpenUpdateHKLM(ref key, "_Dev");
			if (key != null) {
				if (File.Exists(s_this.m_logFile)) {
					object bakPath = null;
					bakPath = key.GetValue("Log");
					if (bakPath != null) {
						string path = Talretec.Update.Util.Path.AddBackslash(bakPath.ToString());
						DateTime now = DateTime.Now;
						path = path + string.Format("UpdateLog_{0:D4}{1:D2}{2:D2}_{3:D2}{4:D2}{5:D2}",
							now.Year, now.Month, now.Day,
							now.Hour, now.Minute, now.Second);
						try {
							File.Copy(s_this.m_logFile, path, true);
						}
						catch (Exception e) {
							UpdateLog.WriteLog(true, string.Format("DEBUG: UpdateLog.Clear()_File.Copy(): Exception: {0}", e.ToString()), Talretec.Update.Control.UpdateServerResult.OK);
						}
					}
				}
				key.Close();
			}

			// Afterwards all in-memory state is reset to Done with no pending resume hash, even if
			// the delete failed.
			try {
				if (File.Exists(s_this.m_logFile)) {
					File.SetAttributes(s_this.m_logFile, FileAttributes.Normal);
					File.Delete(s_this.m_logFile);
				}
				s_this.m_action = UpdateLog.LogAction.None;
			}
			catch (Exception e) {
				UpdateLog.WriteLog(true, string.Format("DEBUG: UpdateLog.Clear()_File.Delete(): Exception: {0}", e.ToString()), Talretec.Update.Control.UpdateServerResult.OK);
			}
			s_this.m_action = UpdateLog.LogAction.Done;
			s_this.m_key = null;
			s_this.m_keyCount = 0;
			s_this.m_resumeCount = 0;
			s_this.m_resumePoint = null;
		}

		/// <returns>false 정지중, true 진행중</returns>
		public static bool IsProgressOK() {
			// False while a resume hash from the previous run is still awaited.
			if (s_this.m_resumePoint == null) {
				return true;
			}
			if (s_this.m_resumePoint.Length == 0) {
				return true;
			}
			return false;
		}
		/// <summary>
		/// Adds the product to an existing solution entry or to a new one; the solution entry is
		/// still created when the product is null or empty, which AddProduct ignores.
		/// </summary>
		public static void SetUpateProductList(string solution, string product) {
			foreach (_UpdateTarget info in m_targetList) {
				if (info.GetSolution() == solution) {
					info.AddProduct(product);
					return;
				}
			}
			_UpdateTarget newInfo = new _UpdateTarget(solution);
			newInfo.AddProduct(product);
			m_targetList.Add(newInfo);
		}
		public static void RecoveryProductList() {
			// Appends entries from the Target section without clearing the list first; slots with
			// an empty solution name are skipped.
			int max = INIManager.GetInt(_IniSection.Target, _IniKey.Count, 0, s_this.m_logFile);
			for (int i = 0; i < max; ++i) {
				string key;
				string version;
				key = string.Format("{0}{1}", _IniKey.Solution, i);
				version = INIManager.GetString(_IniSection.Target.ToString(), key, "", s_this.m_logFile);
				if (version.Length > 0) {
					_UpdateTarget newInfo = new _UpdateTarget(version);
					key = string.Format("{0}{1}", _IniKey.Product, i);
					version = INIManager.GetString(_IniSection.Target.ToString(), key, "", s_this.m_logFile);
					newInfo.SetProductList(version);
					m_targetList.Add(newInfo);
				}
			}
		}

		/// <summary>
		/// Writes Solution0/Product0, Solution1/Product1 and so on, then Count, which
		/// RecoveryProductList uses as its loop bound. Slots from an earlier, longer write stay in
		/// the file but fall outside the new count.
		/// </summary>
		public static void WriteUpdateProductList() {
			int i = 0;
			string key;
			foreach (_UpdateTarget info in m_targetList) {
				key = string.Format("{0}{1}", _IniKey.Solution, i);
				INIManager.SetString(_IniSection.Target.ToString(), key, info.GetSolution(), s_this.m_logFile);
				key = string.Format("{0}{1}", _IniKey.Product, i);
				INIManager.SetString(_IniSection.Target.ToString(), key, info.GetProductList(), s_this.m_logFile);
				i++;
			}
			INIManager.SetString(_IniSection.Target.ToString(), _IniKey.Count.ToString(), i.ToString(), s_this.m_logFile);
		}
		public static bool IsUpateProductList(string solution) {
			foreach (_UpdateTarget info in m_targetList) {
				if (info.GetSolution() == solution) {
					return true;
				}
			}
			return false;
		}
		public static bool IsUpateProductList(string solution, string product) {
			foreach (_UpdateTarget info in m_targetList) {
				if (info.GetSolution() == solution) {
					return info.IsAdded(product);
				}
			}
			return false;
		}
		#endregion // Private Method
	}
}//namespace Talretec.Update.Control
