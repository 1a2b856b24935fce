/*
 * Opens the app's single SQLite file in the app data folder and creates a table for each listed
 * model before the connection is handed out. Because tables are made in the constructor, code that
 * gets this connection finds them in place. FullMutex makes SQLite serialize calls, so the one
 * connection can be shared by threads. Dispose closes it once; later calls do nothing.
 */
using IxnoTo.EltaNix.Models;
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Scheduling;
using IxnoTo.EltaNix.Models.Visits;
using IxnoTo.EltaNix.Models.Workers;
using SQLite;

namespace IxnoTo.EltaNix.Services.Database
{
    /// <summary>
    /// The app's SQLite database, one file in the app's data folder, shared by every thread.
    /// </summary>
    public class LiteDatabaseConnection : IDatabaseConnection
    {
        /// <summary>
        /// Changing the name makes the app start on a new, empty database and leaves the old file
        /// where it is.
        /// </summary>
        private const string FileName = "Ascend.db3";
        /// <summary>
        /// May be null; CreateTables only uses it through ?. so a missing analytics service does
        /// not stop the database opening.
        /// </summary>
        private readonly IAnalyticsService _AnalyticsService;

        public LiteDatabaseConnection(IAnalyticsService analytics)
        {
            _AnalyticsService = analytics;
            var path = Path.Combine(FileSystem.AppDataDirectory, FileName);
            // ReadWrite with Create makes the file on first launch, and FullMutex puts the
            // connection in serialized mode so calls from several threads do not overlap.
            Connection = new SQLiteConnection(path, SQLiteOpenFlags.ReadWrite | SQLiteOpenFlags.Create | SQLiteOpenFlags.FullMutex);
            // Runs on every start: sqlite-net's CreateTable makes a missing table and adds columns
            // for new properties to an existing table, keeping the stored rows.
            CreateTables();
        }

        /// <summary>
        /// The open connection.
        /// </summary>
        public SQLiteConnection Connection { get; }

        /// <summary>
        /// True once the connection is closed.
        /// </summary>
        public bool IsDisposed { get; private set; }

        /// <summary>
        /// Closes the connection.
        /// </summary>
        public void Dispose()
        {
            // Connection still returns the closed object after Dispose; only IsDisposed shows the
            // state.
            if (!IsDisposed)
            {
                Connection.Close();
                IsDisposed = true;
            }
        }

        private void CreateTables()
        {
            try
            {
                // Each call maps one model class to a table from its attributes. For example,
                // Employment is keyed by Id, NotificationRecord by an auto-increment ID, and
                // MobileSupport stores the JSON string of its reminder times but not the list
                // marked Ignore.
                Connection.CreateTable<User>();
                Connection.CreateTable<CurrentUser>();
                Connection.CreateTable<Enterprise>();
                Connection.CreateTable<MobileSupport>();
                Connection.CreateTable<DeviceInformation>();
                Connection.CreateTable<Client>();
                Connection.CreateTable<ClientAddress>();
                Connection.CreateTable<ClientPhone>();
                Connection.CreateTable<CaseAssignment>();
                Connection.CreateTable<Admission>();
                Connection.CreateTable<AdmissionGroupMembership>();
                Connection.CreateTable<AdmissionCarePlan>();
                Connection.CreateTable<AdmissionCarePlanTask>();
                Connection.CreateTable<AdmissionCarePlanGoal>();
                Connection.CreateTable<AdmissionCarePlanIntervention>();
                Connection.CreateTable<AuthorizationSummary>();
                Connection.CreateTable<AuthorizationUtilization>();
                Connection.CreateTable<CarePlan>();
                Connection.CreateTable<CarePlanTask>();
                Connection.CreateTable<CarePlanTaskUtilization>();
                Connection.CreateTable<CarePlanInterventionScoringMethod>();
                Connection.CreateTable<DefaultClientCarePlan>();
                Connection.CreateTable<ScheduleItem>();
                Connection.CreateTable<Visit>();
                Connection.CreateTable<VisitTask>();
                Connection.CreateTable<VisitTaskScore>();
                Connection.CreateTable<VisitGroupClient>();
                Connection.CreateTable<VisitDetail>();
                Connection.CreateTable<Employment>();
                Connection.CreateTable<WorkerPayrollWorkWeek>();
                Connection.CreateTable<NotificationRecord>();
            }
            catch (Exception ex)
            {
                // The failure is recorded, then rethrown so the constructor fails and no
                // half-prepared connection is returned.
                _AnalyticsService?.TrackError(ex);
                throw;
            }
        }
    }
}
