/*
 * Plain data carrier holding only a success flag for a shift assignment.
 */
using Newtonsoft.Json;

namespace IxnoTo.EltaNix.Models.Scheduling
{
    public class AssignShiftResponse
    {
        public bool IsSuccess { get; set; }
    }
}
