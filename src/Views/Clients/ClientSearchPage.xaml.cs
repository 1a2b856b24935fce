/*
 * The page builds its own view model, makes it the binding context, and asks the main panel to
 * measure itself again each time the view model raises RecordsLoaded.
 */
using IxnoTo.EltaNix.Models.Clients;
using IxnoTo.EltaNix.ViewModels.Clients;

namespace IxnoTo.EltaNix.Views.Clients;

public partial class ClientSearchPage : ContentPage
{
    private ClientSearchViewModel ViewModel = new ClientSearchViewModel();

    public ClientSearchPage()
    {
        InitializeComponent();

        BindingContext = ViewModel;
        ViewModel.RecordsLoaded += ViewModel_RecordsLoaded;
    }

    private void ViewModel_RecordsLoaded(object sender, EventArgs e)
    {
        // The null check skips the call when the panel is absent.
        pnlMain?.InvalidateMeasure();
    }

    private void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
    {
        if (args.SelectedItem is not ClientAdmission selected)
        {
            return;
        }

    }

    private void lvwClientList_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
    }
}
