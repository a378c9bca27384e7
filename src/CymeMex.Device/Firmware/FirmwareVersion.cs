namespace CymeMex.Device.Firmware;

/// <summary>Compares the release text a device reports with the versions of published releases.</summary>
public static class FirmwareVersion
{
    /// <summary>
    /// A build that is not a release: its text is not a plain version number, e.g. "1.4-dev" or
    /// "1.4-3-g1a2b3c4".
    /// </summary>
    public static bool IsDevelopment(string release) => Parse(release) is null;

    /// <summary>Whether <paramref name="version"/> is later than the release the device runs.</summary>
    public static bool IsNewer(Version? version, string release) =>
        version is not null && Parse(release) is { } current && Full(version) > Full(current);

    /// <summary>"1.4", "v1.4.2" and the like; null for anything else.</summary>
    internal static Version? Parse(string text) =>
        Version.TryParse(text.TrimStart('v', 'V'), out var version) ? version : null;

    // Missing parts count as 0, so 1.4 and 1.4.0 are the same version.
    private static Version Full(Version v) => new(v.Major, v.Minor, Math.Max(v.Build, 0), Math.Max(v.Revision, 0));
}
