using Microsoft.UI.Xaml;
using System;
using System.Diagnostics.CodeAnalysis;
using Microsoft.Extensions.Logging;
using CymeMex.Device;
using CymeMex.Device.Discovery;
using CymeMex.Device.Transport;
using CymeMex.Platform;
using CymeMex.Services;
using CymeMex.ViewModels;
using CymeMex.Views;

namespace CymeMex;
/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Application
{
	/// <summary>The application's display name (window title).</summary>
	public const string AppName = "DMX Core Re-Mapper";
	/// <summary>
	/// Initializes the singleton application object.  This is the first line of authored code
	/// executed, and as such is the logical equivalent of main() or WinMain().
	/// </summary>
	public App()
	{
		// Resources from App.xaml must load before any window or page is built in OnLaunched.
		InitializeComponent();
		UnhandledException += (_, e) =>
			AppLog.For<App>().LogError(e.Exception, "Unhandled exception on the UI thread: {Message}", e.Message);
	}

	private CymeMex.ViewModels.MainViewModel? viewModel;

	public static Window? MainWindow { get; private set; }

	/// <summary>
	/// Invoked when the application is launched.
	/// </summary>
	/// <param name="args">Details about the launch request and process.</param>
	protected override void OnLaunched(LaunchActivatedEventArgs args)
	{
		MainWindow = new Window { Title = AppName };
		var dispatcher = new DispatcherQueueUiDispatcher(MainWindow.DispatcherQueue);
		viewModel = new MainViewModel(CreateWatcher(), dispatcher, new Services.UpdateService());
		MainWindow.Content = new MainPage(viewModel);
		// The view model lives exactly as long as the main window; closing it releases the watcher
		// and other owned resources.
		MainWindow.Closed += (_, _) => viewModel?.Dispose();
		// Instance is null when claiming the single-instance gate failed, so re-activation is
		// simply not wired then.
		if (Program.Instance is { } instance)
			instance.ActivationRequested += () =>
				MainWindow.DispatcherQueue.TryEnqueue(() =>
					MainWindowSetup.BringToFront(MainWindow));
		// Configuration runs before the window is sized and shown.
		MainWindowSetup.Configure(MainWindow, AppName, Exit);
		MainWindowSetup.SizeAndShow(MainWindow);
	}

	private static DeviceWatcher CreateWatcher() => new();
}
