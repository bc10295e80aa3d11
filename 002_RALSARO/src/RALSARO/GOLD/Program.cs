/*
 * Starts the server with the parent process ID from args[0] and the port from args[1]; fewer than
 * two arguments returns -1.
 */
namespace RALSARO.GOLD
{
	public class Program
	{
		public static int Main(string[] args)
		{
			if (args.Length < 2) return -1;
			var server = new GoldServer();
			server.ParentProcessID = int.Parse(args[0]);
			server.LibPort = int.Parse(args[1]);
			var functions = new GoldFunctions();
			server.Run(functions);
			return 0;
		}

	}
}
