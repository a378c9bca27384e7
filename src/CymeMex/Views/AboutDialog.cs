using System.Reflection;
using CymeMex.Services;
using CymeMex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace CymeMex.Views;

public sealed partial class AboutDialog : ContentDialog
{
    // Strong-typed (no-DataContext) bindings.
    public string CopyrightText { get; } = typeof(AboutDialog).Assembly
        .GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright ?? "";

    public AboutDialog(MainViewModel viewModel)
    {
        // Assigned before InitializeComponent so the view model already exists when the markup
        // loads.
        ViewModel = viewModel;
        InitializeComponent();
    }

    public MainViewModel ViewModel { get; }

    // Folder the log files live in.
    public string LogFolder => LogFile.Folder;

    private void OnOpenLogFolder(object sender, RoutedEventArgs e) => LogFile.OpenFolder();
}
