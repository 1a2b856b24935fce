namespace IxnoTo.EltaNix.Models.Clients
{
	/// <summary>
	/// When a note is required on a visit task.
	/// </summary>
	public enum TaskNoteRequirementOptions : int
	{
		/// <summary>
		/// These values are explicit. The two note enums differ at 0 and 1, so casting one to the
		/// other by number changes the meaning.
		/// </summary>
		NotAvailable = 0,
		Optional = 1,
		RequiredOnIncomplete = 2,
		RequiredOnAll = 3
	}

	/// <summary>
	/// When a note is required on a visit.
	/// </summary>
	public enum VisitNoteRequirementOptions : int
	{
		/// <summary>
		/// 2 and 3 have the same names as in TaskNoteRequirementOptions. 1 means RequiredOnComplete
		/// here, but Optional there.
		/// </summary>
		NotRequired = 0,
		RequiredOnComplete = 1,
		RequiredOnIncomplete = 2,
		RequiredOnAll = 3
	}
}
