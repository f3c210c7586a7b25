/*
 * Base class for one updater page. Its virtual methods supply defaults that each phase overrides:
 * phase id, button mask, texts, progress flag, UI element and lifecycle hooks. Its three events
 * carry phase results, progress values and body messages out to listeners such as MainPage. Phases
 * finish by calling a RaiseEvent_Ended overload. When the sender is the Begin phase, the
 * state-and-message overload also runs a registry-based authentication check and can replace the
 * requested state with LightSize or ProductAuth.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using Microsoft.Win32;

using System.Windows.Forms;
using System.Windows.Threading;

using Talretec.Update.Control;

namespace Talretec.Update.Updater.Page
{
    #region PhaseData

    public class PhaseData
    {
        /// <summary>
        /// Codes are split by byte. Values 1–4 sit in the low byte for the affirmative button, and
        /// 256, 512 and 1024 sit in bits 8–15 for the negative one, so one of each can be OR-ed
        /// into a single int. AgreeType and WrongType equal 0xFF and 0xFF00, the masks for those
        /// two halves.
        /// </summary>
        public class VisibleButton
        {
            public const int None = 0;
            public const int AgreeType = 255;
            public const int Yes = 1;
            public const int Update = 2;
            public const int Next = 3;
            public const int Retry = 4;
            public const int WrongType = 65280;
            public const int No = 256;
            public const int Close = 512;
            public const int Cancel = 1024;
        }

        public delegate void Event_Ended(object sender, PageEventArgs e);

        public delegate void Event_Progressing(object sender, double value);

        public delegate void Event_Message(object sender, string message);

        public event Event_Ended Ended;

        public event Event_Progressing Progressing;

        public event Event_Message Message;

        public PhaseData()
        {
            Ended = null;
            Progressing = null;
            Message = null;
        }

        public virtual PagePhase GetPhase() { return PagePhase.Null; }

        /// <summary>
        /// The default mask shows only the Close button.
        /// </summary>
        public virtual int GetVisibleButton() { return VisibleButton.Close; }

        public virtual string GetMessageHead() { return ""; }

        public virtual string GetMessageBody() { return ""; }

        public virtual bool IsEnableProgressBar() { return false; }

        public virtual bool Initialize()
        {
                return true;
        }

        public virtual void Begin()
        {
        }

        public virtual void End()
        {
        }

        public virtual void Finalize()
        {
        }

        public virtual bool IsApproveClose()
        {
            return true;
        }

        public virtual void HandlingEngineNotify(Dispatcher dispatcher, UpdateControlEventArgs e)
        {
        }

        public virtual UIElement GetUiElement()
        {
            return null;
        }

        public virtual void OnClickButton(int clickBtnID)
        {
        }

        /// <summary>
        /// Fills UserEvent; Message is empty and Result keeps its default.
        /// </summary>
        protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state, bool userEvent)
        {
            if (Ended != null)
            {
                PageEventArgs e = new PageEventArgs();

                e.State = state;
                e.Message = "";
                e.UserEvent = userEvent;

                Ended(sender, e);
            }
        }

        /// <summary>
        /// Carries a server result; UserEvent keeps its default.
        /// </summary>
        protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state, string message, UpdateServerResult result)
        {
            if (Ended != null)
            {
                PageEventArgs e = new PageEventArgs();

                e.State = state;
                e.Message = message;
                e.Result = result;

                Ended(sender, e);
            }
        }

        /// <summary>
        /// Goes through the state-and-message overload with an empty message, so the Begin phase's
        /// authentication check applies here too.
        /// </summary>
        protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state)
        {
            RaiseEvent_Ended(sender, state, "");
        }

        /// <summary>
        /// Passes a caller-built PageEventArgs on unchanged, without the authentication check.
        /// </summary>
        protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs args)
        {
            if (Ended != null)
            {
                Ended(sender, args);
            }
        }

        /// <summary>
        /// All work here, including the registry reads and writes, happens only while Ended has a
        /// subscriber.
        /// </summary>
        protected void RaiseEvent_Ended(PhaseData sender, PageEventArgs.States state, string message)
        {
            if (Ended != null)
            {
                PageEventArgs e = new PageEventArgs();

                // For the Begin phase the requested state can be replaced based on values in three
                // registry keys; other phases pass state and message through unchanged.
                if (sender.GetPhase() == PagePhase.Begin)
                {
                    RegistryKey key1 = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate");
                    RegistryKey key2 = Registry.CurrentUser.OpenSubKey(@"Software\Talretec\Shared\Netffice\Accounts");
                    RegistryKey key3 = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\ExecuteOption96");
                    object LocalAuthenticate = null;
                    object NetfficeAuthenticate = null;

                    object NetfficeCount = null;
                    object TimeStamp = null;
                    object LightSize = null;
                    string Auth = null;
                    string _Auth = null;
                    int iTimeStamp = 0;
                    int iCount = 0;
                    int iLightSize = 0;

                    if (key1 != null)
                    {
                        LocalAuthenticate = key1.GetValue("Auth");
                        NetfficeAuthenticate = key1.GetValue("Netffice_Auth");
                        TimeStamp = key1.GetValue("_Auth_TimeStamp");
                        // When the first key lacks Netffice_Auth, the value comes from whichever
                        // of the two fallback option keys exists first.
                        if (NetfficeAuthenticate == null)
                        {
                            RegistryKey key11 = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\ExecuteOption90");
                            if(key11 == null)
                                key11 = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\ExcuteOption");
                            if (key11 != null)
                            {
                                object Netffice_Status = key11.GetValue("Netffice_Auth");
                                if (Netffice_Status != null)
                                {
                                    NetfficeAuthenticate = Netffice_Status;
                                }
                            }
                        }
                    }
                    if (key2 != null)
                    {
                        NetfficeCount = key2.GetValue("AccountCount");
                    }
                    if (LocalAuthenticate != null)
                    {
                        Auth = LocalAuthenticate.ToString();
                    }
                    if (NetfficeAuthenticate != null)
                    {
                        _Auth = NetfficeAuthenticate.ToString();
                    }
                    if (NetfficeCount != null)
                    {
                        // Convert.ToInt32 takes a DWORD value directly or a numeric string; a
                        // non-numeric string throws FormatException.
                        iCount = Convert.ToInt32(NetfficeCount);
                    }
                    if (TimeStamp != null)
                    {
                        iTimeStamp = Convert.ToInt32(TimeStamp);
                    }
                    if (key3 != null)
                    {
                        LightSize = key3.GetValue("LightSize");
                    }
                    if (LightSize != (object)null)
                    {
                        iLightSize = Convert.ToInt32(LightSize);
                    }

                    // Auth Ready
                    if (key1 != null)
                    {
                        // Moves the pending timestamp into Auth_TimeStamp and clears
                        // _Auth_TimeStamp to 0; key1.ToString() gives the full key name that
                        // Registry.SetValue needs. These writes happen before the decision below,
                        // on every Begin-phase call.
                        Registry.SetValue(key1.ToString(), "Auth_TimeStamp", iTimeStamp, RegistryValueKind.DWord);
                        Registry.SetValue(key1.ToString(), "_Auth_TimeStamp", 0, RegistryValueKind.DWord);
                    }
                    UpdateLog.WriteLog(string.Format("Netffice Auth Page?? ProductAuth == {0}, NetfficeAuth == {1}, NetfficeAccount == {2}, TimeStamp == {3}, LightSize == {4}", Auth, _Auth, iCount, iTimeStamp, iLightSize), "");
                    // The string checks are exact and case-sensitive, so only "True" counts.
                    // Example: Auth "False", no Netffice_Auth, no accounts and LightSize 1 fail
                    // the first two tests and give LightSize; the same with LightSize 0 gives
                    // ProductAuth. With all three values absent, the requested state passes
                    // through.
                    if (Auth == "True" || _Auth == "True" || iCount != 0)
                    {
                        // Launcher 인증, Netffice 인증, Netffice Client Excute(완료)
                        UpdateLog.WriteLog("Auth is True", UpdateServerResult.OK);

                        e.State = state;
                        e.Message = message;
                    }
                    else if(Auth == null && _Auth == null && iCount == 0)
                    {
                        // 최초 실행이거나 인증이 없는경우
                        // 인증 생략인 경우
                        UpdateLog.WriteLog("Auth is ????", UpdateServerResult.OK);
                        e.State = state;
                        e.Message = message;
                    }
                    else if(iLightSize == 1)
                    {
                        // LightSize Product
                        UpdateLog.WriteLog("LightSize Product", UpdateServerResult.OK);
                        e.State = PageEventArgs.States.LightSize;
                        e.Message = message;
                    }
                    else 
                    {
                        // Product 인증 화면으로 이동
                        UpdateLog.WriteLog("Auth is False", UpdateServerResult.OK);
                        e.State = PageEventArgs.States.ProductAuth;
                        e.Message = message;
                    }
                }
                else
                {
                    e.State = state;
                    e.Message = message;
                }
                UpdateLog.WriteLog(string.Format("Netffice Auth Page Ended State == {0}, Message == {1}", e.State, e.Message), "");
                Ended(sender, e);
            }
        }

        /// <summary>
        /// The event's sender is this object, not the sender argument.
        /// </summary>
        protected void SetProgressValue(PhaseData sender, double value)
        {
            if (Progressing != null)
            {
                Progressing(this, value);
            }
        }

        /// <summary>
        /// The event's sender is this object, not the sender argument.
        /// </summary>
        protected void SetMessage(PhaseData sender, string messgae)
        {
            if (Message != null)
            {
                Message(this, messgae);
            }
        }
    }

    #endregion
}
