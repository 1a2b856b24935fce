using SQLite;

namespace IxnoTo.EltaNix.Services.Database
{
    /// <summary>
    /// Interface to Database context that allows for disposing of warnings
    /// </summary>
    public interface IDatabaseConnection  
    {
        SQLiteConnection Connection { get; }
        /// <summary>
        /// Dispose is declared without IDisposable, so a using statement does not accept this type.
        /// </summary>
        void Dispose();
        bool IsDisposed { get; }
    }
}
