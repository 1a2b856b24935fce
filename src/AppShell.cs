/*
 * Builds the app's navigation shell. Each top-level page becomes a ShellContent routed by its type
 * name, listed in the flyout only when given a title, and created from its template when first
 * reached. Two menu items run commands of the AppShellViewModel that is the shell's binding
 * context. The Routing calls register the pages pushed over them.
 */
using IxnoTo.EltaNix.ViewModels;
using IxnoTo.EltaNix.Views;
using IxnoTo.EltaNix.Views.Clients;
using IxnoTo.EltaNix.Views.Configuration;
using IxnoTo.EltaNix.Views.Diagnostics;
using IxnoTo.EltaNix.Views.Messages;
using IxnoTo.EltaNix.Views.Schedules;
using IxnoTo.EltaNix.Views.Security;
using IxnoTo.EltaNix.Views.Support;
using IxnoTo.EltaNix.Views.Visits;

namespace IxnoTo.EltaNix
{
    /// <summary>
    /// The app's shell: the pages reached from the top (with "///"), the flyout menu, and the pages pushed on top.
    /// A page that is also a top item is pushed under its own route name, so that no route is ambiguous.
    /// </summary>
    public class AppShell : Shell
    {
        public AppShell()
        {
            // Kept in a local as well, so the menu items below can take its commands.
            var viewModel = new AppShellViewModel();
            BindingContext = viewModel;

            // The shell shows its first item at start, so LoadingPage comes first. Items without a
            // title stay out of the flyout but can still be reached by route, e.g. "//LoginPage".
            Items.Add(Content<LoadingPage>());
            Items.Add(Content<LoginPage>());
            Items.Add(Content<MainPage>("Home"));
            Items.Add(Content<VisitLaunchPage>("Visits"));
            Items.Add(Content<ScheduleListPage>());
            Items.Add(Content<AvailableShiftsPage>("Available Shifts"));
            Items.Add(Content<ClientListPage>("My Clients"));
            Items.Add(Content<ClientSearchPage>("Find Client"));
            Items.Add(Content<VisitHistoryListPage>("History"));
            Items.Add(Content<VisitHistoryPage>());
            Items.Add(Content<VisitSelectClientPage>());
            Items.Add(Content<VisitDetailPage>());
            Items.Add(Content<VisitSignaturePage>());
            Items.Add(Content<MessageListPage>("Messages"));
            Items.Add(Content<SettingsPage>("Settings"));
            Items.Add(Content<SupportPage>("Support"));
            Items.Add(Content<DeviceConfigurationPage>());
            // Menu items run their commands instead of navigating, and being added last they sit
            // below the pages in the flyout.
            Items.Add(new MenuItem { Text = "Employee Portal", Command = viewModel.ExecuteEmployeePortal });
            Items.Add(new MenuItem { Text = "Logout", Command = viewModel.ExecuteLogout });

            Routing.RegisterRoute(nameof(RegisterPage), typeof(RegisterPage));
            Routing.RegisterRoute(nameof(PasswordRecoveryPage), typeof(PasswordRecoveryPage));
            Routing.RegisterRoute(nameof(DiagnosticPage), typeof(DiagnosticPage));
            Routing.RegisterRoute(nameof(EnableBiometricAuthenticationPage), typeof(EnableBiometricAuthenticationPage));
            // "DeviceConfigurationPage" is already a top route (added above), so the pushed form
            // is "SettingsDeviceConfigurationPage".
            Routing.RegisterRoute("Settings" + nameof(DeviceConfigurationPage), typeof(DeviceConfigurationPage));
            Routing.RegisterRoute(nameof(ClientDetailPage), typeof(ClientDetailPage));
            Routing.RegisterRoute(nameof(AdmissionCarePlanSearchPage), typeof(AdmissionCarePlanSearchPage));
            // Pushed as "HistoryVisitDetailPage", since "VisitDetailPage" is the top route added
            // above.
            Routing.RegisterRoute("History" + nameof(VisitDetailPage), typeof(VisitDetailPage));
            Routing.RegisterRoute(nameof(VisitSelectCarePlanPage), typeof(VisitSelectCarePlanPage));
            Routing.RegisterRoute(nameof(VisitTimeSelectionPage), typeof(VisitTimeSelectionPage));
            Routing.RegisterRoute(nameof(VisitGroupClientPage), typeof(VisitGroupClientPage));
            Routing.RegisterRoute(nameof(VisitGoalInterventionDetailPage), typeof(VisitGoalInterventionDetailPage));
        }

        /// <summary>
        /// Content&lt;MainPage&gt;("Home") gives route "MainPage", title "Home" and a flyout entry,
        /// while Content&lt;LoginPage&gt;() gives route "LoginPage" with no entry. These routes
        /// match the strings in Constants.PageItems.
        /// </summary>
        private static ShellContent Content<TPage>(string flyoutTitle = null) where TPage : Page
        {
            return new ShellContent
            {
                Title = flyoutTitle,
                Route = typeof(TPage).Name,
                ContentTemplate = new DataTemplate(typeof(TPage)),
                FlyoutItemIsVisible = flyoutTitle != null
            };
        }
    }
}
