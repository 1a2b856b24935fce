namespace IxnoTo.EltaNix.Common.Utilities
{
    /// <summary>
    /// Extension form of ExceptionHandler.TrackError, so a caught exception can be reported as
    /// ex.TrackError().
    /// </summary>
    public static class ExceptionExtensions
    {
        /// <summary>
        /// Reports the exception, as ExceptionHandler.TrackError does.
        /// </summary>
        public static void TrackError(this Exception ex)
        {
            ExceptionHandler.TrackError(ex);
        }
    }
}
