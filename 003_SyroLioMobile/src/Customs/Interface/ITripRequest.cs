using SyroLio.Mobile.Core;

namespace SyroLio.Mobile.Customs.Interface
{
    /// <summary>
    /// Both methods return void, so any trip or position result reaches callers some other way.
    /// </summary>
    public interface ITripRequest
    {
        /// <summary>
        /// Retrieve next bus
        /// </summary>
        /// <param name="bs"></param>
        void getTrip(BusStop bs);

        /// <summary>
        /// Retrieve bus geolocation
        /// </summary>
        /// <param name="busID"></param>
        void getBusPos(int busID);
        
    }
}
