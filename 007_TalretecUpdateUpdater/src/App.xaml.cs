/*
 * Picks the culture for localized resources once, before any App member is used. On startup it
 * refuses to run when an older updater's named mutex exists or when its own named mutex is already
 * taken. Each refusal requests shutdown and records a CheckStartup reason, which other code reads
 * through GetCheckStartup. The mutex created during the duplicate check is kept in a field while
 * the app runs, so later copies find it taken. When the user's session is ending, a Yes/No prompt
 * decides whether to ask Windows to cancel it.
 */
#region using 정의
using System;
using System.Security;
using System.Threading;
using System.Windows;
using Talretec.Update;
#endregion

namespace Talretec.Update.Updater
{
	/// <summary>
	/// Interaction logic for App.xaml
	/// </summary>
	public partial class App : System.Windows.Application
	{       
        /// <summary>
        /// Why startup was refused. It is static so GetCheckStartup can report it without an App
        /// instance, and it keeps the enum's default value when every check passed.
        /// </summary>
        private static CheckStartup m_checkStartup;
        /// <summary>
        /// Set by IsDuplicateProcess, even when the named mutex already existed. Holding the
        /// reference keeps the owned mutex alive for the app's lifetime.
        /// </summary>
        private System.Threading.Mutex m_mutex = null;

        /// <summary>
        /// Runs before the first use of App, so resource strings are localized before any window
        /// uses them. The per-user registry LCID wins over the machine-wide one, and the installed
        /// UI culture is used only when neither value exists.
        /// </summary>
        static App()
		{            
            Microsoft.Win32.RegistryKey regKeyCurrentUser = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"Software\TALRETEC\Global Settings\9.6\User Locales");
            Microsoft.Win32.RegistryKey regKeyLocalMachine = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\TALRETEC\Global Settings\9.6\User Locales");
            object objCurrentUser = null, objLocalMachine = null;
            System.Globalization.CultureInfo systemLocale = System.Globalization.CultureInfo.InstalledUICulture;

            if (regKeyCurrentUser != null)
            {
                objCurrentUser = regKeyCurrentUser.GetValue("LCID");
                regKeyCurrentUser.Close();
            }

            if (regKeyLocalMachine != null)
            {
                objLocalMachine = regKeyLocalMachine.GetValue("LCID");
                regKeyLocalMachine.Close();
            }

            int definedLCID = 0;
            if (objCurrentUser == null && objLocalMachine == null)
            {
                definedLCID = systemLocale.LCID;
            }
            else if (objCurrentUser != null)
            {
                // The value must be stored as a DWORD; the unboxing cast to int throws for any
                // other registry value type.
                definedLCID = (int)objCurrentUser;
            }
            else if (objLocalMachine != null)
            {
                definedLCID = (int)objLocalMachine;
            }

            // Maps many regional LCIDs onto one translation: for example, 2058 and 11274 both
            // select es-AR, and 3079 selects de-DE. Any unlisted LCID falls through default to
            // en-US, so Culture is always set when this switch ends.
            switch (definedLCID)
			{
                default:
                case 1033: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-US"); break;
                case 1042: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("ko-KR"); break;
                case 1025:
                case 2049:
                case 3073:
                case 4097:
                case 5121:
                case 6145:
                case 7169:
                case 8193:
                case 9217:
                case 10241:
                case 11265:
                case 12289:
                case 13313:
                case 14337:
                case 15361:
                case 16385: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("ar-SA"); break;
                case 2052: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("zh-CN"); break;
                case 1028: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("zh-TW"); break;
                case 1031:
                case 2055:
                case 3079:
                case 4103:
                case 5127: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("de-DE"); break;
                case 1041: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("ja-JP"); break;
                case 1046:
                case 2070: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("pt-BR"); break;
                case 1049:
                case 2073: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("ru-RU"); break;
                case 1034:
                case 2058:
                case 4106:
                case 5130:
                case 6154:
                case 7178:
                case 8202:
                case 9226:
                case 10250:
                case 11274:
                case 12298:
                case 13322:
                case 14346:
                case 15370:
                case 16394:
                case 17418:
                case 18442:
                case 19466:
                case 20490:
                case 21514:
                case 22538: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("es-AR"); break;
                case 1065: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("fa-IR"); break;
                case 2057: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("en-GB"); break;
                case 1036: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("fr-FR"); break;
                case 1043: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("nl-NL"); break;
                case 3082: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("es-ES"); break;
                case 1040: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("it-IT"); break;
                case 1045: Talretec.Update.Updater.Properties.Resources.Culture = new System.Globalization.CultureInfo("pl-PL"); break;
            }
        }

		/// <summary>
		/// The checks run in this order and the first failure wins: an older updater, then a second
		/// copy, then a missing mutex. Each failure calls Shutdown and returns without calling
		/// base.OnStartup, so the Startup event is not raised.
		/// </summary>
		protected override void OnStartup(StartupEventArgs e)
		{
            if (IsRunOldUpdate())
            {
                App.Current.Shutdown();
                m_checkStartup = CheckStartup.RunOldUpdate;
                return;
            }

            if (IsDuplicateProcess())
            {
                App.Current.Shutdown();
                m_checkStartup = CheckStartup.Duplicate;
                return;
            }

            if (m_mutex == null)
            {
                App.Current.Shutdown();
                m_checkStartup = CheckStartup.Abort_NoMutex;
                return;
            }

			base.OnStartup(e);
        }

        /// <summary>
        /// Shows a Yes/No prompt with the localized exit text. Choosing No sets Cancel, which asks
        /// Windows to keep the session open; any other result lets the session end.
        /// </summary>
        private void App_SessionEnding(object sender, SessionEndingCancelEventArgs e)
        {
            string str = String.Format("{0}. End session?", e.ReasonSessionEnding);
            DialogBoxResult dr = TalretecMsgBox.Show(Talretec.Update.Updater.Properties.Resources.Str_AppExit, DialogBoxType.DlgYesNo);
            if (dr == DialogBoxResult.ButtonNo)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Returns the reason set by OnStartup, so it is meaningful only after OnStartup has run.
        /// </summary>
        public static CheckStartup GetCheckStartup()
        {
            return m_checkStartup;
        }

        /// <summary>
        /// Returns true if any of three older updaters' named mutexes exists. OpenExisting throws
        /// when a mutex cannot be opened; each catch swallows that and tries the next name, so
        /// false means none of the three could be opened.
        /// </summary>
        private bool IsRunOldUpdate()
        {
            // TalretecUpdateAuto 구버전 체크
            System.Threading.Mutex Mutex = null;

            try
            {
                Mutex = System.Threading.Mutex.OpenExisting("MutexToProtectTalretecUpdateAuto");
                if (Mutex != null)
                {
                    return true;
                }
            }
            catch
            {
            }

            // TalretecUpdate 구버전 체크
            try
            {
                Mutex = System.Threading.Mutex.OpenExisting("MutexToProtectTalretecUpdate");
                if (Mutex != null)
                {
                    return true;
                }
            }
            catch
{
            }

            // TalretecUpdateUser 구버전 체크
            try
            {
             Mutex = System.Threading.Mutex.OpenExisting("MutexToProtectTalretecUpdateUser");
                if (Mutex != null)
                {
                    return true;
                }
            }
            catch
            {
            }

            return false;
        }
        /// <summary>
        /// Creates the named mutex owned by this process. bCreateMutex is true only if this call
        /// created it, so if the mutex already existed or the constructor threw, the method returns
        /// true and startup stops.
        /// </summary>
        private bool IsDuplicateProcess()
        {
            // 중복실행체크 (뮤텍스가 이미 사용중인 경우 true로 반환)
            bool bCreateMutex = false;

            try
            {
                m_mutex = new Mutex(true, "MutexToProtecteTalretecUpdate", out bCreateMutex);
            }
            catch
            {
            }

            return !bCreateMutex;
        }
    }
}
