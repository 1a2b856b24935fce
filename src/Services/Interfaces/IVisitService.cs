using System;
using IxnoTo.EltaNix.Models.Visits;
using System.Threading.Tasks;
using IxnoTo.EltaNix.Models.Clients;

namespace IxnoTo.EltaNix.Services
{
    /// <summary>
    /// Interface IVisitService
    /// </summary>
    public interface IVisitService
    {
		/// <summary>
		/// Gets or sets the current visit.
		/// </summary>
		/// <value>The current visit.</value>
		Visit CurrentVisit { get; set; }

		/// <summary>
		/// Determines whether the visit id is the current visit.
		/// </summary>
		/// <param name="visitID">The visit id.</param>
		/// <returns></returns>
		bool IsCurrentVisit(Guid visitID);

        /// <summary>
        /// Starts the visit from UI.
        /// </summary>
        /// <param name="workerUID">The worker UID.</param>
        /// <param name="admissionUID">The admission UID.</param>
        /// <param name="clientUID">The client's UID.</param>
        /// <param name="carePlanUID">The admission care plan's UID.</param>
        /// <param name="enterpriseUID">The enterprise UID.</param>
        /// <param name="isCDS">If set to <c>true</c> is CDS.</param>
        /// <param name="carePlanType">the type of care plan</param>
        /// <returns>Visit.</returns>
        Visit StartVisit(int workerUID, int admissionUID, int clientUID, int carePlanUID, int enterpriseUID, bool isCDS, CarePlanTypes carePlanType);

        /// <summary>
        /// Starts the visit from a scheduled visit.
        /// </summary>
        /// <param name="scheduleItemID">The schedule item identifier.</param>
        /// <returns>Visit.</returns>
        Visit StartVisit(Guid scheduleItemID);

        /// <summary>
        /// Starts the visit from a schedule.
        /// </summary>
        /// <param name="workerUID">The worker UID.</param>
        /// <param name="client">The client.</param>
        /// <param name="admissionCarePlan">The admission care plan.</param>
        /// <returns>Visit.</returns>
        Visit StartVisit(int workerUID, Client client, ICarePlan admissionCarePlan);

		/// <summary>
		/// Saves the visit to the database.
		/// </summary>
		/// <param name="visit">The visit.</param>
		/// <returns><c>true</c> if the visit was successfully saved, <c>false</c> otherwise.</returns>
        bool SaveVisit(Visit visit);

		/// <summary>
		/// Clears the current visit.
		/// </summary>
		void ClearCurrentVisit();

        /// <summary>
        /// Look up a new GPS location at the start of the visit process,
        /// as an option to get the GPS only when it is needed instead of in the background.
        /// </summary>
        Task LookupGPSOnStart(Visit visit);
    }
}
