/*
 * Copies a care plan task's fields onto a visit task, either building a new one or refreshing an
 * existing one with the same mapping. Both methods use the override description when it is
 * flagged. They take intervention and task UIDs only from AdmissionCarePlanTask instances, and
 * they copy frequency fields only for Task-type tasks with a positive Frequency.
 */
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.Models.Clients
{
    public static class ICarePlanTaskExt
    {
        public static VisitTask ToVisitTask(this ICarePlanTask task, short ordinal = 0, int actualFrequency = 0)
        {
            // The as-cast yields null for other ICarePlanTask types, so both care plan UIDs end up
            // null.
            var acpTask = task as AdmissionCarePlanTask;

            VisitTask visitTask = new()
            {
                Description = task.IsDescriptionOverride ? task.DescriptionOverride : task.Description,
                TaskCodeUID = task.TaskCodeUID,
                TaskType = task.TaskType,
                MinValue = task.MinValue,
                MaxValue = task.MaxValue,
                MaxLength = task.MaxLength,
                MinLength = task.MinLength,
                Mask = task.Mask,
                Ordinal = ordinal,
                IsValueRequired = task.IsValueRequired,
                TaskDetails = task.TaskDetails,
                AdmissionCarePlanInterventionUID = acpTask?.AdmissionCarePlanInterventionUID,
                AdmissionCarePlanTaskUID = acpTask?.AdmissionCarePlanTaskUID,
                CarePlanTaskNotes = task.Notes
            };

            // Frequency fields are set only for a Task-type task with Frequency above 0; otherwise
            // they keep their default values.
            if (task.Frequency > 0 && task.TaskType == AdmissionCarePlanTask.TaskTypes.Task)
            {
                visitTask.CarePlanFrequency = task.FrequencyAmount;
                visitTask.FrequencyDescription = task.FrequencySummary;
                visitTask.ActualFrequency = actualFrequency;
                
            }

            return visitTask;
        }

        public static void UpdateFromCarePlanTask(this VisitTask visitTask, ICarePlanTask task, short ordinal = 0, int actualFrequency = 0)
        {
            var acpTask = task as AdmissionCarePlanTask;

            visitTask.Description = task.IsDescriptionOverride ? task.DescriptionOverride : task.Description;
            visitTask.TaskCodeUID = task.TaskCodeUID;
            visitTask.TaskType = task.TaskType;
            visitTask.MinValue = task.MinValue;
            visitTask.MaxValue = task.MaxValue;
            visitTask.MaxLength = task.MaxLength;
            visitTask.MinLength = task.MinLength;
            visitTask.Mask = task.Mask;
            // Ordinal is always overwritten, so omitting the argument resets it to 0.
            visitTask.Ordinal = ordinal;
            visitTask.IsValueRequired = task.IsValueRequired;
            visitTask.TaskDetails = task.TaskDetails;
            visitTask.AdmissionCarePlanInterventionUID = acpTask?.AdmissionCarePlanInterventionUID;
            visitTask.AdmissionCarePlanTaskUID = acpTask?.AdmissionCarePlanTaskUID;
            visitTask.CarePlanTaskNotes = task.Notes;

            // When this check fails, the visit task keeps the frequency values it already had,
            // because nothing here clears them; for example, a task whose Frequency drops to 0
            // leaves the old CarePlanFrequency in place.
            if (task.Frequency > 0 && task.TaskType == AdmissionCarePlanTask.TaskTypes.Task)
            {
                visitTask.CarePlanFrequency = task.FrequencyAmount;
                visitTask.FrequencyDescription = task.FrequencySummary;
                visitTask.ActualFrequency = actualFrequency;

            }
        }
    }
}
