/*
 * Server message that carries a bus position. Process raises the static Event with the bus id and
 * coordinates, and Trip_DA listens to that event.
 */
using System;
using SyroLio.Core.Pcl;

namespace SyroLio.Mobile.Core.Events
{
    public class evBusPos_v1 : cEHEvent
    {
        /// <summary>
        /// XmlSerializer needs this parameterless constructor to build instances.
        /// </summary>
        public evBusPos_v1() { }

        public evBusPos_v1(int busId, double x, double y)
        {
            BusId = busId;
            X = x;
            Y = y;
        }

        public int BusId { get; set; }
        public double X { get; set; }
        public double Y { get; set; }

        public delegate void fctOnBusPos(int busId, double x, double y);
        public static event fctOnBusPos Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(BusId, X, Y);
        }
    }
}
