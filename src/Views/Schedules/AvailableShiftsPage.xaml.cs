using System;

namespace IxnoTo.EltaNix.Views.Schedules;

public partial class AvailableShiftsPage : ContentPage {
    #region Private Variables

    private ViewModels.Schedules.AvailableShiftsViewModel ViewModel = new ViewModels.Schedules.AvailableShiftsViewModel();

    #endregion

    #region Construct

    public AvailableShiftsPage() {
        this.InitializeComponent();
        this.BindingContext = this.ViewModel;

        // Resize page content when keyboard is shown.
        this.pnlContent.SizeChanged += this.PnlContent_SizeChanged;
    }

    /// <summary>
    /// Forces the main content display to refresh any changes to Height property. This will happen when the keyboard is shown. Setting InvalidateMeasure will update the content
    /// display based on the new size of the screen.
    /// </summary>
    private void PnlContent_SizeChanged(object sender, EventArgs e) {
        this.pnlScrollView?.InvalidateMeasure();
    }

    #endregion

    protected override void OnAppearing() {
        // Runs on every appearance without being awaited, so the page shows before the view model
        // finishes loading.
        this.ViewModel.Initialize().ContinueWith(t => {
        });
    }

    private void lvwSchedule_ItemSelected(object sender, SelectedItemChangedEventArgs e) {
        // Clearing the selection lets the same row be tapped again, since ItemSelected only fires
        // when the selection changes.
        this.lvwSchedule.SelectedItem = null;
    }
}
