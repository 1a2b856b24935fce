/*
 * Holds the task-score modal's state. It opens when a VisitScoreTaskViewModel is sent through the
 * default WeakReferenceMessenger, and closes on a VisitTaskScoreSavedMessage or CloseCommand.
 */
using CommunityToolkit.Mvvm.Messaging;
using Microsoft.Maui.Controls;
using IxnoTo.EltaNix.Common;

namespace IxnoTo.EltaNix.ViewModels.Visits
{
    public class VisitTaskScoreModalViewModel : BaseViewModel
    {
        public VisitTaskScoreModalViewModel()
        {
            // Weak registration, so the messenger does not keep this view model alive. A later
            // score message replaces the one shown.
            WeakReferenceMessenger.Default.Register<VisitScoreTaskViewModel>(this, (_, score) =>
            {
                ScoreModel = score;
            });
            WeakReferenceMessenger.Default.Register<VisitTaskScoreSavedMessage>(this, (_, _) =>
            {
                Close();
            });
        }

        public bool IsOpen => ScoreModel != null;
        private VisitScoreTaskViewModel _ScoreModel;
        public VisitScoreTaskViewModel ScoreModel
        {
            get => _ScoreModel;
            // IsOpen is derived from this value, so both notifications are raised.
            set
            {
                _ScoreModel = value;
                OnPropertyChanged();
                OnPropertyChanged(nameof(IsOpen));
            }
        }

        public void Close()
        {
            ScoreModel = null;
        }

        public Command CloseCommand => new(() =>
        {
            Close();
        });
    }
}
