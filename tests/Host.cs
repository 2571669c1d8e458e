using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using Eto.Forms;
using Eto.Headless;
using Rhino;
using Rhino.Commands;
using Rhino.PlugIns;
using Xunit;
using Account = CyneDor.SharedMethods.LaserFishAccount;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace solvidex.Tests
{
    // What the account server answers: every reply refuses, none grants.
    public enum Reply { Forbidden = 403, Unauthorized = 401, ServerError = 500, Drop = 0 }

    // Does the CAD program's part for the tests, as example/Program.cs does: a fresh HOME, the
    // account API on a local listener, the Eto application, an empty document and the plug-in.
    internal static class Host
    {
        public static readonly string Home = Directory.CreateTempSubdirectory("solvidex-tests-").FullName;
        public static readonly string PlugInPath = typeof(global::solvidex.solvidex).Assembly.Location;
        public static Reply Reply = Reply.Forbidden;
        public static int Requests;
        private static bool _loaded;

        [ModuleInitializer]
        internal static void Start()
        {
            // Before anything reads the account state or the plug-in settings.
            Environment.SetEnvironmentVariable("HOME", Home);
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(() => Serve(listener)) { IsBackground = true }.Start();
            Environment.SetEnvironmentVariable("LASERFISH_API", $"http://127.0.0.1:{port}");

            new Application(new HeadlessPlatform());
            RhinoDoc.Create(null);
        }

        // A bare HTTP/1.1 server, so that it can also drop a connection without any answer.
        private static void Serve(TcpListener listener)
        {
            const string body = "{\"error\":\"refused\"}";
            while (true)
            {
                using var client = listener.AcceptTcpClient();
                var reader = new StreamReader(client.GetStream(), Encoding.ASCII);
                int length = 0;
                string line;
                while (!string.IsNullOrEmpty(line = reader.ReadLine()))
                {
                    if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                        length = int.Parse(line.Substring(15));
                }
                reader.ReadBlock(new char[length], 0, length);
                Interlocked.Increment(ref Requests);
                if (Reply == Reply.Drop)
                {
                    client.LingerState = new LingerOption(true, 0);
                    continue;
                }
                var reply = Encoding.ASCII.GetBytes($"HTTP/1.1 {(int)Reply} Refused\r\nContent-Type: application/json\r\n" +
                    $"Content-Length: {body.Length}\r\nConnection: close\r\n\r\n{body}");
                client.GetStream().Write(reply, 0, reply.Length);
            }
        }

        // Signed out, with the account state file holding the given JSON (none when null).
        public static void State(string json)
        {
            string dir = Path.Combine(Home, "Library", "Application Support", "LaserFish");
            Directory.CreateDirectory(dir);
            string file = Path.Combine(dir, "account.json");
            if (json == null)
                File.Delete(file);
            else
                File.WriteAllText(file, json);
            typeof(Account).GetField("_cache", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            Reply = Reply.Forbidden;
        }

        // Loads the plug-in and raises Idle, as the host does at start.
        public static void Load()
        {
            Assert.True(PlugIn.LoadPlugIn(PlugInPath));
            RhinoApp.RaiseIdle();
            _loaded = true;
        }

        // Runs a command by name, signed out, with the given dialog answers; returns what it
        // printed and showed.
        public static string Run(string command, out Result result, params DialogResult[] answers)
        {
            if (!_loaded)
                Load();
            State(null);
            HeadlessPlatform.Answers.Clear();
            foreach (var answer in answers)
                HeadlessPlatform.Answers.Enqueue(answer);
            var console = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                Assert.True(RhinoApp.RunScript(command, false));
            }
            finally
            {
                Console.SetOut(console);
            }
            Assert.Empty(HeadlessPlatform.Answers);
            result = Rhino.Commands.Command.LastCommandResult;
            return output.ToString();
        }
    }
}
