using System.Buffers.Binary;

namespace CymeMex.Device.Protocol;

/// <summary>
/// The 96 byte device license: saved in the device's flash and returned with every
/// check. Tells whether it carries the Remapper feature.
/// </summary>
public sealed record DeviceLicenseRecord(byte KeyId, byte DeviceType, byte[] UniqueId, uint Features, DateTimeOffset Issued)
{
   // The structure in flash, 96 bytes: magic, version, key, type, 8 byte serial,
   // features, the unix time of issue, then the signature over the rest.
   public const int Size = 96;

   // Device type codes.
   public const byte JalneTecPico2 = 1;

   public const uint FeatureUsbInterface = 1 << 0;
   public const uint FeatureRemapper = 1 << 1;

   public bool HasRemapper => (Features & FeatureRemapper) != 0;

   /// The record part of a check-result payload or a write command, or null when the
   /// record is not there or not valid.
   public static DeviceLicenseRecord? TryParse(ReadOnlySpan<byte> record)
   {
      // Anything but exactly 96 bytes, the DCLI magic and version 1 is rejected rather than thrown
      // on.
      if (record.Length != Size || !record[..4].SequenceEqual("DCLI"u8) || record[4] != 1)
      {
         return null;
      }
      // Byte 7 is not read; features sit at 16 and the issue time at 20, both little-endian.
      return new DeviceLicenseRecord(
         KeyId: record[5],
         DeviceType: record[6],
         UniqueId: record.Slice(8, 8).ToArray(),
         Features: BinaryPrimitives.ReadUInt32LittleEndian(record[16..]),
         Issued: DateTimeOffset.FromUnixTimeSeconds(BinaryPrimitives.ReadUInt32LittleEndian(record[20..])));
   }
}

/// What a license check of the Re-Mapper says about the device.
public sealed record DeviceLicenseInfo(
   DeviceLicenseState State, byte DeviceType, byte? StoredKeyId, byte[] UniqueId, bool WriteFailed, byte[]? Record)
{
   public bool IsValid => State == DeviceLicenseState.Valid;

   /// The device's unique ID as hex.
   public string UniqueIdHex => Convert.ToHexString(UniqueId);

   /// The device reports that it skipped the check after a hang.
   public bool CheckSkippedAfterHang { get; init; }

   /// The device's check reply: at least 13 bytes, the first giving the length of its fixed part.
   public static DeviceLicenseInfo Parse(ReadOnlySpan<byte> payload)
   {
      // The advertised length must itself cover the 13 fixed bytes and not run past the payload.
      if (payload.Length < 13 || payload[0] < 13 || payload.Length < payload[0])
      {
         throw new InvalidDataException($"license reply is {payload.Length} bytes, expected at least 13");
      }
      int advertised = payload[0];
      // The record, when the device sent one: 96 bytes right after the advertised
      // part, which the firmware may extend with optional fields.
      byte[]? record = payload.Length >= advertised + DeviceLicenseRecord.Size
         ? payload.Slice(advertised, DeviceLicenseRecord.Size).ToArray() : null;
      // Bit 0 marks a failed write, bit 1 a check skipped after a hang.
      byte flags = payload[12];
      return new DeviceLicenseInfo(
         State: (DeviceLicenseState)payload[1],
         DeviceType: payload[2],
         StoredKeyId: payload[3] == 0xFF ? null : payload[3],
         UniqueId: payload.Slice(4, 8).ToArray(),
         WriteFailed: (flags & 0x01) != 0,
         Record: record)
      {
         CheckSkippedAfterHang = (flags & 0x02) != 0
      };
   }
}
