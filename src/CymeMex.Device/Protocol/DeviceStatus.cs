using System;
using System.Buffers.Binary;
using System.IO;

namespace CymeMex.Device.Protocol
{
    /// <summary>The device's live state, as returned by <see cref="RemapperDevice.GetStatusAsync"/>.</summary>
    /// <remarks>
    /// Three distinct kinds of booleans appear here, and they are not interchangeable:
    /// <list type="bullet">
    /// <item><description><b>Hardware facts</b> — <c>DigitalInputs</c>, <c>DigitalOutputs</c>.
    /// The settled state of four opto-isolated inputs and four open-drain outputs. They change
    /// whenever the hardware changes, independently of anything the client did.</description></item>
    /// <item><description><b>Outcomes</b> — <see cref="Output1HostDriven"/>,
    /// <see cref="Output2Enabled"/>, <see cref="Input1Enabled"/>,
    /// <see cref="IsLicensed"/>. Decided by several
    /// inputs at once; the firmware reports what it decided rather than the client guessing
    /// from the ones it holds.</description></item>
    /// <item><description><b>Effects the client requested</b> — <see cref="TestActive"/>,
    /// <see cref="Identifying"/>. Recorded so the client can recognise a change it made itself.</description></item>
    /// </list>
    /// </remarks>
    public sealed record DeviceStatus
    {
        /// <summary>The sender feeding universe B. The port named <c>RP1</c>.</summary>
        public required PortStatus Input1 { get; init; }

        /// <summary>The sender feeding universe C. The port named <c>RP2</c>.</summary>
        public required PortStatus Input2 { get; init; }

        /// <summary>The strand output. Unknown on firmware predating output reporting.</summary>
        public required PortStatus Output2 { get; init; }

        /// <summary>Whether the device's licence has been accepted. <c>null</c> on firmware
        /// predating the extended reply.</summary>
        public bool? IsLicensed { get; init; }

        /// <summary>Whether the mapping was changed since the last save. <c>null</c> on firmware
        /// predating the extended reply.</summary>
        public bool? MappingUnsaved { get; init; }

        /// <summary>Whether settings were changed since the last save. <c>null</c> on firmware
        /// predating the extended reply.</summary>
        public bool? SettingsUnsaved { get; init; }

        /// <summary>The firmware's decision. Tracks the other sender; not settable from outside.</summary>
        public bool? Output2Enabled { get; init; }

        /// <summary>
        /// Whether the device, rather than USB, decides what universe A carries — universe B
        /// while the second sender is merging onto it.
        /// </summary>
        public bool? Output1HostDriven { get; init; }

        /// <summary>Whether the second sender is active. The firmware's decision.</summary>
        public bool? Input1Enabled { get; init; }

        /// <summary>A client's request, in effect. Activity on a port does not set this.</summary>
        public bool? Identifying { get; init; }

        /// <summary>A client's request, in effect.</summary>
        public bool? TestActive { get; init; }

        /// <summary>The settled state of the four opto-isolated inputs, bit 0 = input 1.</summary>
        public byte? DigitalInputs { get; init; }

        /// <summary>The state driven on the four outputs, bit 0 = output 1. Asserted = low.</summary>
        public byte? DigitalOutputs { get; init; }

        /// <summary>Time since the device started. <c>null</c> on firmware predating it.</summary>
        public TimeSpan? Uptime { get; init; }

        /// <summary>Whether the reply carried the section added by firmware 3.2.0.</summary>
        public bool IsExtended => MappingUnsaved.HasValue;

        /// <summary>The state of opto input <paramref name="number"/>, 1 to 4.</summary>
        public bool? DigitalInput(int number) =>
            DigitalInputs.HasValue ? (DigitalInputs.Value & (1 << number - 1)) != 0 : null;

        /// <summary>The state driven on output <paramref name="number"/>, 1 to 4.</summary>
        public bool? DigitalOutput(int number) =>
            DigitalOutputs.HasValue ? (DigitalOutputs.Value & (1 << number - 1)) != 0 : null;

        /// <summary>Parses a 44 byte reply.</summary>
        /// <param name="payload">The reply payload, after <see cref="Response.OK"/>.</param>
        /// <exception cref="InvalidDataException">The reply is shorter than 44 bytes.</exception>
        public static DeviceStatus Parse(ReadOnlySpan<byte> payload)
        {
            // The extended reply is 44 bytes: a flag byte at 1, digital inputs and outputs at 2
            // and 3, three ports from 4 to 39, and uptime from 40. Anything past 44 is ignored.
            if (payload.Length < 44)
            {
                throw new InvalidDataException($"status is {payload.Length} bytes, expected 44");
            }

            // Each of the eight flag bits maps to one boolean below, bit 0 first. For example,
            // 0x05 means licensed with unsaved settings.
            var flags = payload[1];
            // A local function cannot capture a span, so Port reads from a copied array instead.
            var bytes = payload.ToArray();

            // An age beyond the uptime cannot be real; such a port is reported as just fed.
            var uptime = BinaryPrimitives.ReadUInt32LittleEndian(payload[40..]);
            // The three ports are stored as parallel arrays, not grouped per port. Index 1 reads
            // its frames at 6, universe at 12, count at 20 and age at 32; index 2 is the strand
            // output.
            PortStatus Port(int index) => new(
                BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(4 + index * 2)),
                BinaryPrimitives.ReadUInt16LittleEndian(bytes.AsSpan(10 + index * 2)),
                BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(16 + index * 4)),
                PortAge(BinaryPrimitives.ReadUInt32LittleEndian(bytes.AsSpan(28 + index * 4)), uptime));

            // Every flag is set, so MappingUnsaved always has a value and IsExtended is true for
            // this reply.
            return new DeviceStatus
            {
                Input1 = Port(0),
                Input2 = Port(1),
                Output2 = Port(2),
                IsLicensed = (flags & 1u) != 0,
                MappingUnsaved = (flags & 2u) != 0,
                SettingsUnsaved = (flags & 4u) != 0,
                Output2Enabled = (flags & 8u) != 0,
                Output1HostDriven = (flags & 16u) != 0,
                Input1Enabled = (flags & 32u) != 0,
                Identifying = (flags & 64u) != 0,
                TestActive = (flags & 128u) != 0,
                DigitalInputs = (byte?)(payload[2] & 0x0F),
                DigitalOutputs = (byte?)(payload[3] & 0x0F),
                Uptime = TimeSpan.FromMilliseconds(uptime),
            };
        }

        /// <summary>
        /// Parses the pre-extension reply, at least 10 bytes long.
        /// </summary>
        /// <remarks>
        /// The age carries no sentinel: zero means frames are flowing,
        /// which only the extended reply's universes say.
        /// </remarks>
        /// <exception cref="InvalidDataException">The reply is shorter than 10 bytes.</exception>
        public static DeviceStatus ParseLegacy(ReadOnlySpan<byte> payload)
        {
            // Ten bytes is the oldest layout: two 32-bit ages followed by two single-byte frame
            // counts.
            if (payload.Length < 10)
            {
                throw new InvalidDataException($"status is {payload.Length} bytes, expected at least 10");
            }

            // The raw ages are kept as they are; no value here is treated as "never fed".
            var input1Age = BinaryPrimitives.ReadUInt32LittleEndian(payload);
            var input2Age = BinaryPrimitives.ReadUInt32LittleEndian(payload[4..]);
            int input1Frames = payload[8];
            int input2Frames = payload[9];

            // The universes arrive with the frame counts, on 3.2.0 and later.
            int? input1Universe = null;
            int? input2Universe = null;
            // A reply of 10 to 13 bytes leaves both universes null.
            if (payload.Length >= 14)
            {
                input1Universe = BinaryPrimitives.ReadUInt16LittleEndian(payload[10..]);
                input2Universe = BinaryPrimitives.ReadUInt16LittleEndian(payload[12..]);
            }

            // The frame counts were bytes; on 3.2.0 they are 16 bit, after the universes.
            if (payload.Length >= 18)
            {
                // An 18-byte reply replaces the byte counts read from offsets 8 and 9, so the
                // counts wider than 255 survive.
                input1Frames = BinaryPrimitives.ReadUInt16LittleEndian(payload[14..]);
                input2Frames = BinaryPrimitives.ReadUInt16LittleEndian(payload[16..]);
            }

            // No flags are set, so IsExtended is false and every flag, digital state and uptime
            // reads as null.
            return new DeviceStatus
            {
                Input1 = new PortStatus(input1Frames, input1Universe, null, TimeSpan.FromMilliseconds(input1Age)),
                Input2 = new PortStatus(input2Frames, input2Universe, null, TimeSpan.FromMilliseconds(input2Age)),
                Output2 = PortStatus.Unknown,
            };
        }

        /// <summary>
        /// The all-ones value means no frame and passes through as null. Any other age larger than
        /// the uptime becomes zero; for example, an age of 5000 ms with an uptime of 3000 ms reads
        /// as just fed.
        /// </summary>
        private static TimeSpan? PortAge(uint milliseconds, uint uptimeMilliseconds) =>
            milliseconds != uint.MaxValue && milliseconds > uptimeMilliseconds
                ? TimeSpan.Zero
                : Age(milliseconds);

        /// <summary>
        /// All-ones is the sentinel for "no frame since start" and maps to null rather than about
        /// 49.7 days.
        /// </summary>
        internal static TimeSpan? Age(uint milliseconds) =>
            milliseconds == uint.MaxValue ? null : TimeSpan.FromMilliseconds(milliseconds);
    }
}
