namespace CymeMex.Device.Mappings;

/// <summary>
/// The device's 512-channel output mapping: which input drives each output.
/// </summary>
/// <remarks>
/// The table is 1024 bytes: each output takes two bytes, LSB first, and <c>0xFFFF</c> is the
/// 1:1 encoding. A write restates the whole table.
/// </remarks>
public sealed class Mapping
{
    /// <summary>Output channels per device.</summary>
    public const int Channels = 512;

    /// <summary>Length of the table on the wire.</summary>
    public const int ByteLength = Channels * 2;

    /// <summary>
    /// Holds the stored two-byte values per output, index 0 for channel 1, undecoded so unknown
    /// values survive a read and write.
    /// </summary>
    private readonly ushort[] raw;

    private Mapping(ushort[] raw)
    {
        this.raw = raw;
    }

    /// <summary>Every output tracks its input one-to-one.</summary>
    public static Mapping OneToOne()
        => new(Enumerable.Repeat((ushort)0xFFFF, Channels).ToArray());

    /// <summary>Read a table of exactly 1024 bytes.</summary>
    public static Mapping FromBytes(ReadOnlySpan<byte> bytes)
    {
        if (bytes.Length != ByteLength)
        {
            throw new ArgumentException($"a mapping is {ByteLength} bytes, not {bytes.Length}", nameof(bytes));
        }

        var raw = new ushort[Channels];
        for (var channel = 0; channel < Channels; channel++)
        {
            // Little-endian pair: bytes 0x34 0x12 become 0x1234.
            raw[channel] = (ushort)(bytes[channel * 2] | (bytes[channel * 2 + 1] << 8));
        }

        return new Mapping(raw);
    }

    /// <summary>The 1024-byte table, as written to the device.</summary>
    public byte[] ToBytes()
    {
        var bytes = new byte[ByteLength];
        for (var channel = 0; channel < Channels; channel++)
        {
            bytes[channel * 2] = (byte)raw[channel];
            bytes[channel * 2 + 1] = (byte)(raw[channel] >> 8);
        }

        return bytes;
    }

    /// <summary>The entry for an output channel (1-512).</summary>
    public MappingEntry this[int channel] => MappingEntry.Decode(Raw(channel), channel);

    /// <summary>The two bytes as they are stored.</summary>
    public ushort Raw(int channel)
    {
        CheckChannel(channel);
        // Channels are 1-based, the array is 0-based.
        return raw[channel - 1];
    }

    /// <summary>
    /// Replace an output's entry, and report whether anything changed.
    /// </summary>
    public bool Set(int channel, MappingEntry entry)
    {
        // Comparing decoded entries, not raw values, means writing 1:1 over 0, 0xFFFF or the
        // channel's own number reports no change and leaves the stored encoding as it was.
        if (this[channel] == entry)
        {
            return false;
        }

        // The indexer above has already checked the channel range, so the index is valid here.
        raw[channel - 1] = entry.Encode();
        return true;
    }

    /// <summary>An independent copy.</summary>
    public Mapping Clone() => new((ushort[])raw.Clone());

    /// <summary>Every output whose entry differs.</summary>
    public IEnumerable<int> Differences(Mapping other)
    {
        for (var channel = 1; channel <= Channels; channel++)
        {
            // Decoded comparison: two tables that store 1:1 differently are not reported as
            // different.
            if (this[channel] != other[channel])
            {
                yield return channel;
            }
        }
    }

    /// <summary>Whether the two tables are the same.</summary>
    public bool SameAs(Mapping other) => !Differences(other).Any();

    /// <summary>Whether a channel number is one the device has.</summary>
    public static bool IsValidChannel(int channel) => channel is >= 1 and <= Channels;

    private static void CheckChannel(int channel)
    {
        if (!IsValidChannel(channel))
        {
            throw new ArgumentOutOfRangeException(nameof(channel), channel, "output channels are 1-512");
        }
    }
}
