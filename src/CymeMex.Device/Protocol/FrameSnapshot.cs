using System;
using System.Buffers.Binary;
using System.IO;

namespace CymeMex.Device.Protocol
{
    /// <summary>The latest frame on one of the device's ports, as it arrived off the wire.</summary>
    /// <remarks>
    /// The hardware holds no per-port
    /// transform, so the values returned by <see cref="RemapperDevice.GetSnapshotAsync"/> are the ones on the
    /// wire, byte for byte.
    /// </remarks>
    // Equality over a byte array would be reference equality and compare nothing; snapshots
    // are never compared.
    public sealed record FrameSnapshot(SnapshotSource Source, byte[] Channels)
    {
        /// <summary><c>false</c> when nothing has arrived since the device started, in which
        /// case <see cref="Channels"/> is empty.</summary>
        public bool HasFrame => Channels.Length != 0;

        /// <summary>The frame's sequence number. <c>null</c> on firmware predating the
        /// extended reply.</summary>
        public uint? Sequence { get; init; }

        /// <summary>Time since this frame arrived. <c>null</c> without a frame.</summary>
        public TimeSpan? Age { get; init; }

        /// <summary><c>0x00</c> for a dimmer frame, anything else otherwise.</summary>
        public byte StartCode { get; init; }

        /// <summary>Whether the strand output was enabled. Only the extended reply says.</summary>
        public bool? OutputEnabled { get; init; }

        /// <summary>Whether the device's licence has been accepted. Only the extended reply says.</summary>
        public bool? IsLicensed { get; init; }

        /// <summary>
        /// The 13-byte header holds the source at 0, flags at 1, sequence at 2 to 5, age at 6 to 9,
        /// channel count at 10 and 11, and the start code at 12. The channels follow.
        /// </summary>
        public static FrameSnapshot Parse(ReadOnlySpan<byte> payload)
        {
            // A reply without the full header cannot be read, even when it carries no channels.
            if (payload.Length < 13)
            {
                throw new InvalidDataException($"snapshot is {payload.Length} bytes, expected at least 13");
            }

            // Flag bit 0 means a frame is present, bit 1 means the output is enabled, and bit 2
            // means licensed.
            var flags = payload[1];
            var declared = BinaryPrimitives.ReadUInt16LittleEndian(payload[10..]);

            // The device never sends more than it stored; clamp rather than trust the count.
            var count = Math.Min(declared, payload.Length - 13);

            // The source byte is cast without a range check, so an unknown value passes through as
            // an unnamed enum value.
            var source = (SnapshotSource)payload[0];
            return new FrameSnapshot(
                source,
                (flags & 0x01) != 0 ? payload.Slice(13, count).ToArray() : Array.Empty<byte>())
            {
                Sequence = BinaryPrimitives.ReadUInt32LittleEndian(payload[2..]),
                Age = DeviceStatus.Age(BinaryPrimitives.ReadUInt32LittleEndian(payload[6..])),
                StartCode = payload[12],

                // The strand output's own flag; the other port defines nothing.
                OutputEnabled = source == SnapshotSource.Output2 ? (flags & 0x02) != 0 : null,
                IsLicensed = (flags & 0x04) != 0,
            };
        }

        /// <summary>The pre-extension input reply: the bytes, and nothing they are stamped with.</summary>
        public static FrameSnapshot ParseLegacyInput(SnapshotSource source, ReadOnlySpan<byte> payload) =>
            new(source, payload.ToArray());

        /// <summary>The pre-extension output reply: a flag byte, then the channels.</summary>
        public static FrameSnapshot ParseLegacyOutput(ReadOnlySpan<byte> payload)
        {
            // The flag byte is required. A one-byte reply gives an empty channel array, so
            // HasFrame is false.
            if (payload.Length < 1)
            {
                throw new InvalidDataException("output reply is empty");
            }

            // This layout has no sequence, age or start code, so those stay at null, null and
            // zero.
            return new FrameSnapshot(SnapshotSource.Output2, payload[1..].ToArray())
            {
                OutputEnabled = (payload[0] & 0x01) != 0,
                IsLicensed = (payload[0] & 0x02) != 0,
            };
        }
    }
}
