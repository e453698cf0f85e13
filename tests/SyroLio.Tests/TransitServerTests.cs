/*
 * Queries the TestServer directly through the app's DataManager and Trip_DA, with no device
 * process. The constructor points DataManager's static HttpClient at the fixture through
 * Device.Network and initialises the event client with the TCP port, so the settings are shared by
 * the whole process. Trip_DA answers through static events. NextTrips and the bus position test
 * therefore subscribe a handler, start the request, await a TaskCompletionSource for at most ten
 * seconds and unsubscribe in finally, so no handler outlives its test.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using SyroLio.Core.Pcl;
using SyroLio.Embedded.Shared.Pcl;
using SyroLio.Mobile.Core;
using Xunit;

namespace SyroLio.Tests
{
    public class TransitServerTests : IClassFixture<TestServer>
    {
        static readonly Trip_DA TripDA = new Trip_DA();
        readonly TestServer _server;

        public TransitServerTests(TestServer server)
        {
            _server = server;
            // Replaces a static, so every DataManager call made afterwards in the process goes to
            // this fixture's server.
            DataManager.HttpClient = new HttpClient(new Device.Network(new Uri($"http://127.0.0.1:{server.HttpPort}/")));
            EventHandlerClient.InitialiseLibrary("127.0.0.1", server.TcpPort);
        }

        [Fact]
        public async Task DataManagerReadsTheDataWebServiceAndFailedRequestsGiveZeroOrNull()
        {
            Assert.Equal(5, await DataManager.GetVersionAsync("Selrirex"));
            var stops = JsonConvert.DeserializeObject<List<BusStops.BusStopSerialisableArg>>(await DataManager.GetPoiAsJsonAsync("Selrirex"));
            Assert.Equal(new[] { "A", "B", "C", "D", "E" }, stops.Select(s => s.ShortName));
            // X is longitude and Y latitude, read back unchanged from city.json.
            Assert.Equal((6.61, 46.50), (stops[1].X, stops[1].Y));
            Assert.Equal(new[] { "L7.png", "L8.png", "L9.png" }, await DataManager.GetPictoList("Selrirex"));
            var picto = new MemoryStream();
            (await DataManager.GetPictoLine("Selrirex", "L7.png")).CopyTo(picto);
            Assert.Equal(new byte[] { 137, 80, 78, 71 }, picto.ToArray());
            Assert.Equal(new[] { Tuple.Create("Selrirex", "Selrirex") }, await DataManager.GetFleetCitiesAsync());
            // The event server's address comes from the data service as host:port text.
            Assert.Equal($"127.0.0.1:{_server.TcpPort}", await DataManager.GetConnectionInfo("Selrirex"));

            // Unknown cities and missing pictograms come back as 0 or null rather than as
            // exceptions.
            Assert.Equal(0, await DataManager.GetVersionAsync("Nowhere"));
            Assert.Null(await DataManager.GetPoiAsJsonAsync("Nowhere"));
            Assert.Null(await DataManager.GetPictoList("Nowhere"));
            Assert.Null(await DataManager.GetPictoLine("Selrirex", "L10.png"));
        }

        [Fact]
        public async Task DeparturesArriveAsPassagesInTimeOrderWithBusesAndCapacities()
        {
            var (passages, notices, lastTrips, noTripsToday) = await NextTrips("A");

            Assert.InRange(passages.Count, 2, 6);
            Assert.Equal(passages.OrderBy(p => p.Horaire).Select(p => p.Horaire), passages.Select(p => p.Horaire));
            // The one-minute slack admits a departure in the minute that has just begun.
            Assert.True(passages.First().Horaire >= DateTime.Now.AddMinutes(-1));
            foreach (Passage p in passages.Where(p => p.Line == "7"))
            {
                int trip = p.BusID - 10001;
                Assert.Equal(p.Horaire.TimeOfDay, TimeSpan.FromMinutes(trip));
                Assert.Equal(trip % 2 == 0 ? BusCapacityEnum.Free : BusCapacityEnum.Full, p.BusCapacity);
                Assert.Equal("Gamma", p.Desc);
            }
            Assert.All(passages.Where(p => p.Line == "8"), p => Assert.Equal((0, BusCapacityEnum.Medium), (p.BusID, p.BusCapacity)));
            Assert.Contains(passages, p => p.Line == "8");
            Assert.Empty(notices);
            // LastTrips must be true exactly when the 23:59 departure, the day's last, is among
            // the passages.
            Assert.Equal(passages.Any(p => p.Horaire.TimeOfDay == new TimeSpan(23, 59, 0)), lastTrips);
            Assert.False(noTripsToday);
        }

        [Fact]
        public async Task AStopWithNoServiceTodayGivesNoTripsTodayAndItsLinesNotices()
        {
            var (passages, notices, _, noTripsToday) = await NextTrips("E");

            Assert.Empty(passages);
            Assert.True(noTripsToday);
            Assert.Equal(new[] { "Ligne 9 : travaux" }, notices);
        }

        [Fact]
        public async Task ARunningBussPositionArrivesBetweenTheStopsOfItsTrip()
        {
            // The first departure from B left A ten minutes earlier, so its bus is on its way.
            int busId = (await NextTrips("B")).Passages.First().BusID;
            // The handler completes with the first position raised; TrySetResult ignores any later
            // events instead of throwing.
            var position = new TaskCompletionSource<(int, double, double)>();
            Trip_DA.fctOnBusPos handler = (id, x, y) => position.TrySetResult((id, x, y));
            Trip_DA.BusPosEvent += handler;
            try
            {
                TripDA.RetrieveBusPos(busId);
                // WaitAsync throws a TimeoutException if no position arrives within ten seconds,
                // failing the test.
                var (id, x, y) = await position.Task.WaitAsync(TimeSpan.FromSeconds(10));
                Assert.Equal(busId, id);
                Assert.InRange(x, 6.60, 6.62);
                Assert.InRange(y, 46.50, 46.51);
            }
            finally
            {
                Trip_DA.BusPosEvent -= handler;
            }
        }

        static async Task<(List<Passage> Passages, List<string> Notices, bool LastTrips, bool NoTripsToday)> NextTrips(string shortName)
        {
            var reply = new TaskCompletionSource<(List<Passage>, List<string>, bool, bool)>();
            // The handler's four arguments become the named tuple that NextTrips returns.
            Trip_DA.fctOnNextTripList handler = (p, i, l, n) => reply.TrySetResult((p, i, l, n));
            Trip_DA.NextTripEvent += handler;
            try
            {
                var stop = new BusStop(shortName);
                // The request carries a stop with just the one short name it was given.
                stop.ShortNames.Add(shortName);
                TripDA.RetrieveNextTrip(stop);
                return await reply.Task.WaitAsync(TimeSpan.FromSeconds(10));
            }
            finally
            {
                Trip_DA.NextTripEvent -= handler;
            }
        }
    }
}
