using System;
using System.Windows.Threading;
using System.Threading;

using Talretec.Update.Control;
using System.IO;
using System.IO.Ports;

namespace Talretec.Update.Updater.Page
{

	/**
	 *  @class  PhaseCheck
	 *  @brief  갱신 프로그램 최초 실행 후 갱신 체크 시작하면서 보여지는 화면
	 */
	public class PhaseCheck : PhaseData
	{
		// 쓰레드 핸들러
		private Thread m_thread;

		// 체크중 중단을 막는 변수
		private bool m_threadEventRaise_NoAbort = false;

		// 버튼 클릭의 중복을 막는다.
		private bool m_checkDuplicateClick = false;

		// 체크중 클로즈시에 충분히 중단했는지 체크.
		private bool m_isApproveClose = false;

		// 체크를 중단할 수 있다는 지원을 확인
		private bool m_enbleAbort = false;

		public PhaseCheck()
		{
			this.m_thread = new Thread( Thread_UpdateCheck );
		}

		override public PagePhase GetPhase()
		{
			return PagePhase.Check;
		}

		override public int GetVisibleButton()
		{
			return (int)PxCenterButton.Cancel;
		}

		override public string GetMessageHead()
		{
			return Properties.Resources.Str_PageMessage_Check;
		}

		/**
		 *  @fn	    Begin()
		 *  @brief  갱신 체크 시작.
		 *  @param	None
		 *  @return None
		 */
		override public void Begin()
		{
			UpdateLog.WriteLog(true, "DEBUG: Entering PhaseCheck.Begin()", UpdateServerResult.OK);

			if (CheckHostFile())
			{
				DialogBoxResult ret = TalretecWarnMsgBox.Show(Properties.Resources.Str_Warn_HostFile, DialogBoxType.DlgYesNo);
				
				if (ret != DialogBoxResult.ButtonYes)
					OnAbort();
				else
				{
					if (m_enbleAbort)
					{
						// enableAbort 상태였다면 클리어시킨다.
						m_enbleAbort = false;
					}

					UpdateCore.GetInstance().GetServer().SetContinueUpdate();
					UpdateCore.GetInstance().GetServer().ContinueUpdate();
				}
			}

			if (this.m_thread.IsAlive)
			{
				return;
			}

			if (this.m_thread.ThreadState != ThreadState.Unstarted)
			{
				this.m_thread = new Thread( Thread_UpdateCheck );
			}

			try
			{
				this.m_thread.Start();
			}
			catch (Exception ex)
			{
				UpdateLog.WriteLog(true, string.Format("DEBUG: m_thread.ThreadState: {0}", m_thread.ThreadState.ToString()), UpdateServerResult.OK);
				UpdateLog.WriteLog(true, string.Format("DEBUG: Exception: {0}", ex.ToString()), UpdateServerResult.OK);
			}
		}

		/**
		 *  @fn	    End()
		 *  @brief  갱신 체크 종료.
		 *  @param	None
		 *  @return None
		 */
		override public void End()
		{
            // m_thread.IsAlive <- Thread still running...
            // !m_threadEventRaise_NoAbort <- Thread didn't just end
			if (m_thread.IsAlive && !m_threadEventRaise_NoAbort)
				OnAbort();
		}

		/**
		 *  @fn	    IsApproveClose()
		 *  @brief  갱신프로그램 종료요청에 대해 종료해도 되는지 확인. 
		 *		    (No Abort 체킹 중에는 종료되는 경우가 있기 때문에 이 함수가 필요. 
		 *		    종료한다는 응답이 없으면 2번 이상 종료하지 않는다.)
		 *  @param	None
		 *  @return true:OK, false:NO
		 */
		override public bool IsApproveClose()
		{
			if (m_isApproveClose)
				return true;

			if (m_enbleAbort == false ||
				m_threadEventRaise_NoAbort == false)
			{
				// 중복 클릭을 막는다.
				m_checkDuplicateClick = true;

				// 응답이 Yes면 false로 다시 바꿔준다.
				if (OnAbort() == true)
				{
					m_isApproveClose = true;
				}
				else
				{
					m_checkDuplicateClick = false;
				}
			}

			return false;
		}

		/**
		 *  @fn	    HandlingEngineNotify()
		 *  @brief  체크 단계에서 
		 *  @param	None
		 *  @return None
		 */
		override public void HandlingEngineNotify( Dispatcher dispatcher, UpdateControlEventArgs e )
		{
			ThreadCall threadCall = new ThreadCall( EngineNotifyResult );
			dispatcher.Invoke( DispatcherPriority.Normal, threadCall, e );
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

			// No에 대해서는 처리하지 않는다.
			if (clickBtnID == (Int32)PxCenterButton.Cancel)
			{
				// 체킹 확인 팝업창 응답 대기
				// 응답이 Yes면 false, No면 true로 다시 바꿔준다.
				m_checkDuplicateClick = true;
				if (OnAbort() == false)
					m_checkDuplicateClick = false;
			}
		}

		/**
		 *  @fn	    Thread_UpdateCheck()
		 *  @brief  업데이트 체크를 시작한다.
		 *  @param	None
		 *  @return None
		 */
		private void Thread_UpdateCheck()
		{	
			UpdateLog.WriteLog(true, "DEBUG: Entering PhaseCheck.Thread_UpdateCheck()", UpdateServerResult.OK);
			UpdateCore.GetInstance().GetServer().Research();
			UpdateLog.WriteLog(true, "DEBUG: Leaving PhaseCheck.Thread_UpdateCheck()", UpdateServerResult.OK);
		}

		/**
		 *  @fn	    SelfUpdate()
		 *  @brief  갱신 프로그램의 먼저 갱신이 필요할 경우 체크 쓰레드가 있으면 대신 갱신을 실행한다.
		 *  @param	onlySelfUpdate	갱신 프로그램만 갱신?
		 *  @return None
		 */
		public void SelfUpdate( Boolean onlySelfUpdate )
		{
			UpdateCore.GetInstance().GetServer().SelfUpdate( onlySelfUpdate );
		}

		/**
		 *  @fn	    EngineNotifyResult()
		 *  @brief  체크 결과에 따른 메시지처리
		 *  @param	None
		 *  @return None
		 */
		private void EngineNotifyResult( UpdateControlEventArgs e )
		{
			switch ( e.State )
			{
			    // 갱신을 종료하고 라이센스 인증 페이지로...
				case UpdateControlEventArgs.States.Abort:
			    {
				    m_threadEventRaise_NoAbort = true;

				    if (m_isApproveClose)
				    {
					    // 이미 종료하기 위해서 라이센스 인증 요청때문이라고 Report하지 않는다.
					    PageEventArgs tmp_e  = new PageEventArgs();
					    tmp_e.State   = PageEventArgs.States.Abort;
					    tmp_e.NoReport	= true;
					    RaiseEvent_Ended( this, tmp_e );
				    }
				    else
				    {
					    // 중단과 라이센스 인증 요청이 퍼지는 코드는 같으므로 일반적인 중단으로 처리
					    // (이벤트에서 실제 호출하는 중단 코드가 다르다.)
					    RaiseEvent_Ended( this, PageEventArgs.States.Abort );
				    }
				    break;
			    }
                // 오류발생
				case UpdateControlEventArgs.States.Error:
				{
					m_threadEventRaise_NoAbort = true;
                    RaiseEvent_Ended( this, PageEventArgs.States.Error, PageUtil.ErrorCodeToMessage( e.Result ) );

					break;
				}
                // 체크 완료
				case UpdateControlEventArgs.States.Success:
				{
					m_threadEventRaise_NoAbort = true;

					if( e.Result == UpdateServerResult.Success_No_Update )
					{
						if(	UpdateMain.m_No_Update &&
							UpdateMain.m_FrontNotice )
						{
							RaiseEvent_Ended(	this, PageEventArgs.States.NoUpdate );
						}
						else
						{
							RaiseEvent_Ended(	this, PageEventArgs.States.NextPage );
						}
					}
                    else if( e.Result == UpdateServerResult.OK_Delay )
                    {
                        RaiseEvent_Ended(   this, PageEventArgs.States.Delay );
                    }
                    else
					{
						RaiseEvent_Ended(	this, PageEventArgs.States.NextPage );
					}
					break;
				}
                // 업데이트가 필요함.
				case UpdateControlEventArgs.States.Download:
				{
					// 중단 OK를 설정해준다. (라이센스 인증이 필요한 상태이다.)
					m_threadEventRaise_NoAbort = true;
					RaiseEvent_Ended( this, PageEventArgs.States.Download );
					break;
				}
                // 자신만 업데이트 할 수 있음.
				case UpdateControlEventArgs.States.SelfUpdate:
				{
					RaiseEvent_Ended( this, PageEventArgs.States.SelfUpdate );
					break;
				}
				case UpdateControlEventArgs.States.OnlyLicenseRequestQuick:
				case UpdateControlEventArgs.States.OnlyNewConfigurationsExist:
				case UpdateControlEventArgs.States.OnlyLicenseRequestForESign:
					break;
                // 라이센스 인증용으로만 사용
				case UpdateControlEventArgs.States.OnlySelfUpdate:
				{
					RaiseEvent_Ended( this, PageEventArgs.States.OnlySelfUpdate );
					break;
				}
			}
		}

		/**
		 *  @fn	    OnAbort()
		 *  @brief  중단 버튼 처리기.
		 *  @param	None
		 *  @return None
		 */
		private Boolean OnAbort()
		{
			if (m_enbleAbort)
				return true;

			// 일단 홀드시킨다.
			UpdateCore.GetInstance().GetServer().HoldUpdate();

			// 메시지 알림
			DialogBoxResult ret = TalretecMsgBox.Show( Properties.Resources.Str_Question_UpdateCancel, DialogBoxType.DlgYesNo );

			if (ret == DialogBoxResult.ButtonYes)
			{
				UpdateCore.GetInstance().GetServer().Abort();
				m_enbleAbort = true;
				return true;
			}
			else
			{
				UpdateCore.GetInstance().GetServer().ContinueUpdate();
				return false;
			}
		}

		private bool CheckHostFile()
		{
			UpdateLog.WriteLog("Hosts File Check Start : ", UpdateServerResult.OK);

			string HostFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.System), @"drivers\etc\hosts");
			string HostFileText = "";
			int DelStart = 0;
			int DelEnd = 0;

			if (File.Exists(HostFile))
			{
				try
				{
					HostFileText = File.ReadAllText(HostFile);
				}
				catch (Exception)
				{
					UpdateLog.WriteLog(true, "hosts File Check :: Hosts File Read Failed", UpdateServerResult.OK);
					return false;																						// 파일은 있지만 read fail
				}
			}
			else
			{
				UpdateLog.WriteLog(true, "hosts File Check :: Hosts File Not Exists", UpdateServerResult.OK);
				return false;																						// hosts file not exists
			}

			while (HostFileText != null)
			{
				DelStart = HostFileText.IndexOf("#");
				if (DelStart != -1) // '#' exist
				{
					DelEnd = HostFileText.IndexOf("\r\n", DelStart);

					if (DelEnd != -1) // new line plus
					{
						HostFileText = HostFileText.Remove(DelStart, (DelEnd - DelStart) + 2);
					}
					else if (DelEnd == -1) // end of text
					{
						HostFileText = HostFileText.Remove(DelStart);
					}
				}
				else //'#' not extst
					break;
			}

			System.Globalization.CultureInfo UpperCasefix = new System.Globalization.CultureInfo("en-US");
			if (HostFileText.ToLower(UpperCasefix).Contains("update.softhouse.example") || HostFileText.ToLower(UpperCasefix).Contains("cdn.softhouse.example"))		// update server host check
			{
				UpdateLog.WriteLog(true, "hosts File Check :: update.softhouse.example exist!", UpdateServerResult.OK);
				return true;
			}
			else
			{
				UpdateLog.WriteLog(true, "hosts File Check :: update.softhouse.example Not exist!", UpdateServerResult.OK);
				return false;
			}
		}

		private delegate void ThreadCall( UpdateControlEventArgs e );
	}
}
