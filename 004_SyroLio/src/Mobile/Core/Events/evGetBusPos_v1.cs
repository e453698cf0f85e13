/*
 * Request for a bus's position, sent by Trip_DA.RetrieveBusPos with the bus id. When one is
 * received, Process raises the static Event with the client id and BusId.
 */
using System;

namespace SyroLio.Mobile.Core.Events
{
    public class evGetBusPos_v1 : cEHEvent
    {
        public evGetBusPos_v1() { }

        public evGetBusPos_v1(int busId)
        {
            BusId = busId;
        }

        public int BusId { get; set; }

        public delegate void fctOnGetBusPos(Guid? clientUID, int busId );
        public static event fctOnGetBusPos Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID, BusId);
        }
    }
}
