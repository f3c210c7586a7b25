/*
 * Keeps the text and outcome state for the final page. SetMessage is called first: it picks the
 * head and body text from the event state, and for Complete and NoUpdate only it creates the list
 * page. Initialize then fills that page, from the update list after a completed update or from the
 * install list when there was nothing to update, and returns Enable. Begin and End then select the
 * first item and hide the page's browser. The state stored by SetMessage also decides which
 * buttons GetVisibleButton reports.
 */
using System;
using System.Collections;
using System.Windows;
using Talretec.Update.Control;

namespace Talretec.Update.Updater.Page
{
	/**
	 *  @class  PhaseEnd
	 *  @brief  이전 단게로 넘어갈 수 없고 완료/에러/계속갱신화면에 대해서 정의
	 */
	class PhaseEnd : PhaseData
	{	
		/// <summary>
		/// Head and body start empty and change only through SetMessage or the two setters. A state
		/// that SetMessage's switch does not handle leaves the earlier text in place.
		/// </summary>
		private String m_messageHead = "";
		private String m_messageBody = "";
		private bool m_enable = true;
		/// <summary>
		/// Set only at the end of SetMessage. Until then it holds the enum's default value, so
		/// calls made before SetMessage do not reflect any real outcome.
		/// </summary>
		private PageEventArgs.States m_state;
		/// <summary>
		/// Stays null for every outcome except Complete and NoUpdate, so Initialize, Begin, End and
		/// GetUiElement must all allow for a page with no list UI.
		/// </summary>
		private PhaseEndPage m_comleteNoteUi = null;

		public bool Enable
		{
			set { m_enable = value; }
			get { return m_enable; }
		}

		override public PagePhase GetPhase()
		{
			return PagePhase.End;
		}

		override public int GetVisibleButton()
		{
			// Gives the same OK plus Back pair as the final fallback. It is checked first so that
			// a failed download always keeps Back.
			if (m_state == PageEventArgs.States.NoCompleteFileDownload)
				return Convert.ToInt32(PxCenterButton.OK) + Convert.ToInt32(PxCenterButton.Back);

			// These outcomes are final, so only OK is shown. For example, a NoUpdate result
			// returns just the OK value, while Error or Abort returns OK plus Back.
			if (m_state == PageEventArgs.States.Complete ||
                m_state == PageEventArgs.States.NoUpdate ||
                m_state == PageEventArgs.States.UserCancel )
            {
                return Convert.ToInt32(PxCenterButton.OK);
            }                

            return Convert.ToInt32(PxCenterButton.OK) + Convert.ToInt32(PxCenterButton.Back);
		}

		override public string GetMessageHead()
		{
			return m_messageHead;
		}

		/**
		 *  @fn	    GetMessageBody()
		 *  @brief  메시지 바디 구하기
		 *  @param	None
		 *  @return m_messageBody
		 */
		override public string GetMessageBody()
		{
			return m_messageBody;	
		}

		/**
		 *  @fn	    Initialize()
		 *  @brief  초기화 작업
		 *  @param	None
		 *  @return true : 초기화 완료
		 */
		override public bool Initialize()
		{
			// The list is filled only when SetMessage has created a page. Complete reads the
			// update list and NoUpdate reads the install list, and no other state adds any items.
			if (m_comleteNoteUi != null)
			{
				if (m_state == PageEventArgs.States.Complete)
					SetUpdateEndProductItem();
				else if (m_state == PageEventArgs.States.NoUpdate)
					SetNoUpdateEndProductItem();
			}

			// When Enable is false, the caller is told the page did not initialise, even if the
			// list was filled.
			return Enable;
		}

		/**
		 *  @fn	    Begin()
		 *  @brief  각 페이지 시작
		 *  @param	None
		 *  @return None
		 */
		override public void Begin()
		{
			UpdateLog.WriteLog(true, "DEBUG: Entering PhaseEnd.Begin()", UpdateServerResult.OK);

			switch (m_state)
			{
				case PageEventArgs.States.Complete:
				case PageEventArgs.States.Abort:
				case PageEventArgs.States.NoUpdate:
				case PageEventArgs.States.Continue:
				case PageEventArgs.States.UserCancel:
					break;
			}

			// The page exists only for Complete and NoUpdate, so for the other outcomes Begin just
			// writes the log line.
			if (m_comleteNoteUi != null)
				m_comleteNoteUi.SelectItem();
		}

		/**
		 *  @fn	    End()
		 *  @brief  각 페이지 종료
		 *  @param	None
		 *  @return None
		 */
		override public void End()
		{
			if (m_comleteNoteUi != null)
				m_comleteNoteUi.WebBrowserHide();
		}

		/**
		 *  @fn	    UiElement()
		 *  @brief  Element 얻어오기
		 *  @param	None
		 *  @return 현재 각 페이지별 Element
		 */
		override public UIElement GetUiElement()
		{
			// May return null when the outcome has no list page.
			return m_comleteNoteUi;
		}

		/**
		 *  @fn	    SetUpdateEndProductItem()
		 *  @brief  설치 완료 CategoryItem 셋팅
		 *  @param	None
		 *  @return None
		 */
		private void SetUpdateEndProductItem()
		{
			UpdateMain reader = UpdateCore.GetInstance().GetServer();
			ArrayList list = reader.GetUpdateList();

			foreach (object obj in list)
			{
				// The category row is always added. Product rows follow only when the row was
				// created and the entry's runtime type is exactly UpdateItem, because the GetType
				// comparison does not match subclasses.
				EndCategoryItem categoryItem = m_comleteNoteUi.AddCategoryItem(obj);

				if (categoryItem != null && obj.GetType() == typeof(UpdateItem))
				{
					UpdateItem categoryObj = (UpdateItem)obj;
					ArrayList productList = categoryObj.GetProductList();

					foreach (object item in productList)
						m_comleteNoteUi.AddUpdateItem(categoryItem, item);
				}
			}
		}

		/**
		 *  @fn	    SetNoUpdateEndProductItem()
		 *  @brief  업데이트 불필요한 Category Item 셋팅
		 *  @param	None
		 *  @return None
		 */
		private void SetNoUpdateEndProductItem()
		{
			UpdateMain reader = UpdateCore.GetInstance().GetServer();
			ArrayList list = reader.GetInstallList();

			// A null install list leaves the page empty with no error.
			if (list == null)
				return;

			foreach (object obj in list)
			{
				EndCategoryItem categoryItem = m_comleteNoteUi.AddCategoryItem(obj);
				// Every entry must be an InstallItem, or this cast throws InvalidCastException.
				// Unlike the update list path, a null category row is not filtered out here.
				InstallItem categoryObj = (InstallItem)obj;

				foreach (object item in categoryObj.GetProductList())
					m_comleteNoteUi.AddUpdateItem(categoryItem, item);
			}
		}

		/**
		 *  @fn	    SetMessage()
		 *  @brief  각 화면별 메시지 설정
		 *  @param	PageEventArgs
		 *  @return None
		 */
		public void SetMessage(PageEventArgs e)
		{
			switch (e.State)
			{
				case PageEventArgs.States.Complete:
					m_messageHead = Properties.Resources.Str_PageMessage_Complete;
					m_messageBody = "";
					// A new page is built on each Complete or NoUpdate call, so any earlier list
					// is discarded.
					m_comleteNoteUi = new PhaseEndPage();
					break;

				case PageEventArgs.States.Error:
					m_messageHead = Properties.Resources.Str_PageMessage_Error;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.Abort:
					m_messageHead = Properties.Resources.Str_UpdateCancel;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.Download:
					m_messageHead = Properties.Resources.Str_PageMessage_Download;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.UserCancel:
					m_messageHead = Properties.Resources.Str_UpdateCancel;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.SelfUpdate:
					m_messageHead = Properties.Resources.Str_PageMessage_SelfUpdateCancel;
					m_messageBody = e.Message;
					break;

				case PageEventArgs.States.NoUpdate:
					m_messageHead = Properties.Resources.Str_PageMessage_NoUpdate;
					m_messageBody = "";
					m_comleteNoteUi = new PhaseEndPage();
					break;

                case PageEventArgs.States.Delay:
                    m_messageHead = Properties.Resources.Str_PageMessage_Delay;
                    m_messageBody = "";
                    break;

				case PageEventArgs.States.NoCompleteFileDownload:
                    m_messageHead = Properties.Resources.Str_PageMessage_Error;
                    m_messageBody = e.Message;
					break;

				case PageEventArgs.States.ProductAuth:
					m_messageHead = Properties.Resources.Str_PageMessage_ProductAuthCancel;
					m_messageBody = "";
					break;

				case PageEventArgs.States.LightSize:
					m_messageHead = Properties.Resources.Str_PageMessage_LightSizeProductAuthCancel;
					m_messageBody = "";
					break;
			}

			// The state is stored after the text, so a state without a case still replaces the one
			// used by GetVisibleButton and Initialize.
			m_state = e.State;
		}

		/// <summary>
		/// Head 문구변경
		/// </summary>
		/// <param name="messageHead"></param>
		public void SetMessageHead(string messageHead)
		{
			m_messageHead = messageHead;
		}
		/// <summary>
		/// 문구 변경
		/// </summary>
		/// <param name="messageBody"></param>
		public void SetMessageBody(string messageBody)
		{
			m_messageBody = messageBody;
		}

		/// <summary>
		/// 갱신 종료 상태 메소드
		/// </summary>
		/// <returns></returns>
		public PageEventArgs.States GetPhaseStates()
		{
			return m_state;
		}
	}
}
