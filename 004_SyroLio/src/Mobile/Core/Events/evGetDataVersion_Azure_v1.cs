/*
 * Request for the data version that carries no fields; Process only raises the static Event with
 * the client id.
 */
using System;

namespace SyroLio.Mobile.Core.Events
{
    public class evGetDataVersion_Azure_v1 : cEHEvent
    {
        public evGetDataVersion_Azure_v1() { }

        public delegate void fctOnGetDataVersion(Guid? clientUID);
        public static event fctOnGetDataVersion Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID);
        }
    }
}
