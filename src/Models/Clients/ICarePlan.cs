/*
 * Declares the care plan contract: ids that tie a plan to its admission, start and end dates,
 * signature, note and tracking settings, hour and authorization figures, its standard tasks as
 * ICarePlanTask items, and checks against a user and worked hours.
 */
using System;
using System.Collections.Generic;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Account;

namespace IxnoTo.EltaNix.Models.Clients
{
	/// <summary>
	/// Values count from zero in declaration order, so TaskList is what an unset CarePlanType
	/// holds.
	/// </summary>
	public enum CarePlanTypes
	{
		TaskList,
		GoalsOutcomes,
		OutcomesInterventions,
		ISP
	}

	public interface ICarePlan
	{
		Guid Id { get; set; }
		Guid AdmissionID { get; set; } // Guid of the admission
		int AdmissionCarePlanUID { get; set; }
		int AdmissionUID { get; set; }
		int CarePlanUID { get; set; }
		DateTime? StartDate { get; set; }
		DateTime? EndDate { get; set; }
		string CareSummary { get; set; }
		/// <summary>
		/// HasCareSummary, like ShowStartButton and the other get-only members, can be read but not
		/// assigned through this interface.
		/// </summary>
		bool HasCareSummary { get; }
		string Description { get; set; }
		bool IsCDS { get; set; }
		bool ShouldTrackTravelTime { get; set; }
		bool ShouldTrackMileage { get; set; }
		string TravelTimeLabel { get; set; }
		bool ClientSignatureRequired { get; set; }
		bool WorkerSignatureRequired { get; set; }
		bool RequireSchedule { get; set; }
		string Disciplines { get; set; } // comma delimited list of discipline UID numbers
		/// <summary>
		/// The decision rests on the given CurrentUser and is left to the implementing class.
		/// </summary>
		bool IsUserAuthorized(CurrentUser user);
		bool SelectAllClientsOnStart { get; set; }
		List<ICarePlanTask> StandardTasks { get; }
		AuthorizationCheckStatus AuthorizationStatus { get; set; }
		TaskNoteRequirementOptions TaskNoteRequirement { get; set; }
		VisitNoteRequirementOptions VisitNoteRequirement { get; set; }
		string AdmissionTypeAbbreviation { get; set; }
		bool ShowAvailableHours { get; }
		bool ShowAvailableHoursDay { get; }
		decimal CurrentHoursWorkedWeek { get; set; }
		decimal CurrentHoursWorkedDay { get; set; }
		decimal AllowedHoursWeek { get; set; }
		decimal AllowedHoursDay { get; set; }
		decimal AuthorizedHours { get; set; }
		decimal AuthorizationUtilization { get; set; }
		/// <summary>
		/// Only the check is declared; how worked hours compare with allowed hours is up to the
		/// implementer.
		/// </summary>
		bool IsOverWorkedHours();
		List<int> ServiceUIDs { get; } // call to get a list of ints for the services this care plan is authorized for
		string ServiceUIDList { get; set; } // this is a comma delimited list of service UIDs
		bool HoursNotCloseToEnd { get; }
        string AllowedHoursDescription { get; }
		string EffectiveDates { get; }
		bool ShowStartButton { get; }
		/// <summary>
		/// Typed by the CarePlanTypes enum declared above.
		/// </summary>
		CarePlanTypes CarePlanType { get; set; }
	}
}
