using Microsoft.UI.Xaml.Controls;
using CymeMex.ViewModels;

namespace CymeMex.Views;

/// <summary>
/// The device's firmware settings: one row per setting, Apply, Save to device and Defaults.
/// </summary>
public sealed partial class SettingsDialog : ContentDialog
{
    public SettingsDialog(SettingsViewModel viewModel)
    {
        // Set before InitializeComponent so x:Bind sees the view model.
        ViewModel = viewModel;
        InitializeComponent();
    }

    public SettingsViewModel ViewModel { get; }
}
