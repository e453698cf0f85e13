/*
 * Reply with upcoming passages as parallel lists: each index across Line, Description, Time, BusId
 * and BusCapacity is one passage. It also holds free-text traveller information and two flags.
 * Process passes everything to the static Event, which Trip_DA turns into Passage objects.
 */
using System;
using System.Collections.Generic;
using SyroLio.Core.Pcl;

namespace SyroLio.Mobile.Core.Events
{
    public class evNextTripList_SM_v1 : cEHEvent
    {
        public List<string> Line { get; set; } = new List<string>();
        public List<string> Description { get; set; } = new List<string>();
        public List<DateTime> Time { get; set; } = new List<DateTime>();
        public List<int> BusId { get; set; } = new List<int>();
        public List<BusCapacityEnum> BusCapacity { get; set; } = new List<BusCapacityEnum>();

        /// <summary>
        /// InfoVoyageur is not indexed like the passages and can have any length.
        /// </summary>
        public List<string> InfoVoyageur { get; set; } = new List<string>();

        public bool NoTripsToday { get; set; }
        public bool LastTrips { get; set; }

        public evNextTripList_SM_v1()
        {
            LastTrips = false;
            NoTripsToday = false;
        }

        public delegate void fctOnNextTripList(List<string> line, List<string> description, List<DateTime> time, List<int> busId, List<string> infoVoyageur, bool lastTrips, bool noTripsToday, List<BusCapacityEnum> busCapacity);
        public static event fctOnNextTripList Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(Line, Description, Time, BusId, InfoVoyageur, LastTrips, NoTripsToday, BusCapacity);
        }

        /// <summary>
        /// Adds to all five passage lists at once so Trip_DA can read them by the same index;
        /// Trip_DA loops over the count of Description.
        /// </summary>
        public void AddPassage(string line, string desc, DateTime dateTime, int busId, BusCapacityEnum busCapacity)
        {
            Line.Add(line);
            Description.Add(desc);
            Time.Add(dateTime);
            BusId.Add(busId);
            BusCapacity.Add(busCapacity);
        }

        public void AddInfoVoyageur(string info)
        {
            InfoVoyageur.Add(info);
        }

    }
}
