/*
 * Sends trip and bus-position requests to the event server and turns the replies into app-level
 * events. Each Retrieve method opens the shared connection and posts a request. The reply arrives
 * on the receive thread through evNextTripList_SM_v1 or evBusPos_v1. Their handlers close the
 * connection and raise the static NextTripEvent or BusPosEvent, still on that thread.
 */
using System;
using System.Collections.Generic;
using SyroLio.Core.Pcl;
using SyroLio.Mobile.Core.Events;

namespace SyroLio.Mobile.Core
{
    public class Trip_DA
    {
        /// <summary>
        /// The handlers are added to static events, so every instance built stays subscribed and
        /// each reply is handled once per instance.
        /// </summary>
        public Trip_DA()
        {
            evNextTripList_SM_v1.Event += OnNextTripListEvent;
            evBusPos_v1.Event += OnBusStopEvent;
        }

        public delegate void fctOnNextTripList(List<Passage> prochainPassages, List<string> infoVoyageur, bool lastTrips, bool noTripToday);
        public static event fctOnNextTripList NextTripEvent;

        public delegate void fctOnBusPos(int busid, double x, double y);
        public static event fctOnBusPos BusPosEvent;



        public void RetrieveNextTrip(BusStop bs)
        {
            EventHandlerClient.Connected = true;
            new evGetNextTripList_SM_v2(bs).Post();
        }

        public void RetrieveBusPos(int busID)
        {
            EventHandlerClient.Connected = true;
            new evGetBusPos_v1(busID).Post();
        }


        private void OnNextTripListEvent(List<string> line, List<string> description, List<DateTime> time, 
                                            List<int> busId, List<string> infoVoyageur, bool lastTrips, 
                                            bool noTripsToday, List<BusCapacityEnum> busCapacity)
        {
            // The connection closes as soon as a reply arrives, so the next request reconnects.
            EventHandlerClient.Connected = false;
            List<Passage> prochainPass = new List<Passage>();
            // The count of description drives the loop; line, time, busId and busCapacity must be
            // at least as long, or the indexing throws.
            for (int i = 0; i < description.Count; i++)
            {
                prochainPass.Add(new Passage(line[i], description[i], time[i], busId[i], busCapacity[i]));
            }

            if (NextTripEvent != null)
                NextTripEvent(prochainPass, infoVoyageur, lastTrips, noTripsToday);
        }

        private void OnBusStopEvent(int busid, double x, double y)
        {
            EventHandlerClient.Connected = false;
            if (BusPosEvent != null)
                BusPosEvent(busid, x, y);
        }

    }
}
