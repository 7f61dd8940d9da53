// Stand-in for the game's server, as a program: mono GameServer.exe <port> [dataFolder]
// The data folder defaults to data/ beside the exe, else to the project's data/ (the exe is built into
// <project>/bin/<configuration>/net48/). It runs until killed (Ctrl-C).

using System;
using System.IO;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			int port;
			if (args.Length < 1 || args.Length > 2 || !int.TryParse(args[0], out port) || port < 0 || port > 65535)
			{
				Console.Error.WriteLine("usage: mono GameServer.exe <port> [dataFolder]");
				return 2;
			}
			string data = args.Length > 1 ? args[1] : DefaultDataFolder();
			if (data == null || !Directory.Exists(data))
			{
				Console.Error.WriteLine("GameServer: no data folder " + (data ?? "(none found beside the exe)"));
				return 2;
			}
			var server = new Server(Path.GetFullPath(data));
			server.Log = Console.Error;
			port = server.Start(port);
			Console.Error.WriteLine("GameServer listening on http://127.0.0.1:" + port + "/ with data " + server.DataFolder);
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}

		static string DefaultDataFolder()
		{
			string exe = AppDomain.CurrentDomain.BaseDirectory;
			foreach (string candidate in new[] { Path.Combine(exe, "data"), Path.Combine(exe, "..", "..", "..", "data") })
			{
				if (Directory.Exists(candidate))
					return Path.GetFullPath(candidate);
			}
			return null;
		}
	}
}
