/*
 * Swaps the ImageButton's icon between show and hide images for the current app theme each time
 * its trigger fires, then flips HidePassword, which raises PropertyChanged so bound controls can
 * follow the new state.
 */
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using System.ComponentModel;

namespace IxnoTo.EltaNix.Common.Behaviors
{
	/// <summary>
	/// Used to show a password field in TextBox
	/// </summary>
	public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
	{
		public string ShowIcon { get; set; }
		public string HideIcon { get; set; }
		public string ShowIconDark { get; set; }
		public string HideIconDark { get; set; }
		private bool _hidePassword = true;
		public bool HidePassword
		{
			get { return _hidePassword; }
			set
			{
				// PropertyChanged is raised only when the value really changes.
				if (_hidePassword != value)
				{
					_hidePassword = value;
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
				}
			}
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected override void Invoke(ImageButton sender)
		{
			if (Application.Current.RequestedTheme==AppTheme.Dark)
			{
				sender.Source = HidePassword ? ShowIconDark : HideIconDark;
			}
			else
			{
			// The icon is chosen from the state before the flip: from the default true, the first
			// tap sets ShowIcon (or ShowIconDark) and leaves HidePassword false.
			sender.Source = HidePassword ? ShowIcon : HideIcon;
			}
			HidePassword=!HidePassword;
		}
	}
}
