/*
 * Turns an entry into a short kind label or a longer description; each switch tests the 1:1 input
 * case before the general Input arm so it takes precedence.
 */
using CymeMex.Device.Mappings;

namespace CymeMex.ViewModels;

public static class MappingText
{
    public static string Kind(MappingEntry entry, int channel) => entry.Kind switch
    {
        MappingKind.Input when entry.IsOneToOne(channel) => "1:1",
        MappingKind.Input => "Input",
        MappingKind.Fixed => "Fixed",
        MappingKind.DigitalInput => "Digital",
        _ => "Invalid",
    };

    public static string Describe(MappingEntry entry, int channel) => entry.Kind switch
    {
        MappingKind.Input when entry.IsOneToOne(channel) => $"Input {channel} (1:1)",
        MappingKind.Input => $"Input {entry.InputChannel}",
        MappingKind.Fixed => $"Fixed level {entry.Level}",
        MappingKind.DigitalInput when entry.Inverted => $"Digital input {entry.DigitalInput} off → {entry.Level}",
        MappingKind.DigitalInput => $"Digital input {entry.DigitalInput} on → {entry.Level}",
        _ => $"Invalid value {entry.InvalidRaw} (outputs 0)",
    };
}
