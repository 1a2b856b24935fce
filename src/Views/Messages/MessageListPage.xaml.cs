/*
 * Code-behind for the message list page; it only loads the page's XAML layout.
 */
using Microsoft.Maui.Controls;

namespace IxnoTo.EltaNix.Views.Messages;

public partial class MessageListPage : ContentPage
{
	public MessageListPage()
	{
		InitializeComponent();
	}
}
