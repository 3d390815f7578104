using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace KNmGirteBD.Tests
{
    // Runs the Kactus stand-in of stubs/ under Mono on a free local port, for the whole test class.
    public sealed class StandInServer : IDisposable
    {
        /// <summary>
        /// Climbs five folders from the test build directory to reach the stub's net48 build.
        /// </summary>
        private static readonly string Exe = Path.Combine(AppContext.BaseDirectory, "../../../../../stubs/KNmGirteWCF/bin/Debug/net48/KNmGirteWCF.exe");
        private readonly StringBuilder output = new StringBuilder();
        private Process process;

        public StandInServer()
        {
            // Port 0 lets the OS choose a free loopback port; the listener only serves to learn
            // its number.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            listener.Stop();
            Start();
        }

        public string Port { get; }

        public string Output
        {
            get { lock (output) return output.ToString(); }
        }

        public void Start()
        {
            ManualResetEventSlim listening = new ManualResetEventSlim();
            process = new Process { StartInfo = new ProcessStartInfo("mono", $"\"{Exe}\" {Port}") { RedirectStandardOutput = true } };
            process.OutputDataReceived += (sender, e) =>
            {
                // e.Data is null once output ends; that appends an empty line and is not tested
                // for "listening".
                lock (output) output.AppendLine(e.Data);
                if (e.Data != null && e.Data.Contains("listening"))
                    listening.Set();
            };
            process.Start();
            process.BeginOutputReadLine();
            // The message carries everything printed so far, to show why the server did not start.
            if (!listening.Wait(TimeSpan.FromSeconds(30)))
                throw new TimeoutException("The stand-in server did not start: " + Output);
        }

        public void Restart()
        {
            Dispose();
            Start();
        }

        public void Dispose()
        {
            // Waiting for exit makes sure the old process is gone before Start launches a new one
            // on the same port.
            process.Kill();
            process.WaitForExit();
        }
    }
}
