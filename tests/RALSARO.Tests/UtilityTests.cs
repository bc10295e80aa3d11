/*
 * NumberingNewFile returns a free path unchanged and otherwise puts _1 before the extension, then
 * _2 once _1 is taken. Folder paths such as the server's are numbered the same way.
 */
using System.IO;
using RALSARO.Common;
using Xunit;

namespace RALSARO.Tests {
	public class UtilityTests : ServerFolderTest {
		[Fact]
		public void NumberingNewFile_NumbersOnlyTakenPaths() {
			var wav = Path.Combine(Dir, "mix.wav");
			Assert.Equal(wav, Utility.NumberingNewFile(wav));
			File.WriteAllText(wav, "");
			Assert.Equal(Path.Combine(Dir, "mix_1.wav"), Utility.NumberingNewFile(wav));
			File.WriteAllText(Path.Combine(Dir, "mix_1.wav"), "");
			Assert.Equal(Path.Combine(Dir, "mix_2.wav"), Utility.NumberingNewFile(wav));

			Assert.Equal(Path.Combine(Dir, "server_1"), Utility.NumberingNewFile(Server));
		}
	}
}
