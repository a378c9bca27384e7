namespace CymeMex.Device.Firmware;

/// <summary>One release in the firmware feed; <see cref="Uf2Asset"/> is null when it has no image.</summary>
public sealed record FirmwareRelease(
    string Tag,
    DateTimeOffset? Published,
    bool Prerelease,
    FirmwareAsset? Uf2Asset,
    string? Notes)
{
    /// <summary>The version the tag names ("v1.4" is 1.4); null when the tag is not a version.</summary>
    public Version? Version => FirmwareVersion.Parse(Tag);
}

/// <summary>A release's UF2 image: its file name and where to download it.</summary>
public sealed record FirmwareAsset(string Name, string Url);
