namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// The result of a connection test against the server.
    /// </summary>
    public class ConnectionTestResults
    {
        public enum ConnectionTestStatus
        {
            NoConnection,
            Success,
            Exception
        }

        public ConnectionTestStatus Status { get; set; } = ConnectionTestStatus.NoConnection;
    }
}
