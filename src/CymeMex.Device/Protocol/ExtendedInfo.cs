using System.Buffers.Binary;
using System.Text;

namespace CymeMex.Device.Protocol;

/// <summary>
/// The CMD_EXTENDED reply (0x101.3): protocol and firmware versions, the module
/// bitfield, the settings format version, and a length-prefixed release version.
/// </summary>
/// <param name="ProtocolVersion">Command table / protocol revision number.</param>
/// <param name="FirmwareVersion">Composite firmware version (hi, lo).</param>
/// <param name="Capabilities">Bit-set of optional modules, serialised little-endian.</param>
/// <param name="SettingsFormatVersion">Incremented when the stored-settings layout changes.</param>
/// <param name="ReleaseVersion">The release version string, as many bytes as the length byte gives and the payload holds.</param>
public sealed record ExtendedInfo(
    byte ProtocolVersion,
    Version FirmwareVersion,
    DeviceCapabilities Capabilities,
    byte SettingsFormatVersion,
    string ReleaseVersion)
{
    /// <summary>Parses a 0x101.3 reply payload.</summary>
    /// <exception cref="InvalidDataException">The payload is under nine bytes.</exception>
    public static ExtendedInfo Parse(ReadOnlySpan<byte> payload)
    {
        // Nine bytes cover protocol, two version bytes, the four-byte capability field, the
        // settings format and the length byte, so an empty release string is still valid.
        if (payload.Length < 9)
        {
            throw new InvalidDataException($"extended info is {payload.Length} bytes, expected at least 9");
        }

        // Stopping at the end of what arrived keeps a short payload from
        // reading past it.
        var trailerLength = Math.Min(payload[8], payload.Length - 9);
        // With a length byte of 12 but only 5 bytes after offset 9, just those 5 are decoded.
        var release = Encoding.ASCII.GetString(payload.Slice(9, trailerLength));

        // Bytes 3–6 hold the capability bits, so 01 00 00 00 sets only the lowest flag.
        return new ExtendedInfo(
            payload[0],
            new Version(payload[1], payload[2]),
            (DeviceCapabilities)BinaryPrimitives.ReadUInt32LittleEndian(payload[3..]),
            payload[7],
            release);
    }
}
