using System;
using System.Xml.Serialization;

namespace SyroLio.Mobile.Core.Events
{
    /// <summary>
    /// An event that a handler can receive; Process raises the type's static event.
    /// </summary>
    public abstract class cEHEvent : cEH
    {
        // Process the event when it arrives
        public abstract void Process(Guid? clientUID);
    }

}
