/*
 * Loads the care plans, addresses and birth date for one client admission, and lets the signed-in
 * user take that client onto their case load for a time. Init must run first: it stores the
 * current user and the admission, then starts Refresh on the main thread. Refresh pulls client
 * information from the server and keeps only the care plans this user is authorized for. It raises
 * change notifications for every bound property at the end. AddCaseAssignment reads the _User and
 * Admission values that Init set.
 */
using IxnoTo.EltaNix.Models.Account;
using IxnoTo.EltaNix.Services;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models.Clients;
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using IxnoTo.EltaNix.Models;

namespace IxnoTo.EltaNix.ViewModels.Clients
{
	public class AdmissionCarePlanSearchViewModel : BaseViewModel<ClientAdmission>
    {
		/// <summary>
		/// Set only in Init; both the care plan filter and the case assignment read it.
		/// </summary>
		private CurrentUser _User;
		public ICommand AddCaseAssignmentCommand { get; set; }

		public ObservableCollection<AdmissionCarePlan> CarePlans { get; set; } = new ObservableCollection<AdmissionCarePlan>();

		public ClientAdmission Admission { get; set; }

		public string Address1 { get; set; }
		public string Address2 { get; set; }
		public string Address3 { get; set; }
		public string DOB { get; set; }
		
        public AdmissionCarePlanSearchViewModel()
		{
			AddCaseAssignmentCommand = new RelayCommand(AddCaseAssignment);
		}

		/// <summary>
		/// A null result counts as a failure, the same as an unsuccessful one. On success it
		/// confirms, schedules a sync for the current user, then goes back a page; on failure it
		/// stays here.
		/// </summary>
		public async void AddCaseAssignment()
		{
			// this is a temporary one-time admission?
			var result = await ServerSyncService.AddTemporaryCaseAssignment(AuthenticationService.CurrentUser.SyncID, Guid.Empty, Admission.ClientUID, _User.UserUID, Database, HttpClient);
			if (result != null && result.IsSuccess)
            {
				await AlertService.ShowMessageBox("This client has been temporarily assigned to your case load.", "Assign Case");

                ServerSyncService.ScheduleSync(AuthenticationService.CurrentUser.UserUID, AuthenticationService.CurrentUser.SyncID, null, HttpClient, Database, AnalyticsService);

				await RoutingService.GoBack();
			}
			else
            {
				await AlertService.ShowMessageBox("This action could not be completed at this time.  Make sure you have an internet connection and try again.", "Assign Case");
			}
		}

		public void Init(ClientAdmission parameter)
		{
			_User = AuthenticationService.CurrentUser;
			this.Admission = parameter;
			OnPropertyChanged(nameof(Admission));
			// The empty continuation drops Refresh's result and any fault.
			MainThread.InvokeOnMainThreadAsync(() =>
			{
				Refresh().ContinueWith(x => { });
			});
		}

		public async Task<bool> Refresh()
		{
			// When there is no admission, or its UID is zero or negative, nothing loads and false
			// is returned. Otherwise it returns true, even if the server call throws.
			if ((Admission?.AdmissionUID ?? 0) > 0)
			{
				// Empties the bound list at once, so no plans show while the request runs.
				CarePlans.Clear();
				var tempList = new ObservableCollection<AdmissionCarePlan>();
				try
				{
					var tempResult = await ServerSyncService.GetClientInformation(Admission.ClientUID, Admission.AdmissionUID, AuthenticationService.CurrentUser.SyncID, Database, HttpClient);

					if (tempResult.AdmissionCarePlans != null)
					{
						foreach (var t in tempResult.AdmissionCarePlans.OrderBy(x => x.Description))
						{
							if (t.IsUserAuthorized(_User))
							{
								tempList.Add(t);
							}
						}
					}

					// Reset first, so values from an earlier load don't linger when the new result
					// has fewer addresses or no birth date.
					Address1 = "";
					Address2 = "";
					Address3 = "";
					DOB = "";

					// fill in up to three addresses for this client
					if (tempResult.ClientAddresses != null)
					{
						var indexer = 0;
						foreach (var a in tempResult.ClientAddresses)
						{
							// The counter picks the field. With four addresses, the fourth reaches
							// index 3, matches no case and is ignored. Each field joins Street1,
							// Street2 and CityStateZip with single spaces.
							switch (indexer)
							{
								case 0:
									Address1 = $"{a.Street1} {a.Street2} {a.CityStateZip}";
									break;

								case 1:
									Address2 = $"{a.Street1} {a.Street2} {a.CityStateZip}";
									break;

								case 2:
									Address3 = $"{a.Street1} {a.Street2} {a.CityStateZip}";
									break;
							}
							indexer++;
						}
					}

					if (tempResult.Clients?.Length > 0)
					{
						// Only the first client supplies the birth date, shown in the current
						// culture's long date format.
						var c = tempResult.Clients[0];
						if (c.BirthDate != null)
						{
							DOB = c.BirthDate.Value.ToLongDateString();
						}
					}
				}
				catch (Exception ex)
				{
					ExceptionHandler.TrackError(ex);
				}
				// Whatever was collected before an exception is still published, so a failure
				// partway leaves a partial or empty list instead of the old one.
				CarePlans = tempList;
				OnPropertyChanged(nameof(CarePlans));
				OnPropertyChanged(nameof(DOB));
				OnPropertyChanged(nameof(Address1));
				OnPropertyChanged(nameof(Address2));
				OnPropertyChanged(nameof(Address3));
				return true;
			}
			return false;
		}
	}
}
