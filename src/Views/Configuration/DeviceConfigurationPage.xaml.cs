namespace IxnoTo.EltaNix.Views.Configuration;

using System;
using IxnoTo.EltaNix.ViewModels.Configuration;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Controls.Xaml;

public partial class DeviceConfigurationPage : ContentPage
{
    /// <summary>
    /// Created inline so it exists before BindingContext is set in the constructor.
    /// </summary>
    internal DeviceConfigurationViewModel ViewModel { get; set; } = new();

    public DeviceConfigurationPage()
    {
        this.InitializeComponent();
        this.BindingContext = this.ViewModel;
        // Force re-measure after Auto-sized children expand or collapse,
        // so the ScrollView knows when pnlContent's content fits or exceeds its height
        pnlContent.SizeChanged += this.PnlContent_SizeChanged;
	}

    /// <summary>
    /// Raised on every size change of pnlContent, including the first layout pass.
    /// </summary>
    private void PnlContent_SizeChanged(object? sender, EventArgs e)
    {
        (this.pnlScrollView as IView)?.InvalidateMeasure();
    }
}
