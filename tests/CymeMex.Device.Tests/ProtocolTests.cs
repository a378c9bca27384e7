/*
 * Checks the byte-level serial protocol. Frames are wrapped in a start byte, a label, a
 * little-endian length and an end byte, and a parser rebuilds them from arbitrary chunks and
 * noise. Further tests cover the parser for each reply payload: identity, extended info, status in
 * extended and legacy forms, frame snapshots, licence checks and settings. Payloads are built by
 * hand at fixed offsets, so each test doubles as a map of where its fields sit. Short fixed parts
 * are refused with InvalidDataException, while optional trailing parts count only when whole.
 */
using System.Buffers.Binary;
using System.Text;
using CymeMex.Device.Protocol;
using Xunit;

namespace CymeMex.Device.Tests;

public class ProtocolTests
{
    /// <summary>
    /// Shared frame with label 0x0A and payload 1, 2, 3.
    /// </summary>
    private static readonly byte[] Sample = Frame.Encode(0x0A, [1, 2, 3]);

    [Fact]
    public void Encode_frames_label_little_endian_length_and_end()
    {
        // Reads as start 7E, label 0A, length 0003 low byte first, the payload, then E7. A
        // 1500-byte payload gives length bytes DC 05, while 1501 bytes is over the limit.
        Assert.Equal(Convert.FromHexString("7E0A0300010203E7"), Sample);
        Assert.Equal(Convert.FromHexString("7E90" + "DC05"), Frame.Encode(0x90, new byte[1500])[..4]);
        Assert.Throws<ArgumentOutOfRangeException>(() => Frame.Encode(1, new byte[1501]));
    }

    /// <summary>
    /// A chunk size of 1 feeds the frame a byte at a time, so every split point is crossed.
    /// </summary>
    [Theory]
    [InlineData(1)]
    public void Parser_joins_a_frame_split_across_pushes(int chunk)
    {
        var parser = new FrameParser();
        var frames = new List<Frame>();
        for (var i = 0; i < Sample.Length; i += chunk)
        {
            var part = Sample.AsSpan(i, Math.Min(chunk, Sample.Length - i));
            var got = parser.Push(part);
            // Nothing comes out before the end marker has arrived.
            Assert.True(got.Count == 0 || i + part.Length == Sample.Length);
            frames.AddRange(got);
        }
        var frame = Assert.Single(frames);
        Assert.Equal(0x0A, frame.Label);
        Assert.Equal([1, 2, 3], frame.Payload);
    }

    /// <summary>
    /// After each kind of noise (nothing, stray bytes ending in a lone E7, or a false 7E start),
    /// the parser must resync and still find both real frames.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("0011E7")]
    [InlineData("7E01DD05")] // length 1501: that 0x7E was no start
    [InlineData("7E050100AA00")] // no end marker where the length says
    public void Parser_skips_noise_and_bad_starts_before_frames(string noise)
    {
        // The empty-payload frame after Sample checks that a zero length still closes correctly.
        var data = Convert.FromHexString(noise).Concat(Sample).Concat(Frame.Encode(0x0B, [])).ToArray();
        var frames = new FrameParser().Push(data);
        Assert.Equal([0x0A, 0x0B], frames.Select(f => f.Label));
        Assert.Equal([1, 2, 3], frames[0].Payload);
        Assert.Empty(frames[1].Payload);
    }

    /// <summary>
    /// Each length falls short of the fixed fields its parser reads; for example, the status helper
    /// below builds 44 bytes, one more than the 43 refused here. The first byte is 13, the smallest
    /// advertised length a licence check accepts.
    /// </summary>
    [Theory]
    [InlineData("identity", 9)]
    [InlineData("extended", 8)]
    [InlineData("status", 43)]
    [InlineData("legacy", 9)]
    [InlineData("snapshot", 12)]
    [InlineData("output", 0)]
    [InlineData("license", 12)]
    public void Short_payloads_are_refused(string parser, int length)
    {
        var payload = new byte[length];
        if (length > 0)
        {
            payload[0] = 13;
        }
        Action parse = parser switch
        {
            "identity" => () => DeviceIdentity.Parse(payload),
            "extended" => () => ExtendedInfo.Parse(payload),
            "status" => () => DeviceStatus.Parse(payload),
            "legacy" => () => DeviceStatus.ParseLegacy(payload),
            "snapshot" => () => FrameSnapshot.Parse(payload),
            "output" => () => FrameSnapshot.ParseLegacyOutput(payload),
            _ => () => DeviceLicenseInfo.Parse(payload),
        };
        Assert.Throws<InvalidDataException>(parse);
    }

    [Theory]
    [InlineData(32, false)] // a partial licence block is dropped
    [InlineData(33, true)]
    public void Identity_reads_serial_version_and_whole_licence_block(int length, bool licensed)
    {
        // Bytes 0 to 7 are the serial in hex, and its last four bytes form the short serial; bytes
        // 8 and 9 give version 2.5. The licence block from byte 10 is 23 bytes, so 33 bytes hold
        // it whole, while 32 leave only 22 and the block, with its 1 at byte 10, is dropped.
        var payload = new byte[length];
        Convert.FromHexString("0123456789ABCDEF0205").CopyTo(payload, 0);
        payload[10] = 1;
        var identity = DeviceIdentity.Parse(payload);
        Assert.Equal("0123456789ABCDEF", identity.Serial);
        Assert.Equal("89ABCDEF", identity.ShortSerial);
        Assert.Equal(new Version(2, 5), identity.FirmwareVersion);
        Assert.Equal(licensed ? 23 : 0, identity.LicenseData.Length);
        Assert.Equal(licensed, identity.IsLicensed);
    }

    [Theory]
    [InlineData(12, "3.2.0", "3.2.0")] // the length byte promises more than arrived
    [InlineData(3, "3.2.0", "3.2")]
    public void Extended_info_reads_fields_and_clips_release(byte lengthByte, string trailer, string release)
    {
        // Byte 0 is the protocol version and bytes 1 and 2 are firmware major and minor. Bytes 3
        // to 6 carry capability bits, byte 7 is the settings format and byte 8 is the release text
        // length. A length of 12 over five bytes takes what arrived, while 3 cuts "3.2.0" to
        // "3.2".
        var payload = Convert.FromHexString("02030241010000" + "04").Append(lengthByte).Concat(Encoding.ASCII.GetBytes(trailer)).ToArray();
        var info = ExtendedInfo.Parse(payload);
        Assert.Equal(2, info.ProtocolVersion);
        Assert.Equal(new Version(3, 2), info.FirmwareVersion);
        Assert.Equal(DeviceCapabilities.Status | DeviceCapabilities.Test | DeviceCapabilities.DeviceLicense, info.Capabilities);
        Assert.Equal(4, info.SettingsFormatVersion);
        Assert.Equal(release, info.ReleaseVersion);
    }

    /// <summary>
    /// Builds a 44-byte extended status: flags at byte 1 and digital input and output states at
    /// bytes 2 and 3. For each port (input 1, input 2, output 2) there is a 16-bit rate from byte
    /// 4, a 16-bit channel count from byte 10, a 32-bit frame count from byte 16 and a 32-bit age
    /// in ms from byte 28. The uptime in ms sits at byte 40.
    /// </summary>
    private static byte[] Status(byte flags = 0, uint uptime = 3000, uint age1 = 1000)
    {
        var p = new byte[44];
        p[1] = flags;
        p[2] = 0xF3;
        p[3] = 0x1A;
        for (var i = 0; i < 3; i++)
        {
            BinaryPrimitives.WriteUInt16LittleEndian(p.AsSpan(4 + i * 2), (ushort)(40 + i));
            BinaryPrimitives.WriteUInt16LittleEndian(p.AsSpan(10 + i * 2), (ushort)(510 + i));
            BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(16 + i * 4), (uint)(70000 + i));
            // Every age starts as uint.MaxValue, meaning never fed, and only input 2's slot at
            // byte 32 is then given a value.
            BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(28 + i * 4), uint.MaxValue);
        }
        BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(32), age1);
        BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(40), uptime);
        return p;
    }

    [Fact]
    public void Status_reads_three_ports_digital_states_and_uptime()
    {
        var status = DeviceStatus.Parse(Status());
        Assert.True(status.IsExtended);
        Assert.Equal(new PortStatus(40, 510, 70000, null), status.Input1);
        Assert.Equal(new PortStatus(41, 511, 70001, TimeSpan.FromSeconds(1)), status.Input2);
        Assert.Equal(new PortStatus(42, 512, 70002, null), status.Output2);
        // Only the low four bits of each digital byte are kept: 0xF3 gives 0x03 and 0x1A gives
        // 0x0A, so inputs 1 and 2 and outputs 2 and 4 are on.
        Assert.Equal((byte)0x03, status.DigitalInputs);
        Assert.Equal((byte)0x0A, status.DigitalOutputs);
        Assert.Equal([true, true, false, false], Enumerable.Range(1, 4).Select(n => status.DigitalInput(n) == true));
        Assert.Equal([false, true, false, true], Enumerable.Range(1, 4).Select(n => status.DigitalOutput(n) == true));
        Assert.Equal(TimeSpan.FromSeconds(3), status.Uptime);
    }

    [Fact]
    public void Status_flag_bits_map_one_to_one()
    {
        // 0b1001_0110 sets bits 1, 2, 4 and 7; the expected list follows the flags from bit 0
        // upward, so each property reads exactly one bit.
        var s = DeviceStatus.Parse(Status(0b1001_0110));
        bool?[] flags = [s.IsLicensed, s.MappingUnsaved, s.SettingsUnsaved, s.Output2Enabled,
            s.Output1HostDriven, s.Input1Enabled, s.Identifying, s.TestActive];
        Assert.Equal([false, true, true, false, true, false, false, true], flags);
    }

    [Theory]
    [InlineData(5000u, 3000u, 0)] // older than the uptime: just fed
    [InlineData(1000u, 3000u, 1000)]
    [InlineData(uint.MaxValue, 3000u, null)] // never fed
    public void Status_port_age_rules(uint age, uint uptime, int? milliseconds)
    {
        // Input 2 is checked because the helper writes age1 into its slot; an age of 1000 ms
        // within 3000 ms of uptime passes through unchanged.
        var status = DeviceStatus.Parse(Status(uptime: uptime, age1: age));
        Assert.Equal(milliseconds is { } ms ? (TimeSpan?)TimeSpan.FromMilliseconds(ms) : null, status.Input2.Age);
    }

    [Theory]
    [InlineData(13, 7, 9, null, null)]
    [InlineData(14, 7, 9, 1, 2)]
    [InlineData(18, 300, 400, 1, 2)] // 16-bit counts replace the byte counts
    public void Legacy_status_grows_by_firmware(int length, int rate1, int rate2, int? universe1, int? universe2)
    {
        // Legacy layout: two 32-bit ages in ms (100, 200), one-byte rates 7 and 9, 16-bit channel
        // counts 1 and 2, then 16-bit rates 300 and 400. At 13 bytes the second count is
        // incomplete and both counts are null; at 14 both are read.
        var p = Convert.FromHexString("64000000C8000000" + "0709" + "01000200" + "2C019001").Take(length).ToArray();
        var status = DeviceStatus.ParseLegacy(p);
        Assert.False(status.IsExtended);
        Assert.Equal((rate1, universe1), (status.Input1.Rate, status.Input1.Channels));
        Assert.Equal((rate2, universe2), (status.Input2.Rate, status.Input2.Channels));
        // The raw ages go to the age slot, and the reply carries no frame count.
        Assert.Equal((TimeSpan.FromMilliseconds(100), TimeSpan.FromMilliseconds(200)), (status.Input1.Age, status.Input2.Age));
        // Fields the legacy reply lacks come back null, and output 2 is the shared Unknown
        // instance.
        Assert.Null(status.Input1.Frames);
        Assert.Same(PortStatus.Unknown, status.Output2);
        Assert.Null(status.IsLicensed);
        Assert.Null(status.DigitalInputs);
        Assert.Null(status.Uptime);
    }

    [Theory]
    [InlineData(0, 0x05, 10, 3, null, true)] // the declared count is clamped to what arrived
    [InlineData(1, 0x01, 2, 2, null, false)]
    [InlineData(2, 0x03, 3, 3, true, false)]
    [InlineData(2, 0x04, 3, 0, false, true)] // no frame: no channels
    public void Snapshot_reads_header_flags_and_channels(byte source, byte flags, ushort declared, int channels, bool? outputEnabled, bool licensed)
    {
        // Snapshot layout: source at byte 0, flags at 1, a 32-bit sequence at 2, age in ms at 6, a
        // 16-bit declared count at 10, the start code at 12 and channels from 13. Flag bit 0 marks
        // a frame, bit 1 output enabled (reported only for source 2) and bit 2 licensed. Without
        // bit 0, no channels are read even when three are declared.
        var p = new byte[16];
        p[0] = source;
        p[1] = flags;
        BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(2), 42);
        BinaryPrimitives.WriteUInt32LittleEndian(p.AsSpan(6), 250);
        BinaryPrimitives.WriteUInt16LittleEndian(p.AsSpan(10), declared);
        p[12] = 0xCC;
        p[13] = 1; p[14] = 2; p[15] = 3;
        var snapshot = FrameSnapshot.Parse(p);
        Assert.Equal((SnapshotSource)source, snapshot.Source);
        Assert.Equal(new byte[] { 1, 2, 3 }.Take(channels), snapshot.Channels);
        Assert.Equal(channels > 0, snapshot.HasFrame);
        Assert.Equal(42u, snapshot.Sequence);
        Assert.Equal(TimeSpan.FromMilliseconds(250), snapshot.Age);
        Assert.Equal(0xCC, snapshot.StartCode);
        Assert.Equal(outputEnabled, snapshot.OutputEnabled);
        Assert.Equal(licensed, snapshot.IsLicensed);
    }

    [Theory]
    [InlineData("01", true, false, "")]
    [InlineData("020A", false, true, "0A")]
    public void Legacy_output_reads_flag_byte_then_channels(string hex, bool enabled, bool licensed, string channels)
    {
        // The legacy output reply is one flag byte, with bit 0 for output enabled and bit 1 for
        // licensed, followed by the channel values, and it carries no sequence.
        var snapshot = FrameSnapshot.ParseLegacyOutput(Convert.FromHexString(hex));
        Assert.Equal(SnapshotSource.Output2, snapshot.Source);
        Assert.Equal(((bool?)enabled, (bool?)licensed), (snapshot.OutputEnabled, snapshot.IsLicensed));
        Assert.Equal(channels, Convert.ToHexString(snapshot.Channels));
        Assert.Null(snapshot.Sequence);
    }

    /// <summary>
    /// Builds a DeviceLicenseRecord.Size-byte record: a four-byte ASCII magic, version at byte 4,
    /// key id at 5 and device type at 6. An eight-byte unique id follows from 8, then 32-bit
    /// feature bits at 16 and the issue time in Unix seconds at 20.
    /// </summary>
    private static byte[] LicenceRecord(string magic = "DCLI", byte version = 1, uint features = 3)
    {
        var r = new byte[DeviceLicenseRecord.Size];
        Encoding.ASCII.GetBytes(magic).CopyTo(r, 0);
        r[4] = version;
        r[5] = 7;
        r[6] = DeviceLicenseRecord.JalneTecPico2;
        Convert.FromHexString("1122334455667788").CopyTo(r, 8);
        BinaryPrimitives.WriteUInt32LittleEndian(r.AsSpan(16), features);
        BinaryPrimitives.WriteUInt32LittleEndian(r.AsSpan(20), 1_700_000_000);
        return r;
    }

    [Theory]
    [InlineData(13, 95, false)] // a record must be whole
    [InlineData(16, 96, true)] // the record follows the advertised part
    public void Licence_check_reads_fixed_part_and_optional_record(byte advertised, int recordBytes, bool hasRecord)
    {
        // Fixed part: byte 0 is its own advertised length, byte 1 the state, byte 2 the device
        // type and byte 3 the stored key id, where 0xFF gives null. Bytes 4 to 11 are the unique
        // id, and byte 12 is status bits, where 0x03 sets both WriteFailed and
        // CheckSkippedAfterHang. With 16 advertised, three padding bytes are skipped before the
        // record.
        var fixedPart = new byte[advertised];
        Convert.FromHexString("0D0201FF1122334455667788").CopyTo(fixedPart, 0);
        fixedPart[0] = advertised;
        fixedPart[12] = 0x03;
        var payload = fixedPart.Concat(LicenceRecord().Take(recordBytes)).ToArray();
        var info = DeviceLicenseInfo.Parse(payload);
        Assert.Equal(DeviceLicenseState.Valid, info.State);
        Assert.True(info.IsValid);
        Assert.Equal(1, info.DeviceType);
        Assert.Null(info.StoredKeyId);
        Assert.Equal("1122334455667788", info.UniqueIdHex);
        Assert.True(info.WriteFailed);
        Assert.True(info.CheckSkippedAfterHang);
        Assert.Equal(hasRecord ? LicenceRecord() : null, info.Record);
    }

    [Theory]
    [InlineData(12, 20)] // the advertised part must cover the 13 fixed bytes
    [InlineData(30, 20)] // and must not run past the payload
    public void Licence_check_refuses_bad_advertised_length(byte advertised, int length)
    {
        // Both rows build the same 20-byte payload, and only the advertised length in byte 0
        // differs.
        var payload = new byte[length];
        payload[0] = advertised;
        Assert.Throws<InvalidDataException>(() => DeviceLicenseInfo.Parse(payload));
    }

    [Fact]
    public void Licence_record_parses_and_unknown_records_are_null()
    {
        // Feature value 3 reports HasRemapper and 1 does not. A different magic, version 2 or a
        // record one byte short each give null instead of throwing.
        var record = DeviceLicenseRecord.TryParse(LicenceRecord())!;
        Assert.Equal(((byte)7, (byte)1, 3u), (record.KeyId, record.DeviceType, record.Features));
        Assert.Equal("1122334455667788", Convert.ToHexString(record.UniqueId));
        Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1_700_000_000), record.Issued);
        Assert.True(record.HasRemapper);
        Assert.False(DeviceLicenseRecord.TryParse(LicenceRecord(features: 1))!.HasRemapper);
        Assert.Null(DeviceLicenseRecord.TryParse(LicenceRecord("DCLX")));
        Assert.Null(DeviceLicenseRecord.TryParse(LicenceRecord(version: 2)));
        Assert.Null(DeviceLicenseRecord.TryParse(LicenceRecord()[..95]));
    }

    [Fact]
    public void Setting_descriptors_round_trip()
    {
        // The second name contains a non-ASCII character, so names must be sized in UTF-8 bytes
        // rather than characters.
        SettingDescriptor[] settings =
        [
            new(1, SettingType.Bool, 0, 1, 1, "Merge"),
            new(9, SettingType.UInt32, 10, 4_000_000_000, 250_000, "Ausgangsrate µs"),
        ];
        var payload = SettingCodec.EncodeDescriptors(settings);
        // The payload is a count byte, then per descriptor 15 fixed bytes ending in the name's
        // length byte, followed by the name itself: 1 + 15 + 5 for "Merge", plus 15 and the UTF-8
        // bytes of the second name.
        Assert.Equal(1 + 15 + 5 + 15 + Encoding.UTF8.GetByteCount(settings[1].Name), payload.Length);
        Assert.Equal(settings, SettingCodec.ParseDescriptors(payload));
        Assert.Empty(SettingCodec.ParseDescriptors([]));
    }

    [Fact]
    public void Setting_values_parse_little_endian_last_id_wins()
    {
        // Values are an id, a byte width and that many little-endian bytes. So 03 02 3412 gives id
        // 3 = 0x1234, and id 1 arrives first as 5, then as 0x0001, with the later value winning.
        // The lone trailing AA is not refused.
        var values = SettingCodec.ParseValues(Convert.FromHexString("0302341201010501020100AA"));
        Assert.Equal(new Dictionary<byte, uint> { [3] = 0x1234, [1] = 1 }, values);
    }

    [Theory]
    [InlineData(SettingType.Byte, 0x1234u, "070134")]
    [InlineData(SettingType.UInt16, 0x1234u, "07023412")]
    [InlineData(SettingType.UInt32, 0x12345678u, "070478563412")]
    public void Setting_values_encode_to_the_type_width(SettingType type, uint value, string hex)
    {
        // The descriptor's type sets the width written, and wider values are cut to their low
        // bytes, so a Byte setting sends only 0x34.
        var setting = new SettingDescriptor(7, type, 0, uint.MaxValue, 0, "x");
        var payload = SettingCodec.EncodeValues([(setting, value)]);
        Assert.Equal(hex, Convert.ToHexString(payload));
        // The mask keeps Size bytes of the value, for example 0xFF for a one-byte setting, which
        // is what parsing the payload back must return.
        Assert.Equal(value & (uint)((1L << 8 * setting.Size) - 1), SettingCodec.ParseValues(payload)[7]);
    }

    [Theory]
    [InlineData("descriptors", "01" + "010000000000010000000100000005" + "4142")] // name cut short
    [InlineData("descriptors", "02" + "01000000000001000000010000000141")] // count says two
    [InlineData("values", "010501020304050607")] // more than four bytes
    [InlineData("values", "010212")] // cut short
    public void Malformed_settings_are_refused(string kind, string hex)
    {
        var payload = Convert.FromHexString(hex);
        Assert.Throws<InvalidDataException>(() => kind == "values"
            ? (object)SettingCodec.ParseValues(payload)
            : SettingCodec.ParseDescriptors(payload));
    }
}
