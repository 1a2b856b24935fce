/*
 * Carries only whether a temporary case assignment request succeeded.
 */
using SQLite;

namespace IxnoTo.EltaNix.Models.Clients
{
    public class TemporaryCaseAssignmentResponse
    {
        public TemporaryCaseAssignmentResponse()
        {
        }
        public bool IsSuccess { get; set; }
    }
}
