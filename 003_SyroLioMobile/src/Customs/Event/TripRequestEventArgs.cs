/*
 * Carries one trip list result: the departures, messages built from traveller info, and the two
 * flags passed to TripRequest.OnNextTripList.
 */
using SyroLio.Mobile.Core;
using System;
using System.Collections.Generic;

namespace SyroLio.Mobile.Customs.Event
{
    public class TripRequestEventArgs : EventArgs
    {
        public List<Passage> prochainpassages { get; set; }
        public bool lasttrips { get; set; }
        public bool notriptoday { get; set; }
        public List<Message> messages { get; set; }
    }
}
