/*
 * The rules the jobs rest on, in process: version comparison, INI reading, path helpers, the XML
 * configuration filter, the rollback record, the delta list, the verify list.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Talretec.Update.Control;
using Talretec.Update.Control.Core;
using Talretec.Update.Core;
using Talretec.Update.Filter.Delta;
using Talretec.Update.Protocol;
using Talretec.Update.Util.Service;
using Talretec.Win32;
using Xunit;
using UtilPath = Talretec.Update.Util.Path;

namespace TalretecUpdate.Tests
{
	/// <summary>
	/// Runs engine classes in process against a file-based registry under Root; each test gets its
	/// own folder and starts without the update root key.
	/// </summary>
	public class RuleTests : IDisposable
	{
		static readonly string Root = Path.Combine(Path.GetTempPath(), "tu-rules-" + Guid.NewGuid().ToString("N"));
		static readonly string UpdateRoot = @"Software\Talretec\Shared\TalretecUpdate";
		readonly string m_dir = Path.Combine(Root, Guid.NewGuid().ToString("N"));

		/// <summary>
		/// Set in the static constructor so the registry path is in place before any test touches
		/// Registry.
		/// </summary>
		static RuleTests()
		{
			Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", Path.Combine(Root, "registry"));
		}

		public RuleTests()
		{
			Directory.CreateDirectory(m_dir);
			// The false argument skips the missing-key error, so the first test can clear a key
			// that does not exist yet.
			Registry.LocalMachine.DeleteSubKeyTree(UpdateRoot, false);
		}

		public void Dispose()
		{
			Directory.Delete(m_dir, true);
		}

		/// <summary>
		/// A protocol that answers the server version query with a fixed project and delta and
		/// reports OK.
		/// </summary>
		class ServerVersion : ProtocolBase
		{
			readonly string m_project, m_delta;
			public ServerVersion(string project, string delta) { m_project = project; m_delta = delta; }
			public override UpdateServerResult GetServerProductUrl_Key_Version(string urlServer, string product, ref string project,
				ref string delta, ref string encodingkey, ref string cdnpath, ref int delayTime)
			{
				project = m_project;
				delta = m_delta;
				return UpdateServerResult.OK;
			}
		}

		/// <summary>
		/// Initialises an UpdateItem for "pkg" from the registry and returns the latest flag
		/// IsLatestProduct sets with the fixed server answer.
		/// </summary>
		static bool IsLatest(string project, string delta)
		{
			UpdateItem item = new UpdateItem();
			Assert.True(item.Initialize("pkg"));
			int delay = 0;
			bool latest = false;
			Assert.Equal(UpdateServerResult.OK, CoreCommon.IsLatestProduct(new ServerVersion(project, delta), item, ref delay, ref latest));
			return latest;
		}

		[Fact]
		public void AProductIsLatestWhenTheServerHasItsVersionOrNone()
		{
			RegistryKey key = Registry.LocalMachine.CreateSubKey(UpdateRoot + @"\pkg");
			key.SetValue("ProductName", "Package");
			key.SetValue("Project", "9.0.1.100");
			key.SetValue("Delta", 2, RegistryValueKind.DWord);
			Assert.True(IsLatest("9.0.1.100", "2"));
			Assert.False(IsLatest("9.0.1.100", "3"));
			Assert.False(IsLatest("9.0.1.101", "2"));
			Assert.True(IsLatest("", ""));
			Assert.False(new UpdateItem().Initialize("_protocol"));
		}

		[Fact]
		public void IniValuesAreFoundWithoutCaseAndWrittenInTheirSection()
		{
			string file = Path.Combine(m_dir, "a.ini");
			// A missing file gives the default.
			Assert.Equal("def", INIManager.GetString("Main", "Key", "def", file));
			File.WriteAllText(file, "[Main]\nKey = one\nCount=3\n\n[Other]\nKey=two\n");
			Assert.Equal("one", INIManager.GetString("main", "KEY", "", file));
			Assert.Equal(3, INIManager.GetInt("Main", "Count", 0, file));
			// "two" is not a number, so GetInt returns the default 7.
			Assert.Equal(7, INIManager.GetInt("Other", "Key", 7, file));
			INIManager.SetString("Main", "New", "x", file);
			INIManager.SetString("Other", "Key", "three", file);
			INIManager.SetString("Third", "Key", "y", file);
			// New keys go after the last key of their section and before the blank line, existing
			// keys are replaced in place, and a new section is appended at the end with no blank
			// line before it.
			Assert.Equal("[Main]\nKey = one\nCount=3\nNew=x\n\n[Other]\nKey=three\n[Third]\nKey=y\n", File.ReadAllText(file));
		}

		[Fact]
		public void PathHelpersTreatBothSeparatorsAlike()
		{
			// AddBackslash keeps a trailing separator of either kind and adds a backslash
			// otherwise; RemoveBackslash strips one.
			Assert.Equal(@"C:\a\", UtilPath.AddBackslash(@"C:\a"));
			Assert.Equal("/a/", UtilPath.AddBackslash("/a/"));
			Assert.Equal("/a", UtilPath.RemoveBackslash(@"/a\"));
			// Inclusion ignores case and separator kind, but needs a separator boundary: C:\Office
			// does not include C:\Office2\w.exe. An empty base includes nothing.
			Assert.True(UtilPath.IsIncludedPath(@"C:\Program Files\Office", @"c:\program files\office\bin\w.exe"));
			Assert.True(UtilPath.IsIncludedPath("/opt/office/", @"/opt/office\bin/w.exe"));
			Assert.False(UtilPath.IsIncludedPath(@"C:\Office", @"C:\Office2\w.exe"));
			Assert.False(UtilPath.IsIncludedPath("", "/a"));
		}

		[Fact]
		public void TheConfigurationFilterTakesTheDeltasAfterTheInstalledOne()
		{
			string config = Path.Combine(m_dir, "pkg.cab");
			File.WriteAllText(config, "<Main><VersionInfo Version=\"96\" Package=\"pkg\" Project=\"9.0\" Delta=\"5\"/><Product>" +
				"<Writer Project=\"9.0\" Begin=\"9.0\" End=\"Delta5\" NewVersion=\"1.5\" UserSelect=\"Disable\"/>" +
				"<Viewer Project=\"9.0\" Begin=\"Delta3\" End=\"Delta5\" Update=\"New\" Show=\"False\"/></Product></Main>");
			// Registers the configuration file so DeltaProductItem can read it.
			Talretec.Update.Util.XmlManager.addXml(config, "");
			string exe = Path.Combine(m_dir, "Writer.exe");
			File.WriteAllText(exe, "");
			RegistryKey key = Registry.LocalMachine.CreateSubKey(UpdateRoot + @"\pkg\Writer");
			key.SetValue("FilePath", exe);
			key.SetValue("Project", "9.0");
			key.SetValue("Delta", 2, RegistryValueKind.DWord);

			DeltaProductItem writer = new DeltaProductItem("Writer", 0, config);
			Assert.True(writer.IsInstalled());
			// Begin names the project, so the begin index is the installed Delta 2; End "Delta5"
			// gives 5.
			Assert.Equal(2, writer.GetBeginDeltaIndex());
			Assert.Equal(5, writer.GetEndDeltaIndex());
			Assert.False(writer.IsPossibleMain());
			Assert.False(writer.IsEnableUserSelect());
			Assert.Equal("1.5", writer.GetNewVersion());

			DeltaProductItem viewer = new DeltaProductItem("Viewer", 0, config);
			// Viewer has no registry key, is marked Update="New" and starts at Delta3.
			Assert.False(viewer.IsInstalled());
			Assert.True(viewer.IsNewReleae());
			Assert.Equal(3, viewer.GetBeginDeltaIndex());
			Assert.True(viewer.IsShowItem());
			Assert.True(viewer.IsEnableUserSelect());
		}

		[Fact]
		public void TheRollbackRecordRestoresFilesAndRegistryValues()
		{
			string file = Path.Combine(m_dir, "app", "data.txt");
			Directory.CreateDirectory(Path.GetDirectoryName(file));
			File.WriteAllText(file, "old");
			string added = Path.Combine(m_dir, "app", "added.txt");
			RegistryKey key = Registry.LocalMachine.CreateSubKey(UpdateRoot + @"\pkg");
			key.SetValue("Delta", 2, RegistryValueKind.DWord);
			key.SetValue("Data", new byte[] { 1, 2, 255 }, RegistryValueKind.Binary);
			key.SetValue("Names", new[] { "a", "b" }, RegistryValueKind.MultiString);
			key.SetValue("Dir", @"%HOME%\x", RegistryValueKind.ExpandString);

			Rollback rollback = new Rollback(m_dir);
			// Records data.txt before it changes, with a backup path for the old copy.
			rollback.Add(file, Path.Combine(m_dir, "rb", "data.txt"), false);
			File.WriteAllText(file, "new");
			// A null backup records a file that did not exist, so rollback deletes it.
			rollback.Add(added, null, false);
			File.WriteAllText(added, "new");
			rollback.AddRegistryValue(key, "Delta");
			key.SetValue("Delta", 3, RegistryValueKind.DWord);
			// Project is recorded while absent, so rollback removes it.
			rollback.AddRegistryValue(key, "Project");
			foreach (string name in new[] { "Data", "Names", "Dir" })
			{
				rollback.AddRegistryValue(key, name);
				key.SetValue(name, "new");
			}
			key.SetValue("Project", "9.1");

			// A new Rollback over the same folder performs it, so the record is kept on disk.
			new Rollback(m_dir).DoRollback();
			Assert.Equal("old", File.ReadAllText(file));
			Assert.False(File.Exists(added));
			key = Registry.LocalMachine.OpenSubKey(UpdateRoot + @"\pkg");
			Assert.Equal(2, key.GetValue("Delta"));
			Assert.Null(key.GetValue("Project"));
			Assert.Equal(new byte[] { 1, 2, 255 }, key.GetValue("Data"));
			Assert.Equal(new[] { "a", "b" }, key.GetValue("Names"));
			Assert.Equal(@"%HOME%\x", key.GetValue("Dir", null, RegistryValueOptions.DoNotExpandEnvironmentNames));
			// Binary, multi-string and expandable values come back with their kind and unexpanded
			// text.
			Assert.Equal(RegistryValueKind.ExpandString, key.GetValueKind("Dir"));
		}

		[Fact]
		public void TheDeltaListPatchesEachFileAndListsTheOnesThatFail()
		{
			string installed = Path.Combine(m_dir, "installed");
			string deltas = Path.Combine(m_dir, "Delta");
			Directory.CreateDirectory(Path.Combine(installed, "sub"));
			Directory.CreateDirectory(Path.Combine(deltas, "sub"));
			File.WriteAllText(Path.Combine(installed, "sub", "a.txt"), "version 2");
			File.WriteAllText(Path.Combine(installed, "b.txt"), "version 2");
			File.WriteAllText(Path.Combine(m_dir, "a3.txt"), "version 3");
			// xdelta3 writes a delta only for sub/a.txt; b.txt is listed but has no delta file.
			Process.Start("xdelta3", string.Format("-e -f -s \"{0}\" \"{1}\" \"{2}\"", Path.Combine(installed, "sub", "a.txt"),
				Path.Combine(m_dir, "a3.txt"), Path.Combine(deltas, "sub", "a.txt"))).WaitForExit();
			string list = Path.Combine(m_dir, "Delta.lst");
			File.WriteAllText(list, "\\sub\\a.txt\n\\b.txt\n");

			ArrayList begun = new ArrayList();
			Delta delta = new Delta();
			// Records folder and name of each entry as patching begins; returning true lets it go
			// on.
			delta.BeginPatchFile += delegate(object sender, string file, string filePath, ref bool abort) { begun.Add(filePath + "|" + file); return true; };
			// The error list and flag are static, so they are cleared before the run.
			DeltaPhase.m_DeltaErrorList.Clear();
			// One failing entry makes the result FALSE, though a.txt is still patched.
			Assert.Equal(UpdateServerResult.FALSE, delta.Patch(installed + "\\", deltas, list));

			Assert.Equal("version 3", File.ReadAllText(Path.Combine(installed, "sub", "a.txt")));
			Assert.Equal(new[] { installed + "\\sub|a.txt", installed + "|b.txt" }, begun.ToArray());
			Assert.True(DeltaPhase.m_isDeltaError);
			// The failing entry is kept as written in the list, with its leading backslash.
			Assert.Equal(new[] { "\\b.txt" }, DeltaPhase.m_DeltaErrorList.ToArray());
		}

		[Fact]
		public void AnAppliedFileThatDiffersFromTheVerifyListStopsTheUpdate()
		{
			using (Stand stand = new Stand())
			{
				string list = Path.Combine(stand.Dir, "cdn/hoffice90/Delta3/Writer/Writer.ver");
				// Changing the verify list makes the applied Writer.exe differ from it, and the
				// update ends with Not_Set.
				File.WriteAllText(list, File.ReadAllText(list).Replace("::", "::1"));
				Assert.Contains("update: Not_Set", stand.Host("check", "update", "wait"));
			}
		}
	}
}
