/*
 * Keeps an access token, refresh token, token type, expiry and account email in memory and
 * persists them under a per-user registry key. Save writes a fresh time stamp and uses that
 * stamp's decimal text as the password for encrypting the tokens and the account. It also stores
 * an MD5 hash of the encrypted access token, and Load accepts the stored values only when that
 * hash matches. UpdateToken compares the registry stamp with the one remembered in memory,
 * reloading when it differs and clearing everything when the key has been removed. Callers
 * construct the object, call Init to load, and call SetToken after filling the properties.
 */
using System;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Windows.Forms;
using Microsoft.Win32;

namespace Talretec.YandexDisk
{
    /// <summary>
    /// 토큰 관리 클래스는 토큰 처리에 대한 저장과 갱신 삭제의 기능 수행
    /// </summary>
    class Token
    {
        private const string RegistryPath_Storage = @"SOFTWARE\TALRETEC\Shared\Storage";
        /// <summary>
        /// Holds all the values below. It is the YandexDisk child of RegistryPath_Storage, which
        /// DeleteToken opens in order to remove it.
        /// </summary>
        private const string RegistryPath_YandexDisk = @"SOFTWARE\TALRETEC\Shared\Storage\YandexDisk";
        private const string RegistryName_YandexDisk = "YandexDisk";
        private const string RegistryName_Stamp = "Stamp";
        private const string RegistryName_Token = "Token";
        private const string RegistryName_Refresh = "Refresh";
        private const string RegistryName_Type = "Type";
        private const string RegistryName_Expire = "Expire";
        // 저장 무결성 체크용 키
        private const string RegistryName_Hash = "Hash";
        private const string RegistryName_Account = "Account";

        public string AccessToken { get; set; }
        public string RefreshToken { get; set; }
        public string TokenType { get; set; }
        /// <summary>
        /// Persisted as a decimal string; Save writes it even when it is zero.
        /// </summary>
        public long ExpiresInSeconds { get; set; }
        public string AccountEmail { get; set; }
        /// <summary>
        /// This class only ever sets it to false, here and in SetToken.
        /// </summary>
        public bool IsRevoke { get; set; }

        /// <summary>
        /// The FileTime stamp of the last Save or valid Load; 0 means no stored token is held.
        /// UpdateToken compares the registry stamp against it.
        /// </summary>
        long tokenStamp = 0;

        public Token()
        {
            IsRevoke = false;
        }

        /// <summary>
        /// Must be called after construction to pick up a saved token, because the constructor
        /// reads nothing from the registry.
        /// </summary>
        public void Init()
        {
            Load();
        }

        /// <summary>
        /// With an empty AccessToken nothing is saved and IsRevoke is left unchanged.
        /// </summary>
        public void SetToken()
        {
            if (string.IsNullOrEmpty(AccessToken))
                return;

            Save();

            IsRevoke = false;
        }

        /// <summary>
        /// Reads only the Stamp value, and runs the full Load only when that value is non-zero and
        /// differs from tokenStamp.
        /// </summary>
        public void UpdateToken()
        {
            // 토큰이 갱신 되었는지 검사하고 갱신 되었으면 다시 읽어 들여 갱신

            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryPath_YandexDisk, false);
            if (regKey == null)
            {
                // !!! 설정이 강제로 삭제 된 경우에는 현재 토큰도 무효화
                if (tokenStamp != 0 || !string.IsNullOrEmpty(AccessToken))
                    DeleteToken();

                return;
            }

            string tokenStampString;

            bool isChanged = false;
            long stamp = 0;
            tokenStampString = regKey.GetValue(RegistryName_Stamp) as string;
            if (!string.IsNullOrEmpty(tokenStampString))
            {
                // A Stamp value that is not a decimal integer makes long.Parse throw out of this
                // method.
                stamp = long.Parse(tokenStampString);
                // For example, with tokenStamp 100, a registry stamp of 250 triggers Load, while
                // 100 or 0 triggers nothing.
                if (stamp != 0 && stamp != tokenStamp)
                    isChanged = true;
            }

            regKey.Close();

            if (isChanged)
                Load();
        }

        /// <summary>
        /// Removes the YandexDisk subkey only if it exists, because DeleteSubKey throws for a
        /// missing key. It then clears the in-memory values, leaving IsRevoke as it is.
        /// </summary>
        public void DeleteToken()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryPath_Storage, true);
            if (regKey != null)
            {
                RegistryKey dirKey = regKey.OpenSubKey(RegistryName_YandexDisk);
                if (dirKey != null)
                {
                    dirKey.Close();
                    regKey.DeleteSubKey(RegistryName_YandexDisk);
                }

                regKey.Close();
            }

            tokenStamp = 0;
            AccessToken = null;
            RefreshToken = null;
            TokenType = null;
            ExpiresInSeconds = 0;
            AccountEmail = null;
        }

        /// <summary>
        /// Creates the key if needed and returns silently if it can't be created. The stamp is
        /// written first, and its decimal text is the encryption password for every value encrypted
        /// in this call.
        /// </summary>
        void Save()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryPath_YandexDisk, true);

            if (regKey == null)
                regKey = Registry.CurrentUser.CreateSubKey(RegistryPath_YandexDisk);

            if (regKey == null)
                return;

            // ToFileTime counts 100-nanosecond intervals since 1601, so successive saves normally
            // get different, increasing stamps.
            long stamp = DateTime.Now.ToFileTime();

            regKey.SetValue(RegistryName_Stamp, stamp.ToString(), RegistryValueKind.String);

            byte[] tokenData;

            string encryptedToken = Encrypt256(AccessToken, stamp.ToString());
            tokenData = Encoding.UTF8.GetBytes(encryptedToken);
            regKey.SetValue(RegistryName_Token, tokenData, RegistryValueKind.Binary);

            // The hash covers the UTF-8 bytes of the encrypted access token as stored, not the
            // plain token, and is written as uppercase hex. Load recomputes it over the same
            // bytes.
            string tokenHash = GetMD5Hash(tokenData);
            regKey.SetValue(RegistryName_Hash, tokenHash, RegistryValueKind.String);

            // Refresh and Type are written only when non-empty; otherwise any values from an
            // earlier save stay in place.
            if (!string.IsNullOrEmpty(RefreshToken))
            {
                encryptedToken = Encrypt256(RefreshToken, stamp.ToString());
                tokenData = Encoding.UTF8.GetBytes(encryptedToken);
                regKey.SetValue(RegistryName_Refresh, tokenData, RegistryValueKind.Binary);
            }

            if (!string.IsNullOrEmpty(TokenType))
            {
                regKey.SetValue(RegistryName_Type, TokenType, RegistryValueKind.String);
            }

            regKey.SetValue(RegistryName_Expire, ExpiresInSeconds.ToString(), RegistryValueKind.String);

            // A null email is turned into an empty string so it can be encrypted, and the property
            // keeps that empty value.
            if (AccountEmail == null)
                AccountEmail = "";
            encryptedToken = Encrypt256(AccountEmail, stamp.ToString());
            regKey.SetValue(RegistryName_Account, encryptedToken, RegistryValueKind.String);

            regKey.Close();
        }

        /// <summary>
        /// Leaves all properties untouched when the key is absent. The token values are read only
        /// if the stored Hash matches the stored Token bytes.
        /// </summary>
        void Load()
        {
            RegistryKey regKey = Registry.CurrentUser.OpenSubKey(RegistryPath_YandexDisk, false);
            if (regKey == null)
                return;

            string tokenStampString;

            long stamp = 0;
            tokenStampString = regKey.GetValue(RegistryName_Stamp) as string;
            if (!string.IsNullOrEmpty(tokenStampString))
            {
                stamp = long.Parse(tokenStampString);
            }

            byte[] tokenData;
            string encryptedToken;
            tokenData = regKey.GetValue(RegistryName_Token) as byte[];

            bool isValid = false;
            tokenStampString = regKey.GetValue(RegistryName_Hash) as string;
            // A missing Hash leaves isValid false, so nothing is loaded and tokenStamp keeps its
            // old value. The comparison ignores case.
            if (!string.IsNullOrEmpty(tokenStampString))
            {
                string tokenHash = GetMD5Hash(tokenData);
                if (tokenStampString.Equals(tokenHash, StringComparison.CurrentCultureIgnoreCase))
                    isValid = true;
            }

            if (isValid)
            {
                if (tokenData != null)
                {
                    encryptedToken = Encoding.UTF8.GetString(tokenData);
                    AccessToken = Decrypt256(encryptedToken, stamp.ToString());
                }

                tokenData = regKey.GetValue(RegistryName_Refresh) as byte[];
                if (tokenData != null)
                {
                    encryptedToken = Encoding.UTF8.GetString(tokenData);
                    RefreshToken = Decrypt256(encryptedToken, stamp.ToString());
                }

                TokenType = regKey.GetValue(RegistryName_Type) as string;

                tokenStampString = regKey.GetValue(RegistryName_Expire) as string;
                if (!string.IsNullOrEmpty(tokenStampString))
                {
                    ExpiresInSeconds = int.Parse(tokenStampString);
                }

                // Recorded only on a valid load, so while the hash mismatches, UpdateToken keeps
                // seeing a changed stamp and calls Load again.
                tokenStamp = stamp;

                tokenStampString = regKey.GetValue(RegistryName_Account) as string;
                if (!string.IsNullOrEmpty(tokenStampString))
                {
                    AccountEmail = Decrypt256(tokenStampString, stamp.ToString());
                }
                else
                    AccountEmail = "";
            }

            regKey.Close();
        }

        /// <summary>
        /// Encrypts UTF-16 text with Rijndael using a 32-byte key and a 16-byte IV, both derived by
        /// PasswordDeriveBytes from key. The salt is the ASCII text of key's length, so an 18-digit
        /// stamp gives the salt "18". The result is Base64 with trailing = characters removed.
        /// </summary>
        private string Encrypt256(string InputText, string key)
        {
            RijndaelManaged rijndael = new RijndaelManaged();

            byte[] plain = Encoding.Unicode.GetBytes(InputText);

            byte[] salt = Encoding.ASCII.GetBytes(key.Length.ToString());
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(key, salt);
            // The key is drawn before the IV, and Decrypt256 repeats the same order, since each
            // GetBytes call continues the derived byte stream.
            ICryptoTransform encryptor = rijndael.CreateEncryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));

            MemoryStream memoryStream = new MemoryStream();
            CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write);

            cryptoStream.Write(plain, 0, plain.Length);
            cryptoStream.FlushFinalBlock();

            byte[] encryptedPlain = memoryStream.ToArray();
            memoryStream.Close();
            cryptoStream.Close();

            // 저장시 = 제거
            string returnValue = Convert.ToBase64String(encryptedPlain).TrimEnd('=');

            return returnValue;
        }

        private string Decrypt256(string InputText, string key)
        {
            RijndaelManaged rijndael = new RijndaelManaged();

            // 저장시 = 제거했던 문자에 = 다시 추가
            if (InputText.Length % 4 != 0)
            {
                // Restores the padding that Encrypt256 stripped. For example, length 22 leaves
                // remainder 2, so two = characters are added to reach 24.
                int temp = 4 - (InputText.Length % 4);
                string tempString = "";
                for (int i = 0; i < temp; i++)
                {
                    tempString += "=";
                }
                InputText += tempString;
            }

            byte[] encrypted = Convert.FromBase64String(InputText);

            byte[] salt = Encoding.ASCII.GetBytes(key.Length.ToString());
            PasswordDeriveBytes secretKey = new PasswordDeriveBytes(key, salt);
            ICryptoTransform decryptor = rijndael.CreateDecryptor(secretKey.GetBytes(32), secretKey.GetBytes(16));

            MemoryStream memoryStream = new MemoryStream(encrypted);
            CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read);

            // The ciphertext length bounds the plaintext, since padding only adds bytes, and only
            // the decryptedCount bytes actually read are decoded.
            byte[] plain = new byte[encrypted.Length];

            int decryptedCount = cryptoStream.Read(plain, 0, plain.Length);
            memoryStream.Close();
            cryptoStream.Close();

            string returnValue = Encoding.Unicode.GetString(plain, 0, decryptedCount);

            return returnValue;
        }

        /// <summary>
        /// Returns the MD5 digest as hex, two uppercase digits per byte, 32 characters in all.
        /// </summary>
        private string GetMD5Hash(byte[] buffer)
        {
            byte[] hash = new System.Security.Cryptography.MD5CryptoServiceProvider().ComputeHash(buffer);
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            for (int i = 0; i < hash.Length; i++)
            {
                sb.Append(hash[i].ToString("X2"));
            }
            return sb.ToString();
        }
    }
}
