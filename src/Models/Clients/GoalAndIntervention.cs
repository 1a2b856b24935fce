/*
 * Wraps a care plan goal and an intervention, either of which may be null, and exposes their
 * fields as display values for one row.
 */
using IxnoTo.EltaNix.Common.Utilities;
using Newtonsoft.Json;
using SQLite;
using static IxnoTo.EltaNix.Models.Clients.AdmissionCarePlanIntervention;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class GoalAndIntervention
    {
        private AdmissionCarePlanGoal? _Goal;
        private AdmissionCarePlanIntervention? _Intervention;

        public GoalAndIntervention(AdmissionCarePlanGoal? goal, AdmissionCarePlanIntervention? intervention)
        {
            _Goal = goal;
            _Intervention = intervention;
        }

        public string? GoalDescription => _Goal?.Description;
        public string? InterventionDescription => _Intervention?.Description;

        public string? LongTermObjective => _Goal?.LongTermObjective;
        /// <summary>
        /// Maps to the goal's FullDescription.
        /// </summary>
        public string? GoalService => _Goal?.FullDescription;
        public string? Reason => _Goal?.Reason;


        public string? CompletionRequirements => _Goal?.CompletionRequirements;
        public string? MaterialsRequired => _Goal?.MaterialsRequired;

        /// <summary>
        /// Maps to the intervention's FullDescription.
        /// </summary>
        public string? ScheduleComment => _Intervention?.FullDescription;
        /// <summary>
        /// With no intervention, the null-conditional yields null and the fallback gives an empty
        /// string; MaximumDaily follows the same rule.
        /// </summary>
        public string? Frequency => _Intervention?.Frequency.ToString() ?? "";
        public AdmissionCarePlanGoal? Goal => _Goal;
        public AdmissionCarePlanIntervention? Intervention => _Intervention;

        /// <summary>
        /// A missing intervention gives a null schedule, which the discard arm maps to an empty
        /// string, as it does any value not listed.
        /// </summary>
        public string? Schedule => _Intervention?.Schedule switch
        {
            CarePlanInterventionSchedule.Daily => "Daily",
            CarePlanInterventionSchedule.Weekly => "Weekly",
            CarePlanInterventionSchedule.BiWeekly => "Bi-Weekly",
            CarePlanInterventionSchedule.SemiMonthly => "Semi-Monthly",
            CarePlanInterventionSchedule.Monthly => "Monthly",
            _ => "",
        };
        public string? MaximumDaily => _Intervention?.MaximumDaily.ToString() ?? "";
        public string? ScoringMethodDescription => _Intervention?.ScoringMethodDescription;
        public string? ScoringComments => _Intervention?.ScoringComments;

        /// <summary>
        /// Falls back to 0 when there is no intervention.
        /// </summary>
        public int ScoringMethodUID => _Intervention?.ScoringMethodUID ?? 0;
        public string? ImplementationStrategies => _Intervention?.ImplementationStrategies;
    }
}
