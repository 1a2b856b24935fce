/*
 * Event payloads carrying a notification's title and message, with a generic subclass adding a
 * typed Data value.
 */
using System;

namespace IxnoTo.EltaNix.Services.LocalNotification
{
    public class NotificationEventArgs : EventArgs
    {
        public string Title { get; set; }
        public string Message { get; set; }
    }

    public class NotificationEventArgs<T> : NotificationEventArgs
    {
        public T Data { get; set; }
    }
}
