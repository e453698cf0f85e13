// Part of the phone stand-in: the map renderer, the ICustomMap that the app reaches through
// DependencyService, attached to the CustomMap of the page on the screen. Like the Android one, it
// opens a pin by telling the map (CustomMap.OnPinClick), recolours favourite pins, and shows or
// hides the bus marker.
using System.Collections.Generic;
using System.Linq;
using SyroLio.Mobile;
using SyroLio.Mobile.Customs.Implementation;
using SyroLio.Mobile.Customs.Interface;
using Xamarin.Forms.Maps;

[assembly: Xamarin.Forms.Dependency(typeof(Device.MapRenderer))]

namespace Device
{
    public class MapRenderer : ICustomMap
    {
        static readonly Dictionary<Position, bool> Favorites = new Dictionary<Position, bool>();

        public static CustomMap Map { get; private set; }
        public static Position? OpenPin { get; private set; }
        public static Position? Bus { get; private set; }

        /// <summary>Attached once a map, as the Android renderer is to its element.</summary>
        public static void Attach(CustomMap map)
        {
            if (map == Map)
                return;
            Map = map;
            Favorites.Clear();
            foreach (CustomPin pin in map.CustomPins ?? new List<CustomPin>())
                Favorites.TryAdd(pin.Pin.Position, pin.IsFavorite);
        }

        public static bool IsFavorite(Position pin) => Favorites.TryGetValue(pin, out bool favorite) && favorite;

        /// <summary>A tap on the pin of a stop, by one of its short names.</summary>
        public static bool TapPin(string shortName)
        {
            CustomPin pin = Map?.CustomPins?.FirstOrDefault(p => p.Id == shortName || p.Pin.Address == shortName);
            if (pin == null)
                return false;
            new MapRenderer().ClickOnPin(pin.Pin.Position);
            return true;
        }

        /// <summary>A tap on the map away from the pins: the open pin closes.</summary>
        public static void TapMap()
        {
            OpenPin = null;
            Map.OnMapClick(Map.LastMoveToRegion?.Center ?? new Position());
        }

        public void ClickOnPin(Position pin)
        {
            OpenPin = pin;
            Map.OnPinClick(pin);
        }

        public void AddFavorite(Position pin)
        {
            Favorites[pin] = true;
            ClickOnPin(pin);
        }

        public void RemoveFavorite(Position pin)
        {
            Favorites[pin] = false;
            ClickOnPin(pin);
        }

        public void SetBusPos(double eX, double eY) => Bus = new Position(eY, eX);

        public void SetBusPosOff() => Bus = null;
    }
}
