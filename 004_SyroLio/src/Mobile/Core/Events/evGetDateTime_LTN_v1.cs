/*
 * Request for the current date and time with no fields; Process raises the static Event with the
 * client id.
 */
using System;

namespace SyroLio.Mobile.Core.Events
{
    public class evGetDateTime_LTN_v1 : cEHEvent
    {
        public evGetDateTime_LTN_v1() { }

        public delegate void fctOnGetDateTime(Guid? clientUID);
        public static event fctOnGetDateTime Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID);
        }
    }
}
