namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// Enum NotificationMessageType
    /// </summary>
    public enum NotificationMessageType
    {
        /// <summary>
        /// The clock out reminder
        /// </summary>
        ClockOutReminder
    }
}
