/*
 * The Authenticode check of downloaded payloads where wintrust.dll is missing: Debian's osslsigncode
 * verifies the signature and its chain (against the certificates of the update root's "CAFile", else
 * the system's), and hands out the signature, whose signer certificate is read here.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography.Pkcs;
using System.Security.Cryptography.X509Certificates;
using Microsoft.Win32;

namespace Talretec.Update.Util
{
	internal static class Authenticode
	{
		public static bool IsWindows
		{
			get { return Environment.OSVersion.Platform == PlatformID.Win32NT; }
		}

		/// <summary>True when the file carries a valid signature of a trusted signer.</summary>
		public static bool Verify(string filePath)
		{
			string caFile = null;
			RegistryKey key = null;
			RegistryConfig.OpenUpdateHKLM(ref key);
			if (key != null)
			{
				caFile = key.GetValue("CAFile") as string;
				key.Close();
			}
			string arguments = string.Format("verify {0}-in \"{1}\"",
				string.IsNullOrEmpty(caFile) ? "" : "-CAfile \"" + caFile + "\" ", Native(filePath));
			return Run(arguments) == 0;
		}

		/// <summary>The certificate of the file's signer.</summary>
		public static X509Certificate2 GetSigner(string filePath)
		{
			if (IsWindows)
				return new X509Certificate2(filePath);
			string signature = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".p7");
			try
			{
				if (Run(string.Format("extract-signature -in \"{0}\" -out \"{1}\"", Native(filePath), signature)) != 0)
					throw new IOException("no signature: " + filePath);
				SignedCms cms = new SignedCms();
				cms.Decode(File.ReadAllBytes(signature));
				return cms.SignerInfos[0].Certificate;
			}
			finally
			{
				if (File.Exists(signature))
					File.Delete(signature);
			}
		}

		private static int Run(string arguments)
		{
			ProcessStartInfo info = new ProcessStartInfo("osslsigncode", arguments);
			info.UseShellExecute = false;
			info.RedirectStandardOutput = true;
			info.RedirectStandardError = true;
			using (Process process = Process.Start(info))
			{
				process.StandardOutput.ReadToEnd();
				process.StandardError.ReadToEnd();
				process.WaitForExit();
				return process.ExitCode;
			}
		}

		private static string Native(string path)
		{
			return path.Replace('\\', '/');
		}
	}
}
