// Stand-in for the Xam.Plugin.Geolocator package, which NuGet does not serve here: the phone's
// GPS, with only the members that the app calls. Its on/off switch and its fixes come from the
// device stand-in (stubs/Device) through GeolocatorImplementation.IsGeolocationEnabled and Fix.
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static IGeolocator Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation : IGeolocator
    {
        readonly object _lock = new object();
        TaskCompletionSource<Position> _nextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
        Position _lastFix;

        public event EventHandler<PositionEventArgs> PositionChanged;
        public event EventHandler<PositionErrorEventArgs> PositionError;

        /// <summary>The GPS switch of the phone.</summary>
        public bool IsGeolocationEnabled { get; set; }
        public bool IsListening { get; private set; }

        /// <summary>A fix from the GPS: kept as the last position, and reported while listening.</summary>
        public void Fix(double latitude, double longitude)
        {
            if (!IsGeolocationEnabled)
                return;
            TaskCompletionSource<Position> waiting;
            var position = new Position(latitude, longitude);
            lock (_lock)
            {
                _lastFix = position;
                waiting = _nextFix;
                _nextFix = new TaskCompletionSource<Position>(TaskCreationOptions.RunContinuationsAsynchronously);
            }
            waiting.TrySetResult(position);
            if (IsListening)
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
        }

        /// <summary>
        /// The minimum time, minimum distance and heading arguments are ignored here, so every fix
        /// raises PositionChanged while listening; the plugin passes them to the platform as the
        /// criteria for location updates.
        /// </summary>
        public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false)
        {
            if (!IsGeolocationEnabled)
            {
                PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                return Task.FromResult(false);
            }
            IsListening = true;
            return Task.FromResult(true);
        }

        public Task<bool> StopListeningAsync()
        {
            bool wasListening = IsListening;
            IsListening = false;
            return Task.FromResult(wasListening);
        }

        /// <summary>The last fix, or the next one; fails when the GPS is off or no fix comes in time.</summary>
        public async Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false)
        {
            if (!IsGeolocationEnabled)
                throw new GeolocationException(GeolocationError.PositionUnavailable);
            Task<Position> next;
            lock (_lock)
            {
                // A stored fix is returned at once, where the plugin asks the device for a current
                // position; includeHeading is ignored here.
                if (_lastFix != null)
                    return _lastFix;
                next = _nextFix.Task;
            }
            var delay = Task.Delay(timeout ?? Timeout.InfiniteTimeSpan, token ?? CancellationToken.None);
            if (await Task.WhenAny(next, delay) != next)
                throw new TimeoutException("No GPS fix within the timeout.");
            return await next;
        }
    }
}

namespace Plugin.Geolocator.Abstractions
{
    public interface IGeolocator
    {
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
        bool IsGeolocationEnabled { get; }
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false);
        Task<bool> StopListeningAsync();
        Task<Position> GetPositionAsync(TimeSpan? timeout = null, CancellationToken? token = null, bool includeHeading = false);
    }

    public class Position
    {
        public Position(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }
        public double Longitude { get; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position)
        {
            Position = position;
        }

        public Position Position { get; }
    }

    public enum GeolocationError
    {
        PositionUnavailable,
        Unauthorized
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }

    public class GeolocationException : Exception
    {
        public GeolocationException(GeolocationError error) : base("A geolocation error occurred: " + error)
        {
            Error = error;
        }

        public GeolocationError Error { get; }
    }
}
