/*
 * Carries the tapped position for CustomMap's pin and map click events.
 */
using System;
using Xamarin.Forms.Maps;
namespace SyroLio.Mobile.Customs.Event
{
    public class MapTapEventArgs : EventArgs
    {
        public Position Position { get; set; }
    }
}
