/*
 * Hosts a diagnostics screen that builds a street map in code, places it in row 13 of the page's
 * grid, and shows it only while the view model reports a location. Appearing subscribes to the
 * view model's location event and runs diagnostics on a background thread. Disappearing
 * unsubscribes and disposes the view model. Each location event recenters the map and replaces its
 * pin on the main thread, and the first event after each appearance also starts a GPS test.
 */
using IxnoTo.EltaNix.ViewModels.Diagnostics;
using Microsoft.Maui.Controls.Maps;
using Microsoft.Maui.Devices.Sensors;
using Microsoft.Maui.Maps;
using Map = Microsoft.Maui.Controls.Maps.Map;

namespace IxnoTo.EltaNix.Views.Diagnostics;

public partial class DiagnosticPage : ContentPage
{
    private Map _Map;
    /// <summary>
    /// Reset to true on each appearance, so only the first location event per visit triggers a GPS
    /// test.
    /// </summary>
    private bool _CheckGPSAgain = true;
    private DiagnosticViewModel _ViewModel = new DiagnosticViewModel();

    public DiagnosticPage()
    {
        InitializeComponent();

        _Map = new()
        {
            MapType = MapType.Street,
            HorizontalOptions = LayoutOptions.Fill,
            VerticalOptions = LayoutOptions.Fill,
            MinimumHeightRequest = 200,
            BindingContext = _ViewModel
        };

        _Map.SetBinding(Map.IsVisibleProperty, new Binding(nameof(_ViewModel.HasLocation), source: _ViewModel));

        _Map.SetValue(Grid.RowProperty, 13);
        _Map.SetValue(Grid.ColumnProperty, 0);
        _Map.SetValue(Grid.ColumnSpanProperty, 2);

        pnlGrid.Add(_Map);

        BindingContext = _ViewModel;
    }

    protected override async void OnAppearing()
    {
        _CheckGPSAgain = true;
        base.OnAppearing();
        _ViewModel.OnLocationChanged += Vm_OnLocationChanged;

        await Task.Run(() =>
        {
            _ViewModel.RunDiagnostics(true);
        });
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        _ViewModel.OnLocationChanged -= Vm_OnLocationChanged;
        _ViewModel.Dispose();
    }

    private void cmdTest_Clicked(object sender, EventArgs e)
    {
        _ViewModel.RunDiagnostics(false);
    }

    private void ContentView_BindingContextChanged(object sender, EventArgs e)
    {
    }

    private void Vm_OnLocationChanged(object sender, EventArgs e)
    {
        if (sender is DiagnosticViewModel)
        {
            DiagnosticViewModel vm = sender as DiagnosticViewModel;
            // Read into a Location before the main-thread hop, so the map uses the coordinates
            // present when the event fired.
            var position = new Location(vm.Location.Latitude, vm.Location.Longitude);

            MainThread.BeginInvokeOnMainThread(() =>
            {
                // Shows a region spanning 0.01 degrees of latitude and longitude, centred on the
                // position.
                _Map.MoveToRegion(new MapSpan(position, 0.01, 0.01));
                _Map.Pins.Clear();
                _Map.Pins.Add(new Pin()
                {
                    Label = "Location",
                    Location = position
                });
            });

            if (_CheckGPSAgain)
            {
                // Cleared before the test starts, so later events in the same visit do not start
                // more tests.
                _CheckGPSAgain = false;
                _ = _ViewModel.TestGPS().ContinueWith(x =>
                {
                });
            }
        }
    }

    private void txtMode_TextChanged(object sender, TextChangedEventArgs e)
    {
        _ViewModel.CheckModeCode();
    }
}
