/*
 * Request for the point-of-interest list with no fields; Process raises the static Event with the
 * client id.
 */
using System;
using System.Xml.Serialization;

namespace SyroLio.Mobile.Core.Events
{
    public class evGetPoiList_Azure_v1 : cEHEvent
    {
        public delegate void fctOnGetPoi(Guid? clientUID);
        public static event fctOnGetPoi Event;

        public override void Process(Guid? clientUID)
        {
            Event?.Invoke(clientUID);
        }
    }
}
