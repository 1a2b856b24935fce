/*
 * Holds one care plan task row, keyed by an auto-increment Id and linked to its plan by
 * AdmissionCarePlanID, and builds display text from its frequency, unit and time period. The
 * abbreviation properties feed FrequencySummary, which Summary appends to the description, and
 * UnitOfMeasureDescription. All computed members are kept out of the table and JSON.
 */
using IxnoTo.EltaNix.Common.Utilities;

using Newtonsoft.Json;

using SQLite;

namespace IxnoTo.EltaNix.Models.Clients
{
	public class AdmissionCarePlanTask : ICarePlanTask
	{
		/// <summary>
		/// The plan's task merge copies this Id from the stored task so that an update hits the
		/// existing row; inserted tasks get a new value.
		/// </summary>
		[PrimaryKey]
		[AutoIncrement]
		public int Id { get; set; }
		[Indexed]
		public Guid AdmissionCarePlanID { get; set; }
		public int AdmissionCarePlanTaskUID { get; set; }
		public int TaskCodeUID { get; set; }
		public string Description { get; set; }
		public decimal Frequency { get; set; }
		public AuthorizationSummary.UnitTypes FrequencyUOM { get; set; }
		public AuthorizationSummary.TimePeriods TimePeriod { get; set; }
		public string Mask { get; set; }
		public decimal MinValue { get; set; }
		public decimal MaxValue { get; set; }
		public short Scale { get; set; }
		public short MinLength { get; set; }
		public short MaxLength { get; set; }
		public short Ordinal { get; set; }
		public TaskTypes TaskType { get; set; }
		public bool IsRequired { get; set; }
		public bool IsValueRequired { get; set; }
		public string TaskDetails { get; set; }
		public bool IsDescriptionOverride { get; set; }
		public string DescriptionOverride { get; set; }
		public int? AdmissionCarePlanInterventionUID { get; set; }
		public string Notes { get; set; }

		[JsonIgnore]
		[Ignore]
		public string TimePeriodDescription
		{
			get
			{
				return TimePeriod.ToString();
			}
		}
		[JsonIgnore]
		[Ignore]
		public string TimePeriodAbbreviation
		{
			get
			{
				string val = "";
				// Any time period outside these five gives an empty abbreviation.
				switch (TimePeriod)
				{
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.TimePeriods.Day:
						val = "DY";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.TimePeriods.Hour:
						val = "HR";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.TimePeriods.Month:
						val = "MO";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.TimePeriods.Visit:
						val = "V";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.TimePeriods.Week:
						val = "WK";
						break;
				}
				return val;
			}
		}
		[JsonIgnore]
		[Ignore]
		public string UnitTypeDescription
		{
			get
			{
				string val = "";
				// Any unit type outside these three gives an empty string.
				switch (FrequencyUOM)
				{
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.UnitTypes.BillingUnit:
						val = "Billing Unit(s)";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.UnitTypes.Occurrence:
						val = "Occurrence(s)";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.UnitTypes.Hours:
						val = "Hour(s)";
						break;
				}
				return val;
			}
		}

		[JsonIgnore]
		[Ignore]
		public string UnitTypeAbbreviation
		{
			get
			{
				string val = "";
				switch (FrequencyUOM)
				{
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.UnitTypes.BillingUnit:
						val = "BU";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.UnitTypes.Occurrence:
						val = "x";
						break;
					case IxnoTo.EltaNix.Models.Clients.AuthorizationSummary.UnitTypes.Hours:
						val = "HR";
						break;
				}
				return val;
			}
		}
		[JsonIgnore]
		[Ignore]
		public string Summary {
			get
			{
				// For example, Description "Bathing" with Frequency 2, Occurrence and Day gives
				// "Bathing 2 x / DY".
				return Description + " " + this.FrequencySummary;
			}
		}
		[JsonIgnore]
		[Ignore]
		public string FrequencySummary
		{
			get
			{
				string sum;
				decimal freq = Frequency;
				// Whole values print without a fraction, so 2.00 shows as 2, while 1.5 Hours per
				// Week shows as "1.5 HR / WK". Fractional values keep their decimal scale and
				// follow the current culture's format. A whole value outside the int range makes
				// Convert.ToInt32 throw.
				if (freq == Math.Round(freq, 0))
				{
					sum = $"{Convert.ToInt32(freq)} {UnitTypeAbbreviation} / {TimePeriodAbbreviation}";
				}
				else
				{
					sum = $"{freq} {UnitTypeAbbreviation} / {TimePeriodAbbreviation}";
				}
				return sum;
			}
		}
		[JsonIgnore]
		[Ignore]
		public string FrequencyAmount
		{
			get
			{
				string sum;
				decimal freq = Frequency;
				// Same whole-number rule as FrequencySummary, without units.
				if (freq == Math.Round(freq, 0))
				{
					sum = $"{Convert.ToInt32(freq)}";
				}
				else
				{
					sum = $"{freq}";
				}
				return sum;
			}
		}

		[JsonIgnore]
		[Ignore]
		public string UnitOfMeasureDescription
		{
			get
			{
				// For example "HR / WK"; with no matching unit or period, each side is empty,
				// leaving " / ".
				return UnitTypeAbbreviation + " / " + TimePeriodAbbreviation;
			}
		}

		/// <summary>
		/// Not mapped to the table and not serialized, so it lives only in memory.
		/// </summary>
		[JsonIgnore]
		[Ignore]
		public bool Delete { get; set; }
		

		public enum TaskTypes
		{
			Task = 0,
			Narrative = 1,
			Numeric = 2,
			Duration = 3,
			Score = 4,
		}
	}
}
