using Xamarin.Forms.Maps;

namespace SyroLio.Mobile.Customs.Interface
{
    /// <summary>
    /// Map actions run in platform code. The favourite star calls AddFavorite or RemoveFavorite
    /// with the stop's position.
    /// </summary>
    public interface ICustomMap
    {
        /// <summary>
        /// Unmanaged function to handle map click event
        /// </summary>
        /// <param name="pin"></param>
        void ClickOnPin(Position pin);

        /// <summary>
        /// Unmanaged function to handle favorite star add/remove
        /// </summary>
        /// <param name="pin"></param>
        void AddFavorite(Position pin);
        /// <summary>
        /// SmartList builds the position as Position(Y, X), the same way as for AddFavorite.
        /// </summary>
        void RemoveFavorite(Position pin);

        /// <summary>
        /// Unmanaged function to bus movement simulation
        /// </summary>
        /// <param name="eX"></param>
        /// <param name="eY"></param>
        void SetBusPos(double eX, double eY);
        /// <summary>
        /// Turns off the simulated bus set by SetBusPos.
        /// </summary>
        void SetBusPosOff();
    }
}
