/*
 * Shows a Xamarin.Forms CustomMap on Android through Google Maps, with one colored marker per
 * custom pin and an optional bus marker, and exposes pin and bus operations through ICustomMap.
 * OnElementChanged takes the pins and route from the new element and asks for the GoogleMap
 * asynchronously. OnMapReady then configures the map, adds the markers, indexes them by position
 * and stores the instance in a static field. The ICustomMap methods read map and markers through
 * that static field, so they fail with a null reference until OnMapReady has run. Info window
 * openings and map clicks are passed back to the CustomMap element as positions.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Gms.Maps;
using Android.Gms.Maps.Model;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using SyroLio.Mobile.Customs.Implementation;
using SyroLio.Mobile.Customs.Interface;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Maps.Android;
using Xamarin.Forms.Platform.Android;
using App = Android.App.Application;
using View = Android.Views.View;

[assembly: Xamarin.Forms.ExportRenderer(typeof(CustomMap), typeof(SyroLio.Mobile.Droid.CustomMapRenderer))]
[assembly: Xamarin.Forms.Dependency(typeof(SyroLio.Mobile.Droid.CustomMapRenderer))]

namespace SyroLio.Mobile.Droid
{
    public class CustomMapRenderer : MapRenderer, GoogleMap.IInfoWindowAdapter, IOnMapReadyCallback, ICustomMap
    {
        /// <summary>
        /// Set at the end of OnMapReady; the instance the dependency service creates with the
        /// parameterless constructor reaches the live map and markers only through this field.
        /// </summary>
        private static CustomMapRenderer singleton;
        private Marker buspos;
        private List<CustomPin> customPins;
        private GoogleMap map;
        private List<Position> routeCoordinates;
        /// <summary>
        /// Keyed by pin position; when two pins share a position, only the first one's marker is
        /// stored.
        /// </summary>
        private readonly Dictionary<Position, Marker> markers = new Dictionary<Position, Marker>();

        public CustomMapRenderer(Context context) : base(context)
        {
            
        }

        public CustomMapRenderer() : base()
        {
            
        }

        /// <summary>
        /// The pin must be a position that was in CustomPins when the map became ready, otherwise
        /// the dictionary indexer throws; the camera animates to zoom 15 over 250 ms.
        /// </summary>
        public void ClickOnPin(Position pin)
        {
            singleton.markers[pin].ShowInfoWindow();
            singleton.map.AnimateCamera(CameraUpdateFactory.NewLatLngZoom(singleton.markers[pin].Position, 15),250,null);
        }
        public void AddFavorite(Position pin)
        {
            // Hue 92 is the favorite color and 200 the normal one, the same hues OnMapReady picks
            // from IsFavorite.
            singleton.markers[pin].SetIcon(BitmapDescriptorFactory.DefaultMarker(92f));
            ClickOnPin(pin);
        }
        public void RemoveFavorite(Position pin)
        {
            singleton.markers[pin].SetIcon(BitmapDescriptorFactory.DefaultMarker(200f));
            ClickOnPin(pin);
        }
        /// <summary>
        /// eX is used as longitude and eY as latitude, since LatLng takes latitude first; the first
        /// call creates the marker and later calls move it and show it again.
        /// </summary>
        public void SetBusPos(double eX, double eY)
        {
            // buspos belongs to the instance being called, while the map it is added to comes from
            // the static instance.
            if (buspos == null)
            {
                var markaro = new MarkerOptions();
                markaro.SetPosition(new LatLng(eY, eX));
                markaro.SetIcon(BitmapDescriptorFactory.FromResource(Resource.Drawable.Bustop));
                buspos = singleton.map.AddMarker(markaro);
            }
            else
            {
                buspos.Position = new LatLng(eY, eX);
                buspos.Visible = true;
            }

            singleton.map.AnimateCamera(CameraUpdateFactory.NewLatLng(new LatLng(eY,eX)),250,null);
        }

  
        public void SetBusPosOff()
        {
            // The marker is hidden rather than removed, so the next SetBusPos reuses it.
            if (buspos != null) buspos.Visible = false;
        }

        /// <summary>
        /// Called when a marker's info window opens, because GetInfoWindow returns null; it reports
        /// the click first, then fills the callout layout with the marker title, or returns null
        /// for markers without a matching custom pin, such as the bus marker, so the default
        /// contents are shown.
        /// </summary>
        public View GetInfoContents(Marker marker)
        {
            var map = ((CustomMap) this.Element);
            map.OnPinClick(new Position(marker.Position.Latitude, marker.Position.Longitude));
            var inflater = App.Context.GetSystemService(Context.LayoutInflaterService) as LayoutInflater;
            if (inflater != null)
            {
                var customPin = GetCustomPin(marker);
                if (customPin == null)
                {
                    return null;
                }

                var view = inflater.Inflate(Resource.Layout.google_maps_callout, null);

                var infoTitle = view.FindViewById<TextView>(Resource.Id.InfoWindowTitle);

                if (infoTitle != null) infoTitle.Text = marker.Title;

                return view;
            }

            return null;
        }

        /// <summary>
        /// Returning null keeps the default window frame and lets GetInfoContents supply its
        /// contents.
        /// </summary>
        public View GetInfoWindow(Marker marker)
        {
            return null;
        }

        protected override void OnMapReady(GoogleMap googleMap)
        {
            // Blocks on the asynchronous permission check through Result.
            if (CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location).Result == PermissionStatus.Granted)
            {
                googleMap.MyLocationEnabled = true;
                googleMap.UiSettings.MyLocationButtonEnabled = true;
            }
            else
            {
                googleMap.MyLocationEnabled = false;
                googleMap.UiSettings.MyLocationButtonEnabled = false;
            }
            googleMap.UiSettings.MapToolbarEnabled = true;

            // The location and toolbar settings above run on every call, but events, padding and
            // markers are set up only the first time.
            if (map != null) return;

            map = googleMap;
            map.InfoWindowClick += OnInfoWindowClick;
            map.SetInfoWindowAdapter(this);
            map.MapClick += (sender, args) =>
            {
                var mapele = ((CustomMap)this.Element);
                mapele.OnMapClick(new Position(args.Point.Latitude, args.Point.Longitude));
            };
            // Top padding is an eighth of the view height and bottom padding 40 percent; a height
            // of 800 gives 100 and 320 pixels.
            map.SetPadding(0,Height/8,0,Height*4/10);

            map.Clear();

            foreach (var customPin in customPins)
            {
                var markerOpt1 = new MarkerOptions();
                markerOpt1.SetPosition(new LatLng(customPin.Pin.Position.Latitude, customPin.Pin.Position.Longitude));
                markerOpt1.SetTitle(customPin.Pin.Label);
                markerOpt1.SetSnippet(customPin.Pin.Address);
                if (customPin.IsFavorite)
                    markerOpt1.SetIcon(BitmapDescriptorFactory.DefaultMarker(92f));
                else markerOpt1.SetIcon(BitmapDescriptorFactory.DefaultMarker(200f));
                var mark = map.AddMarker(markerOpt1);
                if (!markers.ContainsKey(customPin.Pin.Position))
                    markers.Add(customPin.Pin.Position, mark);
            }

            // We create an instance of CameraUpdate, and move the map to it.
            var latLng = new LatLng(customPins[0].Pin.Position.Latitude,customPins[0].Pin.Position.Longitude);
            // The camera targets the first pin, so CustomPins must hold at least one pin or
            // indexing throws.
            var builder = CameraPosition.InvokeBuilder();
            builder.Target(latLng);
            builder.Zoom(15);
            var cameraUpdate = CameraUpdateFactory.NewCameraPosition(builder.Build());
            map.MoveCamera(cameraUpdate);

            // Assigned last, so ICustomMap calls through the static field see the markers already
            // filled in.
            singleton = this;
        }

        protected override void OnElementChanged(Xamarin.Forms.Platform.Android.ElementChangedEventArgs<Map> e)
        {
            base.OnElementChanged(e);

            if (e.OldElement != null)
            {
                // Unhooks the handler from the GoogleMap stored by OnMapReady.
                map.InfoWindowClick -= OnInfoWindowClick;
            }

            if (e.NewElement != null)
            {
                var customMap = (CustomMap)e.NewElement;
                customPins = customMap.CustomPins;
                routeCoordinates = customMap.RouteCoordinates;

                // Passes this renderer as the callback, so OnMapReady runs once the map is
                // available.
                Control.GetMapAsync(this);
            }
        }
        protected override void OnLayout(bool changed, int l, int t, int r, int b)
        {
            base.OnLayout(changed, l, t, r, b);
        }
        /// <summary>
        /// Searches MapRenderer's non-public instance methods for a private final one named
        /// OnMapReady, or ending in ".OnMapReady" as explicit interface implementations are named,
        /// and invokes the first match with the map; nothing happens if none matches.
        /// </summary>
        private void InvokeOnMapReadyBaseClassHack(GoogleMap googleMap)
        {
            const string methodName = "OnMapReady";

            System.Reflection.MethodInfo getmap = null;

            foreach (var method in typeof(MapRenderer).GetMethods(System.Reflection.BindingFlags.NonPublic
                                                                 | System.Reflection.BindingFlags.Instance))
                if (method.IsFinal && method.IsPrivate)
                {
                    if (string.Equals(method.Name, methodName, StringComparison.Ordinal))
                    {
                        getmap = method;
                        break;
                    }

                    if (method.Name.EndsWith("." + methodName, StringComparison.Ordinal))
                    {
                        getmap = method;
                        break;
                    }
                }

            if (getmap != null)
                getmap.Invoke(this, new object[] {googleMap});
        }

        private void OnInfoWindowClick(object sender, GoogleMap.InfoWindowClickEventArgs e)
        {
            var customPin = GetCustomPin(e.Marker);
            // Only checks that the clicked window belongs to a custom pin, throwing if it does
            // not.
            if (customPin == null) throw new Exception("Custom pin not found");
        }

        /// <summary>
        /// Linear search comparing exact latitude and longitude; returns the first matching pin, or
        /// null if none matches.
        /// </summary>
        private CustomPin GetCustomPin(Marker annotation)
        {
            var position = new Position(annotation.Position.Latitude, annotation.Position.Longitude);
            foreach (var pin in customPins)
                if (pin.Pin.Position == position)
                    return pin;

            return null;
        }
    }
}
