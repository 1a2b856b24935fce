/*
 * Backs a confirmation dialog whose open state, texts, text color and single callback are bound by
 * a view. ShowMessage and ShowErrorMessage fill every field on the main thread and open the
 * dialog. Ok and Cancel close it and pass true or false to the same OkAction. Every change
 * notification is raised through the main thread, and any error there is tracked rather than
 * thrown.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Microsoft.Maui.Graphics;
using IxnoTo.EltaNix.Common;

namespace IxnoTo.EltaNix.ViewModels.Common
{
	public class ConfirmationViewModel : INotifyPropertyChanged
	{
		private bool _IsOpen;

		public event PropertyChangedEventHandler PropertyChanged;

		public Action<bool> OkAction { get; set; }
		public ICommand OkCommand { get; set; }
		public ICommand CancelCommand { get; set; }

		private string _MessageTitle = "";
		private string _Message = "";
		private string _OkButtonText = "OK";
		private string _CancelButtonText = "Cancel";
		private Color _TextColor = Colors.Black;

		public ConfirmationViewModel()
		{
			OkCommand = new RelayCommand(Ok);
			CancelCommand = new RelayCommand(Cancel);
		}

		/// <summary>
		/// The MessageTitle setter does not notify this, so both show methods raise it themselves.
		/// </summary>
		public bool ShowMessageTitle
		{
			get
			{
				return !string.IsNullOrWhiteSpace(_MessageTitle);
			}
		}

		/// <summary>
		/// A null or blank cancel text hides the cancel button, and the CancelButtonText setter
		/// notifies this property too.
		/// </summary>
		public bool ShowCancelButton
		{
			get
            {
				return !string.IsNullOrWhiteSpace(_CancelButtonText);
			}
		}

		public string MessageTitle
		{
			get => _MessageTitle;
			set
			{
				_MessageTitle = value;
				OnPropertyChanged(nameof(MessageTitle));
			}
		}

		public string Message
		{
			get => _Message;
			set
			{
				_Message = value;
				OnPropertyChanged(nameof(Message));
			}
		}

		public string OkButtonText
		{
			get => _OkButtonText;
			set
			{
				_OkButtonText = value;
				OnPropertyChanged(nameof(OkButtonText));
			}
		}

		public string CancelButtonText
		{
			get => _CancelButtonText;
			set
			{
				_CancelButtonText = value;
				OnPropertyChanged(nameof(CancelButtonText));
				OnPropertyChanged(nameof(ShowCancelButton));
			}
		}

		public bool IsOpen
		{
			get => _IsOpen;
			set
			{
				_IsOpen = value;
				OnPropertyChanged(nameof(IsOpen));
			}
		}

		/// <summary>
		/// Closes the dialog before the callback runs, so a dialog the callback opens again is not
		/// closed afterwards.
		/// </summary>
		public void Cancel()
		{
			IsOpen = false;
			if (OkAction != null)
			{
				OkAction(false);
			}
		}

		public void Ok()
		{
			IsOpen = false;
			if (OkAction != null)
			{
				OkAction(true);
			}
		}

		public Color TextColor
		{
			get => _TextColor;
			set
			{
				// A change is raised only when the color actually differs.
				if (value != _TextColor)
				{
					_TextColor = value;
					OnPropertyChanged(nameof(TextColor));
				}
			}
		}
		/// <summary>
		/// A null name reaches listeners unchanged, which WPF-style bindings read as every property
		/// changing.
		/// </summary>
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			try
			{
				Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
				{
					try
					{
					PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
					}
					catch (Exception ex)
                    {
						IxnoTo.EltaNix.Common.Utilities.ExceptionHandler.TrackError(ex);
					}
				});
			}
			catch (Exception ex)
			{
				IxnoTo.EltaNix.Common.Utilities.ExceptionHandler.TrackError(ex);
			}
			
		}

		public void ShowMessage(string title, string message, string confirmText, string cancelText, Action<bool> confirmAction)
		{
			Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
			{
				// A null title becomes empty, which hides the title. An empty or null confirm text
				// falls back to OK. For example, ShowMessage(null, "Saved", null, null, cb) shows
				// only the message and an OK button, with no cancel button.
				MessageTitle = title??"";
				Message = message;
				OkButtonText = string.IsNullOrEmpty(confirmText)? "OK" : confirmText;
				CancelButtonText = cancelText;
				OkAction = confirmAction;
				IsOpen = true;
				TextColor = Colors.Black;
				// Refreshes every binding, ShowMessageTitle included.
				OnPropertyChanged(null);
			});
		}

		public void ShowErrorMessage(string title, string message, string confirmText, string cancelText, Action<bool> confirmAction)
		{
			Microsoft.Maui.ApplicationModel.MainThread.BeginInvokeOnMainThread(() =>
			{
				MessageTitle = title??"";
				Message = message;
				OkButtonText = string.IsNullOrEmpty(confirmText) ? "OK" : confirmText;
				CancelButtonText = cancelText;
				OkAction = confirmAction;
				// Red marks an error. ShowMessage sets the color back to black.
				TextColor = Colors.Red;
				IsOpen = true;
				// Besides each setter's own notification, only ShowMessageTitle is raised here.
				OnPropertyChanged(nameof(ShowMessageTitle));
			});
		}
	}
}
