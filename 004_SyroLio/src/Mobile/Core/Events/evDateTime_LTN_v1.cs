/*
 * Message that carries a date and time. Process forwards it with the client id to subscribers of
 * the static Event and does nothing when there are none.
 */
using System;

namespace SyroLio.Mobile.Core.Events
{
    public class evDateTime_LTN_v1 : cEHEvent
    {
        public evDateTime_LTN_v1() { }

        public DateTime CurDateTime { get; set; }

        public delegate void fctOnDateTime(Guid? clientUID, DateTime curDateTime);
        public static event fctOnDateTime Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID,CurDateTime);
        }
    }
}
