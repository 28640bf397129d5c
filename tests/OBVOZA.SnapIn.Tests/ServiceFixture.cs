/*
 * Runs FVTermService.exe under mono when nothing answers admin requests on the port, and polls
 * until it does. It then connects three sessions, each signed on with a user name. Get is the only
 * HTTP helper, and its null result means "no answer" both for the probe and for the polling.
 * Dispose stops the opened sessions and ends the service only if this fixture started it.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Text.RegularExpressions;
using System.Threading;

namespace OBVOZA.SnapIn.Tests
{
    /// <summary>
    /// Runs the emulation service stand-in (out/bin/FVTermService.exe) on FV_ADMIN_PORT unless one answers
    /// there, and signs three users on to sessions of it; the sessions are stopped and an own service
    /// ended at the end.
    /// </summary>
    public class ServiceFixture : IDisposable
    {
        /// <summary>
        /// Two directories above the test binaries' directory, where the bin folder with the
        /// service executable is expected.
        /// </summary>
        static readonly string outDir = Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", ".."));
        /// <summary>
        /// FV_ADMIN_PORT overrides the default; a value that is not a number makes int.Parse throw
        /// when the type is first used.
        /// </summary>
        public static readonly int Port = int.Parse(Environment.GetEnvironmentVariable("FV_ADMIN_PORT") ?? "82");
        /// <summary>
        /// User name to session id; Dispose stops every id held here.
        /// </summary>
        public readonly Dictionary<string, int> Sessions = new Dictionary<string, int>();
        /// <summary>
        /// Stays null when a service already answered, so Dispose leaves that service running.
        /// </summary>
        Process service;

        public ServiceFixture()
        {
            if (Get("qlist") == null)
            {
                string exe = Path.Combine(outDir, "bin", "FVTermService.exe");
                service = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\"") { UseShellExecute = false, WorkingDirectory = Path.GetDirectoryName(exe) });
                // Polls at most 100 times with 200 ms pauses, about 20 seconds.
                for (int i = 0; i < 100 && Get("qlist") == null; i++)
                    Thread.Sleep(200);
                if (Get("qlist") == null)
                {
                    // A constructor that throws returns no object for anyone to dispose, so the
                    // started process is killed here first.
                    Dispose();
                    throw new TimeoutException("FVTermService.exe did not answer on port " + Port);
                }
            }
            foreach (string user in new[] { "ALICE", "BOB", "CAROL" })
            {
                // Takes the Identifier attribute from the connect answer. A null answer makes
                // Regex.Match throw instead of yielding an id.
                int id = int.Parse(Regex.Match(Get("connect/default"), "Identifier=\"(\\d+)\"").Groups[1].Value);
                // The AID key "[enter]" is sent URL-encoded.
                Get("sendkeys/" + id + "?f=5,24,8=" + user + "&keys=%5Benter%5D");
                Sessions.Add(user, id);
            }
        }

        /// <summary>One admin request; null when the service does not answer.</summary>
        public static string Get(string request)
        {
            try
            {
                using (WebClient client = new WebClient())
                    return client.DownloadString("http://127.0.0.1:" + Port + "/" + request);
            }
            catch (WebException)
            {
                // Only WebException maps to null; other exceptions reach the caller.
                return null;
            }
        }

        public void Dispose()
        {
            if (Sessions.Count > 0)
                Get("stop/" + string.Join(",", Sessions.Values));
            if (service == null)
                return;
            if (!service.HasExited)
                service.Kill();
            // Waits at most 10 seconds for the killed process to exit.
            service.WaitForExit(10000);
        }
    }
}
