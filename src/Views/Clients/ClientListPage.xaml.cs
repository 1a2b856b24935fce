/*
 * Shows the client list: the page binds to its view model, reloads the items in the background
 * each time it appears, and opens the client's detail page when a row is picked.
 */
using IxnoTo.EltaNix.ViewModels.Clients;
using IxnoTo.EltaNix.Services.Routing;
using IxnoTo.EltaNix.Models.Clients;
using Splat;

namespace IxnoTo.EltaNix.Views.Clients
{
    public partial class ClientListPage : ContentPage
    {
        internal ClientListViewModel ViewModel { get; set; } = new ClientListViewModel();

        public ClientListPage()
        {
            InitializeComponent();
            BindingContext = ViewModel;
        }

        protected override void OnAppearing()
        {
            // The load runs on a background task that nobody awaits, so OnAppearing returns at
            // once.
            Task.Run(async () =>
            {
                await Task.Delay(100);
                await ViewModel.ExecuteLoadItemsCommand();
            });
        }

        private async void OnItemSelected(object sender, SelectedItemChangedEventArgs args)
        {
            var item = args.SelectedItem as Client;
            if (item == null)
                return;
            // Clearing the selection fires this handler again with a null item, which the check
            // above returns on.
            lvwClientList.SelectedItem = null;
            // The client's Id goes into the route's query string as id.
            if (item != null) await Locator.Current.GetService<IRoutingService>()!.NavigateTo($"ClientDetailPage?id={item.Id}");
        }
    }
}
