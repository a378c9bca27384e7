/*
 * Opens the page's modal dialogs for the about box, firmware, device settings and a channel reset,
 * each given this page's XamlRoot so it shows on this page. Handlers that need a boot drive or
 * selected device return without any dialog when none is set.
 */
using System;

using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace CymeMex.Views;

public sealed partial class MainPage : Page
{
	private async void ShowAboutDialog()
	{
		await new AboutDialog(ViewModel) { XamlRoot = XamlRoot }.ShowAsync();
	}

	private async void ShowFirmwareDialog()
	{
		if (ViewModel.BootDrive is not { } drive)
			return;

		var model = new CymeMex.ViewModels.FirmwareViewModel(ViewModel, drive, Catalog.Value);
		var dialog = new FirmwareDialog(model) { XamlRoot = XamlRoot };
		// LoadAsync is started but not awaited, so the dialog opens while the model may still be
		// loading.
		model.LoadAsync();
		await dialog.ShowAsync();
	}

	private async void UpdateDevice()
	{
		// Same flow as the boot-drive firmware dialog, except the model is built from the selected
		// device.
		if (ViewModel.SelectedDevice is not { } device)
			return;

		var model = new CymeMex.ViewModels.FirmwareViewModel(
			ViewModel, device, Catalog.Value);
		var dialog = new FirmwareDialog(model) { XamlRoot = XamlRoot };
		model.LoadAsync();
		await dialog.ShowAsync();
	}

	// Resets a connected device's routing to 1:1 once the user confirms.
	private async void ResetAllChannels()
	{
		if (ViewModel.SelectedDevice is not { } device)
			return;

		// Close is the default button, so pressing Enter cancels rather than resets.
		var confirm = new ContentDialog
		{
			XamlRoot = XamlRoot,
			Title = "Reset all channels to 1:1?",
			Content = "Every output takes the same input channel again. The output changes right away; "
				+ "Save to device keeps it, Revert undoes it.",
			PrimaryButtonText = "Reset all",
			CloseButtonText = "Cancel",
			DefaultButton = ContentDialogButton.Close,
		};
		// Any result other than Primary, including dismissing the dialog, leaves the routing as it
		// was.
		if (await confirm.ShowAsync() != ContentDialogResult.Primary)
			return;

		await device.Editor.ResetAllCommand.ExecuteAsync(null);
	}

	private async void ShowSettingsDialog()
	{
		if (ViewModel.SelectedDevice is not { } device)
			return;

		// The settings model takes device.Device, not the selected item itself.
		var model = new CymeMex.ViewModels.SettingsViewModel(device.Device);
		var dialog = new SettingsDialog(model) { XamlRoot = XamlRoot };
		model.LoadAsync();
		await dialog.ShowAsync();
	}
}
