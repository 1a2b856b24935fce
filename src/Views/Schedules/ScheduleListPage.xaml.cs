/*
 * Shows schedules bound to a view model and, every ten seconds, runs the view model's geofence
 * calculation on a background task. The timer callback and OnAppearing/OnDisappearing share two
 * flags. Disappearing asks the timer to stop, and the next tick records that it ended. Appearing
 * restarts the timer with the same callback only when it has ended, so a quick return does not
 * start a second timer.
 */
using System;
using System.Threading.Tasks;
using IxnoTo.EltaNix.Common.Utilities;
using IxnoTo.EltaNix.ViewModels.Schedules;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Dispatching;

namespace IxnoTo.EltaNix.Views.Schedules;

public partial class ScheduleListPage : ContentPage
{
    internal ScheduleListViewModel ViewModel { get; set; } = new();
    private bool _StopTimer = false;
    private bool _TimerEnded = false;
    private Func<bool> _Tick;
    private const int REFRESH_TIME = 10;

    public ScheduleListPage()
    {
        InitializeComponent();

        BindingContext = ViewModel;

        pnlConfirmationView.BindingContext = ViewModel.ConfirmationModel;

        try
        {
            Dispatcher.StartTimer(TimeSpan.FromSeconds(REFRESH_TIME), _Tick = () =>
            {
                if (!_StopTimer)
                {
                    // Runs off the UI thread so the tick returns at once; the task is not awaited.
                    Task.Run(() =>
                    {
                        ViewModel.CalculateGeofenceBackground(false, 0, 0, 0);
                        return;
                    });
                }

                // Records whether this is the last tick. Returning false stops the dispatcher
                // timer, and OnAppearing reads the flag to restart it.
                _TimerEnded = _StopTimer;
                return !_StopTimer;
            });
        }
        catch (Exception ex)
        {
            ex.TrackError();
        }
    }

    protected override void OnAppearing()
    {
        pnlConfirmationView.BindingContext = ViewModel.ConfirmationModel;

        ViewModel.Initialize().ContinueWith(x =>
        {
            return;
        });

        _StopTimer = false;
        if (_TimerEnded)
        {
            _TimerEnded = false;
            Dispatcher.StartTimer(TimeSpan.FromSeconds(REFRESH_TIME), _Tick);
        }
    }

    protected override void OnDisappearing()
    {
        _StopTimer = true;
    }

    private async void lvwSchedule_ItemSelected(object sender, SelectionChangedEventArgs e)
    {
        lvwSchedule.SelectedItem = null;
    }
}
