/*
 * Carries the bus id and coordinates that TripRequest.OnBusPos passes to subscribers.
 */
using System;

namespace SyroLio.Mobile.Customs.Event
{
    public class BusPosRequestEventArgs : EventArgs
    {
        public int Busid { get; set; }
        public double X { get; set; } 
        public double Y { get; set; }
    }
}
