// Stand-in for Plugin.Geolocator (+ Abstractions): the phone's location. Each reading asks the device
// hook "location" and takes the answer "lat,lng"; no answer means no fix (GetLastKnownLocationAsync
// gives null, GetPositionAsync fails with a timeout, as on a phone without a fix).
using System;
using System.Globalization;
using System.Threading.Tasks;
using Xamarin.Forms;
using Plugin.Geolocator.Abstractions;

namespace Plugin.Geolocator.Abstractions
{
    public class Position
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class PositionEventArgs : EventArgs
    {
        public PositionEventArgs(Position position) { Position = position; }
        public Position Position { get; }
    }
}

namespace Plugin.Geolocator
{
    public static class CrossGeolocator
    {
        public static GeolocatorImplementation Current { get; } = new GeolocatorImplementation();
    }

    public class GeolocatorImplementation
    {
        public event EventHandler<PositionEventArgs> PositionChanged;

        public Task<Position> GetLastKnownLocationAsync() => Task.FromResult(Read("last"));

        /// <summary>
        /// The timeout only goes into the error; the plugin waits up to it for a fix, this stub
        /// answers at once.
        /// </summary>
        public Task<Position> GetPositionAsync(TimeSpan? timeout = null)
        {
            var position = Read("current");
            return position != null ? Task.FromResult(position)
                : Task.FromException<Position>(new TaskCanceledException("No position within " + timeout));
        }

        // The phone reports a new position (device host, tests).
        public void ReportPosition(double latitude, double longitude)
            => PositionChanged?.Invoke(this, new PositionEventArgs(new Position { Latitude = latitude, Longitude = longitude }));

        static Position Read(string which)
        {
            string answer = DeviceHook.Ask("location", which, null);
            if (string.IsNullOrWhiteSpace(answer)) return null;
            var parts = answer.Split(',');
            if (parts.Length != 2
                || !double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lat)
                || !double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var lng))
                return null;
            return new Position { Latitude = lat, Longitude = lng };
        }
    }
}
