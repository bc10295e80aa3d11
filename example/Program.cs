using System;
using System.IO;
using RALSARO.Common;

namespace RALSARO.Example {
	/// <summary>
	/// Copies the wav files of a depot path into a new folder with RALSARO_cslib's Perforce client.
	/// </summary>
	public class Program {
		public static int Main(string[] args) {
			if (args.Length < 6) {
				Console.Error.WriteLine("usage: <server> <user> <password> <workspace> <depot path> <folder> [revision]");
				return 2;
			}
			var client = new RALSARO_cslib.P4.Client(args[0], args[1], args[2]);
			if (!client.Connect()) {
				Console.Error.WriteLine($"Could not connect to {args[0]}");
				return 1;
			}
			Console.WriteLine($"{args[4]}: {client.GetPathType(args[4])}");
			var folder = Utility.NumberingNewFile(args[5]);
			Directory.CreateDirectory(folder);
			client.CopyToDirectory(folder, args[3], args[4], args.Length > 6 ? args[6] : null);
			foreach (var file in Directory.GetFiles(folder)) Console.WriteLine(file);
			client.Disconnect();
			return 0;
		}
	}
}
