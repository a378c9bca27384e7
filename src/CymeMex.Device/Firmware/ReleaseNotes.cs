namespace CymeMex.Device.Firmware;

/// <summary>The part of a release's notes the firmware dialog shows.</summary>
public static class ReleaseNotes
{
    /// <summary>
    /// Notes with a Markdown heading that names the firmware give only that section (up to the next
    /// heading of its level or higher); other notes are shown whole.
    /// </summary>
    public static string ForFirmware(string? notes)
    {
        notes = (notes ?? "").Trim();
        var lines = notes.ReplaceLineEndings("\n").Split('\n');
        var start = Array.FindIndex(lines, l => Level(l) > 0 && l.Contains("firmware", StringComparison.OrdinalIgnoreCase));
        if (start < 0)
        {
            return notes;
        }
        var level = Level(lines[start]);
        return string.Join('\n', lines.Skip(start + 1).TakeWhile(l => Level(l) is 0 || Level(l) > level)).Trim();
    }

    // The number of leading '#' of a heading line; 0 for any other line.
    private static int Level(string line) => line.TakeWhile(c => c == '#').Count();
}
