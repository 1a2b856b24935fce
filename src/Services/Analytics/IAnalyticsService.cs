using System;
using System.Collections.Generic;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// Interface IAnalyticsService
    /// </summary>
    public interface IAnalyticsService
    {
        /// <summary>
        /// Tracks the event of the specified string key.
        /// </summary>
        /// <param name="eventKey">The event key.</param>
        void TrackEvent(string eventKey);
        /// <summary>
        /// Tracks the event of the specified string key.
        /// </summary>
        /// <param name="eventKey">The event key.</param>
        /// <param name="data">The data.</param>
        void TrackEvent(string eventKey, IDictionary<string, string> data);
        /// <summary>
        /// Tracks the event of the specified string key.
        /// </summary>
        /// <param name="eventKey">The event key.</param>
        /// <param name="data">The data.</param>
        /// <param name="isDebug">if set to <c>true</c> [is debug].</param>
        void TrackEvent(string eventKey, IDictionary<string, string> data, bool isDebug);

        /// <summary>
        /// Tracks the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        void TrackError(Exception exception);
        /// <summary>
        /// Tracks the specified exception.
        /// </summary>
        /// <param name="exception">The exception.</param>
        /// <param name="data">The data.</param>
        void TrackError(Exception exception, IDictionary<string, string> data);
    }
}
