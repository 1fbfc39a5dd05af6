// Starts the realtime game server stand-in: dotnet run --project stubs/GameServer -- [--port N] [--data FILE]
// [--meta URL] (the design data file, data/DesignData.JSON beside the program by default; the metagame server
// that match results go to, http://127.0.0.1:8090 by default).
using System;
using System.IO;
using System.Reflection;
using System.Threading;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;
using Zeus.Simulation.Data;

namespace GameServer
{
	public static class Program
	{
		public static void Main(string[] args)
		{
			int port = 9999;
			string data = Path.Combine(AppContext.BaseDirectory, "data", "DesignData.JSON");
			string meta = "http://127.0.0.1:8090";
			for (int i = 0; i + 1 < args.Length; i += 2)
			{
				switch (args[i])
				{
				case "--port": port = int.Parse(args[i + 1]); break;
				case "--data": data = args[i + 1]; break;
				case "--meta": meta = args[i + 1]; break;
				default: throw new ArgumentException("unknown option " + args[i]);
				}
			}
			var repository = (Hierarchy)LogManager.GetRepository(Assembly.GetEntryAssembly());
			BasicConfigurator.Configure(repository);
			repository.Root.Level = Level.Info;

			var json = new WyrmTale.JSON();
			json.serialized = File.ReadAllText(data);
			var designData = new DesignDataLite();
			designData.SetDesignData(json);

			Server server = Server.Start(port, designData);
			server.MetaServerUrl = meta;
			Console.WriteLine("GameServer listening on 127.0.0.1:" + server.Port);
			Thread.Sleep(Timeout.Infinite);
		}
	}
}
