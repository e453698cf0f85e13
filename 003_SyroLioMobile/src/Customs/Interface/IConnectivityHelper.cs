namespace SyroLio.Mobile.Customs.Interface
{
    /// <summary>
    /// Connectivity and location checks. Each Is method pairs with an Action method that sends the
    /// user to the system settings.
    /// </summary>
    public interface IConnectivityHelper
    {
        /// <summary>
        /// Is syrolio server reached
        /// </summary>
        /// <returns></returns>
        bool IsOnline();

        /// <summary>
        /// Call Settings of IOS, display a popup letting the user activate wifi on the phone.
        /// </summary>
        void ActionWifiSettings();

        /// <summary>
        /// Is Geolocator reached and activated
        /// </summary>
        /// <returns></returns>
        bool IsLocated();
        
        /// <summary>
        /// Call Settings of IOS, display a popup letting the user activate localization on the phone.
        /// </summary>
        void ActionLocationSettings();
    }
}
