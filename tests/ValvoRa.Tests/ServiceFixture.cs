using System;
using System.Diagnostics;
using System.IO;
using System.Threading;
using FVTermLink;

namespace ValvoRa.Tests
{
	/// <summary>
	/// Runs the emulation service stand-in (out/bin/FVTermService.exe) for the tests and stops it at
	/// the end; a service that is already running is used as it is and left running.
	/// </summary>
	public class ServiceFixture : IDisposable
	{
		static readonly string outDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
		Process service;

		public bool Owned { get { return service != null; } }

		public ServiceFixture()
		{
			if (!Answers())
				Start();
		}

		static bool Answers()
		{
			try {
				return EngineLink.Engine.GetServerInfo() != null;
			} catch (Exception) {
				return false;
			}
		}

		public void Start()
		{
			string exe = Path.Combine(outDir, "bin", "FVTermService.exe");
			service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
			for (int i = 0; i < 100 && !Answers(); i++) {
				if (service.HasExited)
					throw new InvalidOperationException("FVTermService.exe ended with code " + service.ExitCode);
				Thread.Sleep(200);
			}
			if (!Answers()) {
				Stop();
				throw new TimeoutException("FVTermService.exe did not answer on " + EngineLink.Url);
			}
		}

		public void Stop()
		{
			if (service == null)
				return;
			if (!service.HasExited)
				service.Kill();
			service.WaitForExit(10000);
			service = null;
		}

		public void Dispose()
		{
			Stop();
		}
	}
}
