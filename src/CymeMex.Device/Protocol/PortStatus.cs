namespace CymeMex.Device.Protocol;

/// <summary>
/// One port's incoming-DMX rate, from CMD_RX_STATUS.
/// </summary>
/// <param name="Rate">Packets per second.</param>
/// <param name="Channels">Slots in the last frame, or <see langword="null"/> when not known.</param>
/// <param name="Frames">
/// The frame counter, or <see langword="null"/> when not known.
/// </param>
/// <param name="Age">Time since the port last received, or <see langword="null"/> when not known.</param>
public sealed record PortStatus(
    int Rate,
    int? Channels,
    uint? Frames,
    TimeSpan? Age)
{
    /// <summary>Used before the first report.</summary>
    public static PortStatus Unknown { get; } = new(0, null, null, null);

    /// <summary>
    /// Whether the port saw a frame recently enough to call it receiving: under
    /// three seconds ago, or a non-zero rate when no age is known.
    /// </summary>
    public bool IsActive =>
        Age is { } age ? age < TimeSpan.FromSeconds(3) : Rate > 0;
}
