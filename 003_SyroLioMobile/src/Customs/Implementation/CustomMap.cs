/*
 * Map subclass that hands its pin, favourite and bus marker actions to whatever ICustomMap
 * implementation DependencyService resolves. Its OnPinClick and OnMapClick methods raise events
 * for subscribers.
 */
using SyroLio.Mobile.Customs.Event;
using SyroLio.Mobile.Customs.Interface;
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace SyroLio.Mobile.Customs.Implementation
{
    public class CustomMap : Map, ICustomMap
    {
        public List<CustomPin> CustomPins { get; set; }

        public List<Position> RouteCoordinates { get; set; }

        /// <summary>
        /// Each call resolves the service again; nothing is stored on this map.
        /// </summary>
        public void ClickOnPin(Position p)
        {
            DependencyService.Get<ICustomMap>().ClickOnPin(p);
        }

        public void AddFavorite(Position p)
        {
            DependencyService.Get<ICustomMap>().AddFavorite(p);
        }

        public void RemoveFavorite(Position p)
        {
            DependencyService.Get<ICustomMap>().RemoveFavorite(p);
        }

        public void SetBusPos(double eX, double eY)
        {
            DependencyService.Get<ICustomMap>().SetBusPos(eX,eY);
        }

        public void SetBusPosOff()
        {
            DependencyService.Get<ICustomMap>().SetBusPosOff();
        }

        public event EventHandler<MapTapEventArgs> OnPinClickEvent;
        public event EventHandler<MapTapEventArgs> OnMapClickEvent;

        /// <summary>
        /// With no subscribers these do nothing, because of the null-conditional invoke; each raise
        /// wraps the position in a new MapTapEventArgs.
        /// </summary>
        public void OnPinClick(Position coordinate)
        {
            OnPinClickEvent?.Invoke(this, new MapTapEventArgs() { Position = coordinate });
        }

        public void OnMapClick(Position coordinate)
        {
            OnMapClickEvent?.Invoke(this, new MapTapEventArgs() { Position = coordinate });
        }
    }
}
