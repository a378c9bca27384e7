/*
 * Frame encodes a payload between a start byte, a label, a little-endian 16-bit length and an end
 * byte. FrameParser keeps the bytes across Push calls, returns every complete frame found, and
 * resyncs after a bad length or end byte by dropping that start byte and searching again.
 */
namespace CymeMex.Device.Protocol;

/// <summary>
/// Framing: 0x7E Label LenL LenH payload... 0xE7.
/// </summary>
public sealed record Frame(byte Label, byte[] Payload)
{
   public const byte Start = 0x7E;
   public const byte End = 0xE7;
   public const int MaxPayload = 1500;

   public byte[] Encode() => Encode(Label, Payload);

   public static byte[] Encode(byte label, ReadOnlySpan<byte> payload)
   {
      if (payload.Length > MaxPayload)
      {
         throw new ArgumentOutOfRangeException(nameof(payload), $"Max payload is {MaxPayload} bytes");
      }
      // Five bytes of overhead: start, label, two length bytes and end. A 3-byte payload gives 8
      // bytes.
      var frame = new byte[payload.Length + 5];
      frame[0] = Start;
      frame[1] = label;
      frame[2] = (byte)payload.Length;
      frame[3] = (byte)(payload.Length >> 8);
      payload.CopyTo(frame.AsSpan(4));
      frame[^1] = End;
      return frame;
   }
}

public sealed class FrameParser
{
   private readonly List<byte> buffer = [];

   public IReadOnlyList<Frame> Push(ReadOnlySpan<byte> data)
   {
      foreach (byte b in data)
      {
         buffer.Add(b);
      }
      var frames = new List<Frame>();
      while (true)
      {
         int start = buffer.IndexOf(Frame.Start);
         if (start < 0)
         {
            buffer.Clear();
            break;
         }
         if (start > 0)
         {
            buffer.RemoveRange(0, start);
         }
         // Start, label and both length bytes must be present before the length can be read.
         if (buffer.Count < 4)
         {
            break;
         }
         int len = buffer[2] | (buffer[3] << 8);
         if (len > Frame.MaxPayload)
         {
            // This 0x7E was not a real frame start, so dropping only it lets the search resume at
            // the next one.
            buffer.RemoveAt(0);
            continue;
         }
         if (buffer.Count < len + 5)
         {
            break;
         }
         // The end byte sits at len + 4. With len 2 it is index 6.
         if (buffer[len + 4] != Frame.End)
         {
            buffer.RemoveAt(0);
            continue;
         }
         frames.Add(new Frame(buffer[1], buffer.GetRange(4, len).ToArray()));
         buffer.RemoveRange(0, len + 5);
      }
      return frames;
   }

   public void Reset() => buffer.Clear();
}
