/*
 * Wraps one connected remapper device for the UI. It exposes identity and firmware text, and it
 * gates each feature on whether the firmware is usable. It owns a background poll loop:
 * StartPolling runs PollLoopAsync on the thread pool, which calls PollOnceAsync about every
 * PollInterval and posts each MonitorSample through the UI dispatcher to ApplySample. ApplySample
 * feeds the monitor, the mapping editor and the licensed flag. Polling state is a single
 * CancellationTokenSource guarded by a lock. ActivateAsync stops polling around an activation run
 * and restarts it only if it was running before, while the save and load methods move the editor's
 * mapping through a file picked by the dialogs.
 */
using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Device.Activation;
using CymeMex.Device.Mappings;
using CymeMex.Device.Protocol;
using CymeMex.Device.Transport;
using Microsoft.Extensions.Logging;

namespace CymeMex.ViewModels;

public sealed partial class DeviceViewModel : ObservableObject, IDisposable
{
    /// <summary>
    /// Target period of one poll round. The loop subtracts the time a round took, so a slow round
    /// shortens the wait that follows rather than adding to it.
    /// </summary>
    public static readonly TimeSpan PollInterval = TimeSpan.FromMilliseconds(100);

    private readonly ILogger log = AppLog.For<DeviceViewModel>();
    private readonly IUiDispatcher ui;
    /// <summary>
    /// Guards the polling field, so start, stop and IsPolling each see one consistent source.
    /// </summary>
    private readonly Lock pollSync = new();
    /// <summary>
    /// Set while a poll loop is meant to run, and its token is handed to that loop. Stopping
    /// cancels and drops it.
    /// </summary>
    private CancellationTokenSource? polling;

    public DeviceViewModel(RemapperDevice device, IUiDispatcher ui)
    {
        Device = device;
        this.ui = ui;
        Monitor = new MonitorViewModel();
        Editor = new MappingEditorViewModel(device);
        Test = new TestViewModel(device, ui);
        // The generated setter only calls its change hook when the value differs from the default
        // false, so the next line pushes the flag to the test view model explicitly in every case.
        IsLicensed = device.Identity.IsLicensed;
        Test.ApplyLicensed(IsLicensed);
    }

    public RemapperDevice Device { get; }

    public MonitorViewModel Monitor { get; }

    public MappingEditorViewModel Editor { get; }

    public TestViewModel Test { get; }

    public string Name => "DMX Core Pico 2 Re-Mapper";

    public string Serial => Device.Identity.ShortSerial;

    public string FullSerial => Device.Identity.Serial;

    public string PortName => Device.PortName;

    /// <summary>
    /// With a release tag the text shows the version followed by the tag in parentheses; without
    /// one, the version alone.
    /// </summary>
    public string FirmwareText => Device.ReleaseVersion is { } release
        ? $"{Device.FirmwareVersion} ({release})"
        : $"{Device.FirmwareVersion}";

    /// <summary>
    /// Prefers the release tag. Otherwise the version is cut to its first two fields with
    /// ToString(2).
    /// </summary>
    public string FirmwareVersion => Device.ReleaseVersion ?? Device.FirmwareVersion.ToString(2);

    public string Title => $"Re-Mapper {Serial} ({PortName})";

    public string DetailText => $"Serial {Serial} · firmware {FirmwareText} · {PortName}";

    public bool RequiresFirmwareUpdate => Device.RequiresFirmwareUpdate;

    /// <summary>True once the device can be shown and used as a Re-Mapper.</summary>
    public bool IsUsable => !RequiresFirmwareUpdate;

    public string FirmwareUpdateText =>
        "This Re-Mapper runs firmware " + FirmwareVersion + ", which this app can't work with: Re-Mappers now use a new activation that " +
        "older firmware doesn't have. Update the firmware to continue; the mapping is kept. After the update the Re-Mapper has to be " +
        "activated again, once, online. Do the update where this computer has internet access, not on site without a connection: until it " +
        "is activated again, its DMX output stays off.";

    /// <summary>True when the hardware has a visible locate LED and the firmware supports it.</summary>
    public bool CanIdentify => IsUsable && Device.Has(DeviceCapabilities.VisibleIdentify);

    /// <summary>
    /// Settings, like identify, needs usable firmware plus the matching capability flag.
    /// </summary>
    public bool HasSettings => IsUsable && Device.Has(DeviceCapabilities.Settings);

    /// <summary>
    /// A change re-raises IsNotLicensed and ShowActivation, and OnIsLicensedChanged forwards the
    /// new value to the test view model.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotLicensed), nameof(ShowActivation))]
    public partial bool IsLicensed { get; private set; }

    public bool IsNotLicensed => !IsLicensed;

    /// <summary>Whether the activate action is shown: only when the device needs it and can be activated at all.</summary>
    public bool ShowActivation => IsNotLicensed && IsUsable;

    public bool IsPolling
    {
        get
        {
            // Read under the lock, so a caller never sees a start or stop halfway done.
            using (pollSync.EnterScope()) return polling is not null;
        }
    }

    public async Task InitializeAsync()
    {
        // When the firmware needs an update, nothing is loaded and the editor stays as
        // constructed.
        if (IsUsable) await Editor.LoadAsync();
    }

    public void StartPolling()
    {
        CancellationToken token;
        using (pollSync.EnterScope())
        {
            // A second start is ignored, and a device needing a firmware update is never polled.
            if (polling is not null || !IsUsable) return;
            polling = new CancellationTokenSource();
            token = polling.Token;
            // The loop is not awaited. It ends when the token is canceled or the device
            // disconnects, and if the token is canceled before the task starts, the task does not
            // run.
            _ = Task.Run(() => PollLoopAsync(token), token);
        }
    }

    public void StopPolling()
    {
        using (pollSync.EnterScope())
        {
            // Cancel comes first so a pending device call or delay in the loop sees cancellation.
            // Clearing the field lets StartPolling create a fresh source, and calling this with no
            // loop running does nothing.
            polling?.Cancel();
            polling?.Dispose();
            polling = null;
        }
    }

    /// <summary>One polling round: status, the input frame and, where readable, the output frame.</summary>
    public async Task<MonitorSample> PollOnceAsync(CancellationToken cancellationToken)
    {
        try
        {
            // Requests run in order: status, the input frame, and the output frame only when the
            // device reports it can read output.
            var status = await Device.GetStatusAsync(cancellationToken).ConfigureAwait(false);
            var input = await Device.GetSnapshotAsync(SnapshotSource.Input, cancellationToken).ConfigureAwait(false);
            FrameSnapshot? output = null;
            if (Device.CanReadOutput) output = await Device.GetSnapshotAsync(SnapshotSource.Output2, cancellationToken).ConfigureAwait(false);
            return new MonitorSample(status, input, output, null);
        }
        catch (Exception failure) when (failure is DeviceTimeoutException or DeviceProtocolException or InvalidDataException)
        {
            // Timeouts, protocol errors and bad data become a sample carrying only the message, so
            // polling goes on. Cancellation and disconnects propagate to the loop.
            return new MonitorSample(null, null, null, failure.Message);
        }
    }

    public void ApplySample(MonitorSample sample)
    {
        // The monitor and the editor's input always get the sample, even an error sample whose
        // parts are null.
        Monitor.Apply(sample);
        Editor.ApplyInput(sample.Input);
        if (sample.Status is { } status)
        {
            // A null licensed state in the status keeps the last known value.
            if (status.IsLicensed is { } licensed) IsLicensed = licensed;
            Editor.ApplyDeviceUnsaved(status.MappingUnsaved);
        }
    }

    /// <summary>Re-reads the activation entry after an activation step.</summary>
    public void RefreshIdentity() => IsLicensed = Device.Identity.IsLicensed;

    /// <summary>
    /// Keeps the test view model's licensed state in step with every change of the flag.
    /// </summary>
    partial void OnIsLicensedChanged(bool value) => Test?.ApplyLicensed(value);

    [RelayCommand]
    private async Task IdentifyAsync()
    {
        try
        {
            // Failures are only logged at information level, so a device that stops answering or
            // disconnects raises no error to the caller.
            await Device.IdentifyAsync(5);
        }
        catch (Exception failure) when (failure is TimeoutException or DeviceDisconnectedException)
        {
            log.LogInformation("Identify failed: {Message}", failure.Message);
        }
    }

    public void Dispose()
    {
        StopPolling();
        // The test stop is started but not awaited, so Dispose returns before it completes.
        _ = Test.StopAsync();
    }

    private async Task PollLoopAsync(CancellationToken cancellationToken)
    {
        var clock = new Stopwatch();
        while (!cancellationToken.IsCancellationRequested)
        {
            MonitorSample sample;
            // Times each round, so the wait below fills only the rest of PollInterval.
            clock.Restart();
            try
            {
                sample = await PollOnceAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                // Cancellation during a device call ends the loop without posting a sample.
                break;
            }
            catch (DeviceDisconnectedException)
            {
                // A disconnect also ends the loop without posting a sample.
                break;
            }
            catch (Exception failure)
            {
                log.LogWarning(failure, "Poll failed");
                // Any other failure is logged and still posted as an error sample, so the monitor
                // shows it and polling continues.
                sample = new MonitorSample(null, null, null, failure.Message);
            }

            // ApplySample changes observable state, so it runs on the UI thread. The loop does not
            // wait for it.
            ui.Post(() => ApplySample(sample));

            // Example: a round of 30 ms leaves 70 ms to wait.
            var remaining = PollInterval - clock.Elapsed;
            try
            {
                // A round of 90 ms or more gets the 10 ms floor instead, which also keeps a
                // negative remainder away from Task.Delay, since Task.Delay rejects it.
                await Task.Delay(remaining > TimeSpan.FromMilliseconds(10) ? remaining : TimeSpan.FromMilliseconds(10), cancellationToken).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                break;
            }
        }
    }

    public async Task SaveToFileAsync(IFileDialogs dialogs)
    {
        // The suggested name is built from the short serial and the local time.
        var path = await dialogs.PickSaveAsync(MappingFile.SuggestedFileName(Serial, DateTime.Now));
        // A null path means the dialog was canceled, so nothing is written or reported.
        if (path is null) return;
        try
        {
            await File.WriteAllTextAsync(path, MappingFile.Serialize(Editor.Mapping));
            Editor.ReportMessage($"Saved the mapping to {Path.GetFileName(path)}.");
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException)
        {
            // Only IO and access errors are reported in the editor; other exceptions propagate.
            Editor.ReportMessage($"Could not save {Path.GetFileName(path)}: {failure.Message}");
        }
    }

    public async Task LoadFromFileAsync(IFileDialogs dialogs)
    {
        var path = await dialogs.PickOpenAsync();
        if (path is null) return;
        MappingFile.LoadResult result;
        try
        {
            var text = await File.ReadAllTextAsync(path);
            // A parse failure thrown as InvalidDataException is reported like a read error and
            // leaves the editor's mapping untouched.
            result = MappingFile.Deserialize(text);
        }
        catch (Exception failure) when (failure is IOException or UnauthorizedAccessException or InvalidDataException)
        {
            Editor.ReportMessage($"Could not read {Path.GetFileName(path)}: {failure.Message}");
            return;
        }

        await Editor.ReplaceAsync(result.Mapping, $"Load {Path.GetFileName(path)}");
        if (result.Warnings.Count > 0)
        {
            // Warnings are appended to the editor's message as it stands after the replace.
            // Example: five warnings give the first three joined by spaces, then " (and 2 more)".
            var head = string.Join(" ", result.Warnings.Take(3));
            var extra = result.Warnings.Count > 3 ? $" (and {result.Warnings.Count - 3} more)" : "";
            Editor.ReportMessage($"{Editor.Message} {head}{extra}");
        }
    }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(IsNotActivating))]
    public partial bool IsActivating { get; private set; }

    public bool IsNotActivating => !IsActivating;

    [ObservableProperty]
    public partial string ActivationText { get; private set; } =
        "This Re-Mapper is not activated: it receives and maps DMX, but its output stays off. Activate it online (this computer needs internet access).";

    public async Task ActivateAsync(ActivationClient client)
    {
        // A call while an activation is already running returns at once.
        if (IsActivating) return;
        IsActivating = true;
        ActivationText = "Activating…";
        // Captured before stopping, so the finally block restarts polling only if a loop was
        // running. Stopping keeps poll requests off the device during activation.
        var wasPolling = IsPolling;
        try
        {
            StopPolling();
            await client.ActivateAsync(Device);
            // Identity is re-read only on success, which updates IsLicensed and with it the
            // activation UI.
            RefreshIdentity();
            log.LogInformation("Activated {Serial}", FullSerial);
            ActivationText = "Activated.";
        }
        catch (ActivationException failure)
        {
            log.LogWarning(failure, "Activation refused");
            // A refusal keeps the full serial in the text shown to the user.
            ActivationText = $"Activation failed: {failure.Message}. Contact DMX Core support with serial {FullSerial}.";
        }
        catch (Exception failure) when (failure is TimeoutException or DeviceProtocolException or DeviceDisconnectedException)
        {
            log.LogWarning(failure, "Activation failed: the device stopped answering");
            // For a device that stopped answering, the text tells the user to replug the device
            // and check whether it now shows as activated.
            ActivationText = $"Activation failed: the Re-Mapper stopped answering ({failure.Message}). Unplug it and plug it back in: if it then shows " +
                $"as activated, it's done; if not, activate again. If it keeps happening, contact DMX Core support with serial {FullSerial}.";
        }
        catch (Exception failure) when (failure is System.Net.Http.HttpRequestException or TaskCanceledException)
        {
            log.LogWarning(failure, "Activation failed");
            // Network failures, and timeouts surfacing as TaskCanceledException, point to the
            // connection. Other exceptions propagate, but the finally block still runs.
            ActivationText = $"Activation failed: {failure.Message}. Check the internet connection and try again; if it keeps failing, contact DMX Core support with serial {FullSerial}.";
        }
        finally
        {
            IsActivating = false;
            // StartPolling still skips devices that need a firmware update.
            if (wasPolling) StartPolling();
        }
    }
}
