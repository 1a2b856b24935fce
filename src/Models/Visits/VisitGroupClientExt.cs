/*
 * Extension checks over visit group clients; a null collection yields false for both.
 */
namespace IxnoTo.EltaNix.Models.Visits
{
    public static class VisitGroupClientExt
    {
        public static bool AnySelected(this IEnumerable<VisitGroupClient> visitGroupClients)
        {
            if (visitGroupClients == null)
                return false;

            return visitGroupClients.Any(gc => gc.IsSelected);
        }

        public static bool AllValid(this IEnumerable<VisitGroupClient> visitGroupClients)
        {
            if (visitGroupClients == null)
                return false;

            // An empty but non-null collection returns true because All is vacuously satisfied.
            return visitGroupClients.All(gc => gc.IsValid);
        }
    }
}
