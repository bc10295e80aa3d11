/*
 * Checks RALSARO_cslib's P4 client against each test's server folder by connecting, telling depot
 * path types, and copying files at a revision into one flat folder.
 */
using System.IO;
using System.Linq;
using RALSARO_cslib.P4;
using Xunit;

namespace RALSARO.Tests {
	public class CslibClientTests : ServerFolderTest {
		[Fact]
		public void Client_ConnectsTellsPathTypesAndCopies() {
			Assert.False(new Client(Path.Combine(Dir, "missing"), "u", "p").Connect());

			var client = new Client(Server, "u", "p");
			Assert.True(client.Connect());
			Assert.Equal(Client.PathType.File, client.GetPathType("//depot/se/a.wav"));
			Assert.Equal(Client.PathType.Directory, client.GetPathType("//depot/se"));
			Assert.Equal(Client.PathType.NotExists, client.GetPathType("//depot/none"));

			var folder = Path.Combine(Dir, "copy");
			Directory.CreateDirectory(folder);
			client.CopyToDirectory(folder, "W", "//depot/se", "1");
			// Revision 1 leaves out note.txt, whose only revision is 3, and sub's b.wav lands flat
			// beside a.wav, which holds its revision-1 text.
			Assert.Equal(new[] { "a.wav", "b.wav" }, Directory.GetFiles(folder).Select(Path.GetFileName).Order());
			Assert.Equal("a1", File.ReadAllText(Path.Combine(folder, "a.wav")));
			Assert.ThrowsAny<System.Exception>(() => client.CopyToDirectory(folder, "NoSuchWorkspace", "//depot/se"));
			client.Disconnect();
		}
	}
}
