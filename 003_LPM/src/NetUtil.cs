/*
 * Reports whether the machine looks online by combining three checks: an UpdateClient connection
 * test, the WinINet connected-state flags and the .NET network-availability query. The result is
 * true only when all three pass.
 */
using System;
using System.Runtime.InteropServices;

namespace LPM
{
    public class NetUtil
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(out InternetConnectionState Description, int ReservedValue);

        [Flags]
        private enum InternetConnectionState : int
        {
            INTERNET_CONNECTION_MODEM = 0x1,
            INTERNET_CONNECTION_LAN = 0x2,
            INTERNET_CONNECTION_PROXY = 0x4,
            INTERNET_RAS_INSTALLED = 0x10,
            INTERNET_CONNECTION_OFFLINE = 0x20,
            INTERNET_CONNECTION_CONFIGURED = 0x40
        }

        public static bool CheckConnection()
        {
            // The UpdateClient check runs first and always runs, before the two local checks.
            var client = new UpdateClient();
            bool updateConnected = client.CheckConnection();
            bool internetConnected = true;
            InternetConnectionState Desc;
            // The offline flag counts only when the WinINet call succeeds. If the call fails,
            // internetConnected stays true and the other two checks decide.
            if (InternetGetConnectedState(out Desc, 0) && Desc.HasFlag(InternetConnectionState.INTERNET_CONNECTION_OFFLINE))
            {
                internetConnected = false;
            }
            bool networkInterfaceAvailable = System.Net.NetworkInformation.NetworkInterface.GetIsNetworkAvailable();

            if (updateConnected == true
                && internetConnected == true
                && networkInterfaceAvailable == true)
            {
                return true;
            }
            return false;
        }
    }
}
