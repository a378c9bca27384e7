using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media.Imaging;
using CymeMex.Models;
using System.Text.Json;

namespace CymeMex.ViewModels;

public enum Language
{
    English,
    Spanish
}

public partial class MainViewModel : ObservableObject, IDisposable
{
    private readonly IDeviceManager _manager;
    private readonly IMappingEngine _engine;
    private readonly IMappingStorageService _fileService;
    private readonly IFirmwareUpdateService _firmwareService;
    private readonly IAppUpdateService _appUpdateService;
    private readonly ISettingsStorageService _settingsStorage;
    private readonly IFileDialogService _fileDialogService;
    private readonly IStartupService _startupService;
    private readonly ITrayService _trayService;
    private readonly IAutoUpdateService _autoUpdateService;
    private readonly DispatcherQueue _dispatcher;

    private readonly Dictionary<string, DeviceViewModel> _deviceCache = new();
    private CymeMex.Device.Device? _selectedModel;
    private bool _isSelectingFromEngine;
    private bool _isSuppressingSelectionBroadcast;

    #region Observable Properties

    [ObservableProperty] public partial ObservableCollection<DeviceViewModel> Devices { get; set; } = new();

    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(IsNotSelectedVisibility))]
    [NotifyPropertyChangedFor(nameof(IsSelectedVisibility))]
    [NotifyPropertyChangedFor(nameof(HasSelection))]
    [NotifyPropertyChangedFor(nameof(HasNoSelection))]
    [NotifyCanExecuteChangedFor(nameof(ToggleDriverModeCommand))]
    [NotifyCanExecuteChangedFor(nameof(ToggleTelemetryCommand))]
    [NotifyCanExecuteChangedFor(nameof(FreezeCurrentDmxCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResetConfigurationCommand))]
    [NotifyCanExecuteChangedFor(nameof(ResetMappingsCommand))]
    [NotifyCanExecuteChangedFor(nameof(ToggleLockCommand))]
    public partial DeviceViewModel? SelectedDevice { get; set; }

    [ObservableProperty] public partial string FirmwareStatus { get; set; } = "Idle";
    [ObservableProperty] public partial string ProgressStatus { get; set; } = "";
    [ObservableProperty] public partial bool IsUpdating { get; set; }

    [NotifyPropertyChangedFor(nameof(TaskCountText))]
    [ObservableProperty] public partial int RunningTasksCount { get; set; }

    [ObservableProperty] public partial bool IsAppUpdateAvailable { get; set; }
    [ObservableProperty] public partial string LatestAppVersion { get; set; } = "";
    [ObservableProperty] public partial string CurrentAppVersion { get; set; } = "";

    public bool HasUpdatesAvailable => IsNewer(IsAppUpdateAvailable, LatestAppVersion, CurrentAppVersion) ||
                                       AnyFirmwareUpdateAvailable();

    public bool HasSeveralDevices => Devices.Count > 1;

    /// <summary>
    /// True only when the update flag is set and either the latest version string does not parse,
    /// or both strings parse and latest is higher. A parseable latest with an unparseable current
    /// gives false. Version compares parts numerically, so "1.10.0" counts as newer than "1.2.0".
    /// </summary>
    private bool IsNewer(bool flagged, string latest, string current)
    {
        return flagged && (!Version.TryParse(latest, out var latestVer) ||
               Version.TryParse(current, out var currVer) && latestVer > currVer);
    }

    /// <summary>
    /// Stops at the first device whose own flag and version strings pass IsNewer; an empty device
    /// list gives false.
    /// </summary>
    private bool AnyFirmwareUpdateAvailable()
    {
        foreach (var device in Devices)
            if (IsNewer(device.IsUpdateAvailable,
                    device.LatestVersion, device.Version))
                return true;
        return false;
    }

    public string TaskCountText => _appUpdateService.CurrentOperation;

    /// <summary>
    /// TaskCountText reads the update service rather than this counter, so views are told to
    /// re-read it whenever the counter moves.
    /// </summary>
    partial void OnRunningTasksCountChanged(int value) => OnPropertyChanged(nameof(TaskCountText));

    public Visibility IsNotSelectedVisibility => HasSelection ? Visibility.Collapsed : Visibility.Visible;
    public Visibility IsSelectedVisibility => HasSelection ? Visibility.Visible : Visibility.Collapsed;
    public bool HasSelection => SelectedDevice != null;
    public bool HasNoSelection => SelectedDevice == null;
    public string NoDeviceText => Language == Language.English ? "No device connected" : "Ningún dispositivo conectado";

    public Language Language
    {
        get;
        set
        {
            // Device rows build their own text from the language, so each is refreshed after a
            // change; setting the same value does nothing.
            if (!SetProperty(ref field, value)) return;
            OnPropertyChanged(nameof(NoDeviceText));
            foreach (var item in Devices)
                item.RefreshText();
        }
    }

    public bool EnableMappings
    {
        get;
        set
        {
            if (!SetProperty(ref field, value)) return;
            // The engine reads its settings from this view model, so the field must already hold
            // the new value when ApplySettings runs.
            _engine.ApplySettings(this);
        }
    }

    public bool MinimizeToTray
    {
        get;
        set => SetProperty(ref field, value);
    }

    public bool StartOnStartup
    {
        get;
        set
        {
            // Configure runs only when the value actually changes.
            if (!SetProperty(ref field, value)) return;
            _startupService.Configure(value);
        }
    }

    public bool EnableAutoUpdates
    {
        get;
        set => SetProperty(ref field, value);
    }

    #endregion

    public MainViewModel(
        IDeviceManager manager,
        IMappingEngine engine,
        IMappingStorageService fileService,
        IFirmwareUpdateService firmwareService,
        IAppUpdateService appUpdateService,
        ISettingsStorageService settingsStorage,
        IFileDialogService fileDialogService,
        IStartupService startupService,
        ITrayService trayService,
        IAutoUpdateService autoUpdateService)
    {
        _manager = manager;
        _engine = engine;
        _fileService = fileService;
        _firmwareService = firmwareService;
        _appUpdateService = appUpdateService;
        _settingsStorage = settingsStorage;
        _fileDialogService = fileDialogService;
        _startupService = startupService;
        _trayService = trayService;
        _autoUpdateService = autoUpdateService;
        // Captures the dispatcher of the constructing thread, so this must be built on the UI
        // thread; all service events below are marshalled back through it.
        _dispatcher = DispatcherQueue.GetForCurrentThread();

        // Settings are applied before any event subscription, so loading them cannot trigger
        // device refreshes.
        ApplySettings(_settingsStorage.Load());
        RunningTasksCount = _appUpdateService.PendingOperationsCount;

        _manager.DevicesChanged += OnDevicesChanged;
        _firmwareService.OperationChanged += value => _dispatcher.TryEnqueue(() => RunningTasksCount = value);
        _appUpdateService.UpdateStateChanged += OnAppUpdateStateChanged;

        // Devices already known to the manager are added as not connected.
        foreach (var dev in _manager.Devices)
            AddDevice(dev, false);
    }

    private void ApplySettings(UserSettings settings)
    {
        // Configured directly because the StartOnStartup setter skips Configure when the stored
        // value equals the current one.
        _startupService.Configure(settings.StartWithWindows);
        Language = settings.Language;
        // The engine is switched directly; the EnableMappings property is not set here and keeps
        // its own value.
        _engine.SetGlobalEnabled(settings.EnableMappings);
        MinimizeToTray = settings.MinimizeToTray;
        StartOnStartup = settings.StartWithWindows;
        EnableAutoUpdates = settings.EnableAutoUpdates;
    }

    #region Command Handlers

    [RelayCommand(CanExecute = nameof(CanExecuteDeviceCommand))]
    private void ToggleDriverMode() => SelectedDevice?.ToggleDriverMode();

    [RelayCommand(CanExecute = nameof(CanExecuteDeviceCommand))]
    private void ToggleTelemetry() => SelectedDevice?.ToggleTelemetry();

    [RelayCommand(CanExecute = nameof(CanExecuteDeviceCommand))]
    private void FreezeCurrentDmx() => SelectedDevice?.FreezeCurrentDmx();

    [RelayCommand(CanExecute = nameof(CanExecuteDeviceCommand))]
    private async Task ResetConfiguration()
    {
        if (SelectedDevice is not { IsReadyToSwitch: true }) return;

        await SelectedDevice.ResetToDefaults();

        // After a reset the device is checked for updates again, so its update state reflects the
        // reset device.
        await _firmwareService.CheckForUpdateAsync(SelectedDevice);
    }

    [RelayCommand(CanExecute = nameof(CanExecuteDeviceCommand))]
    private async Task ResetMappings()
    {
        if (SelectedDevice is not { IsReadyToSwitch: true } vm) return;
        // Saved mappings are cleared before the reset, which runs with false.
        vm.SavedMapping.Clear();
        await SelectedDevice.ResetToDefaults(false);
    }

    [RelayCommand(CanExecute = nameof(CanExecuteDeviceCommand))]
    private void ToggleLock() => SelectedDevice?.ToggleLock();

    private bool CanExecuteDeviceCommand() => SelectedDevice is { IsReadyToSwitch: true };

    [RelayCommand]
    private void AddMapping() => SelectedDevice?.SavedMapping.Add(new DmxMapping());

    [RelayCommand]
    private void RemoveMapping(DmxMapping? mapping)
    {
        if (mapping != null) SelectedDevice?.SavedMapping.Remove(mapping);
    }

    [RelayCommand]
    private async Task DownloadFirmware(object parameter)
    {
        if (parameter is DeviceViewModel vm)
            await vm.DownloadFirmware();
    }

    [RelayCommand]
    private async Task LoadMapping(object parameter)
    {
        if (parameter is DeviceViewModel vm)
            await vm.LoadMapping();
    }

    [RelayCommand]
    private void SelectDevice(DeviceViewModel? device)
    {
        if (device != null)
            SelectedDevice = IsSelectedDriver(device) ? null : device;
    }

    [RelayCommand]
    private async Task StopTasks() => await _appUpdateService.StopCurrentOperations();

    private bool IsSelectedDriver(object? parameter) =>
        parameter is DeviceViewModel vm && _engine.DriverDevice == vm.Model;

    #endregion

    private void OnDevicesChanged(object? sender, DeviceEventArgs args) =>
        _dispatcher.TryEnqueue(() => RefreshDevices(args.Device));

    private void OnAppUpdateStateChanged() =>
        _dispatcher.TryEnqueue(() => OnPropertyChanged(nameof(HasUpdatesAvailable)));

    private void RefreshDevices(CymeMex.Device.Device device)
    {
        var existingVm = Devices.FirstOrDefault(d => d.Model == device) ??
                         _deviceCache.Values.FirstOrDefault(d => d.Model == device);

        // A device that looks disconnected while it is configuring is ignored, so it keeps its row
        // and selection.
        if (existingVm is { IsConnected: false } && device.State == DeviceState.Configuring)
            return;

        if (existingVm is { IsConnected: false })
        {
            // A disconnected device leaves both the cache and the visible list, and a selection
            // pointing at it is cleared.
            _deviceCache.Remove(existingVm.Key);
            if (Devices.Remove(existingVm))
            {
                if (SelectedDevice == existingVm)
                    SelectedDevice = null;

                OnPropertyChanged(nameof(HasSeveralDevices));
            }

            OnPropertyChanged(nameof(HasUpdatesAvailable));
            return;
        }

        AddDevice(device);
        _trayService.NotifyMinimized("DMX Core Remapper", $"{Devices.Count} devices online");

        // While a broadcast is running, selection follows the engine's driver device rather than
        // the device that raised the event.
        var target = _isSelectingFromEngine ? _engine.DriverDevice! : device;

        if (SelectedDevice?.Model != target)
        {
            SelectedDevice = Devices.FirstOrDefault(d => d.Model == target);

            if (_isSelectingFromEngine)
                BroadcastSelection(target);
        }

        OnPropertyChanged(nameof(HasUpdatesAvailable));
    }

    partial void OnSelectedDeviceChanged(DeviceViewModel? oldValue, DeviceViewModel? newValue)
    {
        // No broadcast on a cleared selection, while a broadcast is already running, or while it
        // is suppressed.
        if (_isSuppressingSelectionBroadcast || newValue is null || _isSelectingFromEngine)
            return;

        BroadcastSelection(newValue.Model);
    }

    private void BroadcastSelection(CymeMex.Device.Device device)
    {
        // The flag stays set while IsDriverMode is written, so selection changes caused by those
        // writes do not start another broadcast.
        _isSelectingFromEngine = true;
        // Every cached device is updated, including ones no longer in the visible list.
        foreach (var dev in _deviceCache.Values)
            dev.IsDriverMode = _engine.DriverDevice == dev.Model;
        _isSelectingFromEngine = false;
    }

    private void AddDevice(CymeMex.Device.Device device, bool connected = true)
    {
        ArgumentNullException.ThrowIfNull(device.State is not DeviceState.Removed, nameof(device));

        var uniqueKey = GetDeviceKey(device);
        // Devices with the same key share one view model; a reconnect updates the existing model
        // instead of adding a duplicate row.
        if (_deviceCache.TryGetValue(uniqueKey, out var existingVm))
        {
            existingVm.UpdateModel(device);
        }
        else
        {
            var vm = new DeviceViewModel(device, connected);
            _deviceCache[uniqueKey] = vm;
            Devices.Add(vm);
            OnPropertyChanged(nameof(HasSeveralDevices));
        }
    }

    /// <summary>
    /// A serial of "N/A" falls back to the hardware ID as the key.
    /// </summary>
    private static string GetDeviceKey(CymeMex.Device.Device device) =>
        device.SerialNumber != "N/A" ? device.SerialNumber : device.HardwareID;

    public void Dispose()
    {
        GC.SuppressFinalize(this);
        _manager.DevicesChanged -= OnDevicesChanged;
    }
}
