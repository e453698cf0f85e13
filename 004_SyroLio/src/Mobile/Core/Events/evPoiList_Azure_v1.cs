/*
 * Reply that lists stops as BusStopSerialisableArg entries; Process passes the client id and the
 * list to the static Event.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace SyroLio.Mobile.Core.Events
{
    public class evPoiList_Azure_v1 : cEHEvent
    {
        public List<BusStopSerialisableArg> Stops { get; set; } = new List<BusStopSerialisableArg>();

        public delegate void fctOnPoiList(Guid? clientUID, List<BusStopSerialisableArg> stops);
        public static event fctOnPoiList Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID, Stops);
        }

        /// <summary>
        /// Appends to Stops without checking for duplicates.
        /// </summary>
        public void AddStop(BusStopSerialisableArg bs)
        {
            Stops.Add(bs);
        }

        public evPoiList_Azure_v1() { }
    }

    /// <summary>
    /// Serializable stop record with a short name, a display name and X and Y coordinates. The
    /// parameterless constructor lets XmlSerializer build it.
    /// </summary>
    public class BusStopSerialisableArg
    {
        public BusStopSerialisableArg() { }
        public BusStopSerialisableArg(string shortName, string name, double x, double y)
        {
            ShortName = shortName;
            Name = name;
            X = x;
            Y = y;
        }
        public string ShortName { get; set; }
        public string Name { get; set; }
        public double X { get; set; }
        public double Y { get; set; }
    }
}
