/*
 * Shows a client's details bound to a ClientViewModel, loading the model on a thread-pool thread
 * each time the page appears and then asking the main thread to re-measure the main panel. Phone
 * numbers go to the platform dialer, and a tapped address is opened as a geo: search query.
 */
using IxnoTo.EltaNix.Models.Clients;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.ApplicationModel.Communication;
using System.Windows.Input;

namespace IxnoTo.EltaNix.Views.Clients;

public partial class ClientDetailPage : ContentPage
{
    public ICommand TestCommand { get; private set; }

    public ICommand DialPhoneCommand { get; private set; }

    internal ViewModels.Clients.ClientViewModel ViewModel { get; set; } = new ViewModels.Clients.ClientViewModel();

    public ClientDetailPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
        // The can-execute check returns true, so the command stays enabled; dialer support is
        // checked only when calling.
        DialPhoneCommand = new Command<string>(
            (phoneNumber) =>
            {
                CallPhoneNumber(phoneNumber);
            },
            (phoneNumber) =>
            {
                return true;
            });
    }

    protected override void OnAppearing()
    {
        // Keeps the one-second wait and the model load off the UI thread.
        ThreadPool.QueueUserWorkItem(Initialize);
    }

    public bool IsPhoneDialerEnabled
    {
        get
        {
            return PhoneDialer.Default.IsSupported;
        }
    }

    void CallPhoneNumber(string s)
    {
        if (PhoneDialer.Default.IsSupported)
            PhoneDialer.Default.Open(s);
    }

    internal void Initialize(object state)
    {
        //introduce some wait because of bug where binding isn't updated with new items.
        Thread.Sleep(1000);
        ViewModel.Initialize();

        // Marshal the call onto the main thread                
        var view = pnlMain;
        if (view != null)
            MainThread.BeginInvokeOnMainThread(() => view.InvalidateMeasure());
    }

    private async void CollectionView_SelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (e.CurrentSelection?.Count > 0)
        {
            if (e.CurrentSelection[0] is not ClientAddress address)
            {
                return;
            }
            // Clear the selection so the same address can be tapped again
            lvwAddresses.SelectedItem = null;
            // Collapses blank parts, e.g. "1 Main St", empty Street2, "Springfield", "IL", "62701"
            // becomes "1+Main+St+Springfield+IL+62701".
            var query = Uri.EscapeDataString(string.Join(" ", $"{address.Street1} {address.Street2} {address.City} {address.State} {address.Zip}".Split(' ', StringSplitOptions.RemoveEmptyEntries))).Replace("%20", "+");
            await Launcher.OpenAsync($"geo:0,0?q={query}");
        }
    }

    private void TapGestureRecognizer_Tapped(object sender, TappedEventArgs e)
    {

    }
}
