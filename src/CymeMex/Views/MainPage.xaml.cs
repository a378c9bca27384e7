/*
 * Hosts the device mapping editor and the test controls, and passes each button and channel event
 * on to the currently selected device view model. The mapping list's selected items are kept in
 * step with the device editor's selection. Selection changes copy the list's items into the
 * editor. Select-all turns off those copies with a flag and copies once at the end. Switching
 * devices clears the old editor's selection and empties the list. Handlers do nothing when no
 * device is selected.
 */
using System;
using System.Linq;
using CymeMex.Device.Transport;
using CymeMex.Services;
using CymeMex.ViewModels;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;

namespace CymeMex.Views;

public sealed partial class MainPage : Page
{
    private readonly FileDialogs files = new();
    /// <summary>
    /// The device whose editor last received the list's selection, kept so its selection can be
    /// cleared when a different device becomes selected.
    /// </summary>
    private DeviceViewModel? shownDevice;
    /// <summary>
    /// True while select-all adds rows one at a time, so the SelectionChanged raised by each add
    /// does not hand the editor a partial selection.
    /// </summary>
    private bool selectingAll;

    public MainPage(MainViewModel viewModel)
    {
        ViewModel = viewModel;
        InitializeComponent();
        BuildTree();

        // The ListView binds Editor.Rows but its SelectedItems is the canonical selection;
        // mirror it whenever the selected device changes.
        shownDevice = viewModel.SelectedDevice;
        ViewModel.PropertyChanged += (_, e) =>
        {
            if (e.PropertyName == nameof(MainViewModel.SelectedDevice))
            {
                // Clears the outgoing device's selection first; otherwise its editor would keep
                // rows that the list no longer shows as selected.
                shownDevice?.Editor.SetSelection(Array.Empty<MappingRowViewModel>());
                shownDevice = ViewModel.SelectedDevice;
                // Clearing can raise SelectionChanged, which then gives the newly selected
                // device's editor an empty selection.
                MappingList.SelectedItems.Clear();
            }
        };
    }

    public MainViewModel ViewModel { get; }

    private void OnShowMonitor(object sender, RoutedEventArgs e) => ViewModel.ShowMonitor();
    private void OnShowMapping(object sender, RoutedEventArgs e) => ViewModel.ShowMapping();

    /// <summary>
    /// A press flashes that channel, while a release ends whatever flash is running and ignores the
    /// channel number.
    /// </summary>
    private void OnChannelPressed(object sender, int channel) =>
        ViewModel.SelectedDevice?.Test.BeginFlash(channel);

    private void OnChannelReleased(object sender, int channel) =>
        ViewModel.SelectedDevice?.Test.EndFlash();

    private async void OnStopTest(object sender, RoutedEventArgs e)
    {
        DeviceViewModel? device = ViewModel.SelectedDevice;
        if (device is null)
        {
            return;
        }
        // Local test state stops first; the device command then runs, and timeout, disconnect and
        // protocol errors are swallowed so stopping still finishes locally.
        await device.Test.StopAsync();
        try
        {
            await device.Device.StopTestAsync();
        }
        catch (Exception ex) when (ex is TimeoutException or DeviceDisconnectedException
                                      or DeviceProtocolException)
        {
            // Best effort.
        }
    }

    private async void OnIdentify(object sender, RoutedEventArgs e)
    {
        DeviceViewModel? device = ViewModel.SelectedDevice;
        if (device is not null)
        {
            await device.IdentifyCommand.ExecuteAsync(null);
        }
    }

    private void OnMappingSelectionChanged(object sender, SelectionChangedEventArgs e)
    {
        if (!selectingAll)
        {
            ViewModel.SelectedDevice?.Editor.SetSelection(
                MappingList.SelectedItems.OfType<MappingRowViewModel>());
        }
    }

    private void OnSelectAll(object sender, RoutedEventArgs e)
    {
        DeviceViewModel? device = ViewModel.SelectedDevice;
        if (device is null)
        {
            return;
        }
        selectingAll = true;
        try
        {
            // Except skips rows already selected, so with 5 rows and 2 selected, 3 are added;
            // ToList takes the snapshot before SelectedItems starts changing.
            foreach (MappingRowViewModel row in device.Editor.Rows
                         .Except(MappingList.SelectedItems.OfType<MappingRowViewModel>()).ToList())
            {
                MappingList.SelectedItems.Add(row);
            }
        }
        finally
        {
            // Reset in finally so a throwing add does not leave later selection changes blocked
            // from reaching the editor.
            selectingAll = false;
        }
        // One copy after all adds gives the editor the complete selection at once.
        device.Editor.SetSelection(MappingList.SelectedItems.OfType<MappingRowViewModel>());
    }

    /// <summary>
    /// Clearing raises SelectionChanged, so OnMappingSelectionChanged passes the now-empty
    /// selection to the editor.
    /// </summary>
    private void OnSelectNone(object sender, RoutedEventArgs e) => MappingList.SelectedItems.Clear();

    private async void OnLoadFile(object sender, RoutedEventArgs e)
    {
        DeviceViewModel? device = ViewModel.SelectedDevice;
        if (device is not null)
        {
            await device.LoadFromFileAsync(files);
        }
    }

    private async void OnSaveFile(object sender, RoutedEventArgs e)
    {
        DeviceViewModel? device = ViewModel.SelectedDevice;
        if (device is not null)
        {
            await device.SaveToFileAsync(files);
        }
    }

    private async void OnActivate(object sender, RoutedEventArgs e)
    {
        DeviceViewModel? device = ViewModel.SelectedDevice;
        if (device is not null)
        {
            await device.ActivateAsync(Activation.Value);
        }
    }
}
