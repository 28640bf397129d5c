// Stand-in for the Windows emulation service "FlyToolsSvr" ("Privitec Viewer Emulation Service") and the
// host it talks to. One console program that holds the terminal sessions (SessionTable, Session,
// Screen3270), plays a small simulated host (SimHost), records sessions (Recorder) and serves
//   (a) the engine channel for ValvoRa: .NET Remoting over a TcpChannel on 127.0.0.1:EnginePort, one
//       FVTermLink.IFVTermEngine object under the URI "FVTermEngine" (EngineService);
//   (b) the admin HTTP API on 127.0.0.1:AdminPort that 005/006/009 call (AdminApi, formats listed there).
//
// Command line:  mono out/bin/FVTermService.exe        (no arguments; runs until it is killed)
//   or:          bash scripts/fvtermservice.sh start|stop|status   (background, pid file out/FVTermService.pid)
// Settings: the ports from the environment (FV_ADMIN_PORT / FV_ENGINE_PORT, scripts/env.sh), else the registry
// (HKLM\SOFTWARE\Privitec\Viewer\Settings AdminPort / EnginePort); the rest from the registry (seeded by
// settings/registry/900-fvtermservice.reg): HKLM\SOFTWARE\Privitec\FVTermService allocatedSessions (table size),
// Recording (true/false), Hosts, RecordingsFolder, PrintFolder, XferRootFolder, DataFolder, AdminUser and
// AdminPassword (Basic auth on the admin port when set), Pools\<pool> = max sessions of that pool.
// Data (log, recordings, print and transfer folders) go under %ALLUSERSPROFILE%/Privitec/Viewer/FVTermService.
using System;
using System.Collections;
using System.IO;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.Runtime.Remoting.Channels.Tcp;
using System.Threading;
using FVTermLink;

namespace FVTermService
{
	public static class Program
	{
		public static int Main(string[] args)
		{
			Settings settings = Settings.Load();
			Log.FileName = Path.Combine(settings.DataFolder, "FVTermService.log");
			SessionTable table = new SessionTable(settings);
			EngineService engine = new EngineService(table);
			try {
				IDictionary props = new Hashtable();
				props["name"] = "FVTermService";
				props["port"] = settings.EnginePort;
				props["bindTo"] = "127.0.0.1";
				ChannelServices.RegisterChannel(new TcpServerChannel(props, null), false);
				RemotingServices.Marshal(engine, EngineLink.ObjectUri, typeof(IFVTermEngine));
				new AdminApi(table, engine).Start(settings.AdminPort);
			} catch (Exception e) {
				Console.Error.WriteLine("FVTermService: cannot listen (engine port " + settings.EnginePort + ", admin port " + settings.AdminPort + "): " + e.Message);
				return 1;
			}
			Log.Write("service", "started: engine port " + settings.EnginePort + ", admin port " + settings.AdminPort + ", " + table.Allocated + " sessions");
			Console.WriteLine("FVTermService: engine tcp://127.0.0.1:" + settings.EnginePort + "/" + EngineLink.ObjectUri
				+ ", admin http://127.0.0.1:" + settings.AdminPort + "/, " + table.Allocated + " sessions");
			Thread.Sleep(Timeout.Infinite);
			return 0;
		}
	}
}
