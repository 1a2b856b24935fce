/*
 * Sends errors to App Center Crashes and events to App Center Analytics, adding context where it
 * can. The error overloads all funnel into TrackError(ex, data). That method and
 * TrackEvent(eventKey, data) look up the authentication and database services through Splat's
 * Locator and add the current user's agency, name and ID plus the device UUID. Both wrap the
 * context lookup and the send in their own catch-all blocks, so a failure in either is swallowed.
 * The simpler TrackEvent and TrackErrorEvent overloads call Analytics directly, with no added
 * context and no catch.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Database;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using Splat;
using System;
using System.Collections.Generic;

namespace IxnoTo.EltaNix.Common.Utilities
{
    public class ExceptionHandler
    {
        public ExceptionHandler()
        {
        }

        public static void TrackError(Exception ex)
        {
            TrackError(ex, new Dictionary<string, string>());
        }

        public static void TrackError(Exception ex, string propertyName, string message)
        {
            var data = new Dictionary<string, string>();
            // The pair is recorded only when both the name and the message are non-blank.
            // Otherwise the error is sent with user and device context only.
            if (!string.IsNullOrWhiteSpace(message) && !string.IsNullOrWhiteSpace(propertyName))
                data.Add(propertyName, message);

            TrackError(ex, data);
        }

        public static void TrackError(Exception ex, IDictionary<string, string> data)
        {
            if (data == null)
                data = new Dictionary<string, string>();

            try
            {
                // Adds keys to the caller's own dictionary. If one of these keys is already
                // present, Add throws, and the empty catch then skips the remaining context keys.
                // The error is still sent.
                var authenicationService = (IAuthenticationService)Locator.Current.GetService(typeof(IAuthenticationService));
                if (authenicationService != null)
                {
                    if (authenicationService.CurrentUser != null)
                    {
                        data.Add("Agency", authenicationService.CurrentUser.DomainName);
                        data.Add("UserUID", authenicationService.CurrentUser.UserName);
                        data.Add("UserID", authenicationService.CurrentUser.UserUID.ToString());
                    }
                }
                var databaseConnection = (IDatabaseConnection)Locator.Current.GetService(typeof(IDatabaseConnection));
                if (databaseConnection != null)
                {
                    var du = DeviceInformationFactory.GetDeviceInformation(databaseConnection);
                    if (du != null)
                    {
                        data.Add("DeviceUUID", du.DeviceUUID.ToString());
                    }
                }
            }
            catch
            {

            }
            try
            {
                Crashes.TrackError(ex, data);
            }
            catch
            {

            }
        }

        public static void TrackEvent(string eventKey)
        {
            Analytics.TrackEvent(eventKey);
        }

        public static void TrackErrorEvent(string property, string value)
        {
            var data = new Dictionary<string, string>();
            // A blank property name sends the AppException event with no data. A null value is
            // sent as an empty string.
            if (!string.IsNullOrWhiteSpace(property))
                data.Add(property, value ?? "");

            Analytics.TrackEvent("AppException", data);
        }

        public static void TrackErrorEvent(string path, string property, string value)
        {
            var data = new Dictionary<string, string>();
            if (!string.IsNullOrWhiteSpace(property))
                data.Add(property, value ?? "");

            // Path goes in as its own entry next to the property pair, and only when it is not
            // blank.
            if (!string.IsNullOrWhiteSpace(path))
                data.Add("Path", path);

            Analytics.TrackEvent("AppException", data);
        }

        public static void TrackEvent(string eventKey, IDictionary<string, string> data)
        {
            if (data == null)
                data = new Dictionary<string, string>();

            try
            {
                var authenicationService = (IAuthenticationService)Locator.Current.GetService(typeof(IAuthenticationService));
                if (authenicationService != null)
                {
                    if (authenicationService.CurrentUser != null)
                    {
                        data.Add("Agency", authenicationService.CurrentUser.DomainName);
                        data.Add("UserUID", authenicationService.CurrentUser.UserName);
                        data.Add("UserID", authenicationService.CurrentUser.UserUID.ToString());
                    }
                }
                var databaseConnection = (IDatabaseConnection)Locator.Current.GetService(typeof(IDatabaseConnection));
                if (databaseConnection != null)
                {
                    var du = DeviceInformationFactory.GetDeviceInformation(databaseConnection);
                    if (du != null)
                    {
                        data.Add("DeviceUUID", du.DeviceUUID.ToString());
                    }
                }
            }
            catch
            {

            }
            try
            {
                Analytics.TrackEvent(eventKey, data);
            }
            catch
            {

            }
        }
    }
}
