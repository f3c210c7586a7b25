/*
 * Stand-in for the Talretec.OAuth sign-in library (the storage services' browser sign-in is not rebuilt).
 * No window: RunAuthorization asks the storage stand-in (stubs/StorageServer) to issue a token,
 * POST {address}/oauth/token with "service" and "scope". The address is the string value named after
 * the service given to SetService plus "OAuthUrl" (YandexOAuthUrl, DropboxOAuthUrl, ...) under
 * HKCU Software\Talretec\CloudStorage, e.g. http://127.0.0.1:8765. Without that value, or when the
 * server cannot be reached, the sign-in fails. Abort cancels a sign-in that is running.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Microsoft.Win32;
using Newtonsoft.Json.Linq;

namespace Talretec.OAuth
{
    public enum MessageCode
    {
        None = 0,
        Abort = 100,
        Error_TimeOut = 301,
        Error_UnknownException = 999
    }

    public interface ITokenInfo
    {
        string AccessToken { get; }
        string RefreshToken { get; }
        string TokenType { get; }
        long ExpiresInSeconds { get; }
    }

    public interface ITalretecOAuthClient
    {
        string GetPrimary();
        string GetSecondary();
        string GetLow();
    }

    public interface ITalretecOAuth
    {
        void SetService(string service);
        void AddScopes(string scope);
        void SetClient(ITalretecOAuthClient client);
        bool RunAuthorization();
        ITokenInfo GetToken();
        MessageCode GetErrorCode();
        void Abort();
    }

    public class OAuthMain : ITalretecOAuth
    {
        public const string SettingsKey = @"Software\Talretec\CloudStorage";

        private string service;
        private readonly List<string> scopes = new List<string>();
        private ITalretecOAuthClient client;
        private TokenInfo token;
        private MessageCode errorCode;
        private volatile bool aborted;
        private HttpWebRequest request;

        public void SetService(string service)
        {
            this.service = service;
        }

        public void AddScopes(string scope)
        {
            scopes.Add(scope);
        }

        public void SetClient(ITalretecOAuthClient client)
        {
            this.client = client;
        }

        public bool RunAuthorization()
        {
            token = null;
            errorCode = MessageCode.None;
            aborted = false;

            string baseUrl;
            using (RegistryKey key = Registry.CurrentUser.OpenSubKey(SettingsKey))
            {
                baseUrl = key?.GetValue(service + "OAuthUrl") as string;
            }
            if (string.IsNullOrEmpty(baseUrl))
            {
                errorCode = MessageCode.Error_UnknownException;
                return false;
            }

            try
            {
                request = (HttpWebRequest)WebRequest.Create(baseUrl.TrimEnd('/') + "/oauth/token");
                request.Method = "POST";
                request.ContentType = "application/x-www-form-urlencoded";
                request.Timeout = 30000;
                byte[] body = Encoding.ASCII.GetBytes(string.Format("service={0}&scope={1}",
                    Uri.EscapeDataString(service ?? ""), Uri.EscapeDataString(string.Join(" ", scopes))));
                request.ContentLength = body.Length;
                using (Stream stream = request.GetRequestStream())
                {
                    stream.Write(body, 0, body.Length);
                }
                using (WebResponse response = request.GetResponse())
                using (StreamReader reader = new StreamReader(response.GetResponseStream()))
                {
                    JObject json = JObject.Parse(reader.ReadToEnd());
                    token = new TokenInfo
                    {
                        AccessToken = (string)json["access_token"],
                        RefreshToken = (string)json["refresh_token"],
                        TokenType = (string)json["token_type"],
                        ExpiresInSeconds = (long?)json["expires_in"] ?? 0
                    };
                }
            }
            catch (WebException e)
            {
                errorCode = aborted ? MessageCode.Abort
                    : e.Status == WebExceptionStatus.Timeout ? MessageCode.Error_TimeOut
                    : MessageCode.Error_UnknownException;
            }
            catch (Exception)
            {
                errorCode = aborted ? MessageCode.Abort : MessageCode.Error_UnknownException;
            }
            request = null;
            if (aborted)
            {
                token = null;
                errorCode = MessageCode.Abort;
            }
            return token != null && !string.IsNullOrEmpty(token.AccessToken);
        }

        public ITokenInfo GetToken()
        {
            return token;
        }

        public MessageCode GetErrorCode()
        {
            return errorCode;
        }

        public void Abort()
        {
            aborted = true;
            request?.Abort();
        }

        private class TokenInfo : ITokenInfo
        {
            public string AccessToken { get; set; }
            public string RefreshToken { get; set; }
            public string TokenType { get; set; }
            public long ExpiresInSeconds { get; set; }
        }
    }
}
