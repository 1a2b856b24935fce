using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Views.Visits;

/// <summary>
/// The score editor of a visit task, shown over the visit while a task is being scored.
/// </summary>
public partial class VisitTaskScoreView : ContentView
{
    private readonly VisitTaskScoreModalViewModel _ViewModel = new VisitTaskScoreModalViewModel();

    public VisitTaskScoreView()
    {
        InitializeComponent();
        BindingContext = _ViewModel;
        // The binding resolves against _ViewModel, so the view is visible only while IsOpen is
        // true.
        SetBinding(IsVisibleProperty, new Binding(nameof(VisitTaskScoreModalViewModel.IsOpen)));
    }
}
