/*
 * Stores one timed or quantity-based service line per visit in the local SQLite table, keyed by a
 * Guid and linked to a visit through TransactionID. VisitDetailFactory reads rows for one
 * enterprise, either by ServiceTransactionDetailUID or by visit, and prunes old rows.
 * GetForTransactionID is what VisitFactory.GetHoursWorked uses to total payable time per visit.
 * Read failures go to ExceptionHandler.TrackError and come back as null or an empty list, not as
 * exceptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;
using SQLite;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;

namespace IxnoTo.EltaNix.Models.Visits
{
    public class VisitDetail
    {
        /// <summary>
        /// Each new instance starts with a fresh Guid, so a detail has a usable primary key before
        /// it is inserted; rows loaded from the table overwrite it through the Id setter.
        /// </summary>
        private Guid _Id = Guid.NewGuid();

        [PrimaryKey] 
        public Guid Id { get { return _Id; } set { _Id = value; } }

        /// <summary>
        /// Stored as a column and used in every query filter below, but left out of JSON.
        /// </summary>
        [JsonIgnore]
        public int EnterpriseUID { get; set; }

        [Indexed]
        public long ServiceTransactionDetailUID { get; set; }
        [Indexed]
        public Guid TransactionID { get; set; }
        public DateTime? StartTime { get; set; }
        public DateTime? EndTime { get; set; }
        public decimal Quantity { get; set; }
        public ActiveStatus Status { get; set; }
        public string ServiceAbbreviation { get; set; }
        public bool IsPayable { get; set; }
    }

    public class VisitDetailFactory
    {
        /// <summary>
        /// Returns the first matching row, or null when there is none or the query throws; the
        /// error is tracked rather than rethrown.
        /// </summary>
        public static VisitDetail GetForServiceTransactionDetailUID(IDatabaseConnection database, int enterpriseUID, long serviceTransactionDetailUID)
        {
            VisitDetail detail = null;

            try
            {
                var details = database.Connection.Table<VisitDetail>().Where(x => x.ServiceTransactionDetailUID == serviceTransactionDetailUID && x.EnterpriseUID == enterpriseUID).ToList<VisitDetail>();

                if (details.Count > 0)
                {
                    detail = details[0];
                }
            }
            catch (Exception ex)
            {
                ExceptionHandler.TrackError(ex);
            }

            return detail;
        }

        public static List<VisitDetail> GetForTransactionID(IDatabaseConnection database, int enterpriseUID, Guid transactionID)
        {
            List<VisitDetail> details = new List<VisitDetail>();

            // An empty TransactionID skips the query entirely, so callers get an empty list, never
            // null.
            if (transactionID != Guid.Empty)
            {
                try
                {
                    details = database.Connection.Table<VisitDetail>().Where(x => x.TransactionID == transactionID && x.EnterpriseUID == enterpriseUID).ToList<VisitDetail>();
                }
                catch (Exception ex)
                {
                    details = new List<VisitDetail>();
                    ExceptionHandler.TrackError(ex);
                }
            }

            return details;
        }

        public static void DeleteOlderThanOneMonth(IDatabaseConnection database)
        {
            try
            {
                DateTime deleteThreshold = DateTime.Today.AddDays(-31);
                List<VisitDetail> itemsToDelete = new List<VisitDetail>();
                // Matches are copied to a list before any delete so rows are not removed while the
                // query is still being read; the threshold is 31 days before local midnight today,
                // and any exception is swallowed.
                foreach (VisitDetail dt in database.Connection.Table<VisitDetail>().Where(x => x.StartTime < deleteThreshold))
                {
                    itemsToDelete.Add(dt);
                }
                foreach (VisitDetail dt in itemsToDelete)
                {
                    database.Connection.Delete(dt);
                }
            }
            catch { }
        }
    }
}
