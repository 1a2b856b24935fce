using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Database;
using System;
using System.Threading;
using System.Threading.Tasks;
using Plugin.Fingerprint;
using Plugin.Fingerprint.Abstractions;
using Splat;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.ApplicationModel;
using IxnoTo.EltaNix.Common.Utilities;
using Microsoft.Maui.Media;
using Microsoft.Maui.Controls.Xaml;

namespace IxnoTo.EltaNix.Common
{
    /// <summary>
    /// Takes several GPS fixes, keeps those accurate enough and picks one, preferring fixes near
    /// the client's known addresses.
    /// </summary>
    public class LocationHelper
    {
        private static bool _IsEnabled = false;
        /// <summary>
        /// A fix that reports no accuracy counts as 99 m, so it is always rejected.
        /// </summary>
        private const int MIN_ACCURACY = 98;  // This is in meters
        /// <summary>
        /// This is negative because it is passed to AddMinutes on the current time.
        /// </summary>
        private const int VALID_TIME = -5;     // Coordinates can be up to 5 minutes old
        private const int SAMPLE_COUNT = 4;   // Number of good samples to obtain
        private const int MAX_ATTEMPTS = 12;  // Max number of GPS samples to attempt

        /// <summary>
        /// Miles are converted to feet and rounded to the nearest foot. For example, 0.1 mi gives
        /// 528 ft.
        /// </summary>
        public static long GetDistanceInFeet(Location l1, Location l2)
        {
            return (System.Convert.ToInt64(Location.CalculateDistance(l1, l2, DistanceUnits.Miles) * 5280));
        }

        /// <summary>
        /// Only latitude and longitude are copied. Nothing else affects the distance.
        /// </summary>
        public static long GetDistanceInFeet(Location l1, GeoCoords l2)
        {
            Location secondLocation = new Location();
            secondLocation.Latitude = l2.Latitude;
            secondLocation.Longitude = l2.Longitude;
            return GetDistanceInFeet(l1, secondLocation);
        }

        /// <summary>
        /// A fix passes only if it is not null and its accuracy is 98 m or better. Exactly 98 m
        /// passes, and a missing accuracy (treated as 99) fails.
        /// </summary>
        private static bool IsGoodCoordiante(Location location)
        {
            bool bRet = false;

            if (location != null)
            {
                if (location.Accuracy.GetValueOrDefault(99) <= MIN_ACCURACY)
                {
                    bRet = true;
                }
            }

            return bRet;
        }

        /// <summary>
        /// An empty or null list gives null, and a single fix is returned without any distance
        /// check. With addresses, fixes are ranked by time, then by distance to the nearest
        /// address. Without addresses, the closest pair of fixes decides. With two or more fixes,
        /// both branches always find a result.
        /// </summary>
        private static Location BestCoordinate(List<Location> locations, List<GeoCoords> addressCoordinates, DateTime time, int maxDistance)
        {
            Location bestLocation = null;

            if (locations?.Count > 0)
            {
                if (locations.Count == 1)
                {
                    bestLocation = locations[0];
                }
                else if ((addressCoordinates?.Count > 0))
                {
                    List<LocationInformation> locationInfos = new List<LocationInformation>();
                    LocationInformation locationInfo = null;
                    long bestDistance = long.MinValue;
                    long distance = 0;

                    // Iterate through the locations and capture the TimeSpan from the specified time value and calculate the best distance from the
                    // client addresses.
                    foreach (Location l in locations)
                    {
                        locationInfo = new LocationInformation() { Location = l };
                        // This is the absolute gap in ticks, so a fix just before and a fix just
                        // after the reference time rank alike.
                        locationInfo.TimeSpan = Math.Abs(l.Timestamp.Ticks - time.Ticks);
                        // long.MinValue means "no distance yet". It is reset for each fix so that
                        // the nearest address is measured per fix.
                        bestDistance = long.MinValue;

                        // Determine the best distance
                        foreach (GeoCoords gc in addressCoordinates)
                        {
                            distance = LocationHelper.GetDistanceInFeet(l, gc);

                            if (bestDistance == long.MinValue || distance < bestDistance)
                            {
                                bestDistance = distance;
                            }
                        }

                        locationInfo.BestDistance = bestDistance;
                        locationInfos.Add(locationInfo);
                    }

                    // See if any of the locations are within the max distance, order by time first and then the best distance
                    // This will get the closest location that is within the max distance according to the area settings
                    foreach (LocationInformation li in locationInfos.OrderBy(x => x.TimeSpan).ThenBy(x => x.BestDistance))
                    {
                        // Fixes are checked by time first, so the fix closest in time wins over a
                        // nearer but later one. The test is strict, so a fix exactly at
                        // maxDistance does not count.
                        if (li.BestDistance < maxDistance)
                        {
                            bestLocation = li.Location;
                            break;
                        }
                    }

                    // Order by the distance from the address and then the time, this is just a last ditch attempt to substitute for no location been
                    // found within address settings of the client.
                    if (bestLocation == null)
                    {
                        // If no fix lies within maxDistance, the nearest one is used anyway.
                        bestLocation = locationInfos.OrderBy(x => x.BestDistance).ThenBy(x => x.TimeSpan).FirstOrDefault().Location;
                    }
                }
                else
                {
                    List<LocationDistance> locationDistances = new List<LocationDistance>();

                    // If more than one location available and no client address locations supplied, determine the best location by location distances
                    for (int i = 0; i < locations.Count; i++)
                    {
                        // Starting at i and skipping i == j visits each unordered pair once. For
                        // example, 4 fixes give 6 pairs.
                        for (int j = i; j < locations.Count; j++)
                        {
                            if (i != j)
                            {
                                locationDistances.Add(new LocationDistance(locations[i], locations[j]));
                            }
                        }
                    }

                    // Order by the shortest distance and return the best location of that pair
                    bestLocation = locationDistances.OrderBy(x => x.Distance).FirstOrDefault().BestLocation;
                }
            }

            return bestLocation;
        }



        /// <summary>
        /// Failures are returned as negative Accuracy values with IsEnabled false: -2 means no fix
        /// passed the accuracy check, and -3 means an exception occurred. A stale fix keeps its
        /// coordinates but gets -8 or -9. A clientUID of 0 or less skips the address lookup.
        /// </summary>
        public static async Task<GeoCoords> GetGeoCoordinatesAsync(bool quickCheck, int clientUID, int enterpriseUID, int maxDistance, CancellationToken cancellationToken)
        {
            // Get the current UTC date/time
            try
            {
                DateTime currentDate = DateTime.UtcNow;
                List<Location> goodCoordinates = new List<Location>();
                List<GeoCoords> checkCoordinates = new List<GeoCoords>();

                // Get the addresses
                if (clientUID > 0)
                {
                    IDatabaseConnection dbConnection = Locator.Current.GetService<IDatabaseConnection>();
                    List<ClientAddress> clientAddresses = ClientAddressFactory.GetForClient(dbConnection, clientUID, enterpriseUID, DateTime.Now);

                    foreach (ClientAddress ca in clientAddresses)
                    {
                        // A zero coordinate is taken as unset, so an address lying exactly on the
                        // equator or the prime meridian is ignored.
                        if (ca.Status == 1 && ca.Latitude != 0 && ca.Longitude != 0)
                        {
                            checkCoordinates.Add(new GeoCoords() { Latitude = (double)ca.Latitude, Longitude = (double)ca.Longitude });
                        }
                    }
                }


                // Try getting quality location options eliminating the poor quality locations and stopping when we have enough quality locations.
                int attempts = 0;

                // Starting the counter at 2 allows at most 10 of the 12 attempts.
                if (quickCheck == true)
                {
                    attempts = 2;
                }

                int timeout = 10;//10secs
                Location locationResult = null;

                // Stops after SAMPLE_COUNT good fixes or MAX_ATTEMPTS tries, whichever comes
                // first. Rejected fixes still use up attempts.
                while (goodCoordinates.Count < SAMPLE_COUNT && attempts < MAX_ATTEMPTS)
                {
                    if (attempts > 6)
                    {
                        timeout = 10;
                    }

                    locationResult = await Geolocation.Default.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Best, TimeSpan.FromSeconds(timeout)), cancellationToken);

                    if (IsGoodCoordiante(locationResult) == true)
                    {
                        goodCoordinates.Add(locationResult);
                    }

                    // The fix just taken is kept before the loop stops on cancellation.
                    if (cancellationToken.IsCancellationRequested == true)
                    {
                        break;
                    }
                    // Wait 1/5 of second between tries
                    System.Threading.Thread.Sleep(200);
                    attempts++;
                }

                // Pull out the best location from the array
                locationResult = BestCoordinate(goodCoordinates, checkCoordinates, currentDate, maxDistance);

                if (locationResult is not null)
                {
                    double? accuracy;
                    // A fix older than 5 minutes keeps its coordinates, but its accuracy is
                    // replaced. For example, a 12-minute-old fix at 20 m gives -8, and at 40 m (or
                    // with no accuracy) it gives -9.
                    if (locationResult.Timestamp < DateTimeOffset.UtcNow.AddMinutes(VALID_TIME))
                        if (locationResult.Accuracy.GetValueOrDefault(99) < 30)
                            accuracy = -8; // Invalid timestamp but could be accurate up to 30m
                        else
                            accuracy = -9; // Invalid timestamp too
                    else
                        accuracy = locationResult.Accuracy;

                    var result = new GeoCoords() { Latitude = locationResult.Latitude, Longitude = locationResult.Longitude, Accuracy = accuracy, Timestamp = locationResult.Timestamp };

                    if (result != null)
                    {
                        return result; //Return first location with the accuracy and time
                    }

                    return new GeoCoords() { IsEnabled = false, Accuracy = -1 };
                }

                return new GeoCoords() { IsEnabled = false, Accuracy = -2 };
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
                return new GeoCoords() { IsEnabled = false, Accuracy = -3 };
            }
        }


        /// <summary>
        /// May prompt the user. Any exception is reported as not enabled.
        /// </summary>
        public static async Task<bool> IsLocationEnabled(CancellationToken cancellationToken)
        {
            try
            {
                // Check and request permission
                if (await CheckAndRequestPermissionAsync(new Permissions.LocationWhenInUse()) != PermissionStatus.Granted)
                {
                    _IsEnabled = false;
                }
                else
                {
                    _IsEnabled = true;
                }

                return _IsEnabled;
            }
            catch (Exception)
            {
                return false;
            }
        }


        /// <summary>
        /// Asks only when the permission is not already granted, so a granted permission never
        /// prompts again.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
        where T : Permissions.BasePermission
        {
            PermissionStatus status = await permission.CheckStatusAsync();

            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }

            return status;
        }
    }

    /// <summary>
    /// TimeSpan holds ticks, not a System.TimeSpan. BestDistance is in feet to the nearest client
    /// address.
    /// </summary>
    public class LocationInformation
    {
        public Location Location { get; set; }
        public long TimeSpan { get; set; }
        public long BestDistance { get; set; }
    }


    /// <summary>
    /// Holds a pair of fixes and the distance between them in feet.
    /// </summary>
    public class LocationDistance
    {
        private Location Location1 { get; set; }
        private Location Location2 { get; set; }
        public long Distance { get; set; }

        public LocationDistance(Location location1, Location location2)
        {
            this.Location1 = location1;
            this.Location2 = location2;
            this.Distance = LocationHelper.GetDistanceInFeet(location1, location2);
        }

        /// <summary>
        /// A null accuracy makes both comparisons false, so Location2 is returned. For example, if
        /// Location1 is earlier at 25 m and Location2 is at 10 m, 25 &lt; 30 returns Location1. If
        /// Location1 is later at 50 m and Location2 is at 90 m, 90 &gt; 80 also returns Location1.
        /// </summary>
        public Location BestLocation
        {
            get
            {
                // Prefer the earlier first location when its accuracy is within 20 of the second location's accuracy
                if (this.Location1.Timestamp < this.Location2.Timestamp)
                {
                    double? l1Accuracy = this.Location1.Accuracy;
                    double? l2Accuracy = this.Location2.Accuracy + 20;

                    if (l1Accuracy < l2Accuracy)
                    {
                        return this.Location1;
                    }
                }

                // Prefer the first location when the second location's accuracy is worse by more than 30
                {
                    double? l1Accuracy = this.Location1.Accuracy + 30;
                    double? l2Accuracy = this.Location2.Accuracy;

                    if (l2Accuracy > l1Accuracy)
                    {
                        return this.Location1;
                    }
                }

                return this.Location2;
            }
        }
    }
}
