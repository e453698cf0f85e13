/*
 * Works the app end to end through DeviceSession. Each test starts one or more device processes
 * against the shared TestServer fixture, sends text commands and polls the printed screen with
 * Until until the expected state appears. xUnit builds a new instance for each test, so each test
 * gets its own storage folder. Sessions started within one test share the cache, properties and
 * favourites, which is how the restart tests see what was persisted. FollowTheFirstBus and
 * OpenSearch hold command sequences that several tests repeat, and Dispose removes the folder once
 * the sessions' using blocks have ended.
 */
using System;
using System.IO;
using System.Text.RegularExpressions;
using Xunit;

namespace SyroLio.Tests
{
    /// <summary>The app's jobs, worked through the device stand-in as a user would.</summary>
    public sealed class DeviceTests : IClassFixture<TestServer>, IDisposable
    {
        readonly TestServer _server;
        /// <summary>
        /// A new GUID for each instance keeps tests apart; this class never creates the folder
        /// itself, which is why Dispose checks that it exists.
        /// </summary>
        readonly string _storage = Path.Combine(Path.GetTempPath(), "syrolio-device-" + Guid.NewGuid());

        public DeviceTests(TestServer server)
        {
            _server = server;
        }

        public void Dispose()
        {
            // A test whose device wrote nothing leaves no folder, and Directory.Delete throws on a
            // missing path.
            if (Directory.Exists(_storage))
                Directory.Delete(_storage, true);
        }

        /// <summary>
        /// Every session of one test points at the same folder, so a later session starts from what
        /// earlier ones saved.
        /// </summary>
        DeviceSession Start(params string[] options) => new DeviceSession(_server, _storage, options);

        /// <summary>
        /// The map page is recognised by the heading the device prints at the top of its screen
        /// dump.
        /// </summary>
        static bool OnMap(string screen) => screen.StartsWith("== MainPage");

        /// <summary>
        /// Do returns at the next prompt, not when data has loaded, so each Until waits for the
        /// content that the following command acts on.
        /// </summary>
        static string FollowTheFirstBus(DeviceSession device, string pin)
        {
            device.Until(OnMap);
            device.Do("pin " + pin);
            device.Until(s => s.Contains("itemListView2 list:"));
            device.Do("select itemListView2 0");
            return device.Until(s => s.Contains("bus marker at"));
        }

        /// <summary>
        /// Focusing the search bar switches to the search page, and the first dump of that page is
        /// returned.
        /// </summary>
        static string OpenSearch(DeviceSession device)
        {
            device.Do("focus searchBar");
            return device.Until(s => s.StartsWith("== SmartList"));
        }

        [Fact]
        public void StartUpDownloadsANewerVersionOnceAndShowsAPinAStop()
        {
            using (var device = Start())
            {
                string screen = device.Until(OnMap);
                // The storage is fresh, so every pin must start as not favourite.
                foreach (string pin in new[] { "Alpha (A)", "Bêta (B)", "Gamma (C)", "Delta (D)", "Epsilon (E)" })
                    Assert.Contains("pin " + pin + " not favourite", screen);
            }
            string cache = Path.Combine(_storage, "Cache");
            Assert.Equal("5", File.ReadAllText(Path.Combine(cache, "version.json")));
            Assert.All(new[] { "L7.png", "L8.png", "L9.png" }, picto => Assert.True(File.Exists(Path.Combine(cache, picto))));
            // Recorded before the second start; an unchanged write time afterwards shows that the
            // second session did not download the POI data again.
            DateTime downloaded = File.GetLastWriteTimeUtc(Path.Combine(cache, "poi.json"));

            using (var device = Start())
                device.Until(OnMap);
            Assert.Equal(downloaded, File.GetLastWriteTimeUtc(Path.Combine(cache, "poi.json")));
        }

        [Fact]
        public void StartUpWithTheServerDownShowsTheDownloadError()
        {
            // The extra option names a data service on loopback port 1, where the fixture serves
            // nothing, so the download fails.
            using (var device = Start("--data-service", "http://127.0.0.1:1/"))
                device.Until(s => s.Contains("alert: Erreur / Impossible de télécharger la dernière version des données."));
        }

        [Fact]
        public void StartUpOfflineAsksForWifiAndDecliningClosesTheApp()
        {
            using (var device = Start("--network", "off"))
            {
                // Offline, the app first offers Wi-Fi. Cancelling leads to a second alert, and
                // accepting that one closes the app, which HasExited then waits up to ten seconds
                // to confirm.
                device.Until(s => s.Contains("alert: Aucune connexion internet / Voulez-vous activer le wifi ?"));
                device.Do("cancel");
                device.Until(s => s.Contains("alert: Connexion requise"));
                Assert.Contains("app closed", device.Do("accept"));
                Assert.True(device.HasExited);
            }
        }

        [Fact]
        public void TappingAPinShowsTheStopsDeparturesAndMessagesAndUpdatesRecents()
        {
            using (var device = Start())
            {
                device.Until(OnMap);
                device.Do("pin A");
                string screen = device.Until(s => Regex.IsMatch(s, "itemListView2 list: [2-6] rows"));
                Assert.Contains("next_departure_label Alpha", screen);
                Assert.Matches(@"LastUpdateLabel @\d\d:\d\d", screen);
                Assert.Matches(@"\[0\] L[78]\.png \| [78] \| (Gamma|Delta) \| (Imm\.|\d+ mn)", screen);
                Assert.Matches(@"L7\.png \| 7 \| Gamma \| [^|]+ \| tracking48\.png \| QuantaBus_(vert|orange)64x64_72\.png", screen);
                Assert.Matches(@"L8\.png \| 8 \| Delta \| [^|]+ \| QuantaBus_jaune64x64_72\.png", screen);
                Assert.Contains("pin Alpha (A) not favourite, open", screen);

                device.Do("pin E");
                screen = device.Until(s => s.Contains("next_departure_label Epsilon") && s.Contains("itemListViewMessages list: 2 rows"));
                Assert.Contains("[0] Message 1/2 - Arrêt non desservi aujourd'hui", screen);
                Assert.Contains("[1] Message 2/2 - Ligne 9 : travaux", screen);
            }
            // Recents are stored as a JSON string nested inside properties.json with the newest
            // first, so E, visited last, comes before A.
            Assert.Contains("\"recents\":\"[\\\"E\\\",\\\"A\\\"]\"", File.ReadAllText(Path.Combine(_storage, "properties.json")));
        }

        [Fact]
        public void SelectingADepartureWithABusShowsTheBusUntilTheMapIsTapped()
        {
            using (var device = Start())
            {
                string screen = FollowTheFirstBus(device, "B");
                // Latitude is printed first and longitude second, the reverse of the server's X
                // and Y order.
                var bus = Regex.Match(screen, @"bus marker at (\d+\.\d+), (\d+\.\d+)");
                // The first bus at Bêta left Alpha ten minutes before, and goes on to Gamma.
                Assert.InRange(double.Parse(bus.Groups[1].Value), 46.50, 46.51);
                Assert.InRange(double.Parse(bus.Groups[2].Value), 6.60, 6.62);
                // The centre is compared as the exact printed text of the marker coordinates, so
                // the map must follow the bus itself.
                Assert.Contains($"map: centre {bus.Groups[1].Value}, {bus.Groups[2].Value}, radius 322 m", screen);

                device.Do("map");
                // Tapping the map must clear both the bus marker and the departures list.
                device.Until(s => !s.Contains("bus marker") && !s.Contains("itemListView2"));
            }
        }

        [Fact]
        public void SearchListsFavouritesNearestAndRecentsAndFiltersIgnoringCaseAndAccents()
        {
            using (var device = Start())
            {
                device.Until(OnMap);
                device.Do("pin E");
                // Visiting E puts it in the recents, and the GPS fix next to Alpha at 46.50, 6.60
                // makes Alpha the nearest stop.
                device.Do("gps 46.5001 6.6001");
                string screen = OpenSearch(device);
                // Carriage returns are stripped so the newline-anchored patterns match on any
                // platform; the close list runs Alpha, Bêta, Gamma, from nearest to farthest.
                Assert.Matches(@"closeList list: 3 rows\n  \[0\] Alpha \| \d+ m \| star: FavoriteNO.png\n  \[1\] Bêta \|[^\n]+\n  \[2\] Gamma \|", screen.Replace("\r", ""));
                Assert.Contains("recentList list: 1 rows\n  [0] Epsilon", screen.Replace("\r", ""));

                // BETA must still find Bêta, which shows the filter ignores both case and accents.
                Assert.Matches(@"itemListView1 list: 1 rows\n  \[0\] Bêta", device.Do("type searchBar BETA") + device.Do("screen").Replace("\r", ""));
                device.Do("type searchBar ta");
                Assert.Contains("[0] Bêta", device.Do("screen"));
                // With the filter "ta" the rows are Bêta and Delta, so star 1 makes Delta a
                // favourite. The rerun filter then lists Delta first with a filled star, which
                // leaves Bêta as row 1 for the selection below.
                device.Do("tap star 1");
                device.Do("type searchBar TA");
                Assert.Matches(@"\[0\] Delta \| [^|]+ \| star: Favorite.png", device.Do("screen"));

                device.Do("select itemListView1 1");
                // Selecting a search result returns to the map with that stop's departures open.
                screen = device.Until(s => OnMap(s) && s.Contains("next_departure_label Bêta") && s.Contains("itemListView2 list:"));
                Assert.Contains("pin Bêta (B) not favourite, open", screen);
            }
        }

        [Fact]
        public void TappingAStarTogglesTheFavouriteAcrossRestartsAndRecoloursThePin()
        {
            using (var device = Start())
            {
                device.Until(OnMap);
                OpenSearch(device);
                // The first row of closeList is Alpha. Starring it adds a favourites list, where
                // N/A stands in place of a distance.
                device.Do("tap closeList.star 0");
                Assert.Contains("favoriteList list: 1 rows\n  [0] Alpha | N/A | star: Favorite.png", device.Do("screen").Replace("\r", ""));
                device.Do("back");
                Assert.Contains("pin Alpha (A) favourite, open", device.Until(OnMap));
            }
            // A new process over the same storage must still show the favourite. Unstarring it
            // there removes the favourites list, and the third start checks that this removal was
            // persisted too.
            using (var device = Start())
            {
                Assert.Contains("pin Alpha (A) favourite", device.Until(OnMap));
                OpenSearch(device);
                device.Do("tap favoriteList.star 0");
                Assert.DoesNotContain("favoriteList", device.Do("screen"));
            }
            using (var device = Start())
                Assert.Contains("pin Alpha (A) not favourite", device.Until(OnMap));
        }

        [Fact]
        public void TheIconBesideTheSearchBarOpensTheOperatorsSite()
        {
            using (var device = Start())
            {
                device.Until(OnMap);
                // The tap produces a browser action instead of a page change, read straight from
                // the command's output.
                Assert.Contains("browser: opens http://www.transit-operator.example/", device.Do("tap iconSearchBar"));
            }
        }

        [Fact]
        public void SleepStopsTheGpsAndResumeAsksForTheBusAgain()
        {
            using (var device = Start())
            {
                // Only the marker line is kept, so a later screen counts as refreshed only when
                // the bus has moved.
                string before = Regex.Match(FollowTheFirstBus(device, "B"), "bus marker at .*").Value;

                device.Do("sleep");
                string screen = device.Do("screen");
                Assert.Contains("GPS stopped", screen);
                Assert.DoesNotContain("showing the user", screen);

                // The pause lets time pass, so the bus position reported after resume can differ
                // from the one seen before sleeping.
                device.Do("wait 1.5");
                device.Do("resume");
                screen = device.Until(s => s.Contains("bus marker at") && Regex.Match(s, "bus marker at .*").Value != before);
                Assert.Contains("GPS listening", screen);
                Assert.Contains("showing the user", screen);
            }
        }
    }
}
