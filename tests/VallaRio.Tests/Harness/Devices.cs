/*
 * Starts the simulator under mono with one argument per device spec and collects every line it
 * prints. The constructor returns only once each device has printed a line starting with "ready ".
 * Tests read the collected lines through Log and Handled, and Dispose stops the process.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Xunit;

namespace VallaRio.Tests
{
    /// <summary>
    /// The device stand-in (stubs/ObroVelSim), started for one test with the given devices
    /// ("ID:hardware:firmware[:flags]") on 127.0.0.ID; the test run's private network namespace
    /// keeps its packets on loopback.
    /// </summary>
    public sealed class Devices : IDisposable
    {
        private readonly Process process;
        private readonly List<string> log = new List<string>();

        public Devices(params string[] devices)
        {
            // One count per device spec, so the wait ends when all devices are up.
            var ready = new CountdownEvent(devices.Length);
            this.process = new Process();
            this.process.StartInfo = new ProcessStartInfo("mono",
                "\"" + System.IO.Path.Combine(TestFiles.Repository, "stubs", "ObroVelSim", "bin", "Debug", "net48", "ObroVelSim.exe") + "\" " + string.Join(" ", devices))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true,
            };
            this.process.OutputDataReceived += (sender, e) =>
            {
                if (e.Data == null)
                    return;
                lock (this.log)
                    this.log.Add(e.Data);
                // The CurrentCount check keeps extra ready lines from signalling an event already
                // at zero, which would throw.
                if (e.Data.StartsWith("ready ") && ready.CurrentCount > 0)
                    ready.Signal();
            };
            this.process.Start();
            this.process.BeginOutputReadLine();
            // Fails the test after 30 seconds if not every device reported ready.
            Assert.True(ready.Wait(TimeSpan.FromSeconds(30)), "the device stand-in did not start");
        }

        /// <summary>The requests the devices handled, one line each.</summary>
        public string[] Log
        {
            get
            {
                lock (this.log)
                    return this.log.ToArray();
            }
        }

        /// <summary>
        /// A substring match over a snapshot of the lines printed so far.
        /// </summary>
        public bool Handled(string text) => Log.Any(line => line.Contains(text));

        public void Dispose()
        {
            // The process is killed only if it is still running, then waited for before it is
            // released.
            if (!this.process.HasExited)
                this.process.Kill();
            this.process.WaitForExit();
            this.process.Dispose();
        }
    }
}
