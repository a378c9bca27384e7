using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Device.Firmware;
using CymeMex.Device.Protocol;
using Microsoft.Extensions.Logging;
namespace CymeMex.ViewModels;

/// <summary>
/// Installs firmware either onto a connected Re-Mapper or onto a bare RPI-RP2 drive that shows
/// up when the BOOTSEL button is held.
/// </summary>
public sealed partial class FirmwareViewModel : ObservableObject
{
    /// <summary>
    /// The heading for the target: a board in its boot loader or a running Re-Mapper.
    /// </summary>
    public string TargetTitle => device is null ? "This board" : "This Re-Mapper";

    public const string NoDeviceLicenseWarning =
        "This release doesn't have the new DMX Core activation. After installing it, this app can't work with the Re-Mapper (it can only update the firmware again), and the DMX output stays off unless the board still has an activation from firmware 1.3 or older. Install it only if you mean to go back to the old firmware.";

    readonly ILogger log = AppLog.For<FirmwareViewModel>();
    readonly MainViewModel main;
    readonly DeviceViewModel? device;
    readonly BootDrive? drive;
    readonly FirmwareCatalog catalog;
    readonly FirmwareUpdater updater;
    readonly FirmwareUpdater manualUpdater;
    /// <summary>
    /// How long WaitForDeviceAsync polls for the unit to come back after the copy, checking every
    /// half second.
    /// </summary>
    readonly static TimeSpan ComeBackTimeout = TimeSpan.FromSeconds(60);
    readonly static TimeSpan BootselTimeout = TimeSpan.FromMinutes(3);

    public FirmwareViewModel(
        MainViewModel main,
        DeviceViewModel device,
        FirmwareCatalog catalog,
        FirmwareUpdater? updater = null,
        FirmwareUpdater? manualUpdater = null)
    {
        this.main = main;
        this.device = device;
        this.catalog = catalog;
        this.updater = updater ?? new FirmwareUpdater();
        // the person has to unplug the board and hold BOOTSEL, so this one waits longer for the drive.
        this.manualUpdater = manualUpdater ?? new FirmwareUpdater(null, BootselTimeout);
        DeviceText = "Re-Mapper · serial " + device.Serial + " · " + device.PortName;
        InstalledText = "Firmware " + device.FirmwareText;
        InstallCommand = new AsyncRelayCommand(InstallAsync, () => CanInstall);
    }

    public FirmwareViewModel(MainViewModel main, BootDrive drive, FirmwareCatalog catalog)
    {
        this.main = main;
        this.drive = drive;
        this.catalog = catalog;
        updater = new FirmwareUpdater();
        // A bare drive is already in its boot loader, so no second updater with a longer wait is
        // needed.
        manualUpdater = updater;
        DeviceText = drive.BoardId + " drive at " + drive.Path;
        InstalledText = "In its boot loader, no firmware running";
        InstallCommand = new AsyncRelayCommand(InstallAsync, () => CanInstall);
    }

    [ObservableProperty] public partial string DeviceText { get; private set; }
    [ObservableProperty] public partial string InstalledText { get; private set; }
    [ObservableProperty] public partial string DeviceStatusText { get; private set; } = "Checking for newer firmware…";
    [ObservableProperty] public partial IReadOnlyList<string> ReleaseChoices { get; private set; } = Array.Empty<string>();

    /// <summary>
    /// The index of the selected release in the list of choices; -1 when there is none.
    /// </summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SelectedNotes), nameof(HasSelectedNotes), nameof(InstallText), nameof(CanInstall))]
    public partial int SelectedIndex { get; set; } = -1;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasSelectedWarning), nameof(KeepNote))]
    public partial string SelectedWarning { get; private set; } = "";
    public bool HasSelectedWarning => SelectedWarning.Length > 0;

    /// <summary>
    /// What the person is told to keep doing while the install runs; the license only stays on
    /// the device when nothing has to be activated again.
    /// </summary>
    public string KeepNote => HasSelectedWarning || NeedsReactivation
        ? "Keep the Re-Mapper plugged in until it is back. The mapping and settings stay on the device."
        : "Keep the Re-Mapper plugged in until it is back. The mapping, license and settings stay on the device.";

    /// <summary>
    /// Downloaded files are kept per release for the life of this view model, so checking a release
    /// and then installing it fetches the file once.
    /// </summary>
    readonly Dictionary<FirmwareRelease, byte[]> downloads = new();
    /// <summary>
    /// Whether the newest release lacks the device license, found when it is checked.
    /// </summary>
    bool latestLacksDeviceLicense;
    /// <summary>
    /// Set while the list is loaded and its first release picked, so that the change of selection
    /// leaves the check to the loading.
    /// </summary>
    bool loading;
    /// <summary>
    /// Counts the checks started by CheckSelectedAsync; a check may show its warning only while its
    /// number is still the latest.
    /// </summary>
    int checkTicket;

    async Task CheckSelectedAsync()
    {
        // The warning is cleared before the download, so a release that can't be checked shows no
        // warning rather than the previous one's.
        SelectedWarning = "";
        // Each check takes a new ticket, so a slower check for a release that is no longer
        // selected can't set the warning.
        var ticket = ++checkTicket;
        if (Selected is not { } release)
        {
            return;
        }
        try
        {
            var uf2 = await GetUf2Async(release);
            var missing = !Uf2.HasDeviceLicense(uf2);
            // Only the newest release's answer is recorded, whichever release the check was for,
            // because ShowInstalled compares the device against the newest release only.
            if (release == releases.FirstOrDefault())
            {
                latestLacksDeviceLicense = missing;
            }
            // the person may have selected another release while this one downloaded; don't warn
            // about the wrong one, and the recorded answer above still serves the device check.
            if (ticket == checkTicket && missing)
            {
                SelectedWarning = NoDeviceLicenseWarning;
            }
        }
        catch (Exception e) when (e is HttpRequestException
            or TaskCanceledException or InvalidDataException)
        {
            log.LogInformation("Could not check {Release}: {Message}", release.Tag, e.Message);
        }
    }

    /// <summary>
    /// The firmware notes of the selected release.
    /// </summary>
    public string SelectedNotes =>
        Selected is not { } release ? ""
        : ReleaseNotes.ForFirmware(release.Notes);
    public bool HasSelectedNotes => !string.IsNullOrWhiteSpace(SelectedNotes);

    async Task<byte[]> GetUf2Async(FirmwareRelease release)
    {
        if (!downloads.TryGetValue(release, out var data))
        {
            // Releases without a file are filtered out in LoadAsync, so the asset is present for
            // every release in the list.
            data = await catalog.DownloadAsync(release.Uf2Asset!);
            downloads[release] = data;
        }
        return data;
    }

    /// <summary>
    /// The action's label, naming the version that's actually going on the device.
    /// </summary>
    public string InstallText => Selected?.Version is { } version ? $"Install {version}" : "Install";

    /// <summary>Whether the board has to be activated online again after the update; always so for a bare drive.</summary>
    public bool NeedsReactivation => device?.RequiresFirmwareUpdate ?? true;

    public string ReactivationNote => device is null
        ? "If this board was activated with firmware 1.3 or older, it has to be activated again, once, online after this update. Install it where this computer has internet access: until then its DMX output stays off."
        : "After this update the Re-Mapper has to be activated again, once, online (the app does it with one click). Update it where this computer has internet access: until it is activated again, its DMX output stays off.";

    /// <summary>
    /// Whether the Re-Mapper's firmware can't restart itself for an update, so the person has to
    /// hold BOOTSEL while plugging it in.
    /// </summary>
    public bool NeedsBootsel => device is not null && !device.Device.Has(DeviceCapabilities.Bootloader);

    public string BootselHelp =>
        "This firmware can't restart itself for an update. When you press Install: unplug the Re-Mapper's USB cable, hold the BOOTSEL button on the Pico, plug the cable back in and let go. The app finds the RPI-RP2 drive and installs the firmware.";

    [ObservableProperty] [NotifyPropertyChangedFor(nameof(CanInstall), nameof(IsIdle))]
    public partial bool IsBusy { get; private set; }
    public bool IsIdle => !IsBusy;

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(HasProgress))]
    public partial string ProgressText { get; private set; } = "";

    public bool HasProgress => ProgressText.Length > 0;
    [ObservableProperty] public partial bool IsWaitingForBootsel { get; private set; }

    public bool HasReleases => ReleaseChoices.Count > 0;
    public bool CanInstall => !IsBusy && Selected is not null;
    public IAsyncRelayCommand InstallCommand { get; }

    FirmwareRelease? Selected =>
        SelectedIndex >= 0 && SelectedIndex < releases.Count ? releases[SelectedIndex] : null;

    IReadOnlyList<FirmwareRelease> releases = Array.Empty<FirmwareRelease>();

    public async Task LoadAsync()
    {
        try
        {
            var all = await catalog.GetReleasesAsync();
            // Prereleases and releases without a file are dropped; the first remaining one is
            // treated as the latest and labelled so.
            releases = all.Where(r => r.Uf2Asset is not null && !r.Prerelease).ToList();
        }
        catch (Exception e) when (e is HttpRequestException or TaskCanceledException or JsonException)
        {
            DeviceStatusText = "Could not check for newer firmware: " + e.Message;
            return;
        }
        // Each label is version (or tag when there is none), local publish date and "latest" for
        // the first, skipping missing parts, e.g. "1.4 · Mar 2, 2025 · latest".
        ReleaseChoices = releases.Select((r, i) => string.Join(
            " · ",
            new[] { r.Version?.ToString() ?? r.Tag, r.Published?.ToLocalTime().ToString("MMM d, yyyy", CultureInfo.CurrentCulture), i == 0 ? "latest" : null }
                .Where(s => s is not null))).ToList();
        OnPropertyChanged(nameof(HasReleases));
        // Setting SelectedIndex here would start a check from OnSelectedIndexChanged; the flag
        // holds it back so the awaited check below is the only one. That check must finish before
        // ShowInstalled reads latestLacksDeviceLicense.
        loading = true;
        SelectedIndex = releases.Count > 0 ? 0 : -1;
        loading = false;
        // With no releases Selected is null, and the check returns at once after clearing the
        // warning.
        await CheckSelectedAsync();
        if (device is not null)
        {
            ShowInstalled(device);
        }
        else if (drive is not null)
        {
            DeviceStatusText = releases.Count == 0
                ? "No Re-Mapper firmware is published."
                : "An RPI-RP2 drive is what a Re-Mapper (or any Raspberry Pi Pico) shows in its boot loader. Install puts the Re-Mapper firmware on it; check that this is the Re-Mapper.";
        }
    }

    CancellationTokenSource? waiting;

    public void CancelWaiting() => waiting?.Cancel();

    void ShowInstalled(DeviceViewModel target)
    {
        var latest = releases.FirstOrDefault();
        var fw = target.Device.ReleaseVersion;
        InstalledText = "Firmware " + target.FirmwareText;
        if (latest is null)
        {
            DeviceStatusText = "No Re-Mapper firmware is published yet.";
        }
        else if (fw is null)
        {
            DeviceStatusText =
                $"This firmware doesn't report its release; the latest release is {latest.Version}. Updating is recommended.";
        }
        else if (FirmwareVersion.IsDevelopment(fw))
        {
            DeviceStatusText = $"A development build; the latest release is {latest.Version}.";
        }
        // a device that already has the new activation is ahead of a latest release without it.
        else if (latestLacksDeviceLicense && target.Device.Has(DeviceCapabilities.KeepPresetAfterRestart))
        {
            DeviceStatusText = $"Up to date: no release with the new activation is published yet (the latest, {latest.Version}, doesn't have it).";
        }
        else
        {
            DeviceStatusText = FirmwareVersion.IsNewer(latest.Version, fw)
                ? $"An update is available: {latest.Version}."
                : "Up to date.";
        }
    }

    async Task InstallAsync()
    {
        if (Selected?.Uf2Asset is not { } asset)
        {
            return;
        }
        IsBusy = true;
        main.IsInstallingFirmware = true;
        waiting = new CancellationTokenSource();
        byte[]? uf2 = null;
        try
        {
            ProgressText = "Downloading " + asset.Name + "…";
            uf2 = await GetUf2Async(Selected);
            var progress = new Progress<string>(text => ProgressText = text);
            if (device is not null)
            {
                // the restarted Re-Mapper comes back as a new device with the same serial.
                var serial = device.FullSerial;
                // Polling stops before the unit restarts or is unplugged; it is started again only
                // when the install is cancelled, fails or no drive appears, because after a success
                // the unit comes back as a new device.
                device.StopPolling();
                if (NeedsBootsel)
                {
                    // a Re-Mapper that predates the reboot command: the person unplugs it and holds
                    // BOOTSEL; the drives that are already there don't count as the new one.
                    var before = manualUpdater.CurrentDrives();
                    IsWaitingForBootsel = true;
                    ProgressText = "Unplug the Re-Mapper, hold BOOTSEL, plug it back in and let go. Waiting for the RPI-RP2 drive…";
                    var drive = await manualUpdater.WaitForDriveAsync(before, waiting.Token);
                    IsWaitingForBootsel = false;
                    await FirmwareUpdater.CopyAsync(drive, uf2, asset.Name, progress, waiting.Token);
                }
                else
                {
                    // a Re-Mapper that knows the command restarts into its boot loader and gets the
                    // firmware copied onto its drive.
                    await updater.InstallAsync(device.Device, uf2, asset.Name, progress, waiting.Token);
                }
                ProgressText = "Installing; the Re-Mapper restarts by itself…";
                // The returning unit must differ from the old view model and match the full
                // serial, so the old entry still listed doesn't count as back.
                var back = await WaitForDeviceAsync(d => d.FullSerial == serial && d != device);
                if (back is not null)
                {
                    main.SelectedDevice = back;
                    DeviceText = "Re-Mapper · serial " + back.Serial + " · " + back.PortName;
                    ShowInstalled(back);
                    ProgressText = back.ShowActivation
                        ? $"Done: the Re-Mapper is running firmware {back.FirmwareText}. Now activate it online (Activate online, at the top)."
                        : $"Done: the Re-Mapper is running firmware {back.FirmwareText}.";
                }
                else
                {
                    ProgressText = "The firmware was copied, but the Re-Mapper has not come back yet. Unplug it and plug it in again.";
                }
            }
            else
            {
                // The device list is taken before the copy, so any device that shows up afterwards
                // is taken to be the flashed board.
                var known = main.Devices.ToList();
                // No cancellation token is passed here, so this copy can't be cancelled.
                await FirmwareUpdater.CopyAsync(drive!, uf2, asset.Name, progress);
                ProgressText = "Installing; the board starts the firmware by itself…";
                var back = await WaitForDeviceAsync(d => !known.Contains(d));
                if (back is not null)
                {
                    main.SelectedDevice = back;
                    DeviceText = "Re-Mapper · serial " + back.Serial + " · " + back.PortName;
                    ShowInstalled(back);
                    ProgressText = back.ShowActivation
                        ? $"Done: the Re-Mapper is running firmware {back.FirmwareText}. Now activate it online (Activate online, at the top)."
                        : $"Done: the Re-Mapper is running firmware {back.FirmwareText}.";
                }
                else
                {
                    ProgressText = "The firmware was copied, but the Re-Mapper has not come back yet. Unplug it and plug it in again.";
                }
            }
        }
        catch (BootDriveNotFoundException) when (uf2 is not null && !IsWaitingForBootsel)
        {
            // the Re-Mapper is in its boot loader but its drive did not show up here; the firmware
            // file is kept so it can be copied onto the drive by hand.
            var kept = SaveToDownloads(uf2, asset.Name);
            ProgressText = $"The Re-Mapper is in its boot loader, but its RPI-RP2 drive did not show up here. Copy {kept} onto that drive to finish.";
        }
        catch (BootDriveNotFoundException)
        {
            ProgressText = "No RPI-RP2 drive showed up. Hold BOOTSEL while plugging in the USB cable, then press Install again.";
            device?.StartPolling();
        }
        catch (OperationCanceledException)
        {
            ProgressText = "Cancelled.";
            device?.StartPolling();
        }
        catch (Exception e)
        {
            // the user sees Message only; the log keeps the trace.
            log.LogError(e, "Firmware install failed");
            ProgressText = "The update did not go through: " + e.Message;
            device?.StartPolling();
        }
        finally
        {
            // Reset here as well because an exception thrown during the wait skips the reset after
            // WaitForDriveAsync.
            IsWaitingForBootsel = false;
            IsBusy = false;
            main.IsInstallingFirmware = false;
        }
    }

    async Task<DeviceViewModel?> WaitForDeviceAsync(Func<DeviceViewModel, bool> match)
    {
        // Returns null once the minute runs out; the callers then tell the person to plug the unit
        // in again.
        var limit = DateTime.UtcNow + ComeBackTimeout;
        while (DateTime.UtcNow < limit)
        {
            await Task.Delay(500);
            if (main.Devices.FirstOrDefault(match) is { } found)
            {
                return found;
            }
        }
        return null;
    }

    static string SaveToDownloads(byte[] uf2, string name)
    {
        // The folder is created if it is missing; a file of the same name there is overwritten.
        var downloads = Path.Combine(
            Environment.GetFolderPath(Environment.SpecialFolder.UserProfile),
            "Downloads");
        Directory.CreateDirectory(downloads);
        var path = Path.Combine(downloads, name);
        File.WriteAllBytes(path, uf2);
        return path;
    }

    partial void OnSelectedIndexChanged(int value)
    {
        InstallCommand.NotifyCanExecuteChanged();
        // While LoadAsync selects the first release it runs the check itself; any other change of
        // selection starts one without waiting for it.
        if (!loading)
        {
            _ = CheckSelectedAsync();
        }
    }

    partial void OnIsBusyChanged(bool value) => InstallCommand.NotifyCanExecuteChanged();
    partial void OnProgressTextChanged(string value)
    {
        // Each non-empty progress step is also logged with the target, so the log shows how far an
        // install got.
        if (value.Length > 0)
        {
            log.LogInformation("Firmware ({Target}): {Step}", DeviceText, value);
        }
    }
}
