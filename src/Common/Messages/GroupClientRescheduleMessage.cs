using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.Common.Messages
{
    /// <summary>
    /// Message to determine if Group Client was rescheduled successfully
    /// </summary>
    class GroupClientRescheduleMessage
    {
        /// <summary>
        /// This is a plain carrier with no constructor, so both properties are null until the
        /// sender sets them.
        /// </summary>
        public Visit Visit { get; set; }
        public VisitGroupClient VisitGroupClient { get; set; }
    }
}
