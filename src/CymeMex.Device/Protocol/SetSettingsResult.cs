namespace CymeMex.Device.Protocol;

/// <summary>How a settings write ended.</summary>
/// <remarks>
/// <see cref="Status"/> is the status the device answered with, and <see cref="Id"/> is which
/// setting it was about.
/// </remarks>
public sealed record SetSettingsResult(SetSettingsStatus Status, byte Id)
{
    /// <summary><see cref="Status"/> is <see cref="SetSettingsStatus.Ok"/>.</summary>
    public bool Ok => Status == SetSettingsStatus.Ok;
}
