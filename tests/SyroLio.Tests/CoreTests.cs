/*
 * Checks the shared core code: both distance helpers, the names of traffic-light frame subtypes,
 * stop-name normalization and the merging of stop records loaded from JSON, the distance and
 * departure texts, XML round trips of events, and how CustomTimer behaves when restarted. Some
 * tests change static state, such as Xamarin.Forms Device.PlatformServices, and the assembly
 * attribute runs the tests one at a time so these changes cannot reach a test running alongside.
 * The timer test installs a DispatchProxy whose TimerLoops target records every loop handed to it,
 * so the test can tick those loops by hand.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using SyroLio.Core.Pcl;
using SyroLio.Mobile.Core;
using SyroLio.Mobile.Core.Events;
using SyroLio.Mobile.Customs.Implementation;
using Xamarin.Forms.Internals;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SyroLio.Tests
{
    public class CoreTests
    {
        /// <summary>
        /// The helpers in both namespaces are held to the same numbers. Going 0.01° east at 46°
        /// comes to 0.01·π/180·6378137·cos 46°, about 773.3 m, checked to six decimals. A zero
        /// coordinate on either point stands for a missing fix and gives double.MaxValue.
        /// </summary>
        [Fact]
        public void BothDistanceHelpersMeasureMetresAndTreatZeroAsNoFix()
        {
            // 0.01 degree of latitude is about 1113 m; at 46° a degree of longitude is cos(46°) of that.
            Assert.Equal(1113.2, SyroLio.Core.Pcl.DistanceHelper.ComputeDistance(6.6, 46.5, 6.6, 46.51), 1);
            Assert.Equal(1113.2, SyroLio.Mobile.Core.DistanceHelper.ComputeDistance(6.6, 46.5, 6.6, 46.51), 1);
            double eastward = 0.01 * Math.PI / 180 * 6378137.0 * Math.Cos(46 * Math.PI / 180);
            Assert.Equal(eastward, SyroLio.Core.Pcl.DistanceHelper.ComputeDistance(6.6, 46, 6.61, 46), 6);
            Assert.Equal(eastward, SyroLio.Mobile.Core.DistanceHelper.ComputeDistance(6.6, 46, 6.61, 46), 6);
            Assert.Equal(double.MaxValue, SyroLio.Core.Pcl.DistanceHelper.ComputeDistance(0, 46.5, 6.6, 46.51));
            Assert.Equal(double.MaxValue, SyroLio.Mobile.Core.DistanceHelper.ComputeDistance(6.6, 46.5, 6.6, 0));
        }

        [Fact]
        public void TrafficLightSubtypesAreNamedByValue()
        {
            // The test expects the traffic-light names to come from the subtype's value, so a
            // member of another frame type with that value names a traffic-light subtype here: for
            // example, DUTY_ON_DRIVER_CHANGE under TRAFFICLIGHT gives TRAFFICLIGHT_CHECKPOINT.
            Assert.Equal("TRAFFICLIGHT_ENTRY", EciFrameHelper.SubTypeFrame_ToString(FrameTypes.TRAFFICLIGHT, FrameSubtypes.TRAFFICLIGHT_ENTRY));
            Assert.Equal("TRAFFICLIGHT_CHECKPOINT", EciFrameHelper.SubTypeFrame_ToString(FrameTypes.TRAFFICLIGHT, FrameSubtypes.DUTY_ON_DRIVER_CHANGE));
            Assert.Equal("TRAFFICLIGHT_EXIT", EciFrameHelper.SubTypeFrame_ToString(FrameTypes.TRAFFICLIGHT, FrameSubtypes.STOP_ENTRY));
            Assert.Equal("TRAFFICLIGHT_ACK", EciFrameHelper.SubTypeFrame_ToString(FrameTypes.TRAFFICLIGHT, FrameSubtypes.MESSAGE_TEXT_INSTRUCTION));
            // Frame types other than TRAFFICLIGHT fall back to the subtype's own enum name.
            Assert.Equal(FrameSubtypes.DUTY_OFF.ToString(), EciFrameHelper.SubTypeFrame_ToString(FrameTypes.BUS_DUTY, FrameSubtypes.DUTY_OFF));
        }

        [Fact]
        public void StopNamesAreNormalized()
        {
            // Expected: an apostrophe becomes a space, small words such as rue, de, du and l stay
            // lower case even at the start of the name, each part of a hyphenated word is
            // capitalized, and null gives an empty string.
            Assert.Equal("Gare de l Est", BusStop.NormalizeStopName("GARE DE L'EST"));
            Assert.Equal("rue du Lac-Bleu", BusStop.NormalizeStopName("rue DU lac-bleu"));
            Assert.Equal("", BusStop.NormalizeStopName(null));
            // The constructor applies the same normalization to the name it is given.
            Assert.Equal("Place des Arts", new BusStop("PLACE DES ARTS").Name);
        }

        [Fact]
        public void LoadingPoiJsonMergesRecordsOfOneNameKeepingTheFirstPosition()
        {
            var stops = new BusStops();
            // GARE and Gare differ only in case, so they are expected to merge into one stop that
            // holds both short names in load order. Chêne stays separate, which makes two stops in
            // all.
            stops.Load("[{\"ShortName\":\"GAR1\",\"Name\":\"GARE\",\"X\":6.63,\"Y\":46.51}," +
                       "{\"ShortName\":\"CHE\",\"Name\":\"Chêne\",\"X\":6.64,\"Y\":46.52}," +
                       "{\"ShortName\":\"GAR2\",\"Name\":\"Gare\",\"X\":6.65,\"Y\":46.53}]");

            Assert.Equal(2, stops.StopList.Count);
            BusStop gare = stops.GetBusStopByShortName("GAR2");
            Assert.Equal(new[] { "GAR1", "GAR2" }, gare.ShortNames);
            // The merged stop keeps the position of GAR1, the first record, not that of GAR2.
            Assert.Equal((6.63, 46.51), (gare.X, gare.Y));
            // Lookup by name ignores case and returns the very same object.
            Assert.Same(gare, stops.GetBusStopByName("gare"));
            Assert.Equal("Chêne", stops.GetBusStopByShortName("CHE").Name);
        }

        [Fact]
        public void DistancesAreShownInMetresOrKilometresAndStopsWithoutPositionSortLast()
        {
            var culture = CultureInfo.CurrentCulture;
            // The invariant culture fixes the decimal point in 1.2 km, and the finally block
            // restores the caller's culture.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                var stops = new BusStops();
                var far = new BusStop("Far") { X = 6.6, Y = 46.511 };
                // Unplaced keeps zero coordinates, which the distance helpers treat as no fix, so
                // it sorts last and shows N/A.
                var unplaced = new BusStop("Unplaced");
                // Seen from (6.6, 46.5), Near lies 0.0076° north, about 846 m away, and Far lies
                // 0.011° north, about 1224.5 m away, which shows as 1.2 km.
                var near = new BusStop("Near") { X = 6.6, Y = 46.5076 };
                stops.StopList.AddRange(new[] { unplaced, far, near });

                // Before SortByDistance runs, no distance has been set, so the text is N/A.
                Assert.Equal("N/A", near.Distance_HR);
                stops.SortByDistance(6.6, 46.5);

                Assert.Equal(new[] { near, far, unplaced }, stops.StopList);
                Assert.Equal("846 m", near.Distance_HR);
                Assert.Equal("1.2 km", far.Distance_HR);
                Assert.Equal("N/A", unplaced.Distance_HR);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void DepartureTimesShowClockMinutesOrImminent()
        {
            // A departure 45 minutes away shows its clock time. Both 30 seconds ahead and 3
            // minutes past show Imm.
            var later = new Passage("12", "Gare", DateTime.Now.AddMinutes(45), 0, BusCapacityEnum.Free);
            Assert.Equal(later.Horaire.ToString("HH:mm"), later.Horaire_HR);
            // A little under 7.6 minutes remain when the text is read, which still gives 8 mn.
            Assert.Equal("8 mn", new Passage("12", "Gare", DateTime.Now.AddMinutes(7.6), 0, BusCapacityEnum.Free).Horaire_HR);
            Assert.Equal("Imm.", new Passage("12", "Gare", DateTime.Now.AddSeconds(30), 0, BusCapacityEnum.Free).Horaire_HR);
            Assert.Equal("Imm.", new Passage("12", "Gare", DateTime.Now.AddMinutes(-3), 0, BusCapacityEnum.Free).Horaire_HR);
            // A Passage built without arguments has an empty departure text.
            Assert.Equal("", new Passage().Horaire_HR);
            // The picture name is L, then the line, then .png.
            Assert.Equal("L12.png", new Passage("12", "Gare", DateTime.Now, 0, BusCapacityEnum.Free).ImageLine);
        }

        [Fact]
        public void AnEventSurvivesSerializeThenDeserialize()
        {
            var sent = new evNextTripList_SM_v1 { LastTrips = true };
            var at = new DateTime(2026, 12, 13, 14, 5, 0);
            sent.AddPassage("12", "Gare", at, 7, BusCapacityEnum.Full);
            sent.AddInfoVoyageur("Travaux rue du Lac");

            string xml = sent.Serialize();
            // After the XML declaration, the root element carries the event class name, which is
            // the name the event server's frame pattern captures and switches on.
            Assert.StartsWith("<evNextTripList_SM_v1", xml.Substring(xml.IndexOf("?>") + 2));
            var received = (evNextTripList_SM_v1)cEH.Deserialize(typeof(evNextTripList_SM_v1), xml);

            Assert.Equal(new[] { "12" }, received.Line);
            Assert.Equal(new[] { at }, received.Time);
            Assert.Equal(new[] { 7 }, received.BusId);
            Assert.Equal(new[] { BusCapacityEnum.Full }, received.BusCapacity);
            Assert.Equal(new[] { "Travaux rue du Lac" }, received.InfoVoyageur);
            Assert.True(received.LastTrips);
            // NoTripsToday was never set, so it comes back false.
            Assert.False(received.NoTripsToday);
            // Malformed XML is expected to raise ApplicationException.
            Assert.Throws<ApplicationException>(() => cEH.Deserialize(typeof(evBusPos_v1), "<nope"));

            var withoutTts = new evNextTripList_LTN_v1();
            withoutTts.AddPassage("12", "Gare", null, at);
            var receivedWithoutTts = (evNextTripList_LTN_v1)cEH.Deserialize(typeof(evNextTripList_LTN_v1), withoutTts.Serialize());
            // A null TTS text must come back as a null entry, not as an empty string.
            Assert.Equal(new string[] { null }, receivedWithoutTts.DestinationTTS);
        }

        [Fact]
        public void ATimerStoppedAndStartedAgainWithinItsIntervalKeepsOneLoop()
        {
            // Every call on the proxy reaches TimerLoops.Invoke, so once it is set as
            // Device.PlatformServices, it receives the loops passed to Device.StartTimer.
            var platform = DispatchProxy.Create<IPlatformServices, TimerLoops>();
            Xamarin.Forms.Device.PlatformServices = platform;
            int ticks = 0;
            var timer = new CustomTimer();
            timer.InitTimer(() => true, () => ++ticks > 0);
            // Stopping and starting again before any tick leaves two loops registered with the
            // platform.
            timer.StopTimer();
            timer.StartTimer();

            var loops = ((TimerLoops)(object)platform).Loops;
            // On its next tick, the older loop must end itself without calling the tick callback.
            // The newer loop keeps running and ticks once.
            Assert.False(loops[0]());
            Assert.True(loops[1]());
            Assert.Equal(1, ticks);
        }

        /// <summary>Keeps the loops that Device.StartTimer is given, for the test to tick.</summary>
        public class TimerLoops : DispatchProxy
        {
            public readonly List<Func<bool>> Loops = new List<Func<bool>>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                // Every call is taken as StartTimer(TimeSpan, Func<bool>), with its second
                // argument as the loop callback; null serves as the void return.
                Loops.Add((Func<bool>)args[1]);
                return null;
            }
        }
    }
}
