/*
 * Binds the page to a visit-group client view model. On the first initialization-completed event
 * it adds a task list view to the documentation panel, and on later ones it only re-initializes
 * that view. It saves when the page disappears if task selection is allowed.
 */
using Microsoft.Maui.Controls;
using Microsoft.Maui.ApplicationModel;

using Microsoft.Maui;
using IxnoTo.EltaNix.Views.Common;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitGroupClientPage : ContentPage
{
    private ViewModels.Visits.VisitGroupClientViewModel _ViewModel = new ViewModels.Visits.VisitGroupClientViewModel();
    private bool _AddedDetailView = false;
    private VisitDetailTaskListView pnlTaskListView;

    public VisitGroupClientPage()
    {
        InitializeComponent();

        this.BindingContext = _ViewModel;

        _ViewModel.InitializationCompleted += _ViewModel_InitializationCompleted;
    }

    private void _ViewModel_InitializationCompleted(object sender, EventArgs e)
    {
        if (!_AddedDetailView)
        {
            // Set before the panel is created, so later completions re-initialize the existing
            // panel instead of adding a second one.
            _AddedDetailView = true;
            InitalizeTaskView();
        }
        else
        {
            pnlTaskListView.Initialize(_ViewModel);
        }
    }

    protected override void OnDisappearing()
    {
        if (_ViewModel.AllowTaskSelection)
        {
            _ViewModel.Save();
        }
    }

    protected override void OnNavigatedFrom(NavigatedFromEventArgs args)
    {
    }


    // Put in place to load the detailview
    internal void InitalizeTaskView()
    {
        // The panel is created and added on the main thread, after this method has already
        // returned.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            pnlTaskListView = new VisitDetailTaskListView();
            pnlTaskListView.Initialize(_ViewModel);
            pnlDocumentation.Add(pnlTaskListView);
        });
    }

    
}
