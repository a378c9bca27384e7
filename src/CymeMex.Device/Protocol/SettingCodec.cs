using System.Buffers.Binary;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace CymeMex.Device.Protocol;

/// <summary>
/// Decoding of the settings wire format, without the packet envelope around it.
/// </summary>
/// <remarks>
/// Two payloads exist. The descriptor list:
/// <code>
/// 1   setting count
/// per setting:
///   1   id
///   1   type
///   4   min    4   max    4   default      (little-endian)
///   1   length of name
///   N   name (UTF-8)
/// </code>
/// The values: per setting its id, the length of its value in bytes, then the value itself,
/// least significant byte first.
/// </remarks>
public static class SettingCodec
{
    /// <summary>How many bytes a setting of the given type occupies on the wire.</summary>
    public static int Size(SettingType type) => type switch
    {
        SettingType.Byte or SettingType.Bool => 1,
        SettingType.UInt16 => 2,
        _ => 4,
    };

    /// <summary>Decode a descriptor list.</summary>
    public static IReadOnlyList<SettingDescriptor> ParseDescriptors(ReadOnlySpan<byte> payload)
    {
        // An empty payload yields an empty list rather than an error, so a device with no settings
        // can answer with nothing at all.
        var descriptors = new List<SettingDescriptor>();
        if (payload.Length == 0)
        {
            return descriptors;
        }

        var cursor = 0;
        var count = payload[cursor];
        cursor += 1;
        for (var index = 0; index < count; index++)
        {
            // 15 is the fixed part of a descriptor: id, type, three 4-byte numbers and the name
            // length byte.
            if (cursor + 15 > payload.Length)
            {
                throw new InvalidDataException("setting descriptors are cut short");
            }

            // The name length sits after id (1), type (1) and min, max, default (12), at offset
            // 14.
            var length = payload[cursor + 14];
            if (cursor + 15 + length > payload.Length)
            {
                throw new InvalidDataException("setting name is cut short");
            }

            descriptors.Add(new SettingDescriptor(
                payload[cursor],
                (SettingType)payload[cursor + 1],
                BinaryPrimitives.ReadUInt32LittleEndian(payload[(cursor + 2)..]),
                BinaryPrimitives.ReadUInt32LittleEndian(payload[(cursor + 6)..]),
                BinaryPrimitives.ReadUInt32LittleEndian(payload[(cursor + 10)..]),
                Encoding.UTF8.GetString(payload.Slice(cursor + 15, length))));
            // Advancing by 15 plus the name keeps the cursor on the next descriptor; a count
            // larger than the data throws rather than reading past the end.
            cursor += 15 + length;
        }

        return descriptors;
    }

    /// <summary>Encode descriptors into a list payload.</summary>
    /// <remarks>The inverse of <see cref="ParseDescriptors"/>.</remarks>
    public static byte[] EncodeDescriptors(IReadOnlyList<SettingDescriptor> descriptors)
    {
        // The count is one byte, so more than 255 descriptors would wrap; names longer than 255
        // UTF-8 bytes wrap the same way in their length byte.
        var output = new List<byte> { (byte)descriptors.Count };
        var four = new byte[4];
        foreach (var descriptor in descriptors)
        {
            output.Add(descriptor.Id);
            output.Add((byte)descriptor.Type);
            foreach (var value in new[] { descriptor.Min, descriptor.Max, descriptor.Default })
            {
                BinaryPrimitives.WriteUInt32LittleEndian(four, value);
                output.AddRange(four);
            }

            var name = Encoding.UTF8.GetBytes(descriptor.Name);
            output.Add((byte)name.Length);
            output.AddRange(name);
        }

        return output.ToArray();
    }

    /// <summary>Decode a values payload, keyed by setting id.</summary>
    public static IReadOnlyDictionary<byte, uint> ParseValues(ReadOnlySpan<byte> payload)
    {
        var values = new Dictionary<byte, uint>();
        // Fewer than two bytes left cannot hold an id and a size, so a trailing odd byte ends the
        // loop without an error.
        for (var cursor = 0; cursor + 2 <= payload.Length;)
        {
            var id = payload[cursor];
            var size = payload[cursor + 1];
            // A size above 4 would not fit a uint; for example id 3, size 2, bytes 0x34 0x12
            // decodes to 0x1234.
            if (cursor + 2 + size > payload.Length || size > 4)
            {
                throw new InvalidDataException("setting values are malformed");
            }

            uint value = 0;
            for (var index = size - 1; index >= 0; index--)
            {
                // Walking from the last byte down builds the value most significant first,
                // matching the least-significant-first wire order.
                value = (value << 8) | payload[cursor + 2 + index];
            }

            // A repeated id keeps the last value seen.
            values[id] = value;
            cursor += 2 + size;
        }

        return values;
    }

    /// <summary>Encode values into a values payload.</summary>
    public static byte[] EncodeValues(IEnumerable<(SettingDescriptor Setting, uint Value)> values)
    {
        var output = new List<byte>();
        foreach (var (setting, value) in values)
        {
            output.Add(setting.Id);
            output.Add((byte)setting.Size);
            for (var index = 0; index < setting.Size; index++)
            {
                // Only setting.Size bytes are written, so higher bytes of the value are dropped;
                // 0x1234 as a Byte setting goes out as 0x34.
                output.Add((byte)(value >> (8 * index)));
            }
        }

        return output.ToArray();
    }
}
