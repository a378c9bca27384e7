/*
 * Checks how an output channel's 16-bit entry decodes into a kind and config text such as input-7
 * or fixed-255. Also checks how the table of channels 1 to 512 keeps raw words while comparing
 * decoded entries, and how the YAML file saves and loads a table with warnings. The last tests
 * cover how bulk operations report the channels they changed. Tables start from Mapping.OneToOne,
 * where each output reads the input of the same number, and the tests edit it with Set before
 * checking.
 */
using CymeMex.Device.Mappings;
using Xunit;

namespace CymeMex.Device.Tests;

public class MappingTests
{
    /// <summary>
    /// The output number matters only for raw 0 and 0xFFFF, which both decode as that output's own
    /// input. In every row Encode returns the raw word it was decoded from, so a table round-trips
    /// byte for byte. Words with no config text decode as Invalid.
    /// </summary>
    [Theory]
    [InlineData(0xFFFF, 7, "input-7", 7)]
    [InlineData(0, 7, "input-7", 7)]
    [InlineData(512, 1, "input-512", 512)]
    [InlineData(513, 1, null, 513)]
    [InlineData(1255, 1, "fixed-255", 1255)]
    [InlineData(3044, 1, "digitalinput-2-44", 3044)]
    [InlineData(5511, 1, "digitalinput-4-inv-255", 5511)]
    [InlineData(2512, 1, null, 2512)]
    public void Entry_decodes_encodes_and_names_its_config_text(int raw, int output, string? config, int encoded)
    {
        var entry = MappingEntry.Decode((ushort)raw, output);
        Assert.Equal(config, entry.ToConfigString());
        Assert.Equal((ushort)encoded, entry.Encode());
        if (config is null)
        {
            Assert.Equal(MappingKind.Invalid, entry.Kind);
            return;
        }
        // Every entry that has config text parses back to an equal entry.
        Assert.True(MappingEntry.TryParseConfigString(config, out var parsed));
        Assert.Equal(entry, parsed);
    }

    /// <summary>
    /// Parsing trims outer spaces, ignores case and prints back in lower case. It rejects fixed
    /// values past 255, inner spaces, input 0 or 513, signed numbers, digital inputs past 4,
    /// anything but inv between the numbers, missing fields, empty text and pair syntax.
    /// </summary>
    [Theory]
    [InlineData(" Fixed-7 ", "fixed-7")]
    [InlineData("INPUT-512", "input-512")]
    [InlineData("DigitalInput-3-INV-9", "digitalinput-3-inv-9")]
    [InlineData("fixed-256", null)]
    [InlineData("fixed- 5", null)]
    [InlineData("input-0", null)]
    [InlineData("input-513", null)]
    [InlineData("input-+5", null)]
    [InlineData("digitalinput-5-1", null)]
    [InlineData("digitalinput-1-x-1", null)]
    [InlineData("digitalinput-1", null)]
    [InlineData("", null)]
    [InlineData("1:1", null)]
    public void Config_text_parses_strictly(string text, string? config)
    {
        Assert.Equal(config is not null, MappingEntry.TryParseConfigString(text, out var entry));
        Assert.Equal(config, config is null ? null : entry.ToConfigString());
        // A failed parse leaves the out value at default.
        if (config is null)
        {
            Assert.Equal(default, entry);
        }
    }

    [Fact]
    public void Table_keeps_raw_encodings_and_compares_decoded()
    {
        // ToBytes writes two bytes per channel, low byte first and channel 1 first, which is why
        // 0x34 then 0x12 below reads as 0x1234 on channel 2.
        var bytes = Mapping.OneToOne().ToBytes();
        bytes[0] = bytes[1] = 0; // channel 1: 0, also 1:1
        bytes[2] = 0x34; // channel 2: 0x1234, unknown
        bytes[3] = 0x12;
        var mapping = Mapping.FromBytes(bytes);
        // FromBytes keeps raw words, so both the unknown 0x1234 and the zero on channel 1 survive
        // the round trip.
        Assert.Equal(bytes, mapping.ToBytes());
        Assert.Equal(MappingEntry.Invalid(0x1234), mapping[2]);

        // Set returns false when the new entry decodes equal to the current one, and it then
        // leaves the raw 0 untouched. Differences also compares decoded entries, so channel 1
        // still matches 1:1.
        Assert.False(mapping.Set(1, MappingEntry.Input(1)));
        Assert.Equal(0, mapping.Raw(1));
        Assert.Equal([2], mapping.Differences(Mapping.OneToOne()));
        Assert.True(mapping.Set(2, MappingEntry.Fixed(5)));
        // Fixed(5) is stored as raw 1005, just as fixed-255 above is stored as 1255.
        Assert.Equal(1005, mapping.Raw(2));
        Assert.False(mapping.SameAs(Mapping.OneToOne()));

        // A byte array of the wrong size is refused; channels are numbered 1 to 512, so both 0 and
        // 513 are out of range.
        Assert.Throws<ArgumentException>(() => Mapping.FromBytes(new byte[1023]));
        Assert.Throws<ArgumentOutOfRangeException>(() => mapping[513]);
        Assert.Throws<ArgumentOutOfRangeException>(() => mapping.Set(0, MappingEntry.Fixed(1)));
    }

    [Fact]
    public void File_round_trips_every_kind_and_drops_unknown_raw()
    {
        var mapping = Mapping.OneToOne();
        mapping.Set(1, MappingEntry.Fixed(0));
        mapping.Set(2, MappingEntry.Input(300));
        mapping.Set(3, MappingEntry.Digital(2, 44));
        mapping.Set(512, MappingEntry.Digital(4, 255, inverted: true));
        // The clone holding an Invalid entry is what gets saved. The file has no text for Invalid,
        // so channel 10 is left out and loads back as 1:1, matching the original table.
        var withInvalid = mapping.Clone();
        withInvalid.Set(10, MappingEntry.Invalid(0x1234));

        var yaml = MappingFile.Serialize(withInvalid);
        Assert.Contains("configVersion: 1.0", yaml);
        var loaded = MappingFile.Deserialize(yaml);
        Assert.Empty(loaded.Warnings);
        Assert.True(loaded.Mapping.SameAs(mapping));
    }

    [Fact]
    public void File_load_warns_and_keeps_what_it_can()
    {
        var loaded = MappingFile.Deserialize("""
            configVersion: 0.9
            output:
              600: fixed-1
              0: fixed-1
              2: fixed-9
              3: bogus
              4: " input-20 "
            extra: ignored
            """);
        // Warnings come version first, then bad channels in number order (0 before 600, though 600
        // is written first), then unparsable text. The quoted input is trimmed, and the unknown
        // key draws no warning.
        Assert.Collection(loaded.Warnings,
            w => Assert.Contains("0.9", w),
            w => Assert.Contains("channel 0 ", w),
            w => Assert.Contains("channel 600 ", w),
            w => Assert.Contains("channel 3: \"bogus\"", w));
        // Channels the file skips or never names stay 1:1.
        var expected = Mapping.OneToOne();
        expected.Set(2, MappingEntry.Fixed(9));
        expected.Set(4, MappingEntry.Input(20));
        Assert.True(loaded.Mapping.SameAs(expected));
    }

    /// <summary>
    /// A file is refused outright when it has no output key, an empty output map or YAML that does
    /// not parse.
    /// </summary>
    [Theory]
    [InlineData("configVersion: 1.0\n")]
    [InlineData("configVersion: 1.0\noutput: {}\n")]
    [InlineData("output: [\n")]
    public void File_without_outputs_or_yaml_is_refused(string yaml)
    {
        Assert.Throws<InvalidDataException>(() => MappingFile.Deserialize(yaml));
    }

    [Fact]
    public void Operations_report_changed_channels_once_in_order()
    {
        // Channel 3 starts as fixed-5 so that Fill has a channel to skip.
        var mapping = Mapping.OneToOne();
        mapping.Set(3, MappingEntry.Fixed(5));
        // Each operation returns changed channels once each, in ascending order, skipping those
        // already holding the target: Fill ignores 3 and the repeated 4, and Reset skips 1.
        Assert.Equal([2, 4], MappingOperations.Fill(mapping, [4, 3, 4, 2], MappingEntry.Fixed(5)));
        Assert.Equal([2, 4], MappingOperations.Reset(mapping, [4, 1, 2]));
        // Patch sorts the channels and gives them consecutive inputs from the start value, so 3, 4
        // and 5 get 10, 11 and 12.
        Assert.Equal([3, 4, 5], MappingOperations.Patch(mapping, [5, 3, 4, 5], 10));
        Assert.Equal(["input-10", "input-11", "input-12"], new[] { 3, 4, 5 }.Select(c => mapping[c].ToConfigString()));
        // Output 3 already reads input 10, so only 1 and 2 change.
        Assert.Equal([1, 2], MappingOperations.Offset(mapping, [3, 2, 1], 7));
        // Offset points each output at its own number plus the offset, so output 1 gets input 8
        // and output 2 gets input 9.
        Assert.Equal(["input-8", "input-9"], new[] { 1, 2 }.Select(c => mapping[c].ToConfigString()));
        Assert.Empty(MappingOperations.Patch(mapping, [], 0));
    }

    [Theory]
    [InlineData("patch", new[] { 1, 2, 3 }, 511)] // needs inputs 511-513
    [InlineData("patch", new[] { 1 }, 0)]
    [InlineData("offset", new[] { 3, 505 }, 10)] // 505 lands on 515
    [InlineData("offset", new[] { 3, 4 }, -3)] // 3 lands on 0
    public void Operation_out_of_range_changes_nothing(string operation, int[] channels, int value)
    {
        var mapping = Mapping.OneToOne();
        // Channel 4 is set first so that a partial write would show in the byte comparison.
        mapping.Set(4, MappingEntry.Fixed(1));
        var before = mapping.ToBytes();
        Assert.Throws<ArgumentOutOfRangeException>(() => operation == "patch"
            ? MappingOperations.Patch(mapping, channels, value)
            : MappingOperations.Offset(mapping, channels, value));
        // Every target is checked before anything is written, so a refused operation leaves the
        // table unchanged.
        Assert.Equal(before, mapping.ToBytes());
    }
}
