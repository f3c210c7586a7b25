/*
 * One test a job of the update engine, run from the example host against the stand-ins.
 */
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TalretecUpdate.Tests
{
	/// <summary>
	/// Each test builds its own Stand and runs the host with commands on its input, then checks the
	/// output lines, installed files and registry files.
	/// </summary>
	public class JobTests
	{
		[Fact]
		public void CheckListsTheOfferedUpdateWithItsProducts()
		{
			using (Stand stand = new Stand())
			{
				string output = stand.Host("check");
				Assert.Contains("check: OK", output);
				Assert.Contains("update: hoffice90 (Office 9) installed 9.0.1.100.2 new 9.0.1.100.3", output);
				Assert.Contains("product: Writer (Writer) 1.0.0.2 -> 1.0.0.3", output);
			}
		}

		[Fact]
		public void CheckFindsNoUpdateWhenTheCatalogListsTheInstalledVersions()
		{
			using (Stand stand = new Stand("catalog-latest.txt"))
				Assert.Contains("check: Success_No_Update", stand.Host("check"));
		}

		[Fact]
		public void AutorunGivesTheSameAnswerAsCheck()
		{
			using (Stand stand = new Stand())
			{
				// Autorun returns 0 when an update is offered, -1 with the catalog listing the
				// installed versions and 1 when the update server is stopped.
				Assert.Contains("autorun: 0", stand.Host("autorun"));
				stand.Server("catalog-latest.txt");
				Assert.Contains("autorun: -1", stand.Host("autorun"));
				stand.Server(null);
				Assert.Contains("autorun: 1", stand.Host("autorun"));
			}
		}

		[Fact]
		public void InstalledAndInfoListWhatTheEngineReads()
		{
			using (Stand stand = new Stand())
			{
				// The three commands run in order in one host process.
				string output = stand.Host("check", "installed", "info");
				Assert.Contains("installed: Office 9 http://127.0.0.1:", output);
				Assert.Contains("  product: Writer 1.0.0.2", output);
				Assert.Contains("/notice/SelectNotice.html", output);
				Assert.Contains("front notice: http://www.vendor.example/viewer/index.html", output);
			}
		}

		[Fact]
		public void InstalledSkipsAProductWithoutAFilePath()
		{
			using (Stand stand = new Stand())
			{
				string extra = Path.Combine(stand.Dir, "registry/LocalMachine/software/talretec/shared/talretecupdate/hoffice90/extra");
				Directory.CreateDirectory(extra);
				// The extra key holds only a Name and no FilePath; the assertion checks that
				// Writer is still listed with its version after it.
				File.WriteAllText(Path.Combine(extra, "values.xml"), "<values><value name=\"Name\"\ntype=\"string\">Extra</value></values>");
				Assert.Contains("  product: Writer 1.0.0.2", stand.Host("check", "installed"));
			}
		}

		[Fact]
		public void CheckEndsInTheConnectionErrorWhenTheServerIsDown()
		{
			using (Stand stand = new Stand())
			{
				stand.Server(null);
				// With the server stopped the tcp protocol reports an unknown server; switching
				// the shared Protocol value to http makes protocol setup itself fail.
				Assert.Contains("check: Error_Unknown_Update_Server", stand.Host("check"));
				string values = Path.Combine(stand.Dir, "registry/LocalMachine/software/talretec/shared/talretecupdate/values.xml");
				File.WriteAllText(values, File.ReadAllText(values).Replace(">tcp<", ">http<"));
				Assert.Contains("check: Error_Fail_Protocol_Initialize", stand.Host("check"));
			}
		}

		[Fact]
		public void TheRefusedLicenceIsRecorded()
		{
			using (Stand stand = new Stand())
			{
				stand.Host("check");
				// After a check the host leaves Auth = False in the shared key.
				Assert.Contains("<value name=\"Auth\"\ntype=\"string\">False</value>", stand.Registry("shared/talretecupdate"));
			}
		}

		[Fact]
		public void UpdateAppliesEveryStepAndASecondCheckFindsNoUpdate()
		{
			using (Stand stand = new Stand())
			{
				// Update followed by wait lets the job finish before the second check, which must
				// then find nothing to do.
				string output = stand.Host("check", "update", "wait", "check");
				Assert.Contains("update: OK", output);
				Assert.Contains("check: Success_No_Update", output);
				// Each step leaves a trace: Writer.exe equals the delta 3 copy on the CDN,
				// data.txt and res are updated, postinstall.txt is written, old.txt is removed and
				// the Delta value becomes 3.
				Assert.Equal(File.ReadAllBytes(Path.Combine(stand.Dir, "cdn/hoffice90/Delta3/Writer/Writer.exe")), File.ReadAllBytes(stand.Installed("Writer.exe")));
				Assert.Equal("data of delta 3\n", File.ReadAllText(stand.Installed("data.txt")));
				Assert.True(File.Exists(stand.Installed("res/strings.txt")));
				Assert.Equal("updated to delta 3", File.ReadAllText(stand.Installed("postinstall.txt")));
				Assert.False(File.Exists(stand.Installed("old.txt")));
				Assert.Contains("type=\"int\">3</value>", stand.Registry("shared/talretecupdate/hoffice90"));
				Assert.Contains("1.0.0.3", stand.Registry("hoffice90/writer"));
			}
		}

		[Fact]
		public void AnUpdateStoppedHalfWayIsDetectedAndResumed()
		{
			using (Stand stand = new Stand())
			{
				// Abort stops the first process's update; a second host process detects the
				// unfinished update, resumes it and completes it.
				Assert.Contains("update: Error_UserAbort", stand.Host("check", "update", "abort", "wait"));
				string output = stand.Host("resume", "wait", "check");
				Assert.Contains("aborted update True", output);
				Assert.Contains("update: OK", output);
				Assert.Contains("check: Success_No_Update", output);
				Assert.Equal("data of delta 3\n", File.ReadAllText(stand.Installed("data.txt")));
			}
		}

		[Fact]
		public void PauseHoldsTheUpdateUntilContinue()
		{
			using (Stand stand = new Stand())
			{
				string output = stand.Host("check", "update", "pause", "~", "~", "continue", "wait");
				// IndexOf returns -1 for a missing line, so a missing "continued" makes the first
				// assertion fail. The two "~" add 6 s while paused, and Apply must only come after
				// continue.
				int resumed = output.IndexOf("continued");
				Assert.True(output.IndexOf("Step OK Download") < resumed);
				Assert.True(resumed < output.IndexOf("Step OK Apply"));
				Assert.Contains("update: OK", output);
			}
		}

		[Fact]
		public void RollbackRestoresTheOldFilesAndRegistryValues()
		{
			using (Stand stand = new Stand())
			{
				stand.Host("check", "update", "wait");
				// Rollback after a finished update brings back delta 2 data and Delta 2, removes
				// PostInstall.exe, and leaves no values.xml for the writer key, which Registry
				// reports as "".
				Assert.Contains("rollback: OK", stand.Host("rollback"));
				Assert.Equal("data of delta 2\n", File.ReadAllText(stand.Installed("data.txt")));
				Assert.False(File.Exists(stand.Installed("PostInstall.exe")));
				Assert.Contains("type=\"int\">2</value>", stand.Registry("shared/talretecupdate/hoffice90"));
				Assert.Equal("", stand.Registry("hoffice90/writer"));
			}
		}

		[Fact]
		public void APayloadSignedByAnotherSubjectStopsTheUpdate()
		{
			using (Stand stand = new Stand())
			{
				// Replacing the CDN payload with one signed by another subject ends the update
				// with a signature error and leaves the delta 2 files in place.
				File.Copy(Path.Combine(stand.Dir, "BadWriter.exe"), Path.Combine(stand.Dir, "cdn/hoffice90/Delta3/Writer/Writer.exe"), true);
				Assert.Contains("update: Error_Invalid_Digital_Signature", stand.Host("check", "update", "wait"));
				Assert.Equal("data of delta 2\n", File.ReadAllText(stand.Installed("data.txt")));
			}
		}

		[Fact]
		public void SelfUpdateDownloadsAndStartsTheNewUpdater()
		{
			using (Stand stand = new Stand("catalog-self.txt"))
			{
				// The self catalog offers only an updater update; the started updater writes a
				// marker file, polled for up to 10 s.
				Assert.Contains("check: OK_OnlySelfUpdate", stand.Host("check", "selfupdate"));
				string marker = Path.Combine(stand.Dir, "tmp/TalretecUpdate/PrepareInstallTemp/TalretecUpdate/selfupdate.txt");
				for (int i = 0; i < 100 && !File.Exists(marker); i++)
					System.Threading.Thread.Sleep(100);
				Assert.Contains("|9.0.1.101|0|9.0.1.100|3|False", File.ReadAllText(marker));

				// A cabinet signed by another subject is not started.
				File.Delete(marker);
				// With a cabinet signed by another subject, no marker may appear within 3 s.
				File.Copy(Path.Combine(stand.Dir, "BadSelf.cab"), Path.Combine(stand.Dir, "cdn/hoffice90-self/Main/TalretecUpdate/TalretecUpdate.cab"), true);
				stand.Host("check", "selfupdate");
				for (int i = 0; i < 30 && !File.Exists(marker); i++)
					System.Threading.Thread.Sleep(100);
				Assert.False(File.Exists(marker));
			}
		}

		[Fact]
		public void ClearRemovesTheWorkFolderOfAFinishedUpdate()
		{
			using (Stand stand = new Stand())
			{
				stand.Host("check", "update", "wait", "clear");
				// Clear deletes the whole work folder under the stand's tmp.
				Assert.False(Directory.Exists(Path.Combine(stand.Dir, "tmp/TalretecUpdate")));
			}
		}
	}
}
