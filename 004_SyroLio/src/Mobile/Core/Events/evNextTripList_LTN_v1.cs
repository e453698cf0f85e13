/*
 * Reply listing upcoming passages as parallel lists: index i of Line, DestinationText,
 * DestinationTTS and Time describes one passage. Two flags mark last trips and no trips today.
 * Process passes all of them to the static Event.
 */
using System;
using System.Collections.Generic;

namespace SyroLio.Mobile.Core.Events
{
    public class evNextTripList_LTN_v1 : cEHEvent
    {
        /// <summary>
        /// The lists start empty, so a reply without entries gives empty lists instead of null.
        /// </summary>
        public List<string> Line { get; set; } = new List<string>();
        public List<string> DestinationText { get; set; } = new List<string>();
        public List<string> DestinationTTS { get; set; } = new List<string>();
        public List<DateTime> Time { get; set; } = new List<DateTime>();
        public bool NoTripsToday { get; set; }
        public bool LastTrips { get; set; }

        public evNextTripList_LTN_v1()
        {
            LastTrips = false;
            NoTripsToday = false;
        }

        public delegate void fctOnNextTripList(List<string> ligne, List<string> destinationText, List<string> destinationTTS, List<DateTime> time, bool lastTrips, bool noTripsToday);
        public static event fctOnNextTripList Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(Line, DestinationText, DestinationTTS, Time, LastTrips, NoTripsToday);
        }

        /// <summary>
        /// Adds one entry to each list so all four keep the same length; adding to a single list
        /// directly would shift the passages out of line.
        /// </summary>
        public void AddPassage(string line, string dest, string destTTS, DateTime dateTime)
        {
            Line.Add(line);
            DestinationText.Add(dest);
            DestinationTTS.Add(destTTS);
            Time.Add(dateTime);
        }

    }
}
