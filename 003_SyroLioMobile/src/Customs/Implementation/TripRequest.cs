/*
 * Holds the server address, port, city and client URL of the latest constructed instance, and
 * forwards trip and bus position requests to the ITripRequest resolved by DependencyService.
 * Results come back through OnNextTripList and OnBusPos, which raise events for subscribers.
 */
using SyroLio.Mobile.Core;
using SyroLio.Mobile.Customs.Event;
using SyroLio.Mobile.Customs.Interface;
using System;
using System.Collections.Generic;
using Xamarin.Forms;

namespace SyroLio.Mobile.Customs.Implementation
{
    public class TripRequest : ITripRequest
    {
        public TripRequest(string url, int port, string city, string clientUrl)
        {
            // Each construction replaces Instance, so the latest one wins.
            Instance = this;
            Url = url;
            Port = port;
            City = city;
            ClientUrl = clientUrl;
        }

        public static TripRequest Instance { get; private set; }

        public string Url { get; }
        public int Port { get; }
        public string City { get; }
        public string ClientUrl { get; }

        public void getTrip(BusStop bs)
        {
            DependencyService.Get<ITripRequest>().getTrip(bs);
        }

        public void getBusPos(int busID)
        {
            // Ids of zero or below send no request.
            if (busID > 0)
                DependencyService.Get<ITripRequest>().getBusPos(busID);
        }


        public event EventHandler<TripRequestEventArgs> OnNextTripListEvent;
        public event EventHandler<BusPosRequestEventArgs> OnBusPosEvent;

        /// <summary>
        /// Every traveller info string becomes a warning message, shown in dark orange; a null list
        /// throws.
        /// </summary>
        public void OnNextTripList(List<Passage> prochainpassages, List<string> infoVoyageur, bool lasttrips, bool notriptoday)
        {
            var args = new TripRequestEventArgs() { prochainpassages = prochainpassages, lasttrips = lasttrips, notriptoday = notriptoday };
            args.messages = new List<Message>();
            foreach (string s in infoVoyageur)
            {
                args.messages.Add(new Message(s, MsgType.Avertissement));
            }

            OnNextTripListEvent?.Invoke(this, args);
        }

        public void OnBusPos(int busid, double x, double y)
        {
            OnBusPosEvent?.Invoke(this, new BusPosRequestEventArgs() { Busid = busid, X = x, Y = y });
        }

    }
}
