// Starts the metagame server stand-in: dotnet run --project stubs/MetaServer -- [--port N] [--seed N] [--data DIR]
// [--maintenance SECONDS] [--min-version VERSION] [--session SECONDS] [--realtime-port N]
using System;
using System.Threading;

namespace MetaServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 8090;
			int seed = 1;
			string data = null;
			string minVersion = null;
			int maintenance = 0;
			int session = 60;
			int realtimePort = 9999;
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--seed": seed = int.Parse(args[i + 1]); break;
				case "--data": data = args[i + 1]; break;
				case "--maintenance": maintenance = int.Parse(args[i + 1]); break;
				case "--min-version": minVersion = args[i + 1]; break;
				case "--session": session = int.Parse(args[i + 1]); break;
				case "--realtime-port": realtimePort = int.Parse(args[i + 1]); break;
				default: throw new ArgumentException("unknown option " + args[i]);
				}
			}
			Server server = Server.Start(port, data, seed);
			server.MinClientVersion = minVersion;
			server.SessionSeconds = session;
			server.RealtimePort = realtimePort;
			if (maintenance > 0)
			{
				server.MaintenanceEnd = DateTime.UtcNow.AddSeconds(maintenance);
			}
			Console.WriteLine("MetaServer listening on " + server.Url);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
