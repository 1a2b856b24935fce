using SQLite;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// Base of the entities whose primary key is the server's SyncID.
    /// </summary>
    public abstract class SyncID_PK
    {
        [PrimaryKey]
        public Guid SyncID { get; set; }
    }
}
