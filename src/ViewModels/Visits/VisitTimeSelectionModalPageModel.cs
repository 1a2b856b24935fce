/*
 * Holds the visit for the time-selection modal, set through Init. The constructor leaves it null.
 */
using IxnoTo.EltaNix.Models.Visits;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    public class VisitTimeSelectionModalPageModel : BaseViewModel<Visit>
    {
        private Visit _Visit;
        public VisitTimeSelectionModalPageModel() : base()
        {        }

        public void Init(Visit visit)
        {
            _Visit = visit;
        }
    }
}
