namespace IxnoTo.EltaNix.Models.Clients
{
    /// <summary>
    /// Represents a single option on a scoring method used by interventions in the app
    /// </summary>
    public class CarePlanInterventionScoringMethodValue
    {
        /// <summary>
        /// Not a table of its own: these are stored only inside the parent's ValuesJson, so
        /// renaming properties breaks already saved JSON.
        /// </summary>
        public int CarePlanInterventionScoringMethodValueUID { get; set; }

        public int CarePlanInterventionScoringMethodUID { get; set; }

        public short Ordinal { get; set; }

        public short Value { get; set; }

        public string Description { get; set; }

        public bool IsReportable { get; set; }
    }
}
