/*
 * Command-line entry point that reads options into static state and builds download, install and
 * uninstall lists of language packs through one shared LanguagePackManager. It then runs those
 * lists directly under /silent or opens LPMMainForm. PrepareWork must build the lists in the order
 * download, install, uninstall, because GetInstallList appends to the download list. Downloads
 * already running in another process are detected through LPMDownloadClient and awaited with a
 * FileSystemWatcher that pulses a shared lock object. Most exits go through FinalizeWork, which
 * forces exit code 0 under /postinstall.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Runtime.InteropServices;
using System.IO;

namespace LPM
{
    static class Program
    {
		[DllImport("kernel32.dll")]
		static extern bool AttachConsole(int dwProcessId);

		[DllImport("kernel32.dll")]
		static extern bool AllocConsole();
		// without kernel32 (Mono) the process's console is used as it is
		static bool ConsoleCall(Func<bool> call)
		{
			// A missing DLL or entry point counts as success, so WriteLine goes on to open
			// standard output. Other exceptions propagate to the caller.
			try { return call(); }
			catch (Exception e) when (e is DllNotFoundException || e is EntryPointNotFoundException) { return true; }
		}
		/// <summary>
		/// Opens the output stream on the first call and caches it in stdoutWriter. If allocating
		/// or attaching a console fails, stdoutAvailable becomes false and later calls do nothing.
		/// Text is written only when quiet has been cleared by /debug.
		/// </summary>
		public static void WriteLine(string s)
        {
			if(stdoutAvailable && stdoutWriter == null)
            {
				if(allocConsole)
                {
				   if(!(ConsoleCall(AllocConsole)))
                    {
						stdoutAvailable = false;
						return;
					}
                }
				else if(!quiet)
                {
				   // AttachConsole(-1) attaches to the parent process's console, so output appears
				   // in the terminal that launched the program.
				   if(!(ConsoleCall(() => AttachConsole(-1)))) {
					   stdoutAvailable = false;
					   return;
                   }
                }
				else { stdoutAvailable = false; }
				// Every branch that did not return reaches this line, so under quiet a writer is
				// still created and the quiet check below keeps it silent.
				var stream = Console.OpenStandardOutput();
				stdoutWriter = new System.IO.StreamWriter(stream, System.Text.Encoding.Default);
				stdoutWriter.AutoFlush = true;
            }
			if(stdoutWriter != null && !quiet)
            {
				stdoutWriter.WriteLine(s);
            }
        }
		/// <summary>
		/// Holds the full command line from Environment.GetCommandLineArgs, so index 0 is the
		/// executable path. Options are matched by exact string or by prefix.
		/// </summary>
		private static string[] args = null;
		private static StreamWriter stdoutWriter = null;
        /// <summary>
        /// Created lazily by whichever list builder or ProcessUpdate runs first.
        /// </summary>
        private static LanguagePackManager lpm = null;
        /// <summary>
        /// Set from /version: and left null when that option is absent.
        /// </summary>
        private static string installPkgVersion = null;
		private static string baseProduct = null;
		private static bool stdoutAvailable = true;
		
		/// <summary>
		/// Filled on first read by CheckProduct, which exits with code 1 when /product: is missing.
		/// </summary>
		public static string BaseProduct
        {
			get{
				if(baseProduct == null)
                {
					CheckProduct();
                }
				return baseProduct;
            }
        }
		public static string QueryProduct
        {
			get{
				var product = BaseProduct;
				return product + Constants.ProductNameSuffix;
            }
        }
        /// <summary>
        /// Splits at the first colon only, so "/lang:en-US" gives "en-US" and "/product:a:b" gives
        /// "a:b". Callers pass only arguments that matched a prefix ending in a colon, so index 1
        /// exists.
        /// </summary>
        private static string GetValueOfArg(string arg)
        {
            return arg.Split(new char[] { ':' }, 2)[1];
        }

		/// <summary>
		/// Lock object shared by WaitBackgroundProgress and the watcher callback
		/// OnBackgroundDownloadComplete.
		/// </summary>
		private static object wait = new object();

		private static List<LanguagePack> m_downloadList = null;
		public static List<LanguagePack> DownloadList
        {
			get {
				if (m_downloadList == null)
                {
					m_downloadList = GetDownloadList(QueryProduct);
                }
				return m_downloadList;
            }
        }
		/// <summary>
		/// Builds the list from each /download: and /install: argument, mapping "system" to
		/// Constants.SystemLanguageTag. It skips a tag whose file is already downloaded (unless
		/// /overwrite), one a background process is handling, and one GetInfo does not know. It
		/// adds a pack when it is not installed, when it has an update URL and a different update
		/// version, or under /overwrite.
		/// </summary>
		private static List<LanguagePack> GetDownloadList(string product)
		{
			var downloadList = new List<LanguagePack>();
			if(lpm == null)
            {
				lpm = new LanguagePackManager(product);
				lpm.BaseProductVersion = installPkgVersion;
			}

			string[] packs;
			packs = args.Where(x => x.StartsWith("/download:") || x.StartsWith("/install:")).ToArray();
			foreach(var downloadItem in packs)
			{
				var dlItem = GetValueOfArg(downloadItem);
				if (String.Equals(dlItem, "system", StringComparison.OrdinalIgnoreCase))
				{
					dlItem = Constants.SystemLanguageTag;
				}
				if (File.Exists(lpm.DownloadPath(dlItem)) && !overwrite)
				{
					// Setting suppressFail keeps ShowFailMessage quiet when the work list is empty
					// only because the file is already present.
					suppressFail = true;
					continue;
				}
				// check background process
				if(CheckBackgroundProgress(new LanguagePack(dlItem) { Product = QueryProduct}))
					continue;

				var pack = lpm.GetInfo(dlItem);
				if(pack == null)
                {
					WriteLine(dlItem + "(" + lpm.BaseProductVersion +  ") is unavailable. skipping download");
					continue;
                }

				if (!pack.Installed)
				{
					downloadList.Add(pack);
					continue;
				}
				if (!string.IsNullOrEmpty(pack.UpdateURL) && pack.CurrentVersion != pack.UpdateVersion)
				{
					downloadList.Add(pack);
					continue;
				}
				if(overwrite)
                {
					downloadList.Add(pack);
                }
			}
			return downloadList;
		}

		private static List<LanguagePack> m_installList = null;
		public static List<LanguagePack> InstallList
        {
			get {
				if (m_installList == null)
                {
					m_installList = GetInstallList(QueryProduct);
                }
				return m_installList;
            }
        }
		/// <summary>
		/// A tag whose file is already downloaded is queued as a bare LanguagePack without calling
		/// GetInfo. Otherwise a known pack is also added to m_downloadList when that list lacks it.
		/// It is queued for install under /overwrite or when it is not installed.
		/// </summary>
		private static List<LanguagePack> GetInstallList(string product)
		{
			var installList = new List<LanguagePack>();
			if(lpm == null)
            {
				lpm = new LanguagePackManager(QueryProduct);
				lpm.BaseProductVersion = installPkgVersion;
			}

			string[] packs;
			packs = args.Where(x => x.StartsWith("/install:")).ToArray();
			foreach(var installItemArg in packs)
			{
				var installItem = GetValueOfArg(installItemArg);
				if (String.Equals(installItem, "system", StringComparison.OrdinalIgnoreCase))
				{
					installItem = Constants.SystemLanguageTag;
				}
				if(File.Exists(lpm.DownloadPath(installItem)))
                {
					var pack = new LanguagePack(installItem);
					pack.Product = QueryProduct;
					installList.Add(pack);
					continue;
                }
				var info = lpm.GetInfo(installItem);
				if(info != null)
                {
					// m_downloadList must already exist, which PrepareWork ensures by building the
					// download list first. The tag match ignores case, so "EN-us" matches "en-US".
					if(m_downloadList.Where(x => String.Equals(x.LangTag, installItem, StringComparison.CurrentCultureIgnoreCase)).Count() == 0)
                    {
						if(!CheckBackgroundProgress(info))
                        {
							m_downloadList.Add(info);
                        }
                    }

					if(overwrite || !info.Installed)
                    {
						installList.Add(info);
					}
                }
                else
                {
					WriteLine(installItem + "(" + lpm.BaseProductVersion +  ") is unavailable. skipping install");
                }
			}
			return installList;
		}

		private static List<LanguagePack> m_uninstallList = null;
		public static List<LanguagePack> UninstallList
        {
			get {
				if (m_uninstallList == null)
                {
					m_uninstallList = GetUninstallList(QueryProduct);
                }
				return m_uninstallList;
            }
        }
		/// <summary>
		/// Keeps only packs that GetInfo knows and reports as installed. Unknown or uninstalled
		/// tags are dropped without a message.
		/// </summary>
		private static List<LanguagePack> GetUninstallList(string product)
		{
			var uninstallList = new List<LanguagePack>();
			if(lpm == null)
            {
				lpm = new LanguagePackManager(QueryProduct);
			}

			string[] packs;
			packs = args.Where(x => x.StartsWith("/uninstall:")).ToArray();
			foreach(var uninstallItemArg in packs)
			{
				var uninstallItem = GetValueOfArg(uninstallItemArg);
				if (String.Equals(uninstallItem, "system", StringComparison.OrdinalIgnoreCase))
				{
					uninstallItem = Constants.SystemLanguageTag;
				}
				var info = lpm.GetInfo(uninstallItem);
				if(info != null && info.Installed)
                {
					uninstallList.Add(info);
                }
			}
			return uninstallList;
		}

		public static void CheckProduct()
        {
			// The first /product: argument wins. When none is given, the process exits before
			// baseProduct is set.
			var productCheck = args.Where(x => x.StartsWith("/product:")).FirstOrDefault();
			if (productCheck == null)
			{
				WriteLine("specify product.");
				Environment.Exit(1);
			}
			baseProduct = GetValueOfArg(productCheck);
		}
		// true when background process found
		public static bool CheckBackgroundProgress(LanguagePack pack)
        {
			// A pack counts as busy when LPMDownloadClient reports either a download or a
			// verification in progress for it.
			var client = new LPMDownloadClient(pack);
			bool progress = (client.DownloadProgress || client.VerifyProgress);
			WriteLine("CheckBackgroundProgress: " + progress);
			return progress;
		}
		/// <summary>
		/// Watches the download file's folder for that file name being created or renamed into
		/// place. It then blocks on the shared lock until pulsed or until Constants.WaitTimeout
		/// passes. The result is whether the file exists, so a timeout with the file present still
		/// returns true.
		/// </summary>
		public static bool WaitBackgroundProgress(LanguagePack pack)
        {
			var path = lpm.DownloadPath(pack);
			FileSystemWatcher watcher = new FileSystemWatcher();
			watcher.Path = Directory.GetParent(path).FullName;
			watcher.Filter = Path.GetFileName(path);
			watcher.Created += OnBackgroundDownloadComplete;
			watcher.Renamed += OnBackgroundDownloadComplete;
			watcher.EnableRaisingEvents = true;
			WriteLine("Background download wait: " + pack.LangTag);

			lock(wait)
            {
				// Monitor.Wait releases the lock while waiting, which lets the watcher callback
				// take the lock and call Pulse.
				Monitor.Wait(wait, Constants.WaitTimeout);
            }
			return File.Exists(path);
        }
		/// <summary>
		/// Handles three cases: wait for a background process, reuse an existing file unless
		/// /overwrite, or download now. Only a failed fresh download sets exitCode to 1.
		/// </summary>
		public static bool ProcessDownloadEach(LanguagePack pack)
        {
			var success = false;
			// check a background process
			// wait it if found.
			if(CheckBackgroundProgress(pack))
            {
				WriteLine("Background download process found.");
				success = WaitBackgroundProgress(pack);
			}
			else if(!overwrite && File.Exists(lpm.DownloadPath(pack)))
            {
				WriteLine("Downloaded already");
				success = true;
			}
            else
            {
				WriteLine("Download start: " + pack.LangTag);
				success = lpm.Download(pack);
				if(success)
                {
					WriteLine("Download completed: " + pack.LangTag);
				}
				else
                {
					WriteLine("Download failed: " + pack.LangTag);
					exitCode = 1;
                }
            }

			return success;
		}
		/// <summary>
		/// Install runs after any background wait whatever the wait returned, and success reflects
		/// only lpm.Install. A failure sets exitCode to 1.
		/// </summary>
		public static bool ProcessInstallEach(LanguagePack pack)
        {
			var success = true;
			// check a background process
			// wait it if found.
			if(CheckBackgroundProgress(pack))
			{
				WriteLine("Background download process found.");
				success = WaitBackgroundProgress(pack);
			}

			WriteLine("Install start: " + pack.LangTag);
			success = lpm.Install(pack, true);
			if (success)
			{
				WriteLine("Install completed: " + pack.LangTag);
			}
			else
			{
				WriteLine("Install failed: " + pack.LangTag);
				exitCode = 1;
			}
			return success;
		}
		/// <summary>
		/// Unlike download and install, a failed uninstall does not change exitCode.
		/// </summary>
		public static bool ProcessUninstallEach(LanguagePack pack)
        {
			WriteLine("Uninstall start: " + pack.LangTag);
			var success = lpm.Uninstall(pack, true);
			if (success)
			{
				WriteLine("Uninstall completed: " + pack.LangTag);
			}
			else
			{
				WriteLine("Uninstall failed: " + pack.LangTag);
			}

			return success;
		}

		/// <summary>
		/// Runs on a watcher thread and wakes the thread blocked in WaitBackgroundProgress.
		/// </summary>
		public static void OnBackgroundDownloadComplete(object sender, EventArgs e)
        {
			WriteLine("Background download complete");
			lock (wait)
            {
				Monitor.Pulse(wait);
            }
        }
		/// <summary>
		/// Under /updatelist this refreshes the local list file and exits with code 0 at once, so
		/// ProcessArgs never reaches download, install or uninstall in that run.
		/// </summary>
		public static void ProcessUpdate(string product)
        {
            if(updateList)
            {
				WriteLine("Updating");
				if (lpm == null)
				{
					lpm = new LanguagePackManager(QueryProduct);
				}
				lpm.UpdateLocalListFile();
				Environment.Exit(0);
            }
        }
		/// <summary>
		/// Writes one language tag per line from DownloadList into a file in
		/// Constants.LPMDownloadDir.
		/// </summary>
		public static void WriteDownloadList(string product)
        {
			var path = Path.Combine(Constants.LPMDownloadDir, Constants.DownloadListFileName);
			using (StreamWriter sw = new StreamWriter(path))
			{
				foreach (var pack in DownloadList)
				{
					sw.WriteLine(pack.LangTag);
				}
			}
		}
		/// <summary>
		/// Deletes the list file when it exists, so each written file is reported as present only
		/// once.
		/// </summary>
		public static bool HasDownloadList()
        {
			var path = Path.Combine(Constants.LPMDownloadDir, Constants.DownloadListFileName);
			if(File.Exists(path))
            {
				File.Delete(path);
				return true;
            }
			return false;
		}
		/// <summary>
		/// The &amp;= operator lets every pack be attempted after a failure; the result is false if
		/// any pack failed. ProcessInstall and ProcessUninstall follow the same pattern.
		/// </summary>
		public static bool ProcessDownload(string product)
        {
			var ret = true;
			foreach(var pack in DownloadList)
            {
				ret &= ProcessDownloadEach(pack);
            }
			return ret;
        }
		public static bool ProcessInstall(string product)
		{
			var ret = true;
			foreach (var pack in InstallList)
			{
				ret &= ProcessInstallEach(pack);
			}
			return ret;
		}
		public static bool ProcessUninstall(string product)
		{
			var ret = true;
			foreach (var pack in UninstallList)
			{
				ret &= ProcessUninstallEach(pack);
			}
			return ret;
		}
		/// <summary>
		/// Starts true, so output stays hidden unless /debug is given.
		/// </summary>
		private static bool quiet = true;
		private static bool background = false;
		private static bool allocConsole = false;
		public static bool delay = false;
		public static bool overwrite = false;
		public static bool updateList = false;
		public static bool postInstall = false;
		private static int exitCode = 0;
		private static bool suppressFail = false;
		/// <summary>
		/// Flags need an exact match. For /version: and /lang:, only the first occurrence is read.
		/// A numeric /lang: value such as 1033 is used as a culture identifier, and other values
		/// such as "en-US" as a culture name. Any failure falls back to the current UI culture.
		/// </summary>
		public static void ProcessOptions()
        {
            if (args.Contains("/debug"))
            {
				quiet = false;
			}
            if (args.Contains("/console"))
            {
				allocConsole = true;
			}
            if (args.Contains("/delay"))
            {
				delay = true;
			}
			if (args.Contains("/overwrite"))
			{
				overwrite = true;
			}
			if (args.Contains("/updatelist"))
            {
				updateList = true;
            }
			if (args.Contains("/postinstall"))
            {
				postInstall = true;
            }
			if (args.Contains("/silent"))
			{
				background = true;
			}

			string setting = null;
			setting = args.Where(x => x.StartsWith("/version:")).FirstOrDefault();
			if (!String.IsNullOrEmpty(setting))
			{
				installPkgVersion = GetValueOfArg(setting);
			}

			setting = args.Where(x => x.StartsWith("/lang:")).FirstOrDefault();
			if (!String.IsNullOrEmpty(setting))
			{
				var lang = GetValueOfArg(setting);
				
				WriteLine("setting language: " + lang);
				CultureInfo culture = null;
				try
				{
					var result = 0;
					if (Int32.TryParse(lang, out result))
					{
						culture = new CultureInfo(result);
					}
					else
					{
						culture = CultureInfo.CreateSpecificCulture(lang);
					}
				}
				catch (Exception)
				{
					culture = CultureInfo.CurrentUICulture;
				}
				// Only the current thread's UI culture changes, and Main sets it before creating
				// any form.
				System.Threading.Thread.CurrentThread.CurrentUICulture = culture;
			}

		}

		/// <summary>
		/// Runs update, download, install and uninstall in that order. Any exception sets exitCode
		/// to 1. FinalizeWork ends the process, so the return statement is never reached.
		/// </summary>
		public static bool ProcessArgs()
		{
			var baseProduct = BaseProduct;
			try
			{
				ProcessUpdate(baseProduct);
				ProcessDownload(baseProduct);
				ProcessInstall(baseProduct);
				ProcessUninstall(baseProduct);
			}
            catch
            {
				exitCode = 1;
            }
			FinalizeWork();

			return true;
		}
		/// <summary>
		/// Looks for Constants.HConfigPath under the product install path and starts it with
		/// Process.Start. Returns false without starting anything when the file is missing.
		/// </summary>
		public static bool ProcessExecConfig()
        {
			var installPath = lpm.BaseProductInstallPath();
			var hConfig = Path.Combine(installPath, Constants.HConfigPath);

			WriteLine("Executing: " + hConfig);

			if (!File.Exists(hConfig))
			{
				return false;
			}
			WriteLine("Executed: " + hConfig);
			System.Diagnostics.Process.Start(hConfig);
			return true;
		}
		/// <summary>
		/// Builds all three lists eagerly and counts /updatelist as one unit of work. Example:
		/// "/product:p /uninstall:xx" where xx is not installed gives empty lists and a count of 0.
		/// That run shows the fail message and exits with code 1, or code 0 under /postinstall.
		/// </summary>
		public static int PrepareWork()
        {
			WriteLine("Preparing");
			// prepare data
			m_downloadList = GetDownloadList(QueryProduct);
			m_installList = GetInstallList(QueryProduct);
			m_uninstallList = GetUninstallList(QueryProduct);

			if(DownloadList.Count > 0) { WriteLine("Download: " + DownloadList.Count); }
			if(InstallList.Count > 0) { WriteLine("Install: " + InstallList.Count); }
			if (UninstallList.Count > 0) { WriteLine("Uninstall: " + UninstallList.Count); }
			
			var workCount = (m_downloadList.Count + m_installList.Count + m_uninstallList.Count);
			if(updateList)
            {
				workCount ++;
            }
			if (workCount == 0)
			{
				ShowFailMessage();
				if (postInstall)
				{
					exitCode = 0;
				}
				else
				{
					exitCode = 1;
				}
				FinalizeWork();
			}
			// Cleared here so that failures during the real work are still shown.
			suppressFail = false;
			return workCount;
		}
		/// <summary>
		/// Never returns, because Environment.Exit ends the process.
		/// </summary>
		public static void FinalizeWork()
        {
			if(postInstall)
            {
				exitCode = 0;
            }
			Environment.Exit(exitCode);
		}

		/// <summary>
		/// Under suppressFail nothing is shown. /postinstall switches to the post-install message
		/// with an information icon. /silent writes the message to the console instead of showing a
		/// dialog.
		/// </summary>
		public static void ShowFailMessage()
        {
			if(suppressFail)
            {
				return;
            }
			string message = LPMResources.Message_Fail;
			string caption = LPMResources.Caption_Fail;
			MessageBoxIcon icon = MessageBoxIcon.Exclamation;
			if(postInstall)
            {
				message = LPMResources.Message_Fail_PostInstall;
				icon = MessageBoxIcon.Information;
			}

			if(background)
            {
				WriteLine(message);
				return;
            }
			MessageBox.Show(message, caption, MessageBoxButtons.OK, icon);
			
		}
        [STAThread]
        static void Main()
        {
            try
			{
				args = Environment.GetCommandLineArgs();
				// With fewer than two arguments only the executable path is present, so the
				// program exits with code 0.
				if(args.Length < 2)
                {
					Environment.Exit(0);
                }
				ProcessOptions();
				// PrepareWork already exits when there is no work, so this FinalizeWork call is a
				// second guard.
				if(PrepareWork() == 0)
                {
					FinalizeWork();
				}

				// /silent does the work here with no window; otherwise LPMMainForm is shown
				// modally.
				if (args.Contains("/silent"))
				{
					ProcessArgs();
				}
				else
				{
					Application.EnableVisualStyles();
					Application.SetCompatibleTextRenderingDefault(false);

					var form = new LPMMainForm();
					form.SetTopMost();
					form.ShowDialog();
				}
				Environment.Exit(0);

			}
			catch(Exception ex)
            {
				// Any exception is logged, reported through ShowFailMessage and ends the process
				// through FinalizeWork.
				WriteLine(ex.ToString());

				ShowFailMessage();
				FinalizeWork();
			}
		}
	}
}
