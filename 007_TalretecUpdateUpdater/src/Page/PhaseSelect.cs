using System;
using System.Collections;

using Talretec.Update.Control;

namespace Talretec.Update.Updater.Page
{
	/**
	 *  @class  PhaseSelect
	 *  @brief  갱신할 항목을 선택하는 페이지 필요한 갱신 목록과 갱신할 수 있는 목록이 표시됨
	 */
	public class PhaseSelect : PhaseData
	{
		private PhaseSelectPage m_ui = new PhaseSelectPage();
		private bool m_checkDuplicateClick = false;

		override public PagePhase GetPhase()
		{
			return PagePhase.Select;
		}

		override public int GetVisibleButton()
		{
			return 
				Convert.ToInt32(PxCenterButton.Update)	+
				Convert.ToInt32(PxCenterButton.OK);
		}

		override public string GetMessageHead()
		{
			return Properties.Resources.Str_PageMessage_SelectProduct;
		}

		/**
		 *  @fn	    Initialize()
		 *  @brief  갱신할 목록, 갱신할 수 없는 목록을 초기화
		 *  @param	None
		 *  @return None
		 */
		override public bool Initialize()
		{	
			SetUpdateProductItem();
			return true;
		}

		/**
		 *  @fn	    Begin()
		 *  @brief  콘텐츠 시작
		 *  @param	None
		 *  @return None
		 */
		override public void Begin()
		{
			UpdateLog.WriteLog(true, "DEBUG: Entering PhaseSelect.Begin()", UpdateServerResult.OK);

			this.m_ui.SelectItem();
		}

		/**
		 *  @fn	    End()
		 *  @brief  콘텐츠 종료
		 *  @param	None
		 *  @return None
		 */
		override public void End()
		{
			if( this.m_ui != null )
			{
				this.m_ui.HideWebBrowser();
			}
		}

		/**
		 *  @fn	    UiElement()
		 *  @brief  Element 얻어옴
		 *  @param	None
		 *  @return 현재 페이지 UI
		 */
		override public System.Windows.UIElement GetUiElement()
		{
			return this.m_ui;
		}

		/**
		 *  @fn	    OnClickButton()
		 *  @brief  버튼 클릭시 이벤트 처리.
		 *  @param	None
		 *  @return None
		 */
		override public void OnClickButton( Int32 clickBtnID )
		{
			// 중복 클릭 체크
			if (m_checkDuplicateClick)
				return;

			if (clickBtnID == (Int32)PxCenterButton.Update)
			{
                Boolean admin = UpdateCore.GetInstance().GetServer().IsAdmin();
                if (admin == false)
                {
                    TalretecMsgBox.Show(Properties.Resources.Str_Question_AdminUpdate, DialogBoxType.DlgOK);
                }

                // 중복 클릭을 막는다.
                m_checkDuplicateClick = true;

                int selectCount = 0;
                foreach (object item in this.m_ui.UpdateProduct.Items)
                {
                    if (item.GetType() == typeof(SelectUpdateItem))
                    {
                        SelectUpdateItem category = item as SelectUpdateItem;

                        if (category.ApplyExceptionUpdate() == false)
                        {
                            selectCount++;
                        }
                    }
                }

                if (selectCount == 0)
                {
                    // 중복 클릭 리셋
                    m_checkDuplicateClick = false;
                    TalretecMsgBox.Show(Properties.Resources.Str_Question_ZeroSelect, DialogBoxType.DlgOK);
                    return;
                }

                UpdateMain reader = UpdateCore.GetInstance().GetServer();
                UpdateServerResult result = reader.IsPrepareDoUpdate();

                if (result != UpdateServerResult.OK)
                {
                    // 오류시 에러메시지를 표시하고, 다시 선택할 수 있게 한다.
                    TalretecMsgBox.Show(PageUtil.ErrorCodeToMessage(result));
                    m_checkDuplicateClick = false;
                    return;
                }

                RaiseEvent_Ended(this, PageEventArgs.States.NextPage);
			}
		}

		/**
		 *  @fn	    SetUpdateProductItem()
		 *  @brief  갱신 가능한 목록에서 갱신가능한 갱신항목 설정
		 *  @param	None
		 *  @return None
		 */
		private void SetUpdateProductItem()
		{
			UpdateMain reader = UpdateCore.GetInstance().GetServer();
			ArrayList list = reader.GetUpdateList();

			foreach(object obj in list)
			{
				SelectCategoryItem categoryItem = m_ui.AddCategoryItem( obj );

				if (categoryItem != null && obj.GetType() == typeof(UpdateItem))
				{
					UpdateItem categoryObj = (UpdateItem)obj;
					ArrayList productList = categoryObj.GetProductList();

					foreach(object item in productList)
					{
						m_ui.AddUpdateItem(categoryItem, item);
					}						
				}
			}
		}
	}
}
