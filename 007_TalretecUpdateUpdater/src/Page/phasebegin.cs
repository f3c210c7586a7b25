/*
 * Implements the first update phase: a notice page with Close and Next buttons whose web browser
 * is shown in Begin and hidden in End. Next raises Ended with NextPage through the short
 * RaiseEvent_Ended overload. For the Begin phase, that overload runs PhaseData's registry
 * authentication check, which may switch the state to LightSize or ProductAuth. Two helpers start
 * programs from a directory stored in the registry.
 */
using Talretec.Update.Updater.Properties;
using Talretec.Update.Control;
using Microsoft.Win32;
using System.Diagnostics;

namespace Talretec.Update.Updater.Page
{
    internal class PhaseBegin : PhaseData
    {
        private PhaseBeginPage m_ux = new PhaseBeginPage();

        /// <summary>
        /// Static, so once set it blocks Next for every PhaseBegin in the process; nothing in this
        /// class sets it back to false.
        /// </summary>
        static public bool m_checkDuplicateClick = false;

        public override PagePhase GetPhase() { return PagePhase.Begin; }

        public override int GetVisibleButton() { return VisibleButton.Close | VisibleButton.Next; }

        public override string GetMessageHead() { return Resources.Str_PageMessage_Notice; }

        public override bool Initialize() { return m_ux.Initialize() == true; }

        public override void Begin() 
        {
            UpdateLog.WriteLog(true, "DEBUG: Entering PhaseBegin.Begin()", UpdateServerResult.OK);
            m_ux.WebBrowserVisible(); 
        }

        public override void End()
        {
            m_ux.WebBrowserHide();
        }

        public override System.Windows.UIElement GetUiElement() { return m_ux; }

        /// <summary>
        /// Only Next acts; Close and other codes are ignored here.
        /// </summary>
        public override void OnClickButton(int clickBtnID)
        {
            if (m_checkDuplicateClick == true) // 중복 버튼 클릭으로 Begin이 두번 호출되는 경우를 방지
            { return; }
            if (clickBtnID == VisibleButton.Next)
            {
                m_checkDuplicateClick = true; // 한번만 돌게 조절
                RaiseEvent_Ended(this, PageEventArgs.States.NextPage);
            }
        }

        public void NetfficeAuth(bool check)
        {
            RegistryKey key11 = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate\TalretecUtils_NEO\TalretecUpdate");
            object Path = key11.GetValue("Path");
            key11.Close();

            // The stored Path is joined to the file name with no separator added, so it must
            // already end in one.
            Path = Path + "Netffice24.exe";
            Process.Start(Path.ToString(), "");
        }

        public void RunTalretecCheck(bool check)
        {
            RegistryKey key11 = Registry.LocalMachine.OpenSubKey(@"Software\Talretec\Shared\TalretecUpdate\TalretecUtils_NEO\TalretecUpdate");
            object Path = key11.GetValue("Path");
            key11.Close();

            Path = Path + "TalretecCheck96.exe";
            Process.Start(Path.ToString(), "");
        }


        static PhaseBegin()
        {
        }
    }
}
