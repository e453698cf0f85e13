/*
 * Registered as the Xamarin.Forms dependency for ITripRequest, it passes requests from the shared
 * TripRequest singleton to Trip_DA and sends Trip_DA's results back to that singleton. The
 * constructor reads the server address and port from the singleton, configures EventHandlerClient,
 * and subscribes to Trip_DA's static events before it creates its Trip_DA.
 */
using System.Collections.Generic;
using SyroLio.Mobile.Customs.Interface;
using SyroLio.Mobile.Customs.Implementation;
using SyroLio.Mobile.Core;

[assembly: Xamarin.Forms.Dependency(typeof(SyroLio.Mobile.Core.CustomTripRequest))]

namespace SyroLio.Mobile.Core
{
    class CustomTripRequest : ITripRequest
    {
        private readonly Trip_DA _tripda;
        public CustomTripRequest()
        {
            SyroLio.Mobile.Customs.Implementation.TripRequest instance = SyroLio.Mobile.Customs.Implementation.TripRequest.Instance;

            // InitialiseLibrary also closes any open connection, so building another instance
            // resets the socket.
            EventHandlerClient.InitialiseLibrary(instance.Url, instance.Port);
            // NextTripEvent and BusPosEvent are static, so each instance built adds its own
            // handlers, and every result is forwarded once per instance.
            Trip_DA.NextTripEvent += OnNextTripListEvent;
            Trip_DA.BusPosEvent += OnBusPosEvent;
            _tripda = new Trip_DA();

        }

        public void getTrip(BusStop bs)
        {
            _tripda.RetrieveNextTrip(bs);
        }

        public void getBusPos(int busID)
        {
            _tripda.RetrieveBusPos(busID);
        }

        private void OnBusPosEvent(int busid, double x, double y)
        {
            SyroLio.Mobile.Customs.Implementation.TripRequest.Instance.OnBusPos(busid, x, y);
        }

        private void OnNextTripListEvent(List<Passage> prochainpassages, List<string> infoVoyageur, bool lasttrips, bool notriptoday)
        {
            SyroLio.Mobile.Customs.Implementation.TripRequest.Instance.OnNextTripList(prochainpassages, infoVoyageur, lasttrips, notriptoday);        
        }
    }

}
