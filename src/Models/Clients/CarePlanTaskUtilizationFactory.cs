/*
 * Loads task utilization rows from SQLite and copies them into new lists. It returns either every
 * row for an enterprise or the rows for one admission care plan that are in effect on a given
 * date.
 */
using IxnoTo.EltaNix.Services.Database;

namespace IxnoTo.EltaNix.Models.Clients;

public class CarePlanTaskUtilizationFactory
{
	public static List<CarePlanTaskUtilization> GetForAdmissionCarePlanUID(IDatabaseConnection database, int admissionCarePlanUID, int enterpriseUID, DateTime effectiveDate)
	{
		List<CarePlanTaskUtilization> taskList = new List<CarePlanTaskUtilization>();
		// The start is inclusive and the end exclusive. A row ending exactly at effectiveDate is
		// left out, while one starting exactly at it is kept.
		var queryResult = database.Connection.Table<CarePlanTaskUtilization>().Where(x => x.AdmissionCarePlanUID == admissionCarePlanUID && x.EnterpriseUID == enterpriseUID && x.StartDate <= effectiveDate && x.EndDate > effectiveDate);
		foreach (var carePlanTask in queryResult)
		{
			taskList.Add(carePlanTask);
		}
		return taskList;
	}

	public static List<CarePlanTaskUtilization> GetForEnterpriseUID(IDatabaseConnection database, int enterpriseUID)
	{
		List<CarePlanTaskUtilization> taskList = new List<CarePlanTaskUtilization>();
		var queryResult = database.Connection.Table<CarePlanTaskUtilization>().Where(x => x.EnterpriseUID == enterpriseUID);
		foreach (var carePlanTask in queryResult)
		{
			taskList.Add(carePlanTask);
		}
		return taskList;
	}

}
