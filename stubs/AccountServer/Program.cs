// Stands in for the plug-in's account server (LaserFishAccount in src/CyneDor/SharedMethods.EngravingAndAccount.cs,
// reached through the LASERFISH_API setting): /api/device/start, /api/device/claim, /api/entitlement.
// It always refuses: every request gets HTTP 403 with {"error":"refused"}, never a token, an
// entitlement or a key. Usage: AccountServer PORT (listens on 127.0.0.1), one log line per request.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;

if (args.Length < 1 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: AccountServer PORT");
    return 2;
}

const string Body = "{\"error\":\"refused\"}";
var reply = Encoding.ASCII.GetBytes("HTTP/1.1 403 Forbidden\r\nContent-Type: application/json\r\nContent-Length: "
    + Body.Length + "\r\nConnection: close\r\n\r\n" + Body);

var listener = new TcpListener(IPAddress.Loopback, port);
listener.Start();
Console.WriteLine($"AccountServer: refusing every request on http://127.0.0.1:{port}/");

while (true)
{
    using var client = listener.AcceptTcpClient();
    try
    {
        client.ReceiveTimeout = 5000;
        var stream = client.GetStream();
        // ASCII reads one char per byte, so the body is skipped by its Content-Length.
        var reader = new StreamReader(stream, Encoding.ASCII);
        var request = reader.ReadLine() ?? "";
        int length = 0;
        string line;
        while (!string.IsNullOrEmpty(line = reader.ReadLine()))
            if (line.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                int.TryParse(line.Substring(15).Trim(), out length);
        var body = new char[Math.Max(length, 0)];
        for (int read = 0, n; read < body.Length && (n = reader.Read(body, read, body.Length - read)) > 0; read += n) { }

        var target = request.Split(' ');
        Console.WriteLine((target.Length > 1 ? target[0] + " " + target[1] : request) + " -> 403");
        stream.Write(reply);
    }
    catch (IOException e)
    {
        Console.WriteLine("dropped: " + e.Message);
    }
}
