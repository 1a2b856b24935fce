/*
 * Lets the user choose whether the device is assigned to a care giver or a client, loading the
 * stored DeviceInformation at construction and writing the choice back on continue. The picklist
 * ItemIDs 1 and 2 are cast directly to and from DeviceInformation.AssignmentTypes, so they must
 * line up with that enum's values. The ismodal query value decides navigation: "true" returns to
 * the previous page, and anything else goes to the main page on continue or to the login page on
 * cancel.
 */
using System.Windows.Input;
using IxnoTo.EltaNix.Common;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.Models;
using Microsoft.Maui.Controls;

namespace IxnoTo.EltaNix.ViewModels.Configuration
{
    [QueryProperty(nameof(ismodal), nameof(ismodal))]
    public class DeviceConfigurationViewModel : BaseViewModel
    {
        public ICommand ContinueCommand { get; set; }
        public ICommand CancelCommand { get; set; }

        public List<PicklistItem> AssignmentTypes
        {
            get
            {
                return _AssignmentTypes;
            }
        }

        /// <summary>
        /// Each ItemID doubles as an AssignmentTypes value; the constructor and SaveAndContinue
        /// cast between the two.
        /// </summary>
        private List<PicklistItem> _AssignmentTypes = new List<PicklistItem> { new PicklistItem(1, "Care Giver"),
                                                                              new PicklistItem(2, "Client") };

        public DeviceInformation Device { get; set; } = new DeviceInformation();
        public PicklistItem? SelectedAssignmentType { get; set; }

        /*
         * Query Properties
         */
        public string ismodal { get; set; } = "false";


        /*
         * Constructor
         */
        public DeviceConfigurationViewModel() : base()
        {
            ContinueCommand = new RelayCommand(SaveAndContinue);
            CancelCommand = new RelayCommand(Cancel);

            Device = DeviceInformationFactory.GetDeviceInformation(Database);
            // An Unassigned device leaves SelectedAssignmentType null, so the picker starts empty;
            // Find also yields null when the stored value has no matching item.
            if (Device.AssignmentType != DeviceInformation.AssignmentTypes.Unassigned)
            {
                SelectedAssignmentType = AssignmentTypes.Find(x => x.ItemID == (int)Device.AssignmentType);
            }
        }

        public void SaveAndContinue()
        {
            // With no selection the assignment stays as loaded, but the record is still written
            // back.
            if (SelectedAssignmentType != null)
            {
                Device.AssignmentType = (DeviceInformation.AssignmentTypes)SelectedAssignmentType.ItemID;
            }

            Database.Connection.Update(Device);

            // This is an exact string comparison, so only lowercase "true" counts as modal.
            if (ismodal == "true")
            {
                RoutingService.GoBack();
            }
            else
            {
                RoutingService.NavigateTo(Constants.PageItems.MainPage, true);
            }
        }

        public void Cancel()
        {
            if (ismodal == "true")
            {
                RoutingService.GoBackModal();
            }
            else
            {
                RoutingService.NavigateTo(Constants.PageItems.LoginPage, true);
            }
        }
    }

    /// <summary>
    /// Pairs an AssignmentTypes value with its display description.
    /// </summary>
    public class AssignmentTypeItem
    {

        public AssignmentTypeItem(DeviceInformation.AssignmentTypes type, string description)
        {
            AssignmentType = type;
            Description = description;
        }

        public DeviceInformation.AssignmentTypes AssignmentType { get; set; }
        public string Description { get; set; }
    }
}
