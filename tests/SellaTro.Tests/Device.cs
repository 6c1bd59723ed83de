using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PlayFab;

namespace SellaTro.Tests
{
    /// <summary>A second device for the network tests: this test assembly started as a program on its own data folder. Its entry sets the
    /// cloud's answers that the test asks for (the test's own call) and runs the start, which takes typed lines on standard input.</summary>
    public sealed class Device : IDisposable
    {
        /// <summary>dotnet SellaTro.Tests.dll device LEVEL [GMCHANNEL]: GetLevel answers LEVEL, GetGMDetails the GM channel (10 players).</summary>
        public static int Main(string[] args)
        {
            if (args.Length < 2 || args[0] != "device") return 2;
            PlayFabClientAPI.CloudScriptAnswers["GetLevel"] = args[1];
            if (args.Length > 2) PlayFabClientAPI.CloudScriptAnswers["GetGMDetails"] = new PlayFab.Json.JsonObject { ["GMChannel"] = args[2], ["GMMaxPlayers"] = "10" };
            return SellaTroStart.Program.Main(new string[0]);
        }

        readonly Process process;
        readonly BlockingCollection<string> output = new BlockingCollection<string>();
        readonly ConcurrentQueue<string> errors = new ConcurrentQueue<string>();
        /// <summary>The screen printed after the last line that did something (a line that did nothing answers "! ..." and leaves it; the log keeps the answer).</summary>
        public List<string> Screen { get; private set; } = new List<string>();
        /// <summary>The device's data folder.</summary>
        public string Data { get; }

        /// <summary>Starts the device on the data folder and, in the background, types the first lines (Do and Until wait for them).</summary>
        public Device(string data, string level, string gmChannel, params string[] first)
        {
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, UseShellExecute = false };
            foreach (string a in new[] { typeof(Device).Assembly.Location, "device", level, gmChannel }.Where(a => a != null)) psi.ArgumentList.Add(a);
            psi.Environment["SELLATRO_DATA"] = Data = data;
            process = Process.Start(psi);
            process.OutputDataReceived += (s, e) => output.Add(e.Data ?? "\u0004");
            process.ErrorDataReceived += (s, e) => { if (e.Data != null) errors.Enqueue(e.Data); };
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            start = System.Threading.Tasks.Task.Run(() =>
            {
                Screen = Read();
                foreach (string l in first) if (Type(l) is var a && a.Count == 1 && a[0].StartsWith("! ")) { Failed = l + ": " + a[0]; break; }
            });
        }

        readonly System.Threading.Tasks.Task start;
        /// <summary>The first of the first lines that did nothing (null when all did what they said).</summary>
        public string Failed { get; private set; }

        /// <summary>Lines up to the blank line that ends a screen.</summary>
        List<string> Read(bool answer = false)
        {
            var lines = new List<string>();
            for (;;)
            {
                if (!output.TryTake(out string l, TimeSpan.FromSeconds(180))) throw new TimeoutException("device: no screen\n" + Log());
                if (l == "\u0004") throw new InvalidOperationException("device ended\n" + string.Join("\n", lines) + "\n" + Log());
                if (answer && l.StartsWith("! ")) return new List<string> { l };
                answer = false;
                if (l.Length == 0) return lines;
                lines.Add(l);
            }
        }

        /// <summary>Types one line and waits for the screen it leads to.</summary>
        public List<string> Do(string line)
        {
            start.Wait();
            return Type(line);
        }

        List<string> Type(string line)
        {
            process.StandardInput.WriteLine(line);
            process.StandardInput.Flush();
            for (string echo; (echo = output.Take()) != "> " + line;)
            {
                if (echo == "\u0004") throw new InvalidOperationException("device ended\n" + Log());
                if (echo.StartsWith("! ")) errors.Enqueue(echo);
            }
            List<string> answer = Read(true);
            if (answer.Count == 1 && answer[0].StartsWith("! ")) { errors.Enqueue(line + ": " + answer[0]); return answer; }
            return Screen = answer;
        }

        public bool Shows(string text) => Screen.Any(l => l.Contains(text, StringComparison.OrdinalIgnoreCase));

        /// <summary>Waits (a second of the device's time per try, up to a minute of real time) until the screen shows the text.</summary>
        public bool Until(string text)
        {
            start.Wait();
            var clock = Stopwatch.StartNew();
            while (!Shows(text) && clock.Elapsed < TimeSpan.FromMinutes(1)) Do("wait 1");
            return Shows(text);
        }

        /// <summary>A test with a second device holds this machine-wide lock while it runs: the two-device tests of other runs wait for it.</summary>
        public static FileStream MachineLock()
        {
            var clock = Stopwatch.StartNew();
            for (;;)
                try { return new FileStream(Path.Combine(Path.GetTempPath(), "sellatro-network-tests.lock"), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.None); }
                catch (IOException) when (clock.Elapsed < TimeSpan.FromMinutes(10)) { System.Threading.Thread.Sleep(500); }
        }

        /// <summary>Waits until the game server's and the lobby's ports (TCP 5127, UDP 5129 on 127.0.0.1) are free (another program may hold them).</summary>
        public static void PortsFree()
        {
            var clock = Stopwatch.StartNew();
            for (;;)
                try
                {
                    var tcp = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 5127);
                    tcp.Start();
                    tcp.Stop();
                    new System.Net.Sockets.UdpClient(new System.Net.IPEndPoint(System.Net.IPAddress.Loopback, 5129)).Close();
                    return;
                }
                catch (System.Net.Sockets.SocketException) when (clock.Elapsed < TimeSpan.FromMinutes(5)) { System.Threading.Thread.Sleep(1000); }
        }

        public string Log() => (Failed == null ? "" : "failed: " + Failed + "\n") + string.Join("\n", Screen) + "\n--- stderr:\n" + string.Join("\n", errors.TakeLast(30));

        public void Dispose()
        {
            try { process.StandardInput.WriteLine("quit"); process.StandardInput.Close(); } catch (IOException) { }
            if (!process.WaitForExit(10000)) process.Kill(true);
            process.Dispose();
        }
    }
}
