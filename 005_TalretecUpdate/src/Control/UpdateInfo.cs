/*
 * Keeps the notice addresses of an update, set through internal setters and read through virtual
 * getters.
 */
using System;

namespace Talretec.Update.Control {
	internal class UpdateInfo : IUpdateInfo {
		public UpdateInfo() {

		}
		#region public virtual 선언
		public virtual System.Uri GetFrontNotice() {
			return m_frontNotice;
		}
		public virtual string GetFrontNoticeUrl() {	return m_frontNoticeUrl;	}

		public virtual string GetSelectNoticeUrl() { return m_selectNoticeUrl; }

		public virtual string GetEndNoticeUrl() { return m_endNoticeUrl; }
		#endregion //public virtual 선언
		#region internal 선언
		/// <summary>
		/// Passes the text through SelectFrontNoticeLanguage, logs it, and keeps it only if it
		/// parses as an absolute URI. On failure TryCreate leaves the stored notice null and false
		/// is returned.
		/// </summary>
		internal bool SetFrontNotice(string uri) {
			uri = Talretec.Update.Util.CommonMethods.SelectFrontNoticeLanguage(uri);
			UpdateLog.WriteLog(true, string.Format("DEBUG: FrontNotice URI == {0}", uri), UpdateServerResult.OK);
			return (Uri.TryCreate(uri, UriKind.Absolute, out m_frontNotice));
		}
		/// <summary>
		/// Null is rejected and the stored URI is kept.
		/// </summary>
		internal bool SetFrontNotice(System.Uri uri) {
			if (uri != null) {
				m_frontNotice = uri;
				return true;
			}
			else {
				return false;
			}
		}
		/// <summary>
		/// Each string setter ignores null, keeps the earlier value and returns false; an empty
		/// string is accepted.
		/// </summary>
		internal bool SetFrontNoticeUrl(string url) {
			if (url != null) {
				m_frontNoticeUrl = url;
				return true;
			}
			else {
				return false;
			}
		}

		internal bool SetSelectNoticeUrl(string url) {
			if (url != null) {
				m_selectNoticeUrl = url;
				return true;
			}
			else {
				return false;
			}
		}

		internal bool SetEndNoticeUrl(string url) {
			if (url != null) {
				m_endNoticeUrl = url;
				return true;
			}
			else {
				return false;
			}
		}
		#endregion //internal 선언
		#region private 필드 선언
		private System.Uri m_frontNotice;
		private string m_frontNoticeUrl;
		private string m_selectNoticeUrl;
		private string m_endNoticeUrl;
		#endregion //private 필드
	};

}//namespace Talretec.Update.Control
