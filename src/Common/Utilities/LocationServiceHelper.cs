/*
 * Starts and stops location tracking indirectly by broadcasting StartServiceMessage or
 * StopServiceMessage through the default WeakReferenceMessenger. Whichever recipients are
 * registered act on them.
 */
using IxnoTo.EltaNix.Common.Messages;
using CommunityToolkit.Mvvm.Messaging;

namespace IxnoTo.EltaNix.Common.Utilities
{
	public class LocationServiceHelper
	{
		public LocationServiceHelper()
		{
		}

		public static void StartLocationService()
		{
			var message = new StartServiceMessage();
			WeakReferenceMessenger.Default.Send(message);
		}

		public static void StopLocationService()
		{
			var message = new StopServiceMessage();
			WeakReferenceMessenger.Default.Send(message);
		}
	}
}
