/*
 * Keeps the device's run mode in one static property and maps it to an environment name, server
 * endpoint and portal URL read from app settings. Initialize loads the mode from the stored device
 * information record. UpdateMode writes a new mode to that record before changing the cached
 * value, so the database and memory agree. The three mode-dependent getters read Mode on every
 * call, so they follow any later UpdateMode without further setup. Until Initialize or UpdateMode
 * runs, Mode holds its enum type's default value.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Services.Database;
using System;
using static SQLite.SQLite3;

namespace IxnoTo.EltaNix.Common
{
    public class SystemConfiguration
    {
        public SystemConfiguration()
        {
        }

        public static DeviceInformation.Modes Mode { get; set; }


        public static void Initialize(IDatabaseConnection db)
        {
            var devInfo = DeviceInformationFactory.GetDeviceInformation(db);
            // Only the mode is cached; each later UpdateMode call re-reads the record from the
            // database.
            Mode = devInfo.Mode;
        }

        public static void UpdateMode(IDatabaseConnection db, DeviceInformation.Modes mode)
        {
            DeviceInformation devInfo = DeviceInformationFactory.GetDeviceInformation(db);
            devInfo.Mode = mode;
            // The record is updated before the static Mode changes, so if Update throws, the
            // cached mode stays on its old value.
            db.Connection.Update(devInfo);
            Mode = mode;
        }

        public static string GetEnvironmentName
        {
            get
            {
                // Any mode other than Staging or Development falls through to the production
                // settings.
                switch (Mode)
                {
                    case DeviceInformation.Modes.Staging:
                        return GetStagingEnvironmentName;
                    case DeviceInformation.Modes.Development:
                        return GetDevEnvironmentName;
                    default:
                        return GetProdEnvironmentName;
                }
            }

        }

        public static string GetURIEndPoint
        {
            get
            {
                switch (Mode)
                {
                    case DeviceInformation.Modes.Staging:
                        return GetStagingURIEndPoint;
                    case DeviceInformation.Modes.Development:
                        return GetDevURIEndPoint;
                    default:
                        return GetProdURIEndPoint;
                }
            }
        }

        public static string GetPortalURL
        {
            get
            {
                switch (Mode)
                {
                    case DeviceInformation.Modes.Staging:
                        return GetStagingPortalURL;
                    case DeviceInformation.Modes.Development:
                        return GetDevPortalURL;
                    default:
                        return GetProdPortalURL;
                }
            }
        }

        public static string GetProdEnvironmentName
        {
            get
            {
                // Each value is looked up by a fixed key in the app settings on every read, with
                // no caching here.
                return AppSettingsManager.Settings["Environment"];
            }
        }

        public static string GetProdURIEndPoint
        {
            get { return AppSettingsManager.Settings["ServerURL"]; }
        }

        public static string GetProdPortalURL
        {
            get { return AppSettingsManager.Settings["PortalURL"]; }
        }

        public static string GetStagingEnvironmentName
        {
            get
            {
                return AppSettingsManager.Settings["StagingEnvironment"];
            }
        }

        public static string GetStagingURIEndPoint
        {
            get { return AppSettingsManager.Settings["StagingServerURL"]; }
        }

        public static string GetStagingPortalURL
        {
            get { return AppSettingsManager.Settings["StagingPortalURL"]; }
        }
        /// <summary>
        /// The development keys mirror the production and staging ones with a Dev prefix.
        /// </summary>
        public static string GetDevEnvironmentName
        {
            get
            {
                return AppSettingsManager.Settings["DevEnvironment"];
            }
        }

        public static string GetDevURIEndPoint
        {
            get { return AppSettingsManager.Settings["DevServerURL"]; }
        }

        public static string GetDevPortalURL
        {
            get { return AppSettingsManager.Settings["DevPortalURL"]; }
        }
    }
}
