using System;
using System.Collections.Generic;

namespace IxnoTo.EltaNix.Common
{
	/// <summary>
	/// The active status of a record.
	/// </summary>
	public enum ActiveStatus : int
	{
		/// <summary>
		/// These numbers are set explicitly, so reordering or adding members does not shift them.
		/// Inactive is 0, which is also what an unset ActiveStatus holds.
		/// </summary>
		Inactive = 0,
		Active = 1,
		/// <summary>
		/// Reversed (2) and Archived (3) are neither 0 nor 1. A test that only checks for Active
		/// treats both as not active, and a test that only checks for Inactive treats both as
		/// active.
		/// </summary>
		Reversed = 2,
		Archived = 3
	}

	/// <summary>
	/// Page type indicates different models of the ViewModel objects that share the same content page, such as a List or Map view.
	/// </summary>
	public enum PageType : int
    {
        /// <summary>
        /// The page type is not defined.
        /// </summary>
        Unknown=0,
        /// <summary>
        /// The page is used to display the Map Plan. 
        /// </summary>
        Home,
        /// <summary>
        /// A table of currently defined visits.
        /// </summary>
        Visit,
        /// <summary>
        /// A table of clients
        /// </summary>
        Clients,
        /// <summary>
        /// A table of historic visits.
        /// </summary>
        History,
        /// <summary>
        /// A table of upcoming visits.
        /// </summary>
        Schedule=5,
        /// <summary>
        /// A page to configure or set application settings.
        /// </summary>
        Settings,
        /// <summary>
        /// A table of recently received messages.
        /// </summary>
        Messages,
        /// <summary>
        /// A page to present help or support contact information including a link to the web app and to to current release notes.
        /// </summary>
        Support,
        /// <summary>
        /// A page to log the current user out.
        /// </summary>
        LogOut,
        /// <summary>
        /// A table of visits with an exception.
        /// </summary>
        VisitExceptions=10,
        /// <summary>
        /// A table of visits that cannot be sync'd to the server.
        /// </summary>
        VisitsPendingSync,
        /// <summary>
        /// A page to display diagnostic information.
        /// </summary>
        Diagnostics,
        /// <summary>
        /// A table of the current user's today's visit schedule.
        /// </summary>
        TodaysSchedule=13,
        /// <summary>
        /// A page showing the details for a specific visit.
        /// </summary>
        VisitDetail,
        /// <summary>
        /// A page to search for clients.
        /// </summary>
        ClientSearch,
        /// <summary>
        /// A table of the clients that the current user is scheduled to visit.
        /// </summary>
        UnassignedSchedules=16,
		/// <summary>
		/// A page to search for care plans.
		/// </summary>
		CarePlanSearch
	}

	/// <summary>
	/// SyncObjectType enum
	/// </summary>
	public enum SyncObjectType : int
	{
		/// <summary>
		/// The visits
		/// </summary>
		Visits = 1,
		/// <summary>
		/// The messages
		/// </summary>
		Message,
		/// <summary>
		/// The configuration
		/// </summary>
		Configuration,
		/// <summary>
		/// The sync clients
		/// </summary>
		Clients,
		/// <summary>
		/// The sync schedules
		/// </summary>
		Schedules
	};

	/// <summary>
	/// Enum SyncObjectTypes
	/// </summary>
	public enum SyncObjectTypes
	{
		/// <summary>
		/// The user configuration
		/// </summary>
		UserConfiguration,
		/// <summary>
		/// The system configuration
		/// </summary>
		SystemConfiguration,
		/// <summary>
		/// The visits
		/// </summary>
		Visits,
		/// <summary>
		/// The messages
		/// </summary>
		Messages
	};
}
