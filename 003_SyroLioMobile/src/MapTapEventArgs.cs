/*
 * Same shape as the Customs.Event type of this name; the namespace tells them apart.
 */
using System;
using Xamarin.Forms.Maps;

namespace SyroLio.Mobile
{
    public class MapTapEventArgs : EventArgs
    {
        public Position Position { get; set; }
    }
}
