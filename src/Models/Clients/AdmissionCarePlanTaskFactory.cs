/*
 * Reads every AdmissionCarePlanTask row whose AdmissionCarePlanID matches the given ID and returns
 * them as a new list. An ID with no rows yields an empty list.
 */
using IxnoTo.EltaNix.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class AdmissionCarePlanTaskFactory
    {
        public static List<AdmissionCarePlanTask> GetForAdmissionCarePlanID(IDatabaseConnection database, Guid admissionCarePlanID)
        {
            List<AdmissionCarePlanTask> tasks = new List<AdmissionCarePlanTask>();

            foreach (AdmissionCarePlanTask task in database.Connection.Table<AdmissionCarePlanTask>().Where(x => x.AdmissionCarePlanID == admissionCarePlanID))
            {
                tasks.Add(task);
            }

            // Sorting happens in memory after the query: by Ordinal first, then by Description.
            // For example, two tasks that share ordinal 1 come out in alphabetical order.
            List<AdmissionCarePlanTask> list = tasks.OrderBy(t => t.Ordinal).ThenBy(t => t.Description).ToList();

            return list;
        }
    }
}
