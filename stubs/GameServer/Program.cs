// Stand-in for the game's server: starts it on 127.0.0.1 and serves until the process is killed.
using System;
using System.IO;
using System.Threading;

namespace GameServerStandIn
{
	public static class Program
	{
		/// <summary>Options: --port N (default 8080, 0 = a free port), --data DIR (default Data beside the exe).</summary>
		public static void Main(string[] args)
		{
			int port = 8080;
			string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data");
			for (int i = 0; i + 1 < args.Length; i++)
			{
				if (args[i] == "--port")
					port = int.Parse(args[++i]);
				else if (args[i] == "--data")
					data = args[++i];
			}
			port = new GameServer(data).Start(port);
			Console.WriteLine("GameServer listening on http://127.0.0.1:" + port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
