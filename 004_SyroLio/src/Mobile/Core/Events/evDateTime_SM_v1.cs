/*
 * Message, marked obsolete, that carries a date and time. Process passes the client id and
 * CurDateTime to its own static Event, which is separate from the LTN variant's.
 */
using System;

namespace SyroLio.Mobile.Core.Events
{
    [Obsolete("Marqué obsolete en 17.4")]
    public class evDateTime_SM_v1 : cEHEvent
    {
        public evDateTime_SM_v1() { }

        public DateTime CurDateTime { get; set; }

        public delegate void fctOnDateTime(Guid? clientUID, DateTime curDateTime);
        public static event fctOnDateTime Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID,CurDateTime);
        }
    }
}
