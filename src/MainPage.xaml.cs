/*
 * Binds the page to a view model from the service locator; each appearance seeds its syncing
 * state, listens for server-sync completion until the page disappears, initializes it, calls the
 * orientation handler's AllowAny and asks for notification permission when clock-out reminder
 * times exist.
 */
using System.Linq;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.ViewModels;
using CommunityToolkit.Mvvm.Messaging;
using Splat;
using Telerik.Maui.Controls;

namespace IxnoTo.EltaNix;

public partial class MainPage : ContentPage
{
    internal MainPageViewModel ViewModel { get; set; } = Locator.Current.GetService<MainPageViewModel>();

    public MainPage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
        // Re-measures the scroll view whenever the content panel changes size.
        pnlContent.SizeChanged += (s, e) => pnlScrollView?.InvalidateMeasure();
        pnlConfirmationView.BindingContext = ViewModel.ConfirmationModel;
    }

    protected override async void OnAppearing()
    {
        ViewModel.SetSyncing(Definitions.IsSyncing);
        // Registration is paired with the unregister in OnDisappearing, because registering the
        // same recipient twice for this message type throws.
        WeakReferenceMessenger.Default.Register<ServerSyncCompletedMessage>(this, (r, message) =>
        {
            ViewModel.OnServerSyncCompleted();
        });
        // The empty continuation completes even if Initialize faults, so failures are not rethrown
        // here and the later steps still run.
        await ViewModel.Initialize().ContinueWith(x => { });
        Locator.Current.GetService<IOrientationHandler>().AllowAny();

        // Permission is requested only when at least one reminder time is configured; any null
        // along the chain skips it.
        if (ViewModel?.GetMobileSupport()?.ClockOutReminderNotificationTimes?.Any() == true)
        {
            await ViewModel.LocalNotificationManagerService.RequestPermission(ViewModel);
        }
    }

    protected override void OnDisappearing()
    {
        WeakReferenceMessenger.Default.Unregister<ServerSyncCompletedMessage>(this);
    }
}
