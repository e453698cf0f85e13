/*
 * Message that carries a data version number, which stays 0 when the field is absent. Process
 * passes the client id and the version to the static Event's subscribers.
 */
using System;

namespace SyroLio.Mobile.Core.Events
{
    public class evDataVersion_Azure_v1 : cEHEvent
    {
        public evDataVersion_Azure_v1()
        {
            DataVersion = 0;
        }

        public int DataVersion { get; set; }

        public delegate void fctOnDataVersion(Guid? clientUID, int dataVersion);
        public static event fctOnDataVersion Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID, DataVersion);
        }
    }
}
