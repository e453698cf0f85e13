// Stand-in for the Xamarin.Forms.Maps package, which NuGet does not serve here: the map view,
// its pins and the regions it is moved to, with only the members that the app calls. The
// device stand-in (stubs/Device) draws it on its text screen.
using System;
using System.Collections.ObjectModel;

namespace Xamarin.Forms.Maps
{
    public class Map : View
    {
        public static readonly BindableProperty IsShowingUserProperty =
            BindableProperty.Create(nameof(IsShowingUser), typeof(bool), typeof(Map), false);

        public ObservableCollection<Pin> Pins { get; } = new ObservableCollection<Pin>();

        public bool IsShowingUser
        {
            get { return (bool)GetValue(IsShowingUserProperty); }
            set { SetValue(IsShowingUserProperty, value); }
        }

        /// <summary>The region of the last MoveToRegion, null before the first.</summary>
        public MapSpan LastMoveToRegion { get; private set; }

        public void MoveToRegion(MapSpan mapSpan)
        {
            LastMoveToRegion = mapSpan ?? throw new ArgumentNullException(nameof(mapSpan));
        }
    }

    public enum PinType
    {
        Generic,
        Place,
        SavedPin,
        SearchResult
    }

    public class Pin
    {
        public PinType Type { get; set; }
        public Position Position { get; set; }
        public string Label { get; set; }
        public string Address { get; set; }
    }

    /// <summary>A point on the earth, equal to another with the same latitude and longitude.</summary>
    public struct Position : IEquatable<Position>
    {
        public Position(double latitude, double longitude)
        {
            Latitude = Math.Min(Math.Max(latitude, -90.0), 90.0);
            Longitude = Math.Min(Math.Max(longitude, -180.0), 180.0);
        }

        public double Latitude { get; }
        public double Longitude { get; }

        public bool Equals(Position other) => Latitude == other.Latitude && Longitude == other.Longitude;
        public override bool Equals(object obj) => obj is Position other && Equals(other);
        public override int GetHashCode() => (Latitude.GetHashCode() * 397) ^ Longitude.GetHashCode();
        public static bool operator ==(Position left, Position right) => left.Equals(right);
        public static bool operator !=(Position left, Position right) => !left.Equals(right);
        public override string ToString() => string.Format(System.Globalization.CultureInfo.InvariantCulture, "{0:F6}, {1:F6}", Latitude, Longitude);
    }

    public struct Distance
    {
        const double MetersPerMile = 1609.344;

        public Distance(double meters)
        {
            Meters = meters;
        }

        public double Meters { get; }

        public static Distance FromMiles(double miles) => new Distance(miles * MetersPerMile);
    }

    /// <summary>A map region: its centre and its extent in degrees.</summary>
    public sealed class MapSpan
    {
        const double EarthCircumferenceMeters = 40075016.686;

        public MapSpan(Position center, double latitudeDegrees, double longitudeDegrees)
        {
            Center = center;
            LatitudeDegrees = Math.Min(Math.Max(latitudeDegrees, 8.99323287080765e-05), 90.0);
            LongitudeDegrees = Math.Min(Math.Max(longitudeDegrees, 8.99323287080765e-05), 180.0);
        }

        public Position Center { get; }
        public double LatitudeDegrees { get; }
        public double LongitudeDegrees { get; }

        /// <summary>Half the smaller extent, in metres.</summary>
        public Distance Radius
        {
            get
            {
                double latMeters = LatitudeDegrees * EarthCircumferenceMeters / 360.0;
                double lonMeters = LongitudeDegrees * EarthCircumferenceMeters * Math.Cos(Center.Latitude * Math.PI / 180.0) / 360.0;
                return new Distance(Math.Min(latMeters, lonMeters) / 2);
            }
        }

        public static MapSpan FromCenterAndRadius(Position center, Distance radius)
        {
            double latDegrees = 2 * radius.Meters * 360.0 / EarthCircumferenceMeters;
            double lonDegrees = latDegrees / Math.Cos(center.Latitude * Math.PI / 180.0);
            return new MapSpan(center, latDegrees, lonDegrees);
        }

        /// <summary>The same centre, zoomed in by the factor (its extent divided by it).</summary>
        public MapSpan WithZoom(double zoomFactor)
        {
            return new MapSpan(Center, LatitudeDegrees / zoomFactor, LongitudeDegrees / zoomFactor);
        }
    }
}
