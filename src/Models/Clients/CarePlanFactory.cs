using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Services.Database;
using IxnoTo.EltaNix.Views.Common;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Models.Clients
{
	/// <summary>
	/// Care plan factory allows care plans to be loaded from the database and turned into objects that are bound to the UI.
	/// </summary>
	public class CarePlanFactory
	{
		/// <summary>
		/// Retrieves a list of Care Plans for the current user's default enterprise UID from the database.
		/// </summary>
		/// <param name="database">The database to retreive from.</param>
		/// <param name="enterpriseUID">This is the ID that comes down via the API, not the database ID, so it's necessary to pass it in</param>
		public static List<CarePlan> GetForEnterpriseUID(IDatabaseConnection database, int enterpriseUID)
		{
			List<CarePlan> list = new List<CarePlan>();

			// sqlite-net turns the Where into SQL, and the query runs during enumeration. When
			// nothing matches, the result is an empty list, never null.
			foreach (CarePlan carePlan in database.Connection.Table<CarePlan>().Where(x => x.EnterpriseUID == enterpriseUID))
			{
				list.Add(carePlan);
			}

			return list;
		}

        public static List<CarePlan> GetForCarePlanUID(IDatabaseConnection database, int enterpriseUID, int carePlanUID)
        {
            List<CarePlan> list = new List<CarePlan>();

            // CarePlanUID is indexed but not unique, so this returns a list that may hold several
            // rows.
            foreach (CarePlan carePlan in database.Connection.Table<CarePlan>().Where(x => x.EnterpriseUID == enterpriseUID && x.CarePlanUID == carePlanUID))
            {
                list.Add(carePlan);
            }

            return list;
        }
    }
}
