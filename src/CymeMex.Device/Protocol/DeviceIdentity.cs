using System.Buffers;
using System.Buffers.Binary;

namespace CymeMex.Device.Protocol;

/// <summary>One CMD_SERIAL reply.</summary>
/// <remarks>
/// 0x101.1 returns the MCU unique ID in bytes 0–7, then the firmware version
/// (2 bytes) and a 23-byte license block. A reply shorter than 33 bytes is
/// accepted by leaving <see cref="LicenseData"/> empty rather than failing.
/// </remarks>
/// <param name="Serial">MCU unique ID, 16 hex characters.</param>
/// <param name="FirmwareVersion">Composite version from the two version bytes.</param>
/// <param name="LicenseData">
/// 23 opaque bytes, or empty when the reply is shorter than 33 bytes. The first
/// byte is 1 when the board is licensed.
/// </param>
public sealed record DeviceIdentity(
    string Serial,
    Version FirmwareVersion,
    byte[] LicenseData)
{
    /// <summary>MCU unique ID, 16 hex characters.</summary>
    public string Serial { get; } = Serial;

    /// <summary>
    /// The form humans match against the device label: the last eight hex
    /// characters.
    /// </summary>
    public string ShortSerial => Serial.Length == 16 ? Serial[8..] : Serial;

    /// <summary>True when the reply carried licence bytes whose first byte is 1.</summary>
    public bool IsLicensed => LicenseData.Length > 0 && LicenseData[0] == 1;

    /// <summary>Parses a 0x101.1 reply payload.</summary>
    /// <exception cref="InvalidDataException">The payload is under ten bytes.</exception>
    public static DeviceIdentity Parse(ReadOnlySpan<byte> payload)
    {
        // Ten bytes is the minimum for the eight-byte unique ID plus the two version bytes;
        // anything shorter cannot yield a serial.
        if (payload.Length < 10)
        {
            throw new InvalidDataException($"serial reply is {payload.Length} bytes, expected at least 10");
        }

        // Eight bytes become sixteen uppercase hex characters, which is the length ShortSerial
        // checks before taking the last eight.
        var serial = Convert.ToHexString(payload[..8]);
        // Byte 8 is the major and byte 9 the minor, so bytes 0x02 0x05 give version 2.5.
        var version = new Version(payload[8], payload[9]);
        // The licence block is taken only when all 23 bytes after offset 10 arrived; a partial
        // block is dropped, so IsLicensed is false.
        byte[] license = payload.Length >= 33 ? payload.Slice(10, 23).ToArray() : [];

        return new DeviceIdentity(serial, version, license);
    }
}
