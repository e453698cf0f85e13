using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;

namespace SyroLio.Tests
{
    /// <summary>
    /// A TransitServer on free ports over a data folder of its own: the city Selrirex, where lines 7
    /// (tracked) and 8 (untracked) leave stop A every minute of every day, and line 9 serves stop E
    /// on every day but today.
    /// </summary>
    public sealed class TestServer : IDisposable
    {
        readonly TransitServer.Server _server;

        public TestServer()
        {
            // The GUID keeps fixtures of different test classes from sharing a folder.
            Data = Path.Combine(Path.GetTempPath(), "syrolio-data-" + Guid.NewGuid());
            Directory.CreateDirectory(Path.Combine(Data, "Selrirex", "pictos"));
            foreach (string line in new[] { "7", "8", "9" })
                File.WriteAllBytes(Path.Combine(Data, "Selrirex", "pictos", "L" + line + ".png"), new byte[] { 137, 80, 78, 71 });
            // DayOfWeek numbers Sunday as 0, so it becomes 7 to fit the digits 1 to 7 of Days. On
            // a Wednesday today is 3 and notToday is "124567".
            int today = (int)DateTime.Today.DayOfWeek == 0 ? 7 : (int)DateTime.Today.DayOfWeek;
            string notToday = string.Concat("1234567".Where(d => d - '0' != today));
            File.WriteAllText(Path.Combine(Data, "Selrirex", "city.json"), @"{ ""Name"": ""Selrirex"", ""Version"": 5,
  ""Stops"": [ { ""ShortName"": ""A"", ""Name"": ""Alpha"", ""X"": 6.60, ""Y"": 46.50 }, { ""ShortName"": ""B"", ""Name"": ""Bêta"", ""X"": 6.61, ""Y"": 46.50 },
    { ""ShortName"": ""C"", ""Name"": ""Gamma"", ""X"": 6.62, ""Y"": 46.51 }, { ""ShortName"": ""D"", ""Name"": ""Delta"", ""X"": 6.63, ""Y"": 46.52 },
    { ""ShortName"": ""E"", ""Name"": ""Epsilon"", ""X"": 6.64, ""Y"": 46.52 } ],
  ""Lines"": [
    { ""Line"": ""7"", ""Destination"": ""Gamma"", ""First"": ""00:00"", ""Last"": ""23:59"", ""Interval"": 1, ""Days"": ""1234567"", ""Tracked"": true,
      ""Capacities"": [ ""Free"", ""Full"" ], ""Stops"": [ { ""ShortName"": ""A"", ""Minutes"": 0 }, { ""ShortName"": ""B"", ""Minutes"": 10 }, { ""ShortName"": ""C"", ""Minutes"": 20 } ] },
    { ""Line"": ""8"", ""Destination"": ""Delta"", ""First"": ""00:00"", ""Last"": ""23:59"", ""Interval"": 1, ""Days"": ""1234567"", ""Tracked"": false,
      ""Capacities"": [ ""Medium"" ], ""Stops"": [ { ""ShortName"": ""A"", ""Minutes"": 0 }, { ""ShortName"": ""D"", ""Minutes"": 5 } ] },
    { ""Line"": ""9"", ""Destination"": ""Delta"", ""First"": ""06:00"", ""Last"": ""20:00"", ""Interval"": 30, ""Days"": """ + notToday + @""", ""Tracked"": true,
      ""Notice"": ""Ligne 9 : travaux"", ""Stops"": [ { ""ShortName"": ""E"", ""Minutes"": 0 }, { ""ShortName"": ""D"", ""Minutes"": 5 } ] } ] }");
            // Each call asks the system for an unused port, one for HTTP and one for the event
            // server.
            HttpPort = FreePort();
            TcpPort = FreePort();
            _server = new TransitServer.Server(Data, HttpPort, TcpPort);
            _server.Start();
        }

        public string Data { get; }
        public int HttpPort { get; }
        public int TcpPort { get; }

        public void Dispose()
        {
            _server.Stop();
            Directory.Delete(Data, true);
        }

        static int FreePort()
        {
            // Binding port 0 lets the operating system choose a port; the listener is stopped
            // again so the server can bind it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }
    }
}
