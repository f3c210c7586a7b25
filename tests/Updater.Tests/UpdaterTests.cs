/*
 * Tests how PageUtil.ErrorCodeToMessage turns UpdateServerResult values into resource texts and
 * writes each code as ErrCode under KeyPath. They also test that a check run through UpdateCore
 * reports its result to a registered IEngineNotify. The static constructor gives the process a
 * private registry folder before any test touches the registry. Every test locks on the
 * PageUtilTests type because both classes use the same key.
 */
using System;
using System.IO;
using Microsoft.Win32;
using Talretec.Update.Control;
using Talretec.Update.Updater;
using Xunit;

namespace Updater.Tests
{
    /// <summary>
    /// PageUtil turns the engine's result codes into the page texts and records the code under
    /// HKLM Software\Talretec\Shared\TalretecUpdate\ErrCode. The tests give this process its own
    /// machine registry folder.
    /// </summary>
    public class PageUtilTests
    {
        internal const string KeyPath = @"Software\Talretec\Shared\TalretecUpdate";

        /// <summary>
        /// Gives this process its own machine registry and work folder, with the update root key.
        /// </summary>
        static PageUtilTests()
        {
            // The process id keeps concurrent test runs on one machine from sharing registry
            // files.
            string folder = Path.Combine(Path.GetTempPath(), "Updater.Tests." + System.Diagnostics.Process.GetCurrentProcess().Id);
            Directory.CreateDirectory(folder);
            // Pointing MONO_REGISTRY_PATH at the folder gives Mono's file-based registry a private
            // store, and TMPDIR does the same for temporary files.
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", folder);
            Environment.SetEnvironmentVariable("TMPDIR", folder);
            // Creating the key up front lets ErrCode open it without getting null, and Close
            // releases the handle at once.
            Registry.LocalMachine.CreateSubKey(KeyPath).Close();
        }

        /// <summary>
        /// Has no body, but calling it runs the static constructor first, so UpdateCoreTests gets
        /// the same registry redirection.
        /// </summary>
        internal static void Prepare()
        {
        }

        static string ErrCode()
        {
            using (RegistryKey key = Registry.LocalMachine.OpenSubKey(KeyPath))
            {
                return (string)key.GetValue("ErrCode");
            }
        }

        [Theory]
        [InlineData(UpdateServerResult.Error_Dissconnect_Network, "ResStr_Error_DisconnectNetwork", "Error_Dissconnect_Network")]
        [InlineData(UpdateServerResult.Error_No_Exit_Update_Target, "ResStr_Message_NoExitUpdateTarget", "Error_No_Exit_Update_Target")]
        [InlineData(UpdateServerResult.Error_Cannot_Create_Update_Engnie, "ResStr_Error_CannotCreateEngine", "Error_Cannot_Create_Update_Engnie")]
        [InlineData(UpdateServerResult.Error_UserAbort, "Str_UpdateCancel", "Error_UserAbort")]
        public void EngineErrorGivesItsTextAndRecordsItsCode(UpdateServerResult result, string textKey, string errCode)
        {
            // xUnit runs test classes in parallel, and UpdateCoreTests writes the same key, so the
            // lock keeps each ErrCode read paired with the call that wrote it.
            lock (typeof(PageUtilTests))
            {
                string message = PageUtil.ErrorCodeToMessage(result);

                Assert.Equal(Talretec.Update.Updater.Properties.Resources.ResourceManager.GetString(textKey), message);
                // GetString returns null for an unknown key, so without this check a missing
                // resource and a null message would still pass the equality above.
                Assert.False(string.IsNullOrEmpty(message));
                Assert.Equal(errCode, ErrCode());
            }
        }

        [Fact]
        public void PacketErrorsShareOneTextButKeepTheirOwnCodes()
        {
            lock (typeof(PageUtilTests))
            {
                // ErrCode is read after each call because the next call overwrites it.
                string received = PageUtil.ErrorCodeToMessage(UpdateServerResult.Error_Recevie_Packet);
                Assert.Equal("Error_Recevie_Packet", ErrCode());
                string unknown = PageUtil.ErrorCodeToMessage(UpdateServerResult.Error_Unknown_Update_Server);
                Assert.Equal("Error_Unknown_Update_Server", ErrCode());
                Assert.Equal(received, unknown);
            }
        }

        [Fact]
        public void NoUpdateIsNoErrorAndClearsTheRecordedCode()
        {
            lock (typeof(PageUtilTests))
            {
                // Records a code first, so the later check shows that Success_No_Update replaces a
                // stored code rather than finding none.
                PageUtil.ErrorCodeToMessage(UpdateServerResult.Error_Packet);
                string message = PageUtil.ErrorCodeToMessage(UpdateServerResult.Success_No_Update);

                Assert.Equal(Talretec.Update.Updater.Properties.Resources.ResStr_Message_NoUpdate, message);
                Assert.Equal("", ErrCode());
            }
        }

        [Fact]
        public void ResultWithoutTextIsShownByName()
        {
            lock (typeof(PageUtilTests))
            {
                Assert.Equal("Error_Invalid_Digital_Signature", PageUtil.ErrorCodeToMessage(UpdateServerResult.Error_Invalid_Digital_Signature));
            }
        }
    }

    /// <summary>
    /// The check job: the page's worker calls Research on UpdateCore's engine, and the engine's
    /// result comes back to the window through UpdateCore's handler.
    /// </summary>
    public class UpdateCoreTests : IEngineNotify
    {
        UpdateControlEventArgs m_received;

        void IEngineNotify.HandlingEngineNotify(UpdateControlEventArgs e)
        {
            m_received = e;
        }

        [Fact]
        public void CheckResultReachesTheWindowsHandler()
        {
            // Runs the static constructor of PageUtilTests so the registry redirection is in place
            // before UpdateCore reads its settings.
            PageUtilTests.Prepare();
            lock (typeof(PageUtilTests))
            {
                // An ftp server setting without an ftp address: the engine cannot set up its protocol.
                using (RegistryKey key = Registry.LocalMachine.CreateSubKey(PageUtilTests.KeyPath))
                {
                    key.SetValue("Protocol", "ftp");
                }
                // Registered before Research so that the result lands in m_received.
                UpdateCore.GetInstance().SetEngineNotifyHandler(this);

                UpdateCore.GetInstance().GetServer().Research();

                // Checked right after Research returns, so the test depends on the notification
                // arriving during that call.
                Assert.NotNull(m_received);
                Assert.Equal(UpdateControlEventArgs.States.Error, m_received.State);
                Assert.Equal(UpdateServerResult.Error_Fail_Protocol_Initialize, m_received.Result);
                // Error_Fail_Protocol_Initialize maps to the ftp initialization text, which
                // matches the ftp setting written above.
                Assert.Equal(Talretec.Update.Updater.Properties.Resources.ResStr_Error_Fail_Ftp_Init, PageUtil.ErrorCodeToMessage(m_received.Result));
            }
        }
    }
}
