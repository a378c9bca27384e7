/*
 * Turns a MonitorSample into bindable display state for a device monitor page: channel levels,
 * detail text, liveness, digital input and output flags, and a notice. Apply is the only method
 * that writes this state. Status is applied before the frame snapshots because the output detail
 * reads TestActive, which the status has just set. A missing input or output snapshot leaves the
 * earlier values for that side untouched. DescribeInput and DescribeOutput are static and join
 * their parts with " · ".
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeMex.Device;
using CymeMex.Device.Protocol;
using System.Globalization;

namespace CymeMex.ViewModels;

/// <summary>
/// Lo que se ve del dispositivo: el último cuadro que recibió y el que envía, por
/// cada canal, y - cuando el firmware lo cuenta - qué está pasando en los puertos y las
/// entradas y salidas de datos.
/// </summary>
public sealed partial class MonitorViewModel : ObservableObject
{
    // ── Lo que muestra ──
    [ObservableProperty] public partial byte[]? InputLevels { get; private set; }
    [ObservableProperty] public partial byte[]? OutputLevels { get; private set; }
    [ObservableProperty] public partial string InputDetail { get; private set; } = "Reading…";
    [ObservableProperty] public partial string OutputDetail { get; private set; } = "Reading…";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(InputOpacity))]
    public partial bool InputLive { get; private set; } = true;

    [ObservableProperty, NotifyPropertyChangedFor(nameof(OutputOpacity))]
    public partial bool OutputLive { get; private set; } = true;

    /// <summary>
    /// Dims the input panel to 0.45 when it is not live; the attribute on InputLive raises this
    /// property's change notification.
    /// </summary>
    public double InputOpacity => InputLive ? 1.0 : 0.45;

    public double OutputOpacity => OutputLive ? 1.0 : 0.45;

    // ── Entradas y salidas de datos ──
    [ObservableProperty] public partial bool Digital1 { get; private set; }
    [ObservableProperty] public partial bool Digital2 { get; private set; }
    [ObservableProperty] public partial bool Digital3 { get; private set; }
    [ObservableProperty] public partial bool Digital4 { get; private set; }
    /// <summary>
    /// True only when the status carried a digital input block; Digital1 to Digital4 read false
    /// whenever a bit is unreported.
    /// </summary>
    [ObservableProperty] public partial bool HasDigitalInputs { get; private set; }

    [ObservableProperty] public partial bool DigitalOut1 { get; private set; }
    [ObservableProperty] public partial bool DigitalOut2 { get; private set; }
    [ObservableProperty] public partial bool DigitalOut3 { get; private set; }
    [ObservableProperty] public partial bool DigitalOut4 { get; private set; }

    [ObservableProperty, NotifyPropertyChangedFor(nameof(DigitalOutputsLabel))]
    public partial bool TestActive { get; private set; }

    public string DigitalOutputsLabel => TestActive ? "Digital outputs (test)" : "Digital outputs";

    [ObservableProperty] public partial bool HasDigitalOutputs { get; private set; }

    [ObservableProperty] public partial string Input2Text { get; private set; } = "";

    [ObservableProperty, NotifyPropertyChangedFor(nameof(HasNotice))]
    public partial string Notice { get; private set; } = "";

    public bool HasNotice => Notice.Length > 0;

    /// <summary>Vuelca una foto sobre lo que se ve; sin pedirla al hardware.</summary>
    public void Apply(MonitorSample sample)
    {
        // On error, levels and detail texts keep their last values; only the notice and both
        // liveness flags change, so the page greys out stale data instead of clearing it.
        if (sample.Error is { } error)
        {
            Notice = $"The device is not answering: {error}";
            InputLive = false;
            OutputLive = false;
            return;
        }

        var status = sample.Status;
        Notice = "";

        if (status is not null)
        {
            HasDigitalInputs = status.DigitalInputs is not null;
            Digital1 = status.DigitalInput(1) ?? false;
            Digital2 = status.DigitalInput(2) ?? false;
            Digital3 = status.DigitalInput(3) ?? false;
            Digital4 = status.DigitalInput(4) ?? false;
            TestActive = status.TestActive ?? false;

            HasDigitalOutputs = status.DigitalOutputs is not null;
            DigitalOut1 = status.DigitalOutput(1) ?? false;
            DigitalOut2 = status.DigitalOutput(2) ?? false;
            DigitalOut3 = status.DigitalOutput(3) ?? false;
            DigitalOut4 = status.DigitalOutput(4) ?? false;

            // A channel count of 24 gives "Port B receiver: 44 frames/s · 24 channels"; a zero or
            // missing count clears the line.
            Input2Text = status.Input2.Channels is > 0 and var input2Count
                ? $"Port B receiver: {Rate(status.Input2)} · {input2Count} channels"
                : "";
        }

        if (sample.Input is { } input)
        {
            InputLevels = input.HasFrame ? input.Channels : null;
            // The port's IsActive from the status wins; without a status, having any frame counts
            // as live.
            InputLive = status?.Input1.IsActive ?? input.HasFrame;
            InputDetail = DescribeInput(input, status?.Input1);
        }

        if (sample.Output is { } output)
        {
            OutputLevels = output.HasFrame ? output.Channels : null;
            // An unreported enable state is treated as live.
            OutputLive = output.OutputEnabled ?? true;
            // When this sample has no status, TestActive still holds the value from an earlier
            // sample.
            OutputDetail = TestActive
                ? $"Test mode · {DescribeOutput(output, status?.Output2)}"
                : DescribeOutput(output, status?.Output2);
        }
        else if (sample.Status is not null && OutputLevels is null)
        {
            // Shown only while no output levels have ever been set; once levels exist, the last
            // detail text stays.
            OutputDetail = "This firmware can't report its output (1.3 or later can). Update the firmware to see it.";
        }
    }

    public static string DescribeInput(FrameSnapshot input, PortStatus? status)
    {
        if (!input.HasFrame)
            return "No DMX received since the device started. Connect a DMX source to port A.";

        var parts = new List<string> { $"{input.Channels.Length} channels" };

        if (status is not null)
            parts.Add(Rate(status));

        // The status age takes precedence over the snapshot age. Under 3 s reads as receiving; 130
        // s gives "no signal for 2 min". With no age at all, a status rate of 0 gives the
        // last-frame message.
        if ((status?.Age ?? input.Age) is { } age)
            parts.Add(age < TimeSpan.FromSeconds(3) ? "receiving" : $"no signal for {Duration(age)}");
        else if (status is { Rate: 0 })
            parts.Add("no signal now (the last frame received)");

        // Formatted with the current culture's group separators, so 12345 may show as "12,345".
        if (input.Sequence is { } sequence)
            parts.Add($"frame #{sequence.ToString("N0", CultureInfo.CurrentCulture)}");

        return string.Join(" · ", parts);
    }

    public static string DescribeOutput(FrameSnapshot output, PortStatus? status)
    {
        if (!output.HasFrame)
            return "Nothing sent yet: the output follows the input (or the digital inputs, when the mapping uses them).";

        var parts = new List<string> { $"{output.Channels.Length} channels" };

        // The rate is added only when the status reports a frame count.
        if (status?.Frames is not null)
            parts.Add(Rate(status));

        parts.Add(output.OutputEnabled == false
            ? "not sending now (the last frame sent)"
            : "sending");

        // Only an explicit false adds this part; an unknown license state adds nothing.
        if (output.IsLicensed == false)
            parts.Add("not activated: nothing leaves the port");

        return string.Join(" · ", parts);
    }

    private static string Rate(PortStatus status) => $"{status.Rate} frames/s";

    /// <summary>
    /// Under 60 s shows whole seconds, under 60 min whole minutes, otherwise hours with one
    /// optional decimal: 5400 s gives "1.5 h", using the current culture's decimal separator.
    /// </summary>
    private static string Duration(TimeSpan span) => span.TotalSeconds < 60
        ? $"{span.TotalSeconds:0} s"
        : span.TotalMinutes < 60
            ? $"{span.TotalMinutes:0} min"
            : $"{span.TotalHours:0.#} h";
}
