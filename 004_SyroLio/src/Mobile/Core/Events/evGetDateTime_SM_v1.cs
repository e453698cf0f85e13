/*
 * Obsolete request for the date and time with no fields; Process raises its own static Event with
 * the client id.
 */
using System;

namespace SyroLio.Mobile.Core.Events
{
    [Obsolete("Marqué obsolete en 17.4")]
    public class evGetDateTime_SM_v1 : cEHEvent
    {
        public evGetDateTime_SM_v1() { }

        public delegate void fctOnGetDateTime(Guid? clientUID);
        public static event fctOnGetDateTime Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID);
        }
    }
}
