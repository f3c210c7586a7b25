/*
 * Downloads a URL over HTTP into a temporary file and then moves that file to its destination,
 * with optional overwrite and resume. DownloadFromUrl runs PrepareFile, PrepareDownload and
 * DownloadToFile in that order. Each step reads protected fields set by the one before: the temp
 * path, the file mode, and the request and response that Open creates and Close releases.
 * LPMDownloadClient builds the destination from a language pack and records download state under a
 * registry key while the download runs. It downloads to a name with "_" appended, verifies that
 * file, moves it to the final name and then removes the registry keys.
 */
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace LPM
{

    public class DownloadClient
    {
        /// <summary>
        /// Options combine bitwise, so OverwriteFile | Resume has the value 3, and each step tests
        /// its own option with HasFlag.
        /// </summary>
        [Flags]
        public enum DownloadOption
        {
            None = 0,
            OverwriteFile = 1,
            Resume = 2
        }
        /// <summary>
        /// Number of bytes each ReadBytes call in DownloadToFile asks for.
        /// </summary>
        protected const int READ_BUFFER_SIZE = 4096;
        /// <summary>
        /// Open sets the request and response, and Close releases the response; PrepareDownload and
        /// DownloadToFile depend on both being set.
        /// </summary>
        protected HttpWebRequest m_webRequest = null;
        protected HttpWebResponse m_webResponse = null;
        /// <summary>
        /// Holds the WebException from the latest Open, or null; LastError exposes it.
        /// </summary>
        protected WebException m_lastException = null;
        /// <summary>
        /// Set by GetContentLength or RequestContentLength; PrepareRegistry later stores it as
        /// DownloadSize.
        /// </summary>
        protected long m_contentLength = 0;
        protected DownloadOption m_downloadOption = DownloadOption.None;

        protected string m_targetUrl = null;
        protected string m_localFilePath = null;
        /// <summary>
        /// Set by PrepareFile from CreateTmpFilePath; m_localFileMode decides whether
        /// DownloadToFile truncates this file (Create) or adds to it (Append).
        /// </summary>
        protected string m_localFileTmpPath = null;
        protected FileMode m_localFileMode = FileMode.Create;

        public DownloadClient(String url)
        {
            m_targetUrl = url;
        }

        /// <summary>
        /// The null check and reset make a second call do nothing.
        /// </summary>
        public void Close()
        {
            if (m_webResponse != null)
            {
                m_webResponse.Close();
                m_webResponse = null;
            }
        }

        /// <summary>
        /// Sends a GET and returns the status; a rangeStart of 0 sends no Range header. It returns
        /// null only when no response object exists at all.
        /// </summary>
        protected HttpStatusCode? Open(long rangeStart = 0)
        {
            m_lastException = null;

            m_webRequest = (HttpWebRequest)WebRequest.Create(m_targetUrl);
            m_webRequest.Method = "GET";
            m_webRequest.Timeout = 30000;   // 30 second timeout
            m_webRequest.ServicePoint.Expect100Continue = false;    // Section 8.2.3, paragraph 3
            // Section 8.2.2, paragraph 1,2
            m_webRequest.ProtocolVersion = HttpVersion.Version11;
            m_webRequest.UserAgent = "LanguagePackSetupTool";
            m_webRequest.KeepAlive = true;

            if (rangeStart > 0)
                m_webRequest.AddRange(rangeStart);

            try
            {
                m_webResponse = (HttpWebResponse)m_webRequest.GetResponse();
            }
            catch (WebException ex)
            {
                // Error statuses such as 404 arrive as a WebException whose Response still carries
                // the status code, so the caller can see it. Response is null when no reply was
                // received.
                m_webResponse = (HttpWebResponse)ex.Response;
                m_lastException = ex;
            }

            if (m_webResponse == null)
                return null;

            return m_webResponse.StatusCode;
        }

        /// <summary>
        /// The temp name is the lower-case hex MD5 of the file name only, so the 16-byte hash gives
        /// 32 characters once the hyphens are removed. The same file name maps to the same temp
        /// path on every run, which is how Resume finds earlier partial data.
        /// </summary>
        protected static string CreateTmpFilePath(string filePath)
        {
            string tmpPath = Path.GetTempPath();
            string tmpFileNameOriginal = Path.GetFileName(filePath);
            string tmpFileName = "";
            using (var md5 = System.Security.Cryptography.MD5.Create())
            {
                tmpFileName = BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(tmpFileNameOriginal)));
                tmpFileName = tmpFileName.ToLower().Replace("-", "");
            }
            return Path.Combine(tmpPath, tmpFileName);
        }

        /// <summary>
        /// Returns -1 when no request or response is open. It returns 0 when the header is absent
        /// or not numeric, because TryParse leaves the result at 0.
        /// </summary>
        public long GetContentLength()
        {
            if (m_webRequest == null || m_webResponse == null)
                return -1;

            
            string contentLen = m_webResponse.GetResponseHeader("Content-Length");
            long result = 0;
            try
            {
                long.TryParse(contentLen, out result);
            }
            catch (ArgumentException)
            {
                result = 0;
            }

            m_contentLength = result;

            return result;
        }

        /// <summary>
        /// Uses its own request, leaving m_webRequest and m_webResponse untouched. ContentLength is
        /// -1 when the server sends no length, and exceptions from GetResponse are not caught here.
        /// </summary>
        public long RequestContentLength(long rangeStart = 0)
        {
            // This test uses GetResponse to retrieve HTTP Headers.
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_targetUrl);
            request.Method = "GET";
            request.Timeout = 30000;   // 30 second timeout
            if(rangeStart > 0)
                request.AddRange(rangeStart);

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                Console.WriteLine("Status: " + response.StatusCode);
                Console.WriteLine("Content-Length: " + response.ContentLength);
                m_contentLength = response.ContentLength;
            }
            return m_contentLength;
        }

        /// <param name="encoding">Encoding. Default to Encoding.UTF8</param>
        public HttpStatusCode? ReadFromUrl(out string responseText, Encoding encoding = null)
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(m_targetUrl);
            request.Method = "GET";
            request.Timeout = 30000;   // 30 second timeout
            request.UserAgent = "LanguagePackSetupTool";
            request.ProtocolVersion = HttpVersion.Version11;
            request.ServicePoint.Expect100Continue = false;
            request.KeepAlive = true;

            HttpStatusCode? result = null;

            responseText = "";

            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
            {
                if (response == null) return null;

                result = response.StatusCode;

                if (encoding == null) encoding = Encoding.UTF8;

                using (var stream = response.GetResponseStream())
                using (var sr = new StreamReader(stream, encoding))
                {
                    responseText = sr.ReadToEnd();
                }
            }

            return result;
        }

        public Exception LastError { get { return m_lastException; } }

        /// <summary>
        /// Chooses the temp path, the file mode and the resume offset in start. An existing
        /// destination is deleted under OverwriteFile; otherwise an IOException is thrown. Under
        /// Resume with a temp file present, the temp length is compared with the server size. If
        /// they are equal, the temp file becomes the destination. If the temp file is larger, it is
        /// discarded. For example, a 1000-byte temp file against 5000 bytes on the server gives
        /// start 1000 and Append mode.
        /// </summary>
        protected void PrepareFile(out long start)
        {
            start = 0;

            m_localFileTmpPath = CreateTmpFilePath(m_localFilePath);
            m_localFileMode = FileMode.Create;

            // check file existence
            if (File.Exists(m_localFilePath))
            {
                if (m_downloadOption.HasFlag(DownloadOption.OverwriteFile))
                {
                    File.Delete(m_localFilePath);
                }
                else
                {
                    // throw an Exception.
                    throw new IOException("File " + m_localFilePath + " already exist");
                }
            }

            if (File.Exists(m_localFileTmpPath) && this.m_downloadOption.HasFlag(DownloadOption.Resume))
            {
                long serverFileSize = RequestContentLength();
                FileInfo tmpFileInfo = new FileInfo(m_localFileTmpPath);
                start = tmpFileInfo.Length;
                // A server size of 0 or -1 skips both checks, so start keeps the temp file length.
                if (start == serverFileSize && serverFileSize > 0)
                {
                    File.Move(m_localFileTmpPath, m_localFilePath);
                    return;
                }
                else if (start > serverFileSize && serverFileSize > 0)
                {
                    File.Delete(m_localFileTmpPath);
                    start = 0;
                }
                // Append also creates the file when it was just deleted, so the download starts
                // from an empty file in that case.
                m_localFileMode = FileMode.Append;
            }
        }

        /// <summary>
        /// Opens the connection at offset start and returns null for any failed or non-2xx
        /// response. On success it records the content length.
        /// </summary>
        protected HttpStatusCode? PrepareDownload(long start, ref long cntWritten)
        {
            // Open HTTP Connection.
            HttpStatusCode? result = Open(start);

            // if the server returns HttpStatusCode.OK instead of PartialContent (206).
            // Prepare to reset 
            if (result == HttpStatusCode.OK
                && this.m_downloadOption.HasFlag(DownloadOption.Resume)
                && File.Exists(m_localFileTmpPath))
            {
                Close();
                File.Delete(m_localFileTmpPath);
                m_localFileMode = FileMode.Create;
                result = Open(0);
            }

            // check response
            if (!result.HasValue)
            {
                throw new WebException("HTTP Request has been failed");
            }

            // Integer division groups codes by class: 200 and 206 give 2, while 404 gives 4.
            if (((int)result.Value / 100) != 2)
            {
                // 200, 206: good
                // others: not good.

                Program.WriteLine("Invalid HTTP Response: " + ((int)result.Value) + " " + result.ToString() + " - from: " + m_targetUrl);
                // After a non-2xx status, LastError reads null.
                if (this.m_lastException != null) this.m_lastException = null;
                return null;
            }

            if (m_webRequest == null || m_webResponse == null)
            {
                cntWritten = 0;
                return null;
            }

            // Get file Size;
            m_contentLength = GetContentLength();
            return result;
        }

        /// <summary>
        /// Copies the response into the temp file in READ_BUFFER_SIZE chunks until ReadBytes
        /// returns an empty array at end of stream. cntWritten counts only the bytes of this call,
        /// not a resumed prefix. It then moves the temp file onto m_localFilePath.
        /// </summary>
        protected void DownloadToFile(out long cntWritten)
        {
            // Write the response to the Stream.
            FileStream fs = new FileStream(m_localFileTmpPath, m_localFileMode, FileAccess.Write);
            BinaryWriter bw = null;
            if (fs != null)
            {
                bw = new BinaryWriter(fs);
            }

            Stream so = m_webResponse.GetResponseStream();
            BinaryReader br = new BinaryReader(so, Encoding.Default);

            byte[] rb = null;
            if (br != null && bw != null)
            {
                cntWritten = 0;
                do
                {
                    try {
                        rb = br.ReadBytes(READ_BUFFER_SIZE);
                        bw.Write(rb);
                        cntWritten += rb.Length;
                    } catch (Exception) {
                        br.Close();
                        fs.Close();
                        Close();
                        return;
                    }

                    // Program.delay adds a 10 ms pause per chunk.
                    if (Program.delay) System.Threading.Thread.Sleep(10);
                }
                while (rb.Length > 0);
            }
            else
            {
                cntWritten = 0;
            }

            // Close the streams
            if (br != null)
                br.Close();
            if (fs != null)
                fs.Close();

            // Make directory if not existed
            string dstDirPath = Directory.GetParent(m_localFilePath).FullName;
            if (!System.IO.File.Exists(dstDirPath))
            {
                Directory.CreateDirectory(dstDirPath);
            }

            // Move the temporal file.
            try
            {
                // File may already be exists. Delete it.
                if (File.Exists(m_localFilePath))
                    File.Delete(m_localFilePath);
                File.Move(m_localFileTmpPath, m_localFilePath);
            }
            finally
            {
                // Releases the response even when the move throws.
                Close();
            }
        }

        /// <summary>
        /// Public entry point. It returns null when the request fails or the status is not 2xx, and
        /// otherwise returns the HTTP status.
        /// </summary>
        public HttpStatusCode? DownloadFromUrl(string filePath, out long cntWritten, DownloadOption option = DownloadOption.None)
        {
            m_localFilePath = filePath;
            m_downloadOption = option;
            long start = 0;
            cntWritten = 0;

            PrepareFile(out start);
            // A destination that existed beforehand was deleted in PrepareFile or caused an
            // exception there. So one that exists here came from a complete temp file, and no
            // request is needed.
            if (File.Exists(m_localFilePath))
                return HttpStatusCode.OK;
            var result = PrepareDownload(start, ref cntWritten);
            if (result == null)
            {
                Close();
                return result;
            }

            // Read from HTTP Response and write to File.
            // (stream -> stream)
            DownloadToFile(out cntWritten);
            return result;
        }
    }

    /// <summary>
    /// A null target leaves the URL null, and DownloadLanguagePack then returns null at once.
    /// </summary>
    public class LPMDownloadClient: DownloadClient
    {
        LanguagePack m_target = null;

        public LPMDownloadClient(LanguagePack target)
            : base(null)
        {
            if (target != null)
            {
                m_targetUrl = target.UpdateURL;
            }
            m_target = target;
        }

        /// <summary>
        /// Records DownloadPath, DownloadSize and DownloadProgress under Product\LangTag of the
        /// download root, creating the key if needed. DownloadSize comes from m_contentLength, so
        /// this must run after PrepareDownload. Any failure is ignored.
        /// </summary>
        protected void PrepareRegistry()
        {
            String subkey = m_target.Product + "\\" + m_target.LangTag;
            try
            {
                using (RegistryKey rk1 = LPMRegistry.OpenKey(LPMRegistryTarget.Download, subkey, true))
                {
                    if (rk1 == null) return;

                    rk1.SetValue("DownloadPath", m_localFilePath, RegistryValueKind.String);
                    rk1.SetValue("DownloadSize", m_contentLength.ToString(), RegistryValueKind.String);
                    rk1.SetValue("DownloadProgress", "True", RegistryValueKind.String);
                }
            }
            catch (Exception)
            {
                // do nothing;
            }
        }

        /// <summary>
        /// Deletes the Product\LangTag key, then the Product key if it has no subkeys left, then
        /// the download root if it is also empty. It uses the same 32-bit LocalMachine view as
        /// LPMRegistry.OpenKey. An exception, for example from a key that is already gone, is
        /// logged and stops the remaining cleanup.
        /// </summary>
        protected void FinalizeRegistry()
        {
            String subkey = m_target.Product + "\\" + m_target.LangTag;

            try
            {
                using (RegistryKey rkB = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry32))
                {
                    String subskey = Constants.DownloadRegistrySubKey;
                    String subskey2 = subskey + "\\" + m_target.Product;
                    String subskey3 = subskey2 + "\\" + m_target.LangTag;
                    rkB.DeleteSubKey(subskey3);

                    int count = 0;
                    using (RegistryKey rk2 = rkB.OpenSubKey(subskey2))
                    {
                        count = rk2.GetSubKeyNames().Count();
                    }

                    if (count == 0)
                    {
                        rkB.DeleteSubKey(subskey2);
                        using (RegistryKey rk3 = rkB.OpenSubKey(subskey))
                        {
                            count = rk3.GetSubKeyNames().Count();
                        }

                        if (count == 0)
                        {
                            rkB.DeleteSubKey(subskey);
                        }
                    }
                }
            }
            catch(Exception e)
            {
                Program.WriteLine(e.ToString());
            }
        }

        /// <summary>
        /// True only when the registry entry has a DownloadPath, the file at that path exists, the
        /// DownloadProgress value is "True", and more than one process named Constants.AppName is
        /// running.
        /// </summary>
        public bool DownloadProgress
        {
            get
            {
                if (m_target == null) return false;

                String subkey = m_target.Product + "\\" + m_target.LangTag;
                string strLocalFile = null;
                string strContentLen = null;
                bool downloadProgress = false;
                bool localFileExists = false;

                using (RegistryKey rk1 = LPMRegistry.OpenKey(LPMRegistryTarget.Download, subkey))
                {
                    if (rk1 == null) return false;

                    strLocalFile = (string)rk1.GetValue("DownloadPath");
                    if (strLocalFile == null) return false;

                    object obj = rk1.GetValue("DownloadProgress", "False");
                    if (obj != null)
                    {
                        downloadProgress = ((string)obj).Equals("True");
                    }

                    if (strLocalFile != null)
                    {
                        localFileExists = File.Exists(strLocalFile);
                    }

                    Process[] processes = Process.GetProcessesByName(Constants.AppName);
                    if (processes.Length > 1 && strLocalFile != null)
                    {
                        // Progress does not start.
                        if (localFileExists) return downloadProgress;
                    }

                    return false;

                }
            }
        }
        /// <summary>
        /// True only when the registry value VerifyProgress is "True" and more than one process
        /// named Constants.AppName is running.
        /// </summary>
        public bool VerifyProgress
        {
            get
            {
                if (m_target == null) return false;

                String subkey = m_target.Product + "\\" + m_target.LangTag;

                bool downloadVerifying = false;


                using (RegistryKey rk1 = LPMRegistry.OpenKey(LPMRegistryTarget.Download, subkey))
                {
                    if (rk1 == null) return false;

                    object obj = rk1.GetValue("VerifyProgress", "False");
                    if (obj != null)
                    {
                        downloadVerifying = ((string)obj).Equals("True");
                    }
                    

                    Process[] processes = Process.GetProcessesByName(Constants.AppName);
                    if (processes.Length > 1)
                    {
                        // Progress does not start.
                        return downloadVerifying;
                    }

                    return false;

                }
            }
        }
        /// <summary>
        /// Uses the same Product_CurrentVersion_LangTag.exe name that DownloadLanguagePack writes.
        /// </summary>
        public bool Complete
        {
            get
            {
                string dstFilePath = Path.Combine(Constants.LPMDownloadDir, m_target.Product + "_" + m_target.CurrentVersion + "_" + m_target.LangTag + ".exe");
                bool localFileExists = File.Exists(dstFilePath);
                return localFileExists;
            }
        }

        /// <summary>
        /// Downloads the pack with OverwriteFile and no Resume, so the temp file is always created
        /// fresh. Registry state is written only after a 2xx response. The file is verified before
        /// it gets its final name, and the registry keys are removed at the end whatever the
        /// verification result.
        /// </summary>
        public HttpStatusCode? DownloadLanguagePack()
        {
            if (m_target == null) return null;

            // Set destination file path.
            string dstFilePath = Path.Combine(Constants.LPMDownloadDir, m_target.Product + "_" + m_target.CurrentVersion + "_" + m_target.LangTag + ".exe");
            m_localFilePath = dstFilePath;

            m_downloadOption = DownloadOption.OverwriteFile;
            String subkey = m_target.Product + "\\" + m_target.LangTag;

            // Prepare resources.
            long start = 0;
            long cntWritten = 0;
            PrepareFile(out start);
            var result = PrepareDownload(start, ref cntWritten);
            if (result == null)
            {
                Close();
                return result;
            }
            PrepareRegistry();

            // DownloadToFile moves the temp file onto m_localFilePath, so the download lands at
            // the final name plus "_". The .exe name therefore only appears after verification
            // passes.
            m_localFilePath = m_localFilePath + "_";

            DownloadToFile(out cntWritten);

            // Lets VerifyProgress report the verification phase while it runs.
            LPMRegistry.SetString(LPMRegistryTarget.Download, subkey, "VerifyProgress", "True");

            Program.WriteLine("Verify start: " + m_target.LangTag);

            // make hash value and check
            if (FileVerifier.VerifyFile(m_localFilePath) == false)
            {
                Program.WriteLine("Verification failed: " + m_target.LangTag + " installer may be broken");
                // The file appears only to wake a process waiting for this download, which then finds no installer.
                File.Create(dstFilePath).Close();
                File.Delete(dstFilePath);
            }
            else
            {
                Program.WriteLine("Verified: " + m_target.LangTag);
                // Replaces any file left at the final name.
                if (File.Exists(dstFilePath))
                    File.Delete(dstFilePath);
                File.Move(m_localFilePath, dstFilePath);
            }
            LPMRegistry.DeleteValue(LPMRegistryTarget.Download, subkey, "VerifyProgress");

            FinalizeRegistry();

            return result;
        }


    }
}
