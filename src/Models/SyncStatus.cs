namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// Enum SyncStatus
    /// </summary>
    public enum SyncStatus
    {
        /// <summary>
        /// The unknown
        /// </summary>
        Unknown,
        /// <summary>
        /// The success
        /// </summary>
        Success,
        /// <summary>
        /// The fail
        /// </summary>
        Fail
    }
}
