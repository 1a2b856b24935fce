using IxnoTo.EltaNix.Services.Database;
using System;
using System.Collections.Generic;
using System.Linq;

namespace IxnoTo.EltaNix.Models.Clients
{
	public class AuthorizationUtilizationFactory
	{
		/// <summary>
		/// Returns auth utilization for an admission at a particular date range.
		/// </summary>
		/// <param name="database"></param>
		/// <param name="admissionUID"></param>
		/// <param name="enterpriseUID"></param>
		/// <param name="effectiveDate"></param>
		/// <returns></returns>
		public static List<AuthorizationUtilization> GetForAdmissionUID(IDatabaseConnection database, int admissionUID, int enterpriseUID, DateTime effectiveDate)
		{
			// The cutoff is one day before effectiveDate. Together with StartDate <=
			// effectiveDate, this keeps periods that have begun and that end after the cutoff.
			// With midnight values, a period ending at the previous midnight is excluded.
			DateTime endDate = effectiveDate.AddDays(-1);
			return database.Connection.Table<AuthorizationUtilization>().Where(x => x.AdmissionUID == admissionUID && x.EnterpriseUID == enterpriseUID && x.StartDate <= effectiveDate && x.EndDate > endDate).ToList();
		}

		/// <summary>
		/// Returns all utilization data for an enterprise
		/// </summary>
		/// <param name="database"></param>
		/// <param name="enterpriseUID"></param>
		/// <returns></returns>
		public static List<AuthorizationUtilization> GetForEnterpriseUID(IDatabaseConnection database, int enterpriseUID)
		{
			return database.Connection.Table<AuthorizationUtilization>().Where(x => x.EnterpriseUID == enterpriseUID).ToList();
		}
	}
}
