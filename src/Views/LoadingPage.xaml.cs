/*
 * Shows the loading screen, bound to one view model made with the page, and calls its Init each
 * time the page appears.
 */
using IxnoTo.EltaNix.ViewModels;

namespace IxnoTo.EltaNix.Views;

public partial class LoadingPage : ContentPage
{
    internal LoadingViewModel ViewModel { get; set; } = new LoadingViewModel();

    public LoadingPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        ViewModel.Init();
    }
}
