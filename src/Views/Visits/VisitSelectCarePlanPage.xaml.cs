/*
 * Lets the user pick a care plan for a visit. The view model is set up on each appearance and its
 * timer is stopped when the page goes away, and the confirmation panel binds to its confirmation
 * model.
 */
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitSelectCarePlanPage : ContentPage
{
    internal VisitSelectCarePlanViewModel ViewModel { get; set; } = new VisitSelectCarePlanViewModel();

    public VisitSelectCarePlanPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
        pnlConfirmationView.BindingContext = ViewModel.ConfirmationModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.Init();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel.StopTimer();
    }
}
