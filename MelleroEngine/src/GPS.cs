/*
 * Tracks the device's location: a GeoCoordinateWatcher starts when the object is built, and each
 * PositionChanged event copies the new latitude and longitude into properties only this class can
 * set.
 */
using System;

namespace Mellero.Engine
{
    class GPS
    {
        /// <summary>
        /// Both coordinates stay 0 until the first position event arrives.
        /// </summary>
        internal double Latitude { get; private set; }
        internal double Longitude { get; private set; }

        System.Device.Location.GeoCoordinateWatcher geoCoordinateWatcher = new System.Device.Location.GeoCoordinateWatcher();

        internal GPS()
        {
            geoCoordinateWatcher.Start();
            geoCoordinateWatcher.PositionChanged += new EventHandler<System.Device.Location.GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate>>(ChangedPosition);
        }

        void ChangedPosition(object sender, System.Device.Location.GeoPositionChangedEventArgs<System.Device.Location.GeoCoordinate> e)
        {
            Latitude = e.Position.Location.Latitude;
            Longitude = e.Position.Location.Longitude;
        }
    }

}
