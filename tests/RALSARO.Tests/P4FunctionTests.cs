/*
 * Drives CppIF's P4 functions as JSON requests through GoldFunctions.Exec, each test on a fresh
 * server folder and connected by the constructor. Syncs land in workspace W's root under the depot
 * path without its leading //. Exports land under toDir in a folder named after the depot path's
 * last part, keeping sub-folders.
 */
using System.IO;
using System.Reflection;
using RALSARO.P4;
using Xunit;

namespace RALSARO.Tests {
	public class P4FunctionTests : ServerFolderTest {
		public P4FunctionTests() {
			Assert.Equal(0, ErrorCode(Exec("P4_Connect", new { uri = Server, userName = "u", password = "p" })));
		}

		private string Content(params string[] path) {
			return File.ReadAllText(Path.Combine(path));
		}

		[Fact]
		public void SyncFiles_BringsTheAskedRevisionIntoTheWorkspace() {
			var se = Path.Combine(Workspace, "depot", "se");
			// With no revision each file comes at its newest, so note.txt's revision 3 is included
			// and a.wav holds a2.
			Assert.Equal(new[] { Path.Combine(se, "a.wav"), Path.Combine(se, "note.txt"), Path.Combine(se, "sub", "b.wav") },
				FileList("P4_SyncFiles", new { workspace = "W", depotPath = "//depot/se" }));
			Assert.Equal("a2", Content(se, "a.wav"));

			// A trailing slash gives the same files, and revision 1 drops note.txt, leaving a.wav
			// and b.wav and rewriting a.wav to a1.
			Assert.Equal(2, FileList("P4_SyncFiles", new { workspace = "W", depotPath = "//depot/se/", revision = "1" }).Count);
			Assert.Equal("a1", Content(se, "a.wav"));

			// The extension filter keeps only the wav files, so note.txt is left out.
			Assert.Equal(new[] { Path.Combine(se, "a.wav"), Path.Combine(se, "sub", "b.wav") },
				FileList("P4_SyncFiles", new { workspace = "W", depotPath = "//depot/se", extension = "wav" }));
		}

		[Fact]
		public void ExportToDirectory_ReplacesOrWritesBesideAnEarlierExport() {
			var toDir = Path.Combine(Dir, "out");
			Assert.Equal(3, FileList("P4_ExportToDirectory", new { workspace = "W", depotPath = "//depot/se", toDir }).Count);
			Assert.Equal("a2", Content(toDir, "se", "a.wav"));
			Assert.Equal("b1", Content(toDir, "se", "sub", "b.wav"));

			File.WriteAllText(Path.Combine(toDir, "se", "old.wav"), "");
			// Mode 0 empties the earlier export first, so the planted old.wav is gone.
			FileList("P4_ExportToDirectory", new { workspace = "W", depotPath = "//depot/se", toDir, fileWriteMode = "0" });
			Assert.False(File.Exists(Path.Combine(toDir, "se", "old.wav")));

			// Mode 1 keeps the earlier export: se is already taken, so the new export goes to se_1
			// and the old a.wav stays a2.
			FileList("P4_ExportToDirectory", new { workspace = "W", depotPath = "//depot/se", toDir, fileWriteMode = "1", revision = "1" });
			Assert.Equal("a1", Content(toDir, "se_1", "a.wav"));
			Assert.Equal("a2", Content(toDir, "se", "a.wav"));
		}

		[Fact]
		public void ExportToDirectory_DropsExcludedFilesAndExportsASingleFile() {
			var toDir = Path.Combine(Dir, "out");
			// exclusionList is a JSON array whose plain entries drop files by name.
			Assert.Equal(new[] { Path.Combine(toDir, "se", "a.wav"), Path.Combine(toDir, "se", "sub", "b.wav") },
				FileList("P4_ExportToDirectory", new { workspace = "W", depotPath = "//depot/se", toDir, exclusionList = "[\"note.txt\"]" }));
			// With isRegex the entries are patterns over paths, so /sub/ drops b.wav but keeps
			// note.txt.
			Assert.Equal(new[] { Path.Combine(toDir, "se", "a.wav"), Path.Combine(toDir, "se", "note.txt") },
				FileList("P4_ExportToDirectory", new { workspace = "W", depotPath = "//depot/se", toDir, exclusionList = "[\"/sub/\"]", isRegex = "true" }));

			var fileDir = Path.Combine(Dir, "file");
			// A file path exports just that file straight into toDir, with no se folder.
			Assert.Equal(new[] { Path.Combine(fileDir, "a.wav") },
				FileList("P4_ExportToDirectory", new { workspace = "W", depotPath = "//depot/se/a.wav", toDir = fileDir, revision = "1" }));
			Assert.Equal("a1", Content(fileDir, "a.wav"));
		}

		[Fact]
		public void ExportAudioToProject_PutsTheNewestWavsUnderTheProject() {
			var project = Path.Combine(Dir, "project");
			var toDir = Path.Combine(project, "Perforce_rev_3", "se");
			// Only the wav files go into the project, under Perforce_rev_3/se, keeping sub.
			Assert.Equal(new[] { Path.Combine(toDir, "a.wav"), Path.Combine(toDir, "sub", "b.wav") },
				FileList("P4_ExportAudioToProject", new { workspace = "W", depotPath = "//depot/se", toProjectDir = "true", projectPath = project }));
			Assert.Equal("a2", Content(toDir, "a.wav"));
		}

		[Fact]
		public void Errors_AnswerTheirCodes() {
			// An unknown function name answers 1.
			Assert.Equal(1, ErrorCode(Exec("P4_Unknown", new { })));

			Exec("P4_Disconnect", new { });
			Assert.Equal(71, ErrorCode(Exec("P4_SyncFiles", new { workspace = "W", depotPath = "//depot/se" })));
			// Clearing CppIF's private static client by reflection checks that the no-client case
			// answers 71 too.
			typeof(CppIF).GetField("p4Client", BindingFlags.NonPublic | BindingFlags.Static)!.SetValue(null, null);
			Assert.Equal(71, ErrorCode(Exec("P4_ExportToDirectory", new { workspace = "W", depotPath = "//depot/se", toDir = Dir })));

			var missing = Exec("P4_Connect", new { uri = Path.Combine(Dir, "missing"), userName = "u", password = "p" });
			// A missing server folder answers 72, with a message naming the path.
			Assert.Equal(72, ErrorCode(missing));
			Assert.Contains("missing", missing.GetProperty("ErrorMessage").GetString());
		}
	}
}
