/*
 * Shows a firmware view model in a dialog: closing while waiting for BOOTSEL cancels that wait,
 * and closing during other busy work is refused.
 */
using Microsoft.UI.Xaml.Controls;
using CymeMex.ViewModels;

namespace CymeMex.Views;

public sealed partial class FirmwareDialog : ContentDialog
{
    public FirmwareDialog(FirmwareViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
    }

    public FirmwareViewModel ViewModel { get; }

    private void OnClosing(ContentDialog sender, ContentDialogClosingEventArgs args)
    {
        if (ViewModel.IsWaitingForBootsel)
        {
            ViewModel.CancelWaiting();
        }
        else if (ViewModel.IsBusy)
        {
            // Setting Cancel keeps the dialog open, so work in progress isn't cut off by closing.
            args.Cancel = true;
        }
    }
}
