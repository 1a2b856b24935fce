/*
 * Shows one visit's details and documentation. The constructor takes the view model from the
 * service locator and turns the Options menu commands it sends while being made into toolbar
 * items. Each appearance puts up a loading view and starts initialization. When the view model
 * reports it is done, the documentation area is swapped for a group client list, a goals task list
 * or a plain task list. Leaving the page saves the visit.
 */
using CommunityToolkit.Mvvm.Messaging;
using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.ViewModels.Visits;
using Splat;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitDetailPage : ContentPage
{
    internal VisitDetailViewModel ViewModel { get; set; }

    public VisitDetailPage()
    {
        // The view model offers its "Options" menu as it is made.
        WeakReferenceMessenger.Default.Register<ActionMenuActivationMessage>(this, (r, m) => AddToolbarItems(m));
        // Registering must come before this call and unregistering after it, since the message
        // arrives during construction; later menu messages are ignored by this page.
        ViewModel = Locator.Current.GetService<VisitDetailViewModel>();
        WeakReferenceMessenger.Default.Unregister<ActionMenuActivationMessage>(this);

        InitializeComponent();
        BindingContext = ViewModel;
        pnlConfirmationView.BindingContext = ViewModel.ConfirmationModel;
        ViewModel.InitializationCompleted += ViewModel_InitializationCompleted;
    }

    private void AddToolbarItems(ActionMenuActivationMessage message)
    {
        foreach (var command in message.Commands)
        {
            ToolbarItems.Add(new ToolbarItem { Text = command.Text, Command = command.Command, Order = command.Order, Priority = command.Priority, IsEnabled = command.IsEnabled });
        }
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        pnlDocumentation.Content = new VisitDetailLoadingView();
        ViewModel.Initialize();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        ViewModel.SaveCurrentVisit(false);
    }

    private void ViewModel_InitializationCompleted(object sender, EventArgs e)
    {
        // The handler posts the view swap to the main thread, so it works whatever thread raised
        // the event.
        MainThread.BeginInvokeOnMainThread(() =>
        {
            // Group visits take precedence over goals, so a group visit with goals still gets the
            // client list. A null Goals list counts as none, since a null count compared with 0 is
            // false.
            if (ViewModel.CurrentVisit.IsGroup)
            {
                var groupView = new VisitGroupClientListView();
                groupView.Initialize(ViewModel);
                pnlDocumentation.Content = groupView;
            }
            else if (ViewModel.CurrentVisit.Goals?.Count > 0)
            {
                var goalsView = new VisitDetailGoalsTaskListView();
                goalsView.Initialize(ViewModel);
                pnlDocumentation.Content = goalsView;
            }
            else
            {
                var taskView = new VisitDetailTaskListView();
                taskView.Initialize(ViewModel);
                pnlDocumentation.Content = taskView;
            }
        });
    }
}
