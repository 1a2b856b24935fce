using IxnoTo.EltaNix.Common.Messages;
using IxnoTo.EltaNix.ViewModels.Common;
using CommunityToolkit.Maui.Core.Platform;
using CommunityToolkit.Mvvm.Messaging;

namespace IxnoTo.EltaNix.Views.Common;

public partial class NoteEditView : ContentView
{
	private NoteEditViewModel _ViewModel;
	public NoteEditView()
	{
		_ViewModel = new NoteEditViewModel(this); 
		InitializeComponent();
		this.BindingContext = _ViewModel;
		// Each time the view model raises OnOpen, the handler below moves focus into the editor.
		_ViewModel.OnOpen += _ViewModel_OnOpen;
	}

    private void _ViewModel_OnOpen(object? sender, EventArgs e)
    {
		//forces focus into the editor now, rather than relying on xaml stuff
		//it prevents the keyboard from immediately closing.
		this.Dispatcher.Dispatch(new Action(() => { txtEditor.Focus(); }));
    }

	#region Editor events
	private void CancelButton_Clicked(object? sender, EventArgs e)
	{
		_ViewModel.IsOpen = false;
		txtEditor.HideKeyboardAsync(CancellationToken.None);
	}

	private void SaveButton_Clicked(object? sender, EventArgs e)
	{
		txtEditor.HideKeyboardAsync(CancellationToken.None);
		_ViewModel.IsOpen = false;
		// Saving happens in whatever receives NoteSaveMessage; this view only sends the content
		// and the FieldID that tells the receiver which field it belongs to.
		WeakReferenceMessenger.Default.Send(new NoteSaveMessage() { Content = this._ViewModel.Content, FieldID = this._ViewModel.FieldID});
    }
	#endregion
    private void TapGestureRecognizer_Tapped(object? sender, TappedEventArgs e)
    {
        //required in order to avoid clicks inside the control from reaching the background container behind it
    }
}
