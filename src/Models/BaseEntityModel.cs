using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace IxnoTo.EltaNix.Models
{
    /// <summary>
    /// Base of the stored entities that the views bind to: raises property change notifications.
    /// </summary>
    public abstract class BaseEntityModel : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Tells the bound views that every property may have changed.
        /// </summary>
        public void NotifyPropertyChanged()
        {
            OnPropertyChanged(null);
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
