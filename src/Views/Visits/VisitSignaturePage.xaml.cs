/*
 * Captures a signature on a drawing view. Each finished stroke marks the view model valid, and
 * Clear empties the drawing. Save turns the strokes into a 600 by 200 image whose bytes go to the
 * view model before the save is completed.
 */
using IxnoTo.EltaNix.ViewModels.Visits;

namespace IxnoTo.EltaNix.Views.Visits;

public partial class VisitSignaturePage : ContentPage
{
    private const int ImageWidth = 600;
    private const int ImageHeight = 200;

    internal VisitSignaturePageViewModel ViewModel { get; set; } = new VisitSignaturePageViewModel();

    public VisitSignaturePage()
    {
        InitializeComponent();
        BindingContext = ViewModel;
        drwSignature.DrawingLineCompleted += (s, e) => ViewModel.IsValid = drwSignature.Lines.Count > 0;
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        drwSignature.Lines.Clear();
    }

    private void cmdClear_Clicked(object sender, EventArgs e)
    {
        drwSignature.Lines.Clear();
        ViewModel.IsValid = false;
    }

    private async void cmdSave_Clicked(object sender, EventArgs e)
    {
        // When not editing, nothing is exported, but the drawing is still cleared and SaveComplete
        // runs. When editing with no strokes, Save returns without doing anything.
        if (ViewModel.Editing)
        {
            if (drwSignature.Lines.Count == 0)
            {
                return;
            }
            using var image = await drwSignature.GetImageStream(ImageWidth, ImageHeight);
            using var bytes = new MemoryStream();
            await image.CopyToAsync(bytes);
            ViewModel.SetSignature(bytes.ToArray());
        }
        drwSignature.Lines.Clear();
        ViewModel.SaveComplete();
    }
}
