using System.Globalization;

namespace CymeMex.Device.Mappings;

/// <summary>What one output channel is driven by.</summary>
public enum MappingKind
{
    Input,
    Fixed,
    DigitalInput,

    /// <summary>A raw value outside every known range, kept byte-for-byte.</summary>
    Invalid,
}

/// <summary>
/// One output's two-byte mapping value, decoded.
/// </summary>
/// <remarks>
/// <code>
/// 0, or 0xFFFF                     input = output (1:1)
/// 1-512                            input = that value
/// 1000-1255                        fixed, level = value - 1000
/// 2000-5511, value % 1000 &lt;= 511   digital input value / 1000 - 1, level (value % 1000) % 256,
///                                  inverted when value % 1000 is 256 or more
/// anything else                    kept as it is
/// </code>
/// </remarks>
public readonly record struct MappingEntry : IEquatable<MappingEntry>
{
    /// <summary>
    /// Only the fields that matter for the kind are set; the rest stay zero so record equality
    /// compares like with like.
    /// </summary>
    private MappingEntry(MappingKind kind, int inputChannel, byte level, int digitalInput, bool inverted, ushort raw)
    {
        Kind = kind;
        InputChannel = inputChannel;
        Level = level;
        DigitalInput = digitalInput;
        Inverted = inverted;
        InvalidRaw = raw;
    }

    /// <summary>What drives the output.</summary>
    public MappingKind Kind { get; }

    /// <summary>The driving channel, for <see cref="MappingKind.Input"/>.</summary>
    public int InputChannel { get; }

    /// <summary>The fixed level, or a digital input's level.</summary>
    public byte Level { get; }

    /// <summary>The driving switch (1-4), for <see cref="MappingKind.DigitalInput"/>.</summary>
    public int DigitalInput { get; }

    /// <summary>The inverse flag of a digital input mapping.</summary>
    public bool Inverted { get; }

    /// <summary>The stored value, for a mapping that means nothing known.</summary>
    public ushort InvalidRaw { get; }

    /// <summary>An output driven by an input (1-512).</summary>
    public static MappingEntry Input(int channel)
    {
        // The range check runs for every Input call, including from Decode, so a decoded Input
        // always holds 1-512.
        ArgumentOutOfRangeException.ThrowIfLessThan(channel, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(channel, Mapping.Channels);
        return new MappingEntry(MappingKind.Input, channel, 0, 0, false, 0);
    }

    /// <summary>An output driven by a fixed level, independent of DMX-In.</summary>
    public static MappingEntry Fixed(byte level) => new(MappingKind.Fixed, 0, level, 0, false, 0);

    /// <summary>An output driven by a digital input (1-4) with a level.</summary>
    public static MappingEntry Digital(int input, byte level, bool inverted = false)
    {
        ArgumentOutOfRangeException.ThrowIfLessThan(input, 1);
        ArgumentOutOfRangeException.ThrowIfGreaterThan(input, 4);
        return new MappingEntry(MappingKind.DigitalInput, 0, level, input, inverted, 0);
    }

    /// <summary>A raw value that decodes to nothing known.</summary>
    public static MappingEntry Invalid(ushort raw) => new(MappingKind.Invalid, 0, 0, 0, false, raw);

    /// <summary>Whether the output sits at its one-to-one default.</summary>
    public bool IsOneToOne(int outputChannel) => Kind == MappingKind.Input && InputChannel == outputChannel;

    /// <summary>Decode a stored value for an output. 0xFFFF, 0 and the output's own number all mean one-to-one.</summary>
    public static MappingEntry Decode(ushort raw, int outputChannel) => raw switch
    {
        0xFFFF => Input(outputChannel),
        0 => Input(outputChannel),
        >= 1000 and <= 1255 => Fixed((byte)(raw - 1000)),
        >= 2000 and <= 5511 when raw % 1000 <= 511 => Digital(raw / 1000 - 1, (byte)(raw % 1000 % 256), raw % 1000 >= 0x100),
        <= Mapping.Channels => Input(raw),
        _ => Invalid(raw),
    };

    /// <summary>Encode for a write. Invalid round-trips byte-exactly.</summary>
    public ushort Encode() => Kind switch
    {
        MappingKind.Input => (ushort)InputChannel,
        MappingKind.Fixed => (ushort)(1000 + Level),
        MappingKind.DigitalInput => (ushort)(1000 + DigitalInput * 1000 + Level + (Inverted ? 0x100 : 0)),
        _ => InvalidRaw,
    };

    /// <summary>
    /// The output's configuration file text: <c>fixed-0</c> to <c>fixed-255</c>,
    /// <c>input-1</c> to <c>input-512</c>, <c>digitalinput-1-0</c> to
    /// <c>digitalinput-4-255</c>, with <c>-inv-</c> before the level when inverted; invalid
    /// values have none.
    /// </summary>
    public string? ToConfigString() => Kind switch
    {
        MappingKind.Input => $"input-{InputChannel}",
        MappingKind.Fixed => $"fixed-{Level}",
        MappingKind.DigitalInput => Inverted ? $"digitalinput-{DigitalInput}-inv-{Level}" : $"digitalinput-{DigitalInput}-{Level}",
        _ => null,
    };

    /// <summary>Parse one file value, or nothing for a value it does not understand.</summary>
    public static bool TryParseConfigString(string text, out MappingEntry entry)
    {
        // entry stays default whenever false is returned.
        entry = default;
        // Surrounding white space is dropped before matching; the prefixes are matched
        // case-insensitively.
        text = text?.Trim();
        if (string.IsNullOrEmpty(text))
        {
            return false;
        }

        const StringComparison Any = StringComparison.OrdinalIgnoreCase;
        if (text.StartsWith("fixed-", Any))
        {
            // The prefixes "fixed-" and "input-" are both 6 characters, so the same slice works
            // for each.
            if (TryInt(text[6..], 0, 255, out var level))
            {
                entry = Fixed((byte)level);
                return true;
            }
        }
        else if (text.StartsWith("input-", Any))
        {
            if (TryInt(text[6..], 1, Mapping.Channels, out var channel))
            {
                entry = Input(channel);
                return true;
            }
        }
        else if (text.StartsWith("digitalinput-", Any))
        {
            // "digitalinput-" is 13 characters; "2-44" splits in two, "2-inv-44" in three.
            var parts = text[13..].Split('-');
            if (parts.Length == 2 && TryInt(parts[0], 1, 4, out var input) && TryInt(parts[1], 0, 255, out var level))
            {
                entry = Digital(input, (byte)level);
                return true;
            }

            // The out variables from the failed two-part attempt are reused and simply overwritten
            // here.
            if (parts.Length == 3 && parts[1].Equals("inv", Any) && TryInt(parts[0], 1, 4, out input) && TryInt(parts[2], 0, 255, out level))
            {
                entry = Digital(input, (byte)level, inverted: true);
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// A whole number between two bounds, digits only: no sign, no white space.
    /// </summary>
    internal static bool TryInt(string s, int min, int max, out int value)
        => int.TryParse(s, NumberStyles.None, CultureInfo.InvariantCulture, out value) && value >= min && value <= max;
}
