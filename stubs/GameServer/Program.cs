// Stand-in for the game's server: the console program. Starts the services on 127.0.0.1 and
// runs until Ctrl+C or SIGTERM.
using System;
using System.Runtime.InteropServices;
using System.Threading;

namespace GameServer
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			ServerOptions options;
			try
			{
				options = ServerOptions.Parse(args);
			}
			catch (ArgumentException ex)
			{
				Console.Error.WriteLine(ex.Message);
				Console.Error.WriteLine("usage: GameServer [--port N] [--info-port N] [--content-port N] [--env NAME] [--game-folder DIR]");
				return 2;
			}

			using (var host = new GameServerHost(options))
			{
				host.Start();
				Console.WriteLine("GameServer: game services http://127.0.0.1:" + host.GamePort
					+ ", info http://127.0.0.1:" + host.InfoPort
					+ ", content http://127.0.0.1:" + host.ContentPort
					+ " (env " + options.EnvironmentName + ", data version " + host.Content.DataVersion + ")");

				var stop = new ManualResetEvent(false);
				Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
				using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, c => { c.Cancel = true; stop.Set(); }))
				{
					stop.WaitOne();
				}
			}
			return 0;
		}
	}
}
