using System.Buffers.Binary;

namespace CymeMex.Device.Firmware;

/// <summary>
/// The UF2 image format the boot loader takes: 512-byte blocks, each opening with two magic
/// numbers and closing with a third, carrying up to 476 bytes of flash data.
/// </summary>
public static class Uf2
{
    private const int BlockSize = 512;
    private const uint MagicStart0 = 0x0A324655;
    private const uint MagicStart1 = 0x9E5D5157;
    private const uint MagicEnd = 0x0AB16F30;

    /// <summary>At least one whole block, and every block carries the three magic numbers.</summary>
    public static bool IsUf2(ReadOnlySpan<byte> image)
    {
        if (image.Length == 0 || image.Length % BlockSize != 0)
        {
            return false;
        }
        for (var offset = 0; offset < image.Length; offset += BlockSize)
        {
            var block = image.Slice(offset, BlockSize);
            if (BinaryPrimitives.ReadUInt32LittleEndian(block) != MagicStart0
                || BinaryPrimitives.ReadUInt32LittleEndian(block[4..]) != MagicStart1
                || BinaryPrimitives.ReadUInt32LittleEndian(block[508..]) != MagicEnd)
            {
                return false;
            }
        }
        return true;
    }

    /// <summary>
    /// Whether the firmware in the image knows the device licence: its flash data holds the
    /// licence record's magic, "DCLI". The data of each block is as long as the block's byte 16
    /// says, from byte 32.
    /// </summary>
    public static bool HasDeviceLicense(ReadOnlySpan<byte> image)
    {
        if (!IsUf2(image))
        {
            return false;
        }
        var data = new List<byte>();
        for (var offset = 0; offset < image.Length; offset += BlockSize)
        {
            var size = (int)Math.Min(BinaryPrimitives.ReadUInt32LittleEndian(image[(offset + 16)..]), 476u);
            data.AddRange(image.Slice(offset + 32, size));
        }
        return data.ToArray().AsSpan().IndexOf("DCLI"u8) >= 0;
    }
}
