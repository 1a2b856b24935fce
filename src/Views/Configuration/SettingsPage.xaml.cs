/*
 * Binds the page to a view model created with the page.
 */
using IxnoTo.EltaNix.ViewModels.Configuration;

namespace IxnoTo.EltaNix.Views.Configuration;

public partial class SettingsPage : ContentPage
{
    private SettingsViewModel ViewModel = new();

    public SettingsPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
    }

    protected override void OnAppearing()
    {
        // Runs on every appearance, so returning to the page re-initializes the view model.
        ViewModel.Initialize();
    }
}
