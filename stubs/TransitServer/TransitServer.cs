// Stand-in for the two servers that the app talks to and that can't be had here: the data web
// service (PoiService.svc over HTTP, which DataManager calls) and the event server (XML events
// over TCP, which EventHandlerClient reaches). It listens on 127.0.0.1 only and computes every
// answer from its data folder (one folder a city, holding city.json and pictos/) and the clock.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SyroLio.Core.Pcl;
using SyroLio.Mobile.Core.Events;

namespace TransitServer
{
    public class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 2 || !int.TryParse(args[0], out int httpPort) || !int.TryParse(args[1], out int tcpPort))
            {
                Console.Error.WriteLine("usage: TransitServer HTTP_PORT TCP_PORT [DATA_FOLDER]");
                Environment.Exit(2);
                return;
            }
            string data = args.Length > 2 ? args[2] : Path.Combine(AppContext.BaseDirectory, "data");
            new Server(data, httpPort, tcpPort).Start();
            Console.WriteLine($"TransitServer: data web service on http://127.0.0.1:{httpPort}/PoiService.svc/, event server on 127.0.0.1:{tcpPort}, data from {data}");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public class Server
    {
        const int MaxDepartures = 6;
        static readonly Regex Frame = new Regex(@"<\?xml.*?\?>\s*<([A-Za-z][A-Za-z0-9_]*)[^>]*?(/>|>.*?</\1>)", RegexOptions.Singleline);

        readonly string _data;
        readonly int _tcpPort;
        readonly HttpListener _http = new HttpListener();
        readonly TcpListener _tcp;

        public Server(string dataFolder, int httpPort, int tcpPort)
        {
            _data = dataFolder;
            _tcpPort = tcpPort;
            _http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
            _tcp = new TcpListener(IPAddress.Loopback, tcpPort);
        }

        public void Start()
        {
            _http.Start();
            _tcp.Start();
            Task.Run(ServeHttp);
            Task.Run(ServeTcp);
        }

        public void Stop()
        {
            _http.Close();
            _tcp.Stop();
        }

        #region Data web service

        async Task ServeHttp()
        {
            while (_http.IsListening)
            {
                HttpListenerContext context;
                try { context = await _http.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            Console.WriteLine("HTTP GET " + path);
            byte[] body = Route(path.Trim('/').Split('/'), out string contentType);
            var response = context.Response;
            if (body == null)
            {
                response.StatusCode = 404;
                body = Encoding.UTF8.GetBytes("Not found: " + path);
                contentType = "text/plain";
            }
            response.ContentType = contentType;
            response.ContentLength64 = body.Length;
            response.OutputStream.Write(body, 0, body.Length);
            response.Close();
        }

        /// <summary>The answer to /PoiService.svc/..., or null for an unknown city or file.</summary>
        byte[] Route(string[] parts, out string contentType)
        {
            contentType = "application/json";
            if (parts.Length < 2 || parts[0] != "PoiService.svc")
                return null;
            if (parts.Length == 2 && parts[1] == "GetFleetCities")
                return Json(Cities().Select(c => new { m_Item1 = c.Folder, m_Item2 = c.Name }));

            City city = LoadCity(parts[1]);
            if (city == null || parts.Length < 3)
                return null;
            switch (parts[2])
            {
                case "GetDataVersion" when parts.Length == 3:
                    return Json(city.Version);
                case "GetPoiList" when parts.Length == 3:
                    return Json(city.Stops);
                case "GetLinePictoList" when parts.Length == 3:
                    return Json(city.Lines.Select(l => "L" + l.Line.ToLower() + ".png"));
                case "GetConnectionInfo" when parts.Length == 3:
                    return Json($"127.0.0.1:{_tcpPort}");
                case "GetData" when parts.Length == 4 && parts[3] == city.Version.ToString():
                    return File.ReadAllBytes(Path.Combine(_data, city.Folder, "city.json"));
            }
            string picto = Path.Combine(_data, city.Folder, "pictos", Path.GetFileName(parts[2]));
            if (parts.Length == 4 && parts[3] == "picto" && File.Exists(picto))
            {
                contentType = "image/png";
                return File.ReadAllBytes(picto);
            }
            return null;
        }

        static byte[] Json(object value) => Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value));

        #endregion

        #region Event server

        async Task ServeTcp()
        {
            while (true)
            {
                TcpClient client;
                try { client = await _tcp.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => ServeClient(client));
            }
        }

        async Task ServeClient(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                Decoder decoder = Encoding.UTF8.GetDecoder();
                var buffer = new byte[8192];
                var chars = new char[8192];
                string pending = "";
                int read;
                try
                {
                    while ((read = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                    {
                        pending += new string(chars, 0, decoder.GetChars(buffer, 0, read, chars, 0));
                        Match frame;
                        while ((frame = Frame.Match(pending)).Success)
                        {
                            pending = pending.Substring(frame.Index + frame.Length);
                            cEH reply = Answer(frame.Groups[1].Value, frame.Value, DateTime.Now);
                            if (reply == null)
                                continue;
                            byte[] bytes = Encoding.UTF8.GetBytes(reply.Serialize());
                            await stream.WriteAsync(bytes, 0, bytes.Length);
                        }
                    }
                }
                catch (IOException)
                {
                    // The app closes the connection once it has its reply.
                }
            }
        }

        /// <summary>The reply to one event, or null where none is due.</summary>
        cEH Answer(string eventName, string xml, DateTime now)
        {
            Console.WriteLine("TCP " + eventName);
            switch (eventName)
            {
                case nameof(evGetNextTripList_SM_v2):
                    var request = (evGetNextTripList_SM_v2)cEH.Deserialize(typeof(evGetNextTripList_SM_v2), xml);
                    return NextTrips(request.BusStopShortNames ?? new List<string>(), now);
                case nameof(evGetBusPos_v1):
                    return BusPosition(((evGetBusPos_v1)cEH.Deserialize(typeof(evGetBusPos_v1), xml)).BusId, now);
            }
            return null;
        }

        /// <summary>
        /// The next departures from now (this minute included) at any of the stops, in time order,
        /// from today's trips and from yesterday's that run past midnight. A line's last stop is
        /// its terminus, where nothing departs.
        /// </summary>
        evNextTripList_SM_v1 NextTrips(List<string> shortNames, DateTime now)
        {
            var reply = new evNextTripList_SM_v1 { NoTripsToday = true };
            var departures = new List<(DateTime Time, Timetable Line, int Trip, bool IsLast)>();
            DateTime thisMinute = now.Date.AddHours(now.Hour).AddMinutes(now.Minute);
            foreach (Timetable line in AllLines())
            {
                var calls = line.Stops.Take(line.Stops.Count - 1).Where(s => shortNames.Contains(s.ShortName)).ToList();
                if (calls.Count == 0)
                    continue;
                if (line.Notice != null && !reply.InfoVoyageur.Contains(line.Notice))
                    reply.AddInfoVoyageur(line.Notice);
                if (line.RunsOn(now.Date))
                    reply.NoTripsToday = false;
                foreach (DateTime day in ServiceDays(line, now))
                    foreach (LineStop call in calls)
                        for (int trip = 0; trip < line.TripCount; trip++)
                        {
                            DateTime time = line.Departure(day, trip).AddMinutes(call.Minutes);
                            if (time >= thisMinute)
                                departures.Add((time, line, trip, trip == line.TripCount - 1));
                        }
            }
            var next = departures.OrderBy(d => d.Time).Take(MaxDepartures).ToList();
            foreach (var d in next)
                reply.AddPassage(d.Line.Line, d.Line.Destination, d.Time, d.Line.Tracked ? d.Line.BusId(d.Trip) : 0, d.Line.Capacity(d.Trip));
            reply.LastTrips = next.Any(d => d.IsLast);
            return reply;
        }

        /// <summary>
        /// Where the bus is now: at its line's first stop before its trip starts, then between the two
        /// stops of its trip; null once the trip has ended.
        /// </summary>
        evBusPos_v1 BusPosition(int busId, DateTime now)
        {
            foreach (Timetable line in AllLines().Where(l => l.Tracked))
            {
                int trip = busId - line.BusId(0);
                if (trip < 0 || trip >= line.TripCount)
                    continue;
                foreach (DateTime day in ServiceDays(line, now))
                {
                    DateTime start = line.Departure(day, trip);
                    if (now < start.AddMinutes(line.Stops[0].Minutes))
                    {
                        StopRecord first = line.City.Find(line.Stops[0].ShortName);
                        return new evBusPos_v1(busId, first.X, first.Y);
                    }
                    for (int i = 0; i + 1 < line.Stops.Count; i++)
                    {
                        DateTime from = start.AddMinutes(line.Stops[i].Minutes), to = start.AddMinutes(line.Stops[i + 1].Minutes);
                        if (now < from || now > to)
                            continue;
                        double f = to > from ? (now - from).TotalSeconds / (to - from).TotalSeconds : 0;
                        StopRecord a = line.City.Find(line.Stops[i].ShortName), b = line.City.Find(line.Stops[i + 1].ShortName);
                        return new evBusPos_v1(busId, a.X + f * (b.X - a.X), a.Y + f * (b.Y - a.Y));
                    }
                }
            }
            return null;
        }

        /// <summary>Yesterday (whose late trips may still run) and today, where the line runs.</summary>
        static IEnumerable<DateTime> ServiceDays(Timetable line, DateTime now) =>
            new[] { now.Date.AddDays(-1), now.Date }.Where(line.RunsOn);

        #endregion

        #region Data folder

        IEnumerable<City> Cities() =>
            Directory.GetDirectories(_data).Select(d => LoadCity(Path.GetFileName(d))).Where(c => c != null).OrderBy(c => c.Folder);

        /// <summary>Each tracked line numbers its buses from its own ten thousand, by its place among all lines.</summary>
        IEnumerable<Timetable> AllLines()
        {
            int index = 0;
            foreach (City city in Cities())
                foreach (Timetable line in city.Lines)
                {
                    line.City = city;
                    line.Index = ++index;
                    yield return line;
                }
        }

        City LoadCity(string folder)
        {
            string file = Path.Combine(_data, Path.GetFileName(folder), "city.json");
            if (!File.Exists(file))
                return null;
            var city = JsonConvert.DeserializeObject<City>(File.ReadAllText(file));
            city.Folder = Path.GetFileName(folder);
            return city;
        }

        class City
        {
            [JsonIgnore] public string Folder;
            public string Name;
            public int Version;
            public List<StopRecord> Stops = new List<StopRecord>();
            public List<Timetable> Lines = new List<Timetable>();

            public StopRecord Find(string shortName) => Stops.First(s => s.ShortName == shortName);
        }

        class StopRecord
        {
            public string ShortName;
            public string Name;
            public double X;
            public double Y;
        }

        class LineStop
        {
            public string ShortName;
            public int Minutes;
        }

        /// <summary>A line's timetable: trips from First to Last every Interval minutes, on the ISO week days in Days (1 is Monday).</summary>
        class Timetable
        {
            [JsonIgnore] public City City;
            [JsonIgnore] public int Index;
            public string Line;
            public string Destination;
            public TimeSpan First;
            public TimeSpan Last;
            public int Interval;
            public string Days;
            public bool Tracked;
            public List<BusCapacityEnum> Capacities = new List<BusCapacityEnum>();
            public string Notice;
            public List<LineStop> Stops = new List<LineStop>();

            public int TripCount => (int)((Last - First).TotalMinutes / Interval) + 1;
            public bool RunsOn(DateTime day) => Days.Contains(((int)day.DayOfWeek == 0 ? 7 : (int)day.DayOfWeek).ToString());
            public DateTime Departure(DateTime day, int trip) => day.Add(First).AddMinutes(trip * Interval);
            public int BusId(int trip) => Index * 10000 + trip + 1;
            public BusCapacityEnum Capacity(int trip) => Capacities.Count > 0 ? Capacities[trip % Capacities.Count] : BusCapacityEnum.Free;
        }

        #endregion
    }
}
