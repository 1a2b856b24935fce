/*
 * Forwards error reports to ExceptionHandler and events to App Center Analytics, with an overload
 * that can keep debug-only events out of analytics.
 */
using IxnoTo.EltaNix.Common.Utilities;
using Microsoft.AppCenter.Analytics;

namespace IxnoTo.EltaNix.Services;
public class AnalyticsService : IAnalyticsService
{
    private bool trackDebug;

    public AnalyticsService()
    {
    }

    public void TrackError(Exception exception)
    {
        ExceptionHandler.TrackError(exception);
    }

    public void TrackError(Exception exception, IDictionary<string, string> data)
    {
        ExceptionHandler.TrackError(exception, data);
    }

    public void TrackEvent(string eventKey)
    {
        Analytics.TrackEvent(eventKey);
    }

    public void TrackEvent(string eventKey, IDictionary<string, string> data)
    {
        Analytics.TrackEvent(eventKey, data);
    }

    public void TrackEvent(string eventKey, IDictionary<string, string> data, bool isDebug)
    {
        // trackDebug is never assigned in this class and stays false, so an event with isDebug
        // true is only written to the console by key, without its data.
        if (isDebug == false || trackDebug == true)
        {
            Analytics.TrackEvent(eventKey, data);
        }
        else
            Console.WriteLine(eventKey);
    }
}
