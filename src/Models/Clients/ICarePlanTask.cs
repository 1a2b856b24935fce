/*
 * Declares a care plan task: its task code, frequency with period and unit, value rules such as
 * mask, bounds, scale and lengths, and read-only summary text.
 */
using IxnoTo.EltaNix.Common.Extensions;
using IxnoTo.EltaNix.Models.Visits;
using static IxnoTo.EltaNix.Models.Clients.AuthorizationSummary;

namespace IxnoTo.EltaNix.Models.Clients
{
	public interface ICarePlanTask
	{
		int TaskCodeUID { get; set; } // field UID
		decimal Frequency { get; set; }
		short Ordinal { get; set; }
		TimePeriods TimePeriod { get; set; }
		UnitTypes FrequencyUOM { get; set; }
		string Description { get; set; }
		bool IsValueRequired { get; set; }
		/// <summary>
		/// Uses the TaskTypes enum nested in AdmissionCarePlanTask.
		/// </summary>
		AdmissionCarePlanTask.TaskTypes TaskType { get; set; }
		string Mask { get; set; }
		decimal MinValue { get; set; }
		decimal MaxValue { get; set; }
		short Scale { get; set; }
		short MaxLength { get; set; }
		short MinLength { get; set; }
		/// <summary>
		/// This and the other text members without a setter get their text from the implementer.
		/// </summary>
		string Summary { get; }
		string FrequencyAmount { get; }
		string FrequencySummary { get; }
		bool IsDescriptionOverride { get; }
		string DescriptionOverride { get; }
		string TaskDetails { get; set; }
		string Notes { get; }
	}
}
