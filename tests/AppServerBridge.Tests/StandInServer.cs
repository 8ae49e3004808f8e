using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace AppServerBridge.Tests
{
    /// <summary>Runs stubs/AppServer under Mono on a free loopback port and keeps the lines it prints.</summary>
    public sealed class StandInServer : IDisposable
    {
        readonly string Port;
        readonly List<string> Lines = new List<string>();
        Process process;

        public StandInServer()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            Port = ((IPEndPoint)probe.LocalEndpoint).Port.ToString();
            probe.Stop();
            Start();
        }

        void Start(int delay = 0)
        {
            var root = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(root, "stubs"))) root = Path.GetDirectoryName(root);
            var exe = Path.Combine(root, "stubs", "AppServer", "bin", "Debug", "net48", "AppServer.exe");
            process = Process.Start(new ProcessStartInfo("mono", exe + " " + Port + " " + delay) { RedirectStandardOutput = true });
            var listening = new TaskCompletionSource<bool>();
            process.OutputDataReceived += (sender, e) =>
            {
                lock (Lines) if (e.Data != null) Lines.Add(e.Data);
                // A null line means the output closed, so a process that dies before listening
                // makes the check below throw at once.
                if (e.Data == null || e.Data.StartsWith("listening")) listening.TrySetResult(e.Data != null);
            };
            process.BeginOutputReadLine();
            if (!listening.Task.Wait(TimeSpan.FromSeconds(30)) || !listening.Task.Result)
                throw new InvalidOperationException("the stand-in server did not start on port " + Port);
        }

        public void Restart(int delay = 0)
        {
            Dispose();
            Start(delay);
        }

        public bool Printed(string line)
        {
            // Output arrives on another thread, so this polls for an exact line for up to five
            // seconds.
            return SpinWait.SpinUntil(() => { lock (Lines) return Lines.Contains(line); }, 5000);
        }

        public AppServerComClient Client()
        {
            var client = new AppServerComClient();
            client.Set_Appserver("127.0.0.1", Port);
            return client;
        }

        public AppServerComClient LoggedIn(string user)
        {
            var client = Client();
            Assert.Equal(2, client.ProgramLogin(new object[] { user }, out _, out _));
            return client;
        }

        public void Dispose()
        {
            process.Kill();
            process.WaitForExit();
        }
    }
}
