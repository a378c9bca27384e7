using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Device.Discovery;
using Microsoft.Extensions.Logging;
using CymeMex.Device.Firmware;
using CymeMex.Services;

namespace CymeMex.ViewModels;

/// <summary>
/// The state of the window: the Re-Mappers that are connected, the one
/// that is shown, whether the monitor or the mapping is shown for it, and
/// a message when there is a problem.
/// </summary>
public sealed partial class MainViewModel : ObservableObject, IDisposable
{
    private readonly ILogger log = AppLog.For<MainViewModel>();
    private readonly DeviceWatcher watcher;
    private readonly IUiDispatcher ui;
    private readonly IUpdates updates;

    /// <summary>
    /// The update check that is running or ran last.
    /// </summary>
    private Task<UpdateCheck?>? checking;
    private readonly CancellationTokenSource stop = new();

    /// <summary>
    /// The Re-Mapper that was shown when it went away, and until when it is
    /// chosen again if it comes back.
    /// </summary>
    private (string Serial, DateTime Until)? returning;

    /// <summary>The connected Re-Mappers.</summary>
    public ObservableCollection<DeviceViewModel> Devices { get; } = new();

    /// <summary>
    /// The boot drive of a Pico in its boot loader that can take the
    /// Re-Mapper firmware, while there is one.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasBootDrive), nameof(BootDriveText))]
    public partial BootDrive? BootDrive { get; private set; }

    /// <summary>True when a boot drive is found and no firmware is being installed.</summary>
    public bool HasBootDrive => BootDrive is not null && !IsInstallingFirmware;

    /// <summary>What is shown about the boot drive.</summary>
    public string BootDriveText => BootDrive is { } d
        ? $"A Raspberry Pi Pico is in its boot loader (the {d.BoardId} drive at {d.Path}). If it is a Re-Mapper, install its firmware."
        : "";

    /// <summary>Watches for a boot drive appearing, and for it going away.</summary>
    private async Task WatchBootDrivesAsync(CancellationToken cancellationToken)
    {
        while (!cancellationToken.IsCancellationRequested)
        {
            try
            {
                // The drive scan runs off the UI thread. The token also cancels a scan that has
                // not started yet.
                var drives = await Task.Run(BootDrives.Find, cancellationToken);
                var found = drives.FirstOrDefault(FirmwareCatalog.IsRemapperBootDrive);
                ui.Post(() =>
                {
                    // The drive is assigned on the UI thread. null, when no drive matches, hides
                    // the banner again.
                    if (found != BootDrive) BootDrive = found;
                });
                // Drives are scanned again every 2 seconds. Cancelling makes the delay throw, and
                // the catch below ends the loop.
                await Task.Delay(TimeSpan.FromSeconds(2), cancellationToken);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    /// <summary>
    /// How long a Re-Mapper that was shown when it went away is chosen
    /// again when it comes back.
    /// </summary>
    private static readonly TimeSpan ReturnWindow = TimeSpan.FromSeconds(60);

    /// <summary>
    /// What is shown when there is no Re-Mapper.
    /// </summary>
    public string NoDeviceText =>
        "Connect a DMX Core Pico 2 Re-Mapper with USB. It shows up here by itself.";

    /// <summary>Creates the view model and starts the watcher, if there is one.</summary>
    public MainViewModel(DeviceWatcher watcher, IUiDispatcher ui, IUpdates? updates = null)
    {
        this.watcher = watcher;
        this.ui = ui;
        this.updates = updates;
        // "dev" is shown when there is no update service to give a version.
        VersionText = "Version " + (updates?.CurrentVersion ?? "dev");
        RestartToUpdateCommand = new RelayCommand(() => this.updates?.ApplyAndRestart());
        CheckForUpdatesCommand = new AsyncRelayCommand(CheckForUpdatesAsync, () => CanCheckForUpdates);
        // The startup check is not awaited. Its result shows up later through UpdateText.
        if (updates is not null) _ = CheckAsync();

        if (watcher is not null)
        {
            // The watcher raises its events off the UI thread. Each one is posted so that Devices
            // and the bound properties change only on the UI thread.
            watcher.DeviceArrived += (_, device) => ui.Post(() => AddDevice(device));
            watcher.DeviceRemoved += (_, device) => ui.Post(() => RemoveDevice(device));
            watcher.PortOpenFailed += (_, failure) => ui.Post(() => OnPortOpenFailed(failure));
            watcher.Start();
            // The boot drive loop runs only when there is a watcher. It ends when stop is
            // cancelled in Dispose.
            _ = WatchBootDrivesAsync(stop.Token);
        }
    }

    /// <summary>The watcher that finds the Re-Mappers.</summary>
    public DeviceWatcher Watcher => watcher;

    /// <summary>
    /// Restarts the app to apply an update that was downloaded.
    /// </summary>
    public IRelayCommand RestartToUpdateCommand { get; }

    /// <summary>The version currently running.</summary>
    public string VersionText { get; }

    /// <summary>
    /// What the update check found or did, if there is something to say.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasUpdate))]
    public partial string? UpdateText { get; set; } = "";

    /// <summary>True when there is something to say about an update.</summary>
    public bool HasUpdate => !string.IsNullOrEmpty(UpdateText);

    /// <summary>The check the user asks for. It checks and goes to <see cref="UpdateStatusText"/>.</summary>
    public IAsyncRelayCommand CheckForUpdatesCommand { get; }

    /// <summary>
    /// True when there is an update service to check with.
    /// </summary>
    public bool CanCheckForUpdates => updates is not null;

    /// <summary>
    /// What the manual check found or did, if anything.
    /// </summary>
    [ObservableProperty]
    public partial string? UpdateStatusText { get; private set; } = "";

    /// <summary>
    /// The Re-Mapper that is being shown. The window shows the
    /// control and the mapping that belong to it.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasSelection), nameof(HasNoSelection), nameof(ShowsDeviceViews))]
    public partial DeviceViewModel? SelectedDevice { get; set; }

    /// <summary>True when a Re-Mapper is chosen.</summary>
    public bool HasSelection => SelectedDevice is not null;

    /// <summary>True when the chosen Re-Mapper can be used.</summary>
    public bool ShowsDeviceViews => SelectedDevice?.IsUsable == true;

    /// <summary>True when there is nothing to show.</summary>
    public bool HasNoSelection => SelectedDevice is null;

    /// <summary>True when more than one Re-Mapper is connected. One needs no choice.</summary>
    public bool HasSeveralDevices => Devices.Count > 1;

    /// <summary>
    /// The problem, if there is one. Blank when everything is fine.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasProblem))]
    public partial string? Problem { get; set; }

    /// <summary>True when a problem is shown.</summary>
    public bool HasProblem => !string.IsNullOrEmpty(Problem);

    /// <summary>
    /// True when what is wrong is that Linux will not let the account
    /// that ran the app open a port: the udev rule is what allows it,
    /// and it is written once. Off in every other case.
    /// </summary>
    [ObservableProperty]
    public partial bool NeedsPortPermission { get; set; }

    [RelayCommand]
    private async Task AllowPortAccessAsync()
    {
        // Results other than Installed and Failed leave the flag and the message as they are.
        switch (await UdevRule.InstallForRemapperAsync())
        {
            case UdevRuleResult.Installed:
                // The button is hidden after an attempt, whatever its outcome, so the rule is not
                // installed twice.
                NeedsPortPermission = false;
                Problem = "Access allowed; opening the Re-Mapper… "
                    + "If it doesn't show up, unplug it and plug it in again.";
                break;
            case UdevRuleResult.Failed:
                NeedsPortPermission = false;
                Problem = "Could not add the rule. To allow access, run this in a terminal: "
                    + UdevRule.RemapperManualCommand;
                break;
        }
    }

    /// <summary>
    /// True while the monitor is shown, false while the mapping is shown.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsMappingView))]
    public partial bool IsMonitorView { get; set; } = true;

    /// <summary>True while a mapping is shown.</summary>
    public bool IsMappingView => !IsMonitorView;

    /// <summary>
    /// True while firmware is being installed on a Re-Mapper.
    /// </summary>
    [ObservableProperty]
    public partial bool IsInstallingFirmware { get; set; } = false;

    /// <summary>Shows the monitor, which is what the window opens to.</summary>
    public void ShowMonitor() => IsMonitorView = true;

    /// <summary>Shows a mapping.</summary>
    public void ShowMapping() => IsMonitorView = false;

    /// <inheritdoc />
    public void Dispose()
    {
        // Cancelling ends the boot drive loop at its next scan or delay.
        stop.Cancel();
        foreach (var device in Devices) device.Dispose();
        // The watcher's disposal is started but not waited for.
        watcher?.DisposeAsync().AsTask();
    }

    /// <summary>
    /// Adds a Re-Mapper that was found. Public for tests.
    /// </summary>
    public void AddDevice(RemapperDevice device)
    {
        var vm = new DeviceViewModel(device, ui);
        // It is added to the list before it can be selected, so the selection is always one of
        // Devices.
        Devices.Add(vm);
        log.LogInformation("Device arrived: {Serial} on {Port}, firmware {Firmware}, protocol {Protocol}",
            vm.FullSerial, vm.PortName, vm.FirmwareText, device.ProtocolVersion);
        // Any arrival clears the port problem, because OnPortOpenFailed is silent while a device
        // is connected.
        Problem = null;
        NeedsPortPermission = false;

        // A Re-Mapper that was shown when it went away a moment ago is
        // chosen again when it comes back; otherwise a new one is chosen
        // only when none is.
        if (returning is { } back && back.Serial == vm.FullSerial && DateTime.UtcNow < back.Until
            || SelectedDevice is null)
        {
            // The remembered Re-Mapper is forgotten whenever a selection is made here, also when
            // it was made only because nothing was chosen.
            returning = null;
            SelectedDevice = vm;
        }
        // HasSeveralDevices is computed from Devices, so it has to be announced by hand after each
        // add or remove.
        OnPropertyChanged(nameof(HasSeveralDevices));

        // Not awaited, so the UI thread goes on while the device answers.
        vm.InitializeAsync();
    }

    /// <summary>
    /// When a Re-Mapper leaves, another one is chosen. Public for tests.
    /// </summary>
    public void RemoveDevice(RemapperDevice device)
    {
        // Matched by the device object the watcher reports. A device with no view model is
        // ignored, so a repeated removal does nothing.
        var vm = Devices.FirstOrDefault(d => d.Device == device);
        if (vm is null) return;
        log.LogInformation("Device removed: {Serial}", vm.FullSerial);

        // This is read before the removal because only a Re-Mapper that was shown moves the
        // selection or is remembered for its return.
        var wasSelected = SelectedDevice == vm;
        if (wasSelected)
        {
            // It may come back within a moment; it is chosen again then.
            returning = (vm.FullSerial, DateTime.UtcNow + ReturnWindow);
        }

        // The removed view model leaves the list first. Only then is a new selection made from
        // what is left, so it is never chosen again. FirstOrDefault gives null when it was the
        // last one.
        Devices.Remove(vm);
        if (wasSelected)
            SelectedDevice = Devices.FirstOrDefault();
        // It is disposed only after the selection has moved. That way OnSelectedDeviceChanged has
        // already stopped its polling and its Test.
        vm.Dispose();
        OnPropertyChanged(nameof(HasSeveralDevices));
    }

    /// <summary>
    /// Says in words why a port with a Re-Mapper on it could not be opened.
    /// </summary>
    private void OnPortOpenFailed(PortProbeFailure failure)
    {
        // Nothing is said while a Re-Mapper is connected or firmware is
        // being installed.
        if (Devices.Count > 0 || IsInstallingFirmware)
            return;

        // This check comes first, so a port held by another program gets this message on every
        // system, Linux included.
        if (failure.HeldByAnotherProgram)
        {
            NeedsPortPermission = false;
            Problem = $"Found a Re-Mapper on {failure.PortName}, but another program has it open. "
                + "Close the other program and it shows up here. If the Open Lighting "
                + "Architecture service (olad) is installed, it takes the port: stop it "
                + "with \"sudo systemctl stop olad\".";
        }
        else if (OperatingSystem.IsLinux())
        {
            // On Linux the port needs a udev rule before this account may
            // open it.
            if (UdevRule.CanInstall)
            {
                Problem = $"Found a Re-Mapper on {failure.PortName}, but Linux does not let this app open it yet. "
                    + "Allow access adds a rule for it (once; it asks for your password).";
                // The flag is set only when the rule can be installed from the app. Otherwise the
                // message gives the terminal command.
                NeedsPortPermission = true;
            }
            else
            {
                Problem = $"Found a Re-Mapper on {failure.PortName}, but Linux does not let this app open it yet. "
                    + $"To allow it, run this in a terminal: {UdevRule.RemapperManualCommand}";
            }
        }
        else
        {
            // Outside Linux, a failure that is not reported as held is still described as another
            // program holding the port.
            Problem = $"Found a device on {failure.PortName}, but another program has it open. "
                + "Close the other program (the old config tool, a terminal) and it shows up here.";
        }
    }

    /// <summary>
    /// Makes the update check. Returns the one that is running if it is
    /// still going, so that asking more than once does not run the check
    /// more than once.
    /// </summary>
    private Task<UpdateCheck?> CheckAsync()
    {
        // A check still running is handed back as it is; once it has finished, a new one is
        // started, so a manual check after the startup check asks again.
        if (checking is { IsCompleted: false } running) return running;
        // The task is kept in checking before it is returned, so a second call made while this one
        // runs gets the same task.
        return checking = Task.Run(async () =>
        {
            // ConfigureAwait(false) means the code after this may run on a pool thread, so the
            // text below is set through ui.Post and not directly.
            var check = await updates.CheckAndDownloadAsync().ConfigureAwait(false);
            if (check?.Outcome == UpdateOutcome.Ready && check.Version is { } version)
                ui.Post(() => UpdateText = "Restart to update to " + version);
            return check;
        });
    }

    /// <summary>Asks for one now, rather than when the window opens.</summary>
    private async Task CheckForUpdatesAsync()
    {
        UpdateStatusText = "Checking for updates…";
        // If the startup check is still going, this waits on that same task and does not start a
        // second one.
        var check = await CheckAsync();
        log.LogInformation("Update check: {Outcome} {Version} {Error}", check.Outcome, check.Version, check.Error);
        UpdateStatusText = check.Outcome switch
        {
            UpdateOutcome.UpToDate => "This is the latest version.",
            UpdateOutcome.Ready => "Version " + check.Version + " is downloaded. Restart to update to it.",
            UpdateOutcome.NotInstalled => "This copy was not set up by the installer, so it cannot update itself. "
                + "Get the latest from jalnetec.com.",
            _ => "Could not check for updates: " + check.Error,
        };
    }

    /// <summary>
    /// Polling stops on the old Re-Mapper before it starts on the new one, so at most one is
    /// polled. Either value may be null.
    /// </summary>
    partial void OnSelectedDeviceChanged(DeviceViewModel? oldValue, DeviceViewModel? newValue)
    {
        // Only the Re-Mapper that is being looked at is polled.
        oldValue?.StopPolling();
        if (oldValue is not null)
        {
            // A Test left running against a Re-Mapper that is no longer
            // shown would keep sending, so it is stopped without waiting.
            _ = oldValue.Test.StopAsync();
        }
        newValue?.StartPolling();
    }

    partial void OnIsInstallingFirmwareChanged(bool value)
    {
        // The boot drive banner is hidden while firmware is being
        // installed. The boot drive itself is still watched.
        OnPropertyChanged(nameof(HasBootDrive));
    }

}
