using System.IO;

namespace CymeMex.Device.Firmware;

/// <summary>The USB drive an RP2040 in its ROM boot loader exposes as a mass-storage device.</summary>
public static class BootDrives
{
    /// <summary>Every drive plugged in right now that looks like one (normally zero or one).</summary>
    public static IReadOnlyList<BootDrive> Find()
    {
        var found = new List<BootDrive>();
        foreach (var root in Roots())
        {
            var drive = Read(root);
            if (drive is not null)
            {
                found.Add(drive);
            }
        }
        return found;
    }

    /// <summary>Parses the <c>INFO_UF2.TXT</c> the boot loader writes to its drive. <see langword="null"/> when the folder isn't one.</summary>
    public static BootDrive? Read(string root)
    {
        try
        {
            var info = Path.Combine(root, "INFO_UF2.TXT");
            if (!File.Exists(info))
            {
                return null;
            }
            // "UF2 Bootloader v2.0\nModel: Raspberry Pi Pico\nBoard-ID: RPI-RP2\n"
            string? boardId = File.ReadLines(info)
                .Select(line => line.Split(':', 2))
                .Where(parts => parts.Length == 2 && parts[0].Trim().Equals("Board-ID", StringComparison.OrdinalIgnoreCase))
                .Select(parts => parts[1].Trim())
                .FirstOrDefault();
            // A drive with the file but no Board-ID line still counts, with an empty board ID.
            return new BootDrive(root, boardId ?? "");
        }
        // A removable drive that disappears between the check and the read.
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }

    private static IEnumerable<string> Roots()
    {
        if (OperatingSystem.IsWindows())
        {
            foreach (var drive in DriveInfo.GetDrives())
            {
                // A drive that is not ready throws on most property reads, so it is skipped before
                // its root is touched.
                if (drive.DriveType == DriveType.Removable && drive.IsReady)
                {
                    yield return drive.RootDirectory.FullName;
                }
            }
            // Windows never falls through to the Unix mount roots.
            yield break;
        }
        // Mac and Linux mount removable media under their conventional roots.
        string user = Environment.UserName;
        // The same drive can appear under more than one of these roots; each one yields its own
        // entry.
        string[] candidates = OperatingSystem.IsMacOS()
            ? ["/Volumes"]
            : [$"/media/{user}", $"/run/media/{user}", "/media", "/mnt"];
        foreach (var candidate in candidates)
        {
            string[] children;
            try
            {
                // A root that is missing or unreadable yields nothing rather than ending the whole
                // search.
                children = Directory.Exists(candidate) ? Directory.GetDirectories(candidate) : [];
            }
            catch (Exception e) when (e is IOException or UnauthorizedAccessException)
            {
                children = [];
            }
            foreach (var child in children)
            {
                yield return child;
            }
        }
    }
}
