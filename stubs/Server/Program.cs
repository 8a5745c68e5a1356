// Console start of the game server stand-in: `dotnet run --project stubs/Server [-- --seed FILE --tables DIR]`
// listens on 127.0.0.1 until Ctrl+C or SIGTERM, printing each request and reply.
using System;
using System.Threading;

static class Program
{
	static int Main(string[] args)
	{
		string seed = null, tables = null;
		for (int i = 0; i + 1 < args.Length; i += 2)
		{
			if (args[i] == "--seed") seed = args[i + 1];
			else if (args[i] == "--tables") tables = args[i + 1];
		}
		GameServer server = new GameServer(seed, tablesDir: tables) { Verbose = true };
		server.Start();
		Console.WriteLine("game server stand-in on 127.0.0.1: login ports {0}-{1}, game port {2}",
			server.LoginPorts[0], server.LoginPorts[server.LoginPorts.Length - 1], server.GamePort);

		ManualResetEventSlim done = new ManualResetEventSlim();
		Console.CancelKeyPress += (s, e) => { e.Cancel = true; done.Set(); };
		AppDomain.CurrentDomain.ProcessExit += (s, e) => done.Set();
		done.Wait();
		server.Stop();
		return 0;
	}
}
