/*
 * Reads the device's setting descriptors and current values into one row per descriptor, then lets
 * the user apply edited rows, persist them, or reset them to defaults. Every device call goes
 * through RunAsync, which holds IsBusy for the whole operation so the three commands are disabled
 * meanwhile, and turns the listed device failures into a Message. The commands stay disabled until
 * LoadAsync has produced at least one row. After a successful write, each sent row's Original is
 * set to its Value, so the next apply sends only newer edits.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Device.Protocol;
using CymeMex.Device.Transport;
using Microsoft.Extensions.Logging;

namespace CymeMex.ViewModels;

/// <summary>
///     The device's firmware settings.
/// </summary>
public sealed partial class SettingsViewModel : ObservableObject
{
    private readonly RemapperDevice device;
    private readonly ILogger log = AppLog.For<SettingsViewModel>();

    /// <summary>The settings have been read from the device.</summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNoSettings), nameof(HasSettings))]
    public partial bool IsLoaded { get; private set; }

    /// <summary>
    /// Changing IsBusy re-queries CanChange, so the buttons grey out while an operation runs.
    /// </summary>
    [ObservableProperty, NotifyCanExecuteChangedFor(nameof(ApplyCommand), nameof(SaveCommand), nameof(DefaultsCommand))]
    public partial bool IsBusy { get; private set; }

    /// <summary>The last thing that happened, to show under the rows.</summary>
    [ObservableProperty]
    public partial string Message { get; private set; } = "";

    /// <summary>
    ///     One entry per setting, in the order the device lists them.
    /// </summary>
    public ObservableCollection<SettingRowViewModel> Rows { get; } = [];

    public SettingsViewModel(RemapperDevice device)
    {
        this.device = device;
        // Checked once here; IsSupported never changes afterwards.
        IsSupported = device.Has(DeviceCapabilities.Settings);
        if (!IsSupported)
            Message = $"Firmware {device.FirmwareVersion} has no settings. Update the firmware to get them.";
    }

    /// <summary>The device advertises them. False on firmware from before settings existed.</summary>
    public bool IsSupported { get; }

    /// <summary>Loaded, supported, and nothing found: the page says so instead of showing an empty list.</summary>
    public bool HasNoSettings => IsLoaded && Rows.Count == 0;

    public bool HasSettings => IsLoaded && Rows.Count > 0;

    public async Task LoadAsync()
    {
        if (!IsSupported) return;

        await RunAsync(async () =>
        {
            var descriptors = await device.GetSettingDescriptorsAsync();
            var values = await device.GetSettingValuesAsync();

            Rows.Clear();
            foreach (var descriptor in descriptors)
                Rows.Add(new SettingRowViewModel(
                    descriptor, values.TryGetValue(descriptor.Id, out var value) ? value : descriptor.Default));

            IsLoaded = true;
            // On a reload IsLoaded is already true, so setting it raises nothing; these explicit
            // notifications refresh both flags after Rows changed.
            OnPropertyChanged(nameof(HasNoSettings));
            OnPropertyChanged(nameof(HasSettings));

            if (Rows.Count == 0)
                Message = "This firmware has no settings yet.";
        }, "Reading the settings");
    }

    private bool CanChange() => IsSupported && !IsBusy && Rows.Count > 0;

    [RelayCommand(CanExecute = nameof(CanChange))]
    private Task ApplyAsync() => RunAsync(async () =>
    {
        var changed = Rows.Where(r => r.IsChanged).ToList();
        if (changed.Count == 0)
        {
            Message = "Nothing changed.";
            return;
        }

        var result = await device.SetSettingValuesAsync(changed.Select(r => (r.Descriptor, r.Value)));
        if (!result.Ok)
        {
            // Finds the refused setting's name by id, falling back to the raw id when no row
            // matches.
            var name = Rows.FirstOrDefault(r => r.Descriptor.Id == result.Id)?.Name ?? $"setting {result.Id}";
            Message = $"The device refused {name}: {result.Status}. Nothing was changed.";
            return;
        }

        // Original moves forward only on success; after a refusal the rows stay changed, so a
        // retry sends them again.
        foreach (var row in changed) row.Original = row.Value;
        Message = "Applied. Save to device keeps them after a power cycle.";
    }, "Applying");

    [RelayCommand(CanExecute = nameof(CanChange))]
    private Task SaveAsync() => RunAsync(async () =>
    {
        var changed = Rows.Where(r => r.IsChanged).ToList();
        // Pending edits are sent first so the save includes them; a refusal returns before
        // SaveSettingsAsync is called.
        if (changed.Count > 0)
        {
            var result = await device.SetSettingValuesAsync(changed.Select(r => (r.Descriptor, r.Value)));
            if (!result.Ok)
            {
                Message = $"The device refused setting {result.Id}: {result.Status}. Nothing was saved.";
                return;
            }

            foreach (var row in changed) row.Original = row.Value;
        }

        var wrote = await device.SaveSettingsAsync();
        // The result tells a real write apart from a save that had nothing new to store.
        Message = wrote ? "Saved to the device." : "The device already had these settings.";
    }, "Saving");

    [RelayCommand(CanExecute = nameof(CanChange))]
    private Task DefaultsAsync() => RunAsync(async () =>
    {
        await device.ResetSettingsAsync();
        var values = await device.GetSettingValuesAsync();
        foreach (var row in Rows)
        {
            // Original and Value both take the re-read value, so no row reports a pending change
            // after the reset.
            row.Original = values.TryGetValue(row.Descriptor.Id, out var value) ? value : row.Descriptor.Default;
            row.Value = row.Original;
        }

        Message = "Defaults applied (not saved yet).";
    }, "Resetting");

    private async Task RunAsync(Func<Task> work, string what)
    {
        IsBusy = true;
        try
        {
            await work();
        }
        catch (Exception ex) when (
            ex is TimeoutException or DeviceProtocolException or DeviceDisconnectedException or NotSupportedException
                or InvalidDataException)
        {
            log.LogWarning(ex, "{What} failed", what);
            Message = $"{what} failed: {ex.Message}";
        }
        finally
        {
            // Clearing IsBusy also re-evaluates CanChange, which picks up rows that LoadAsync
            // added during the work.
            IsBusy = false;
        }
    }
}
