/*
 * Searches clients by name on the server and lets the user pick an admission to open. The last
 * search name and its results live in static fields, so each new instance restores them in its
 * constructor. Refresh updates those statics, Clients and RecordCount, then raises RecordsLoaded.
 * StartVisit hands the chosen admission to the cache service and then navigates.
 */
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using Splat;
using IxnoTo.EltaNix.Models.Clients;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

namespace IxnoTo.EltaNix.ViewModels.Clients
{
	internal class ClientSearchViewModel : BaseViewModel
	{
		/// <summary>
		/// Shared by all instances. Refresh clears the cache at its start and fills it again only
		/// after a search succeeds.
		/// </summary>
		private static string _CacheName;
		private static List<ClientAdmission> _CacheClients;
		public event EventHandler<EventArgs> RecordsLoaded;
		public Command LoadItemsCommand { get; set; }
		public ICommand StartVisitCommand { get; set; }
		public ObservableCollection<ClientAdmission> Clients { get; set; } = new ObservableCollection<ClientAdmission>();

		public string AlertMessage { get; set; }

		public string Name { get; set; }

		/// <summary>
		/// Starting at -1 makes HasRecords true, so the no-records state stays hidden until a
		/// search runs. A value of 0 means nothing was found or the name was too short.
		/// </summary>
		public int RecordCount { get; set; } = -1;

		public ClientSearchViewModel()
		{
			LoadItemsCommand = new Command(async () => await Refresh());
			StartVisitCommand = new RelayCommand<int>(StartVisit);

			if (_CacheClients != null)
			{
				foreach (var c in _CacheClients)
				{
					Clients.Add(c);
				}
				this.RecordCount = _CacheClients.Count;
			}

			if (!string.IsNullOrWhiteSpace(_CacheName))
			{
				Name = _CacheName;
			}
		}

		public bool CanStart
        {
			get
            {
				return true;
            }
        }

		public bool HasRecords
		{
			get
			{
				return RecordCount != 0;
			}
		}

		public bool NotHasRecords
        {
			get
            {
				return !HasRecords;
            }
        }

		/// <summary>
		/// Uses the first client whose admission UID matches. If none matches, nothing is stored
		/// and no navigation happens.
		/// </summary>
		private void StartVisit(int admissionUID)
		{
			foreach (var client in Clients)
			{
				if (client.AdmissionUID == admissionUID)
				{
					Splat.Locator.Current.GetService<ICacheService>().SelectedClientAdmission = client;
					RoutingService.NavigateTo("AdmissionCarePlanSearchPage").ContinueWith(x => { });
					return;
				}
			}
		}

		private async Task<bool> Refresh()
		{
			bool pingResult = false;
			_CacheClients = null;
			// Needs at least three characters after trimming. "Li" sets RecordCount to 0 without
			// calling the server and leaves Clients as it was.
			if (Name != null && Name.Trim().Length > 2)
			{
				Clients.Clear();
				var tempList = new ObservableCollection<ClientAdmission>();
				try
				{
					var ccClients = await ServerSyncService.SearchClients(Name, AuthenticationService.CurrentUser.SyncID, Database, HttpClient);
					foreach (var t in ccClients.OrderBy(x => x.LastName).ThenBy(x => x.FirstName))
					{
						tempList.Add(t);
					}
					// After an exception the cache stays null, so a new instance starts empty.
					_CacheClients = tempList.ToList();
				}
				catch (Exception ex)
				{
					ExceptionHandler.TrackError(ex);
				}

				Clients = tempList;
				RecordCount = tempList.Count;
				// True whenever a search was attempted, even one that threw.
				pingResult = true;
			}
			else
			{
				RecordCount = 0;
			}
			_CacheName = Name;
			OnPropertyChanged(nameof(Clients));
			OnPropertyChanged(nameof(RecordCount));
			OnPropertyChanged(nameof(HasRecords));
			OnPropertyChanged(nameof(NotHasRecords));
			if (RecordsLoaded != null)
			{
				// Raised with a null sender.
				RecordsLoaded(null, new System.EventArgs());
			}
			return pingResult;
		}

	}
}
