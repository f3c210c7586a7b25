/*
 * Sends request packets over one shared TCP socket to an update server and turns the replies into
 * UpdateServerResult values. A connection must come first, through OpenServer (which dials out) or
 * SetAccept (which adopts an accepted socket), because every request method uses the static socket
 * those two set. Each public request method builds a Packet00, pushes it out through SendPacket,
 * and reads the reply through ReceivePacket. Both helpers poll every 100 ms on a non-blocking
 * socket until the transfer completes or the timeout runs out. The parsed fields are then mapped
 * to a result code, and one method also records authentication results in the LocalMachine
 * registry.
 */
using System;
using System.Net;
using System.Net.Sockets;
using Drameza.Server.PacketLib;
using Talretec.Update.Control;

namespace Talretec.Update.Protocol
{
    /// <summary>
    /// All connection state is static, so every instance and every static call shares one socket
    /// and one set of flags; creating a second instance resets isOpened for all callers.
    /// </summary>
    internal class TCPService
    {
        private const int READ_BUFFER_SIZE = 5120;

        /// <summary>
        /// Close reads isOpened and isAccepted together: it closes the socket only when it was
        /// opened by OpenServer and not handed in by SetAccept.
        /// </summary>
        private static bool isOpened = false; //가우스에 접속되어서 소켓통신이 가능한 상태인지 유무
        private static bool isAccepted = false; //서버에서 소켓연결이 되었는지 유무

        /// <summary>
        /// Becomes true after one successful authentication reply and stays true for the life of
        /// the process, so later failure replies no longer overwrite the registry "Auth" value with
        /// "False".
        /// </summary>
        private static bool AuthisTrue = false;

        private string m_url;
        /// <summary>
        /// Shared by all request methods; it is assigned by OpenServer or SetAccept and must be set
        /// before any Send or Receive helper runs.
        /// </summary>
        private static Socket socket;

        /// <summary>
        /// Stores the URL in an instance field, but the static methods below do not read it.
        /// Clearing isOpened here affects the shared static state.
        /// </summary>
        public TCPService(string url)
        {
            m_url = url;
            isOpened = false;
        }

        /// <summary>
        /// The finalizer calls the static Close, so collecting any instance can close the shared
        /// socket if it was opened by OpenServer.
        /// </summary>
        ~TCPService()
        {
            Close();
        }

        /// <summary>
        /// 가우스 서버접속
        /// </summary>
        /// <param name="server">서버주소</param>
        /// <param name="port">포트번호</param>
        /// <returns>접속유무에 따른 bool 값</returns>
        public static bool OpenServer(string server, int port)
        {
            // Resolves the host name by DNS and connects to the first resolved address. A DNS
            // failure returns false before any socket is created, and a connect failure closes the
            // new socket and returns false.
            IPHostEntry hostEntry;
            try
            {
                hostEntry = Dns.GetHostEntry(server);
            }
            catch
            {
                return false;
            }

            IPAddress[] addrList = hostEntry.AddressList;

            // Only the first entry of the resolved address list is tried; other addresses are
            // never attempted if that one refuses the connection.
            string ipstr = addrList[0].ToString();
            IPAddress ip = IPAddress.Parse(ipstr);
            IPEndPoint endpt = new IPEndPoint(ip, port);

            bool bRet = true;
            isOpened = false;
            isAccepted = false;

            // The address family comes from the resolved IP, so an IPv6 first address produces an
            // IPv6 socket.
            socket = new Socket(ip.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                bRet = true;

                // Connect runs while the socket is still in blocking mode, so this call waits
                // until the connection succeeds or throws.
                socket.Connect(endpt);
            }
            catch (SocketException)
            {
                bRet = false;
                socket.Close();
                return bRet;
            }

            // isOpened is raised only if the socket reports Connected, and the method still
            // returns true either way once Connect did not throw.
            if (bRet && socket.Connected)
            {
                isOpened = true;
            }

            // From here on Send and Receive return immediately. That is why every request method
            // retries the helpers in a sleep loop instead of waiting in one call.
            socket.Blocking = false;

            return bRet;
        }

        /// <summary>
        /// Adopts an already connected socket and marks it both accepted and opened. Because
        /// isAccepted is true, Close will later reset the flags without closing this socket.
        /// </summary>
        public static void SetAccept(Socket sock)
        {
            socket = sock;
            isAccepted = true;
            isOpened = true;
            socket.Blocking = false;
        }

        /// <summary>
        /// 가우스 서버와의 접속 종료
        /// </summary>
        public static void Close()
        {
            // An accepted socket stays open for its owner, and when nothing was opened there is
            // nothing to close. In both cases only the flags are reset.
            if (isAccepted == false && isOpened == true)
            {
                socket.Close();
            }

            isAccepted = false;
            isOpened = false;
        }

        /// <summary>
        /// Product 와 LastUpdate를 이용하여 DownloadURL을 얻어옴
        /// </summary>
        /// <param name="product"></param>
        /// <param name="lastUpdate"></param>
        /// <param name="productVersion"></param>
        /// <param name="pidKey"></param>
        /// <param name="url"></param>
        /// <param name="timeout"></param>
        /// <returns></returns>
        public static UpdateServerResult GetDownloadURL(string product,
            string lastUpdate, string productVersion, string pidKey, ref string url, int timeout)
        {
            // Sends a URL request and returns OK with a cleaned URL when the server reports an
            // update, or NO when it reports none. Send and receive failures, a packet build or
            // parse failure, and server error codes each map to their own result.
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            // Null inputs are replaced with "1" so the packet builder always gets a value; null
            // product is passed through as is.
            if (lastUpdate == null)
            {
                lastUpdate = "1";
            }
            if (productVersion == null)
            {
                productVersion = "1";
            }
            if (pidKey == null)
            {
                pidKey = "1";
            }

            if (!packet.MakeDataRequestURL(product, pidKey, productVersion, lastUpdate))
            {
                return UpdateServerResult.Error_Process_Packet00;
            }

            // Example of the polling budget: with timeout 5 the loop allows 50 retries spaced 100
            // ms apart, about 5 seconds, before it gives up with Error_Send_Packet.
            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                // The count is compared with ==, so a timeout of 0 or less never matches. The loop
                // then ends only when SendPacket stops returning NO.
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }

            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            // The receive phase gets its own full timeout budget, separate from the time spent
            // sending.
            nTimeCount = 0;

            // The first call passes true so ReceivePacket resets the buffer and starts with the
            // length prefix. Later calls continue from nOffset2 and the state in nRecvStatus2.
            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            bool hasUpdate;
            int errCode;
            // Parsing fails only on a malformed reply. A parsed reply can still carry a server
            // error code, which is handled below.
            if (!packet.GetDataUpdateURL(out hasUpdate, out url, out errCode))
            {
                return UpdateServerResult.Error_Process_Packet00;
            }

            if (errCode != 0)
            {
                switch (errCode)
                {
                    // This method checks for the negative codes -101 and -102, while the other
                    // request methods test errCode > 0 against the ErrCode enum.
                    case -101:	// ErrCode_NoSerial
                        retVal = UpdateServerResult.Error_Bad_Serial;
                        break;
                    case -102:	// ErrCode_AllFull
                        retVal = UpdateServerResult.Error_User_Full;
                        break;
                    default:
                        retVal = UpdateServerResult.Error_Packet;
                        break;
                }
            }
            else
            {
                if (!hasUpdate)
                {
                    // Here NO means the server reported no update, not an unfinished transfer; url
                    // keeps whatever the parser wrote.
                    retVal = UpdateServerResult.NO;
                }
                else
                {
                    // Every backslash is removed, so an escaped reply such as "a\/b" becomes
                    // "a/b".
                    url = url.Replace("\\", string.Empty);

                    retVal = UpdateServerResult.OK;
                }
            }

            return retVal;
        }

        /// <summary>
        /// 가우스 서버로 ff를 보내 가우스에서 encodingKey와 downloadURL을 받아옴
        /// </summary>
        /// <param name="product">업데이트할 제품</param>
        /// <param name="serial">Serial ID</param>
        /// <param name="lastError">에러 리턴</param>
        /// <param name="url">get Download URL</param>
        /// <param name="timeout">timeout</param>
        /// <returns></returns>
        public static UpdateServerResult GetDownloadKeyAndURL(string uniqueID, string product, string serial,
            string lastError, bool noWait,
            out string url, out string encodingKey, out int delayTime, int timeout, out bool forceUpdate)
        {
            // Requests the download URL together with an encoding key, a force-update flag and a
            // delay. The outcome is OK, OK_Delay when the server asks the client to wait, or an
            // error result.
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            // The out parameters are set first so every early return still leaves them defined:
            // empty strings, zero delay and no forced update.
            url = string.Empty;
            encodingKey = string.Empty;
            delayTime = 0;
            forceUpdate = false;

            // Only an empty lastError becomes "0"; a null lastError is passed to the packet
            // builder unchanged.
            if (lastError == "")
            {
                lastError = "0";
            }
            if (serial == null)
            {
                serial = "1";
            }

            UpdateLog.WriteLog(true, string.Format(@"TCPService.GetDownloadKeyAndURL(). uniqueID: {0}", uniqueID), UpdateServerResult.OK);

            // The key is opened read-only and may be null when the subkey does not exist. In that
            // case the registry writes below are skipped.
            Microsoft.Win32.RegistryKey lmTalretecKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Talretec\\Shared\\TalretecUpdate");

            if (!packet.MakeDataRequestURLKeyFF(uniqueID, product, serial, lastError, noWait))
            {
                // RegistryKey.ToString gives the full key name, which Registry.SetValue uses to
                // write "ErrCode" as an empty string. This happens both when building the packet
                // fails and when it succeeds.
                if (lmTalretecKey != null)
                    Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "ErrCode", "", Microsoft.Win32.RegistryValueKind.String);
                UpdateLog.WriteLog(true, string.Format(@"TCPService.GetDownloadKeyAndURL(). packet.MakeDataRequestURLKeyFF() => false"), UpdateServerResult.OK);
                return UpdateServerResult.Error_Process_Packet00;
            }
            if (lmTalretecKey != null)
                Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "ErrCode", "", Microsoft.Win32.RegistryValueKind.String);

            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }
            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            nTimeCount = 0;

            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            int errCode;
            int nDelayTime;
            if (!packet.GetDataUpdateURLKeyFF(out url, out encodingKey, out forceUpdate, out errCode, out nDelayTime))
            {
                UpdateLog.WriteLog(true, string.Format(@"TCPService.GetDownloadKeyAndURL(). packet.GetDataUpdateURLKeyFF() => false"), UpdateServerResult.OK);
                return UpdateServerResult.Error_Process_Packet00;
            }

            // Only positive codes count as errors here; zero or a negative code falls through to
            // the success branch.
            if (errCode > 0)
            {
                switch (errCode)
                {
                    case (int)ErrCode.ErrCode_BadSerialOrKey:
                        retVal = UpdateServerResult.Error_Bad_Serial_OR_Key;
                        break;
                    case (int)ErrCode.ErrCode_AllFull:
                        retVal = UpdateServerResult.Error_User_Full;
                        break;
                    default:
                        retVal = UpdateServerResult.Error_Packet;
                        break;
                }
            }
            else
            {
                // The delay is copied out only on success; on an error code delayTime stays 0.
                delayTime = nDelayTime;

                url = url.Replace("\\", string.Empty);

                // Example: a reply with delay 30 gives OK_Delay, and the caller reads 30 from
                // delayTime; a delay of 0 gives plain OK.
                if (delayTime > 0)
                {
                    retVal = UpdateServerResult.OK_Delay;
                }
                else
                {
                    retVal = UpdateServerResult.OK;
                }
            }

            return retVal;
        }

        public static UpdateServerResult GetProductVersion(string uniqueID, string product, string serial,
            bool noWait,
            out string project, out string delta,
            out int delayTime, int timeout)
        {
            // Asks the server for the project and delta strings of a product, using the same send,
            // receive and error-code mapping as GetDownloadKeyAndURL but without any registry
            // access.
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            project = string.Empty;
            delta = string.Empty;
            delayTime = 0;

            if (serial == null)
            {
                serial = "1";
            }

            if (!packet.MakeDataRequestProductVersion(uniqueID, product, serial, noWait))
            {
                UpdateLog.WriteLog(true, string.Format(@"TCPService.GetProductVersion(). packet.MakeDataRequestProductVersion() => false"), UpdateServerResult.OK);
                return UpdateServerResult.Error_Process_Packet00;
            }

            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }
            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            nTimeCount = 0;

            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            int errCode;
            // delayTime is written directly by the parser, so it carries the server value even
            // when errCode later maps to an error result.
            if (!packet.GetDataProductVersion(out project, out delta, out errCode, out delayTime))
            {
                UpdateLog.WriteLog(true, string.Format(@"TCPService.GetProductVersion(). packet.GetDataProductVersion() => false"), UpdateServerResult.OK);
                return UpdateServerResult.Error_Process_Packet00;
            }

            if (errCode > 0)
            {
                switch (errCode)
                {
                    case (int)ErrCode.ErrCode_BadSerialOrKey:
                        retVal = UpdateServerResult.Error_Bad_Serial_OR_Key;
                        break;
                    case (int)ErrCode.ErrCode_AllFull:
                        retVal = UpdateServerResult.Error_User_Full;
                        break;
                    default:
                        retVal = UpdateServerResult.Error_Packet;
                        break;
                }
            }
            else
            {
                retVal = UpdateServerResult.OK;
            }

            return retVal;
        }

        public static UpdateServerResult GetProductUrl_Key_Version(string uniqueID, string product, string serial,
                                                                    bool noWait,
                                                                    out string project, out string delta,
                                                                    out string encodingKey, out string cdnPath,
                                                                    out int delayTime, int timeout)
        {
            // This one product name is replaced before the request is built, so the server sees
            // the substituted name.
            if (product == "TalretecUtils_NEO")
            {
                product = "TalretecUtils_NEO_United";
            }

            // Combines the URL, encoding key, version strings and CDN path in one exchange. The
            // request also carries an authentication attempt, whose answer updates the registry
            // "Auth" value unless UpdateMain.m_IsChecker is set.
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            project = string.Empty;
            delta = string.Empty;
            encodingKey = string.Empty;
            cdnPath = string.Empty;
            delayTime = 0;
            int auth_request = 1;    //인증을 시도하겠다는 클라인언트의 의사
            // Defaults to 0 when the registry key or its "Auth_TimeStamp" value is missing; a
            // stored value that is not an integer string makes Convert.ToInt32 throw.
            int auth_timestamp = 0;
            Microsoft.Win32.RegistryKey lmTalretecKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey("Software\\Talretec\\Shared\\TalretecUpdate");
            if (lmTalretecKey != null)
            {
                object _Auth_TimeStamp = lmTalretecKey.GetValue("Auth_TimeStamp");
                if (_Auth_TimeStamp != null)
                {
                    auth_timestamp = Convert.ToInt32(_Auth_TimeStamp.ToString());
                }
            }
                
            if (serial == null)
            {
                serial = "1";
            }

            // auth_request is always 1 here, so every call of this method asks the server to
            // authenticate.
            if (!packet.MakeDataRequestURL_Key_Version_Auth(uniqueID, product, serial, auth_request, auth_timestamp, noWait))
            {
                UpdateLog.WriteLog(true, string.Format(@"TCPService.GetProductVersion(). packet.MakeDataRequestProductVersion() => false"), UpdateServerResult.OK);
                return UpdateServerResult.Error_Process_Packet00;
            }

            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }
            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            nTimeCount = 0;

            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            int errCode;
            int auth_response ;

            // The parser fills all out values in one step, including auth_response, which drives
            // the registry switch below.
            if (!packet.GetDataURL_Key_Version_Auth(out cdnPath, out encodingKey, out project, out delta,out auth_response , out errCode, out delayTime))
            {
                UpdateLog.WriteLog(true, string.Format(@"TCPService.GetProductVersion(). packet.GetDataProductVersion() => false"), UpdateServerResult.OK);
                return UpdateServerResult.Error_Process_Packet00;
            }
             UpdateLog.WriteLog(string.Format(@"MakeDataRequestURL_Key_Version_Auth cdnPath == {0}, project == {1}, delta == {2}, auth_response == {3}, errCode == {4}", cdnPath, project, delta, auth_response,errCode),"");
           int unixTimeStamp = 0;

           DateTime start = DateTime.Now;
           DateTime now = DateTime.Now;
           TimeSpan unixTime = now - start;
           unixTimeStamp = Convert.ToInt32(unixTime.TotalSeconds);


           // Registry writes in this switch go through lmTalretecKey.ToString(), so they need the
           // subkey opened above to exist.
           if (!UpdateMain.m_IsChecker)	// 체크 보조 모드 제외
           {
               switch (auth_response)
               {
                   case (int)AuthResponse.AuthResponse_NoSerial://default auth_response = 0;
                       //아무 작업도 필요 없음.
                       break;

                   case (int)AuthResponse.AuthResponse_Ok:	//인증 성공 auth_response 정의는 PacketLib/Packet.cs 에 정의되어 있습니다.
                       // A success writes "True" and sets the static AuthisTrue, which protects
                       // this value from later failure replies in the same process.
                       Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "Auth", "True", Microsoft.Win32.RegistryValueKind.String);
                       Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "_Auth_TimeStamp", unixTimeStamp, Microsoft.Win32.RegistryValueKind.DWord);
                       AuthisTrue = true;
                       break;

                   case (int)AuthResponse.AuthResponse_Fail:	//인증 실패
                       // Each failing case writes "False" only while no success has been seen in
                       // this process, but it always rewrites the timestamp value.
                       if (!AuthisTrue)
                       {
                           Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "Auth", "False", Microsoft.Win32.RegistryValueKind.String);
                       }
                       Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "_Auth_TimeStamp", unixTimeStamp, Microsoft.Win32.RegistryValueKind.DWord);
                       break;

                   case (int)AuthResponse.AuthResponse_TryFail://인증 시도 실패
                                                               //실패로 간주.
                       if (!AuthisTrue)
                       {
                           Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "Auth", "False", Microsoft.Win32.RegistryValueKind.String);
                       }
                       Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "_Auth_TimeStamp", unixTimeStamp, Microsoft.Win32.RegistryValueKind.DWord);
                       break;

                   case (int)AuthResponse.AuthResponse_NeedKeyUpdate:	//인증되었으나 키 업데이트 필요
                                                                       //아무 작업도 필요 없음.
                       break;

                   case (int)AuthResponse.AuthResponse_OnlineFail:	//인터넷 접속 실패
                       if (!AuthisTrue)
                       {
                           Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "Auth", "False", Microsoft.Win32.RegistryValueKind.String);
                       }
                       Microsoft.Win32.Registry.SetValue(lmTalretecKey.ToString(), "_Auth_TimeStamp", unixTimeStamp, Microsoft.Win32.RegistryValueKind.DWord);
                       break;

                   default:
                       break;
               }
           }
            // The error code is mapped after the authentication handling, so registry updates
            // happen even when the call finally returns an error result.
            if (errCode > 0)
            {
                switch (errCode)
                {
                    case (int)ErrCode.ErrCode_BadSerialOrKey:
                        retVal = UpdateServerResult.Error_Bad_Serial_OR_Key;
                        break;
                    case (int)ErrCode.ErrCode_AllFull:
                        retVal = UpdateServerResult.Error_User_Full;
                        break;
                    default:
                        retVal = UpdateServerResult.Error_Packet;
                        break;
                }
            }
            else
            {
                retVal = UpdateServerResult.OK;
            }

            return retVal;
        }

        ///////////////////////////
        // private methods       //
        // 호출된 함수에서만 호출됨.
        ///////////////////////////

        /// <summary>
        /// 서버에 request packet 보냄.
        /// </summary>
        /// <param name="packet00"></param>
        /// <param name="first"></param>
        /// <param name="offset">보낸 byte수</param>
        /// <param name="restLength">남은 byte수</param>
        /// <returns></returns>
        static private UpdateServerResult SendPacket(ref Packet00 packet00, bool first, ref int offset, ref int restLength)
        {
            //Send 하기 전에 패킷에 채워진 데이터 총 길이를 얻어옴.
            if (first)
            {
                // On the first call restLength starts as the full packet length. A length of 0 or
                // less means nothing was built, and the method fails before touching the socket.
                restLength = packet00.GetDataLength();
                if (restLength <= 0)
                {
                    return UpdateServerResult.Error_Send_Packet;
                }
            }

            // Sends from offset for restLength bytes. A would-block condition comes back as 0,
            // which leaves the counters unchanged, so the caller simply retries.
            int nSend = Net_SendBuf(socket, packet00.CommBuf, offset, restLength);
            if (nSend < 0)
            {
                // Send 에러
                return UpdateServerResult.Error_Send_Packet;
            }

            //보낸 바이트 수
            offset = offset + nSend;

            //남은 바이트 수
            restLength = restLength - nSend;

            //남아있으면
            if (restLength > 0)
            {
                // Example: a 300-byte packet of which 200 bytes go out gives offset 200 and
                // restLength 100, returns NO, and the next call sends the last 100 bytes and
                // returns OK.
                return UpdateServerResult.NO;
            }

            return UpdateServerResult.OK;
        }

        /// <summary>
        /// received packet
        /// </summary>
        /// <param name="packet00"></param>
        /// <param name="first"></param>
        /// <param name="offset">수신 byte 수</param>
        /// <param name="restLength"></param>
        /// <param name="recvStatus">수신 상태</param>
        /// <returns></returns>
        static private UpdateServerResult ReceivePacket(ref Packet00 packet00, bool first, ref int offset, ref int restLength, ref int recvStatus)
        {
            // Reads a reply in two stages tracked by recvStatus: first the fixed-size length
            // prefix, then the body whose size the prefix gives. The method returns NO after each
            // partial read and after finishing the prefix, so the caller keeps polling.
            if (first)
            {
                // set default recv buffer size
                packet00.ClearBuf();
                // The prefix size comes from Packet00, and the buffer is then sized to hold
                // exactly that many bytes for the first stage.
                restLength = packet00.LeadingBytesLength();
                packet00.ClearBuf();
                if (!packet00.SetBufferSize(restLength))
                {
                    UpdateLog.WriteLog(true, string.Format(@"TCPService.ReceivePacket(). packet00.SetBufferSize() == false"), UpdateServerResult.OK);
                    return UpdateServerResult.Error_Recevie_Packet;
                }
            }

            // receive packet
            int nRecv = Net_RecvBuf(socket, ref packet00.CommBuf, offset, restLength);
            // A negative value is an error from Net_RecvBuf. Zero means no data was available yet,
            // and the remaining count stays as it was.
            if (nRecv < 0)
            {
                UpdateLog.WriteLog(true, string.Format(@"TCPService.ReceivePacket(). Net_RecvBuf() == {0} < 0", nRecv), UpdateServerResult.OK);
                return UpdateServerResult.Error_Recevie_Packet;
            }

            offset = offset + nRecv;
            restLength = restLength - nRecv;
            // The packet's data length is kept in step with the bytes received so far, so the
            // parsers see only filled bytes.
            packet00.SetDataLength(offset);

            if (restLength > 0)
            {
                return UpdateServerResult.NO;
            }

            // At status 0 the whole prefix has arrived and is decoded into the body length. A
            // length of 0 or less ends the receive with an error.
            if (recvStatus == 0)
            {
                // not analyzed yet 
                // complete receiving first 4bytes (packet length)

                int nLeadLength = packet00.AnalLeadingBytes();
                if (nLeadLength <= 0)
                {
                    UpdateLog.WriteLog(true, string.Format(@"TCPService.ReceivePacket(). packet00.AnalLeadingBytes() == {0} <= 0", nLeadLength), UpdateServerResult.OK);
                    return UpdateServerResult.Error_Recevie_Packet;
                }

                // The buffer is grown to hold the prefix, the body and one extra byte. Example: a
                // 4-byte prefix announcing 120 bytes gives a 125-byte buffer, and the body is read
                // into it from offset 4.
                if (!packet00.SetBufferSize(offset + nLeadLength + 1))
                {
                    UpdateLog.WriteLog(true, string.Format(@"TCPService.ReceivePacket(). packet00.SetBufferSize() == false"), UpdateServerResult.OK);
                    return UpdateServerResult.Error_Recevie_Packet;
                }

                restLength = nLeadLength;

                // Moves to status 1 so that the next time restLength reaches zero the full packet
                // is parsed instead of the prefix.
                recvStatus++;

                // calling network task again for receiving next contents
                return UpdateServerResult.NO;
            }
            else if (recvStatus == 1)
            {
                // already analyzed
                // complete receiving contents --> parse this and finish job
                if (!packet00.AnalCommBuf())
                {
                    UpdateLog.WriteLog(true, string.Format(@"TCPService.ReceivePacket(). packet00.AnalCommBuf() == false"), UpdateServerResult.OK);
                    return UpdateServerResult.Error_Recevie_Packet;
                }

                return UpdateServerResult.OK;
            }

            // Reached only if recvStatus holds a value other than 0 or 1 when a read stage
            // completes.
            UpdateLog.WriteLog(true, string.Format(@"End TCPService.ReceivePacket()"), UpdateServerResult.OK);
            return UpdateServerResult.Error_Recevie_Packet;
        }

        /// <summary>
        /// Wraps Socket.Receive so that callers get a count instead of exceptions: bytes read, 0
        /// for the would-block code, or a negative number on failure.
        /// </summary>
        static private int Net_RecvBuf(Socket sock, ref byte[] buf, int idx, int n)
        {
            int retVal;

            try
            {
                retVal = sock.Receive(buf, idx, n, SocketFlags.None);
            }
            catch (SocketException e)
            {
                int err = e.ErrorCode;
                // The code treats error 10035 as "no data yet" and returns 0, which keeps the
                // polling loop in ReceivePacket going rather than failing.
                if (err == 10035)
                {
                    return 0;
                }

                // Any other socket error code is returned negated, for example code N becomes -N,
                // so callers can test for a result below zero. A disposed socket or any other
                // exception gives -1.
                return (-err);
            }
            catch (ObjectDisposedException)
            {
                return -1;
            }
            catch (Exception)
            {
                return -1;
            }
            return retVal;
        }

        /// <summary>
        /// Uses the same mapping as Net_RecvBuf for Socket.Send: bytes sent, 0 for error 10035, the
        /// negated socket error code, or -1 for any other exception.
        /// </summary>
        static private int Net_SendBuf(Socket sock, byte[] buf, int idx, int n)
        {
            int retVal;
            try
            {
                retVal = sock.Send(buf, idx, n, SocketFlags.None);
            }
            catch (SocketException e)
            {
                int err = e.ErrorCode;
                if (err == 10035)
                {
                    return 0;
                }

                return (-err);
            }
            catch (Exception)
            {
                return (-1);
            }
            return retVal;
        }

        /// <summary>
        /// Reports a login status built from uniqueID, serial and netfficeID, and expects an echo
        /// reply. A parse failure and a nonzero echo code both return Error_Packet.
        /// </summary>
        public static UpdateServerResult ReportNetfficeAuthStatus(string uniqueID, string serial, string netfficeID, int timeout)
        {
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            if (!packet.MakeDataReportNetfficeLoginStatus(uniqueID, serial, netfficeID))
            {
                return UpdateServerResult.Error_Process_Packet00;
            }

            nTimeCount = 0;
            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }

            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            nTimeCount = 0;

            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            int errCode;
            // The report methods only check the echo code, and any value other than 0 counts as a
            // failure, including negative codes.
            if (!packet.GetDataEcho(out errCode))
            {
                return UpdateServerResult.Error_Packet;
            }
            if (errCode != 0)
            {
                return UpdateServerResult.Error_Packet;
            }

            return UpdateServerResult.OK;
        }

        /// <summary>
        /// Reports the current patch and whether a patch is needed, using the same send, receive
        /// and echo checks as ReportNetfficeAuthStatus.
        /// </summary>
        public static UpdateServerResult ReportPatchStatus(string uniqueID, string curPatch, bool needPatch, int timeout)
        {
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            if (!packet.MakeDataReportPatchStatus(uniqueID, curPatch, needPatch))
            {
                return UpdateServerResult.Error_Process_Packet00;
            }

            nTimeCount = 0;
            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }

            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            nTimeCount = 0;

            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            int errCode;
            if (!packet.GetDataEcho(out errCode))
            {
                return UpdateServerResult.Error_Packet;
            }
            if (errCode != 0)
            {
                return UpdateServerResult.Error_Packet;
            }

            return UpdateServerResult.OK;
        }

        /// <summary>
        /// Reports the download outcome between the current and new patch strings, with the same
        /// echo-based result as the other report methods.
        /// </summary>
        public static UpdateServerResult ReportDownloadStatus(string uniqueID, string curPatch, string newPatch, bool downStatus, int timeout)
        {
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            if (!packet.MakeDataReportDownloadStatus(uniqueID, curPatch, newPatch, downStatus))
            {
                return UpdateServerResult.Error_Process_Packet00;
            }

            nTimeCount = 0;
            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }

            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            nTimeCount = 0;

            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            int errCode;
            if (!packet.GetDataEcho(out errCode))
            {
                return UpdateServerResult.Error_Packet;
            }
            if (errCode != 0)
            {
                return UpdateServerResult.Error_Packet;
            }

            return UpdateServerResult.OK;
        }

        /// <summary>
        /// Reports the update outcome between the current and new patch strings. A failed packet
        /// build gives Error_Process_Packet00, a send or receive timeout gives the matching error,
        /// and a nonzero echo gives Error_Packet.
        /// </summary>
        public static UpdateServerResult ReportUpdateStatus(string uniqueID, string curPatch, string newPatch, bool downStatus, int timeout)
        {
            Packet00 packet = new Packet00();
            UpdateServerResult retVal;
            int nTimeCount = 0;
            int offset = 0;
            int nRestLength = 0;
            int nOffset2 = 0;
            int nRestLength2 = 0;
            int nRecvStatus2 = 0;

            if (!packet.MakeDataReportUpdateStatus(uniqueID, curPatch, newPatch, downStatus))
            {
                return UpdateServerResult.Error_Process_Packet00;
            }

            nTimeCount = 0;
            retVal = SendPacket(ref packet, true, ref offset, ref nRestLength);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Send_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = SendPacket(ref packet, false, ref offset, ref nRestLength);
            }

            if (retVal == UpdateServerResult.Error_Send_Packet)
            {
                return UpdateServerResult.Error_Send_Packet;
            }

            nTimeCount = 0;

            retVal = ReceivePacket(ref packet, true, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            while (retVal == UpdateServerResult.NO)
            {
                nTimeCount++;
                if (nTimeCount == timeout * 10)
                {
                    retVal = UpdateServerResult.Error_Recevie_Packet;
                    break;
                }
                System.Threading.Thread.Sleep(100);
                retVal = ReceivePacket(ref packet, false, ref nOffset2, ref nRestLength2, ref nRecvStatus2);
            }
            if (retVal == UpdateServerResult.Error_Recevie_Packet)
            {
                return UpdateServerResult.Error_Recevie_Packet;
            }

            int errCode;
            if (!packet.GetDataEcho(out errCode))
            {
                return UpdateServerResult.Error_Packet;
            }
            if (errCode != 0)
            {
                return UpdateServerResult.Error_Packet;
            }

            return UpdateServerResult.OK;
        }
    }
}
