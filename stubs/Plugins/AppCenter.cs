// Stand-in for Microsoft.AppCenter (analytics and crash reporting service). Nothing is sent anywhere;
// with ASCEND_TRACE set, tracked errors and events are written to standard error.
namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
        }

        internal static void Trace(string line)
        {
            if (Environment.GetEnvironmentVariable("ASCEND_TRACE") != null)
            {
                Console.Error.WriteLine(line);
            }
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    public static class Analytics
    {
        public static void TrackEvent(string name, IDictionary<string, string> properties = null) => AppCenter.Trace($"[event] {name}");
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception, IDictionary<string, string> properties = null, params object[] attachments) => AppCenter.Trace($"[crash] {exception}");
    }
}
