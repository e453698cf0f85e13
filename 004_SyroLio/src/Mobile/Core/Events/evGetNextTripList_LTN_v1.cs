/*
 * Request for the upcoming trips at a stop, holding the stop name, its short names and a requested
 * row count. Process forwards these with LtnId and the client id to the static Event.
 */
using System;
using System.Collections.Generic;

namespace SyroLio.Mobile.Core.Events
{
    public class evGetNextTripList_LTN_v1 : cEHEvent
    {
        public int LtnId { get; set; }
        public string BusStopName { get; set; }
        public int NbRequestedRows { get; set; }

        public List<string> StopShortNames { get; set; }

        public evGetNextTripList_LTN_v1() { }

        public evGetNextTripList_LTN_v1(int ltnId, int nbRequestedRows, BusStop bs)
        {
            LtnId = ltnId;
            // When bs is null or has no short names, only LtnId is set: the list and the name stay
            // null and NbRequestedRows stays 0 even if a count was passed. bs.ShortNames is read
            // without a null check.
            if(bs!=null && bs.ShortNames.Count > 0)
            {
                StopShortNames = new List<string>();
                StopShortNames.AddRange(bs.ShortNames);
                BusStopName = bs.Name;
                NbRequestedRows = nbRequestedRows;
            }
        }

        public delegate void fctOnGetNextTripList(Guid? clientUID,int ltnId, int nbRequestedRows, List<string> stopShortNames, string BusStopName);
        public static event fctOnGetNextTripList Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID,LtnId,NbRequestedRows, StopShortNames, BusStopName);
        }
    }
}
