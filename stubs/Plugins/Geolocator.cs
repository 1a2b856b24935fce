// Stand-in for the Xamarin GeolocatorPlugin: continuous GPS listening. While listening it reads the
// device position that the host or a test set (Microsoft.Maui.Devices.Sensors.Geolocation.Current) at
// the requested interval, and reports it, or reports the position unavailable while GPS is off.
using GeolocatorPlugin.Abstractions;
using Microsoft.Maui.Devices.Sensors;

namespace GeolocatorPlugin.Abstractions
{
    public enum GeolocationError { PositionUnavailable, Unauthorized }

    public class ListenerSettings
    {
    }

    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
        public double Accuracy { get; set; }
        public DateTimeOffset Timestamp { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) => Position = position;
        public Position Position { get; }
    }

    public class PositionErrorEventArgs : EventArgs
    {
        public PositionErrorEventArgs(GeolocationError error) => Error = error;
        public GeolocationError Error { get; }
    }

    public interface IGeolocator
    {
        bool IsListening { get; }
        event EventHandler<PositionEventArgs> PositionChanged;
        event EventHandler<PositionErrorEventArgs> PositionError;
        Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null);
        Task<bool> StopListeningAsync();
    }
}

namespace GeolocatorPlugin
{
    public static class CrossGeolocator
    {
        private class Geolocator : IGeolocator
        {
            private Timer _Timer;

            public bool IsListening => _Timer != null;
            public event EventHandler<PositionEventArgs> PositionChanged;
            public event EventHandler<PositionErrorEventArgs> PositionError;

            public Task<bool> StartListeningAsync(TimeSpan minimumTime, double minimumDistance, bool includeHeading = false, ListenerSettings listenerSettings = null)
            {
                // Reads once at the start and then every minimumTime on a thread-pool thread,
                // whether or not the device moved; minimumDistance, includeHeading and the
                // settings are ignored. A second call while listening keeps the first timer and
                // its interval.
                _Timer ??= new Timer(_ => Read(), null, TimeSpan.Zero, minimumTime);
                return Task.FromResult(true);
            }

            public Task<bool> StopListeningAsync()
            {
                _Timer?.Dispose();
                _Timer = null;
                return Task.FromResult(true);
            }

            private void Read()
            {
                var location = Geolocation.Current;
                if (location == null)
                {
                    PositionError?.Invoke(this, new PositionErrorEventArgs(GeolocationError.PositionUnavailable));
                    return;
                }
                // When the location has no accuracy, 5 is reported.
                var position = new Position { Latitude = location.Latitude, Longitude = location.Longitude, Accuracy = location.Accuracy ?? 5, Timestamp = DateTimeOffset.UtcNow };
                PositionChanged?.Invoke(this, new PositionEventArgs(position));
            }
        }

        public static IGeolocator Current { get; } = new Geolocator();
    }
}
