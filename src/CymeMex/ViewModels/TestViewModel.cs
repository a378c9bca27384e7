using System.Diagnostics;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeMex.Device;
using CymeMex.Device.Protocol;
using CymeMex.Device.Test;
using CymeMex.Device.Transport;

namespace CymeMex.ViewModels;

/// <summary>
/// The per-device state behind the Test tab: which test, how fast, and whether the Re-Mapper is generating
/// the output.
/// </summary>
public sealed partial class TestViewModel : ObservableObject
{
    /// <summary>
    /// 40 ms is about 25 sine frames a second.
    /// </summary>
    private static readonly TimeSpan AnimationInterval = TimeSpan.FromMilliseconds(40);

    /// <summary>The patterns in the order the list shows them; an empty selection is not one of them.</summary>
    private static readonly TestPattern[] PatternOrder =
    [
        TestPattern.All,
        TestPattern.Red,
        TestPattern.Green,
        TestPattern.Blue,
        TestPattern.Sine,
        TestPattern.Off,
    ];

    private readonly RemapperDevice device;
    private readonly IUiDispatcher ui;
    private readonly Stopwatch clock = Stopwatch.StartNew();

    private TestSender? sender;
    private CancellationTokenSource? animation;
    private bool sending;
    private bool changedWhileSending;
    private bool starting;
    private int stops;
    private bool loading;
    private int flashChannel;

    /// <summary>The output as the device reported it when the test started, kept under the test.</summary>
    private byte[] frozen = [];

    public TestViewModel(RemapperDevice device, IUiDispatcher ui)
    {
        this.device = device;
        this.ui = ui;
        IsAvailable = device.Has(DeviceCapabilities.Test);
        // The command stays enabled while testing, so it can always stop, even after activation is
        // lost.
        StartStopCommand = new AsyncRelayCommand(StartStopAsync, () => CanStart || IsTesting);
    }

    /// <summary>The pattern names, in the order the control shows them.</summary>
    public IReadOnlyList<string> Patterns { get; } = PatternOrder.Select(p => p.ToString()).ToArray();

    /// <summary>Whether the connected device can generate a test at all; an older firmware cannot.</summary>
    public bool IsAvailable { get; }

    /// <summary>Whether the side pane is out, which covers this control; see <see cref="ShowsPaneStrip"/>.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(ShowsPaneStrip))]
    public partial bool IsPaneOpen { get; set; }

    /// <summary>Whether the rail shows a strip for the panel; the control has no room for both at once.</summary>
    public bool ShowsPaneStrip => IsAvailable && IsPaneOpen is false;

    /// <summary>Whether activation has been checked; the application sets it for and after each device.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    [NotifyCanExecuteChangedFor(nameof(StartStopCommand))]
    public partial bool IsLicensed { get; set; } = true;

    /// <summary>Whether a test is running on the device.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(CanStart))]
    [NotifyPropertyChangedFor(nameof(StartStopText))]
    [NotifyCanExecuteChangedFor(nameof(StartStopCommand))]
    public partial bool IsTesting { get; private set; }

    /// <summary>Whether Start is offered: the device exists, has not been found wanting, and is idle.</summary>
    public bool CanStart => IsAvailable && IsLicensed && IsTesting is false;

    /// <summary>The Start / Stop label.</summary>
    public string StartStopText => IsTesting ? "Stop test" : "Start test";

    /// <summary>The row selected in the pattern list.</summary>
    [ObservableProperty]
    public partial int PatternIndex { get; set; } = -1;

    /// <summary>The selected pattern, or none.</summary>
    public TestPattern? Pattern { get; private set; }

    /// <summary>Whether the pattern has a speed to show.</summary>
    public bool IsSine => Pattern is TestPattern.Sine;

    /// <summary>The channel range from the side, clamped when the test runs.</summary>
    [ObservableProperty]
    public partial double FromChannel { get; set; } = 1;

    /// <summary>The other end of the range; either end in either order.</summary>
    [ObservableProperty]
    public partial double ToChannel { get; set; } = TestPatterns.Channels;

    /// <summary>The level the pattern uses.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(LevelText))]
    public partial double Level { get; set; } = 255;

    public string LevelText => $"{(int)Level}";

    /// <summary>The sine pattern's speed.</summary>
    [ObservableProperty]
    [NotifyPropertyChangedFor(nameof(SineSpeedText))]
    public partial double SineSpeed { get; set; } = 0.5;

    public string SineSpeedText => $"{SineSpeed:0.0}/s";

    /// <summary>The sine pattern's length in channels; zero for the range.</summary>
    [ObservableProperty]
    public partial double SineLength { get; set; } = 32;

    /// <summary>The four digital outputs sent with the test.</summary>
    [ObservableProperty]
    public partial bool DigitalOut1 { get; set; }

    [ObservableProperty]
    public partial bool DigitalOut2 { get; set; }

    [ObservableProperty]
    public partial bool DigitalOut3 { get; set; }

    [ObservableProperty]
    public partial bool DigitalOut4 { get; set; }

    /// <summary>What a test failed with, shown in the pane; empty otherwise.</summary>
    [ObservableProperty]
    public partial string Message { get; set; } = "";

    /// <summary>Opens or closes the side pane.</summary>
    [RelayCommand]
    private void TogglePane()
    {
        IsPaneOpen = !IsPaneOpen;
    }

    /// <summary>Starts or stops the test the command shows.</summary>
    public IAsyncRelayCommand StartStopCommand { get; }

    /// <summary>The levels the Re-Mapper is generating now, for the grid to show what a pattern really sends.</summary>
    public byte[] CurrentFrame => BuildLevels();

    /// <summary>Records activation checked against the connected device.</summary>
    public void ApplyLicensed(bool licensed)
    {
        IsLicensed = licensed;
        // The activation message is only shown while idle, so it does not replace a running test's
        // message; it is cleared again only when it is this message.
        if (!licensed && IsAvailable && IsTesting is false)
        {
            Message = "Activate the Re-Mapper to test it: an unactivated Re-Mapper sends nothing, also not in a test.";
        }
        else if (licensed && Message.StartsWith("Activate the Re-Mapper", StringComparison.Ordinal))
        {
            Message = "";
        }
    }

    /// <summary>Lights a channel at full while the grid's mouse is over it during a test.</summary>
    public void BeginFlash(int channel)
    {
        // Only channels 1 to 512 flash; hovering the channel already lit sends nothing again.
        if (IsTesting is false || channel is < 1 or > TestPatterns.Channels || channel == flashChannel)
        {
            return;
        }

        flashChannel = channel;
        SendChange();
    }

    /// <summary>Clears the flash if there is one, so leaving the grid never leaves its output behind.</summary>
    public void EndFlash()
    {
        // Zero means no flash, so leaving the grid sends nothing when nothing was lit.
        if (flashChannel is 0)
        {
            return;
        }

        flashChannel = 0;
        SendChange();
    }

    /// <summary>Stops the test; in case of none it stops nothing, so it is safe in every such case.</summary>
    public async Task StopAsync()
    {
        // Counted so a start that is still awaiting the device can tell it was stopped meanwhile.
        stops++;
        flashChannel = 0;
        animation?.Cancel();
        animation = null;
        // The sender is cleared and unhooked before it is stopped, so its own Ended does not run
        // the end handling a second time.
        if (sender is { } active)
        {
            sender = null;
            active.Ended -= OnEnded;
            await active.StopAsync().ConfigureAwait(true);
        }

        IsTesting = false;
        // -1 clears the list selection; OnPatternIndexChanged ignores it, so this never starts a
        // test.
        PatternIndex = -1;
        Pattern = null;
        OnPropertyChanged(nameof(IsSine));
        if (IsLicensed)
        {
            Message = "";
        }
    }

    private async Task StartStopAsync()
    {
        if (IsTesting)
        {
            await StopAsync().ConfigureAwait(true);
            Message = "";
            return;
        }

        if (starting)
        {
            return;
        }

        starting = true;
        // Any StopAsync during the awaits below bumps stops; comparing after the first send tells
        // a stop that raced the start, so the half-started sender is stopped and never becomes the
        // current one.
        var stopsBefore = stops;
        var sender = new TestSender(device);
        sender.Ended += OnEnded;
        try
        {
            // The output to return to, and the digital outputs the run starts with.
            var output = await device.GetSnapshotAsync(SnapshotSource.Output2).ConfigureAwait(true);
            var status = await device.GetStatusAsync().ConfigureAwait(true);
            frozen = [.. output.Channels];
            // Setting the digital outputs from the device's status must not send a change: no
            // sender is current yet, and the first full frame below already carries them.
            loading = true;
            // A digital output the status does not report starts off.
            DigitalOut1 = status.DigitalOutput(1) ?? false;
            DigitalOut2 = status.DigitalOutput(2) ?? false;
            DigitalOut3 = status.DigitalOutput(3) ?? false;
            DigitalOut4 = status.DigitalOutput(4) ?? false;
            loading = false;

            // The first frame goes out in full; everything after is a change.
            await sender.SendAsync(DigitalOutputs, BuildLevels()).ConfigureAwait(true);
            // The sender is not yet in this.sender, so StopAsync could not reach it; without this
            // check a stop pressed during the start would leave a test running that the control
            // shows as stopped.
            if (stops != stopsBefore)
            {
                sender.Ended -= OnEnded;
                await sender.StopAsync().ConfigureAwait(true);
                return;
            }

            this.sender = sender;
            IsTesting = true;
            Message = SendingText();
            UpdateAnimation();
        }
        catch (DeviceTestRefusedException)
        {
            sender.Ended -= OnEnded;
            Message = "The Re-Mapper refused the test: it is not activated, and an unactivated Re-Mapper sends nothing.";
            PatternIndex = -1;
            // The pattern goes with its selection, so a later Start does not run it unseen.
            Pattern = null;
            OnPropertyChanged(nameof(IsSine));
        }
        catch (Exception exception) when (exception is TimeoutException or DeviceProtocolException or DeviceDisconnectedException)
        {
            sender.Ended -= OnEnded;
            Message = "Could not start the test: " + exception.Message;
            PatternIndex = -1;
            Pattern = null;
            OnPropertyChanged(nameof(IsSine));
        }
        finally
        {
            loading = false;
            starting = false;
        }
    }

    /// <summary>The device ended a test the control did not ask for: its time ran out, or it took over.</summary>
    private void OnEnded(object? source, string reason)
    {
        // Ended may arrive off the UI thread; the state changes are posted so they happen where
        // the bound properties live.
        ui.Post(() =>
        {
            // An Ended raised by a sender that was already stopped or replaced is ignored, so a
            // late event cannot end the test that runs now.
            if (source != sender)
            {
                return;
            }

            animation?.Cancel();
            animation = null;
            sender = null;
            flashChannel = 0;
            IsTesting = false;
            PatternIndex = -1;
            Pattern = null;
            OnPropertyChanged(nameof(IsSine));
            Message = reason;
        });
    }

    private void UpdateAnimation()
    {
        // Only the sine pattern moves with time and needs the timer; the other patterns send only
        // when a setting changes.
        if (IsTesting && IsSine)
        {
            if (animation is null)
            {
                animation = new CancellationTokenSource();
                _ = AnimateAsync(animation.Token);
            }
        }
        else
        {
            animation?.Cancel();
            animation = null;
        }
    }

    /// <summary>The animation is only the clock: the frame it produces is an ordinary change.</summary>
    private async Task AnimateAsync(CancellationToken cancellationToken)
    {
        using var timer = new PeriodicTimer(AnimationInterval);
        try
        {
            while (await timer.WaitForNextTickAsync(cancellationToken).ConfigureAwait(true))
            {
                ui.Post(() =>
                {
                    // A tick posted just before cancellation may still run on the UI thread; the
                    // check keeps it from sending after the test stopped.
                    if (cancellationToken.IsCancellationRequested is false)
                    {
                        SendChange();
                    }
                });
            }
        }
        catch (OperationCanceledException)
        {
            // The test stopped.
        }
    }

    /// <summary>A changed setting is applied live, so a running test reflects every change as it happens.</summary>
    private void SendChangeIfPattern()
    {
        if (Pattern is not null)
        {
            SendChange();
        }
    }

    /// <summary>A digital output applies on a pattern's level as well as over the frozen output.</summary>
    private void SendDigitalChange()
    {
        // loading is set while the start copies the device's digital outputs in.
        if (loading is false)
        {
            SendChange();
        }
    }

    /// <summary>
    /// async void because it is called from property callbacks; every failure the device reports is
    /// caught below, so the next change simply tries again.
    /// </summary>
    private async void SendChange()
    {
        if (sender is not { } current)
        {
            return;
        }

        // Only one send runs at a time. A change during a send is remembered, and the loop sends
        // one more frame built from the latest settings, so changes coalesce instead of queueing.
        if (sending)
        {
            changedWhileSending = true;
            return;
        }

        sending = true;
        try
        {
            do
            {
                changedWhileSending = false;
                await current.SendAsync(DigitalOutputs, BuildLevels()).ConfigureAwait(true);
                // After an await the test may have stopped or restarted; the message is only set
                // for the sender that is still current.
                if (current == sender)
                {
                    Message = SendingText();
                }
            }
            while (changedWhileSending && current == sender);
        }
        catch (Exception exception) when (exception is DeviceTestRefusedException or TimeoutException or DeviceProtocolException or DeviceDisconnectedException)
        {
            // The next change retries.
        }
        finally
        {
            sending = false;
        }
    }

    /// <summary>Bit 0 to 3 are digital outputs 1 to 4.</summary>
    private byte DigitalOutputs => (byte)((DigitalOut1 ? 1 : 0) | (DigitalOut2 ? 2 : 0) | (DigitalOut3 ? 4 : 0) | (DigitalOut4 ? 8 : 0));

    /// <summary>The range, whichever its ends are, and clamped like the firmware clamps a channel.</summary>
    private int From => (int)Math.Clamp(Math.Min(Or(FromChannel, 1), Or(ToChannel, TestPatterns.Channels)), 1, TestPatterns.Channels);

    private int To => (int)Math.Clamp(Math.Max(Or(FromChannel, 1), Or(ToChannel, TestPatterns.Channels)), 1, TestPatterns.Channels);

    private static double Or(double value, double fallback) => double.IsNaN(value) ? fallback : value;

    /// <summary>What is being sent, for the message under the channels.</summary>
    private string SendingText() => Pattern switch
    {
        TestPattern.Off => $"Channels {From}–{To} at 0; the rest as captured.",
        { } pattern => $"{pattern} on channels {From}–{To} at {LevelText}; the rest as captured.",
        null => "Sending the output as it was when the test started.",
    };

    /// <summary>The full frame to send: the output as it was, with the pattern over its range.</summary>
    private byte[] BuildLevels()
    {
        // The frame is at least as long as the captured output, reaches To while a pattern runs
        // and the flash channel while one is lit, and never has fewer than one channel. With 100
        // captured channels and a range of 1–200 it is 200 long.
        var count = frozen.Length;
        if (Pattern is not null)
        {
            count = Math.Max(count, To);
        }

        // Here the flash channel's slot exists before it is written.
        count = Math.Max(Math.Max(count, flashChannel), 1);
        var levels = new byte[count];
        // Channels beyond the captured output start at 0.
        frozen.AsSpan(0, Math.Min(frozen.Length, count)).CopyTo(levels);
        if (Pattern is { } pattern)
        {
            var computed = TestPatterns.Build(
                pattern,
                From,
                To,
                (byte)Math.Clamp(Level, 0, 255),
                clock.Elapsed,
                SineSpeed,
                double.IsNaN(SineLength) ? 0 : (int)SineLength);
            // Only the range is taken from the pattern; every other channel keeps the captured
            // level, which is what the message means by "the rest as captured".
            for (var channel = From; channel <= To; channel++)
            {
                levels[channel - 1] = computed[channel - 1];
            }
        }

        // The flash goes on last, so it shows at 255 over both the pattern and the captured
        // output.
        if (flashChannel > 0)
        {
            levels[flashChannel - 1] = 255;
        }

        return levels;
    }

    /// <summary>Closing the pane ends the test.</summary>
    partial void OnIsPaneOpenChanged(bool value)
    {
        if (!value)
        {
            // Not awaited: the pane closes at once while the device stops.
            _ = StopAsync();
            if (IsLicensed)
            {
                Message = "";
            }
        }
    }

    /// <summary>Selecting a pattern applies it to a running test, or starts one.</summary>
    partial void OnPatternIndexChanged(int value)
    {
        // An index outside the list, including -1 after a stop, leaves the pattern as it is.
        if (value < 0 || value >= PatternOrder.Length)
        {
            return;
        }

        // Pattern changes before the start or send, because BuildLevels and SendingText read it.
        Pattern = PatternOrder[value];
        OnPropertyChanged(nameof(Pattern));
        OnPropertyChanged(nameof(IsSine));
        if (IsTesting)
        {
            UpdateAnimation();
            SendChange();
            return;
        }

        // Choosing a pattern while idle starts the test with it; when Start is not offered, only
        // the selection changes.
        if (CanStart)
        {
            _ = StartStopAsync();
        }
    }

    partial void OnFromChannelChanged(double value)
    {
        SendChangeIfPattern();
    }

    partial void OnToChannelChanged(double value)
    {
        SendChangeIfPattern();
    }

    partial void OnLevelChanged(double value)
    {
        SendChangeIfPattern();
    }

    partial void OnDigitalOut1Changed(bool value)
    {
        SendDigitalChange();
    }

    partial void OnDigitalOut2Changed(bool value)
    {
        SendDigitalChange();
    }

    partial void OnDigitalOut3Changed(bool value)
    {
        SendDigitalChange();
    }

    partial void OnDigitalOut4Changed(bool value)
    {
        SendDigitalChange();
    }
}
