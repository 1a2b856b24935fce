/*
 * View that creates its own view model as binding context, then loads its markup.
 */
namespace IxnoTo.EltaNix.Views.Visits;

using IxnoTo.EltaNix.ViewModels.Visits;

public partial class VisitGroupClientSelectionView : ContentView
{
    public VisitGroupClientSelectionView() : base()
    {
        // Each instance gets a new view model instead of sharing one.
        BindingContext = new VisitGroupClientSelectionViewModel();
        InitializeComponent();
    }
}
