using System.Collections.Generic;
using System.Threading.Tasks;
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    /// <summary>
    /// This lets callers work with a visit detail screen through the visit, its task codes and its
    /// care plan, without depending on the concrete view model.
    /// </summary>
    public interface IVisitDetailViewModel
    {
        /// <summary>
        /// Visit is read-only here. After changing the visit's contents, callers call
        /// TaskCodesChanged or ContentChanged so the view refreshes.
        /// </summary>
        Visit Visit { get; }

        /// <summary>
        /// Updates view model when task values change
        /// </summary>
        void TaskCodesChanged();

        /// <summary>
        /// Updates view with new Visit Content (used when launching Visit Task notes, etc)
        /// </summary>
        void ContentChanged();

        /// <summary>
        /// Gets the Task Codes - mostly used for notes (can only launch them when Task Codes are selected)
        /// </summary>
        List<VisitTask> TaskCodes { get; }

        /// <summary>
        /// Returns if it is allowed to select visit tasks. For group visits this is determined by checking selected clients, 
        /// for non group visits always returns true
        /// </summary>
        bool AllowTaskSelection { get; }

        /// <summary>
        /// Saves the current visit
        /// </summary>
        /// <param name="clearCurrent"></param>
        void SaveCurrentVisit(bool clearCurrent);

        /// <summary>
        /// Gets the admission's care plan
        /// </summary>
        ICarePlan AdmissionCarePlan { get; }
    }
}
