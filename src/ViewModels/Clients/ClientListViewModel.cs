/*
 * Shows the signed-in worker's case-load clients, read from the local database and sorted by last
 * name and then first name. ExecuteLoadItemsCommand is the entry point: it skips the call while
 * IsBusy is set, runs Refresh on a background thread and clears IsBusy when done.
 */
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Clients;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

namespace IxnoTo.EltaNix.ViewModels.Clients
{
	public class ClientListViewModel : BaseViewModel
	{
		public Command LoadItemsCommand { get; set; }

		public ObservableCollection<Client> Clients { get; set; } = new ObservableCollection<Client>();

		public ClientListViewModel()
		{
			LoadItemsCommand = new Command(async () => await ExecuteLoadItemsCommand());
		}

		private bool Refresh()
		{
			IsBusy = true;
			this.OnPropertyChanged(nameof(IsBusy));
			var tempList = new ObservableCollection<Client>();

			try
			{
				// The query filters by the current worker and enterprise. If it throws, the error
				// is tracked and an empty list replaces the bound one.
				var caseAssignments = ClientFactory.GetCaseAssignments(this.Database, AuthenticationService.CurrentUser.WorkerUID, AuthenticationService.CurrentUser.EnterpriseUID);
				foreach (var assignment in caseAssignments.OrderBy(x => x.LastName).ThenBy(x => x.FirstName))
				{
					tempList.Add(assignment);
				}

			}
			catch (Exception ex)
			{
				ExceptionHandler.TrackError(ex);
			}

			this.Clients = tempList;
			this.OnPropertyChanged(nameof(Clients));
			this.OnPropertyChanged(nameof(IsBusy));
			
			return true;
		}

		public async Task ExecuteLoadItemsCommand()
		{
			// Overlapping loads are ignored, so repeated taps while a load is running do nothing.
			if (IsBusy)
				return;

			IsBusy = true;

			try
			{
				await Task.Run(() => { return Refresh(); });
			}
			catch (Exception ex)
			{
				ExceptionHandler.TrackError(ex);
				IsBusy = false;
			}
			finally
			{
				IsBusy = false;
			}
		}

	}
}
