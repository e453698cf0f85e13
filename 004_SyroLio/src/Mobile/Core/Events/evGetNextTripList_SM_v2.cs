/*
 * Request for the upcoming trips at a stop by its short names, sent by Trip_DA.RetrieveNextTrip;
 * Process raises the static Event with the client id and the names.
 */
using System;
using System.Collections.Generic;

namespace SyroLio.Mobile.Core.Events
{
    public class evGetNextTripList_SM_v2 : cEHEvent
    {
        public List<string> BusStopShortNames { get; set; }
            
        public evGetNextTripList_SM_v2() { }

        public evGetNextTripList_SM_v2(BusStop bs)
        {
            // For a null stop, or one with no short names, the list stays null, so the request
            // goes out without any names.
            if (bs != null && bs.ShortNames.Count > 0)
            {
                BusStopShortNames = new List<string>();
                BusStopShortNames.AddRange(bs.ShortNames);
            }
        }

        public delegate void fctOnGetNextTripList(Guid? clientUID, List<string> busStopShortNames);
        public static event fctOnGetNextTripList Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID, BusStopShortNames);
        }
    }
}
