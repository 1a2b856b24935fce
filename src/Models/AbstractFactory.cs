using IxnoTo.EltaNix.Services.Database;
using SQLite;
using Splat;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// Base of the factories that work on the application's database connection.
    /// </summary>
    public class AbstractFactory<T> where T : new()
    {
        /// <summary>
        /// The application's database connection.
        /// </summary>
        public static IDatabaseConnection DB => Locator.Current.GetService<IDatabaseConnection>();

        /// <summary>
        /// The open SQLite connection.
        /// </summary>
        public static SQLiteConnection Connection => DB.Connection;

        /// <summary>
        /// The table of the factory's entity.
        /// </summary>
        public static TableQuery<T> Table => Connection.Table<T>();
    }

    /// <summary>
    /// Base of the factories whose entity is keyed by its SyncID.
    /// </summary>
    public class AbstractFactoryWithSyncID<T> : AbstractFactory<T> where T : SyncID_PK, new()
    {
        /// <summary>
        /// Updates the entity with the same SyncID, or inserts it.
        /// </summary>
        public static void InsertOrUpdate(T entity)
        {
            if (Table.Where(e => e.SyncID == entity.SyncID).Count() > 0)
            {
                Connection.Update(entity);
            }
            else
            {
                Connection.Insert(entity);
            }
        }
    }
}
