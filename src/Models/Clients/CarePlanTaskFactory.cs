/*
 * Reads care plan tasks from the local SQLite store, either by enterprise alone or by enterprise
 * and care plan. Each method builds a sqlite-net query, runs it by enumerating, and copies the
 * rows into a new list. When nothing matches, the result is an empty list, never null.
 */
using IxnoTo.EltaNix.Services.Database;
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients;

public class CarePlanTaskFactory
{
	public static List<CarePlanTask> GetForEnterpriseUID(IDatabaseConnection database, int enterpriseUID)
	{
		List<CarePlanTask> taskList = new List<CarePlanTask>();
		var carePlanTaskResultSet = database.Connection.Table<CarePlanTask>().Where(x => x.EnterpriseUID == enterpriseUID);
		foreach (var carePlanTask in carePlanTaskResultSet)
		{
			taskList.Add(carePlanTask);
		}
		return taskList;
	}

	public static List<CarePlanTask> GetForCarePlanUID(IDatabaseConnection database, int enterpriseUID, int carePlanUID)
	{
		List<CarePlanTask> taskList = new List<CarePlanTask>();
		TableQuery<CarePlanTask> systemTasks = database.Connection.Table<CarePlanTask>().Where(x => x.EnterpriseUID == enterpriseUID && x.CarePlanUID == carePlanUID);
		foreach (var carePlanTask in systemTasks)
		{
			taskList.Add(carePlanTask);
		}
		return taskList;
	}
}
