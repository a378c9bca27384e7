using Microsoft.Extensions.Logging;
using System.IO.Ports;

namespace CymeMex.Device.Transport;

/// Underlying serial reply timeout while the port is still usable.
public sealed class DeviceTimeoutException(string message) : TimeoutException(message);

/// The device answered with something the protocol does not allow.
public sealed class DeviceProtocolException(string message, Exception? inner = null) : Exception(message, inner);

/// The device's license does not allow what was asked.
public sealed class DeviceLicenseException(string message) : Exception(message);

/// <summary>
/// Owns the port and one background reader thread; Close runs once, whichever of Write, the reader
/// or Dispose gets there first, and raises Closed with the cause or null.
/// </summary>
public sealed class SerialTransport : IDeviceTransport
{
   // USB CDC at 921600: a frame lands in milliseconds; links that add serial conversion
   // CRCs or framing lose time on top, so the ceiling is just past the slow end.
   private static readonly TimeSpan StaleDataSettle = TimeSpan.FromMilliseconds(100);

   private readonly ILogger log = AppLog.For<SerialTransport>();
   private readonly SerialPort port;
   private readonly Thread reader;
   private int closed;

   private SerialTransport(SerialPort port)
   {
      this.port = port;
      reader = new Thread(ReadLoop) { IsBackground = true, Name = "Serial " + port.PortName };
   }

   public string Name => port.PortName;

   public event Action<byte[]>? DataReceived;
   public event Action<Exception?>? Closed;

   public static SerialTransport Open(string portName)
   {
      // DtrEnable is set before Open so the line is asserted as the port comes up; the 200 ms read
      // timeout only paces the reader's check of the closed flag.
      var port = new SerialPort(portName, 921600)
      {
         DtrEnable = true,
         ReadTimeout = 200,
         WriteTimeout = 2000,
         ReadBufferSize = 16 * 1024
      };
      port.Open();
      try
      {
         // Opening the port resets the USB CDC device, and a frame already on the wire
         // can land after it: answering it makes every following request time out. Drop
         // whatever arrived in that settle window before talking to the device.
         Thread.Sleep(StaleDataSettle);
         port.DiscardInBuffer();
      }
      catch
      {
         // The port is disposed here because no transport exists yet to own it.
         port.Dispose();
         throw;
      }
      var transport = new SerialTransport(port);
      // The reader starts only after the stale bytes are dropped, so DataReceived never sees them.
      transport.reader.Start();
      return transport;
   }

   public void Write(byte[] data)
   {
      if (Volatile.Read(ref closed) != 0)
      {
         throw new DeviceDisconnectedException(Name + " is closed");
      }
      try
      {
         port.Write(data, 0, data.Length);
      }
      catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException or TimeoutException)
      {
         Close(ex);
         throw new DeviceDisconnectedException("writing to " + Name + " failed: " + ex.Message, ex);
      }
   }

   public void Dispose() => Close(null);

   private void ReadLoop()
   {
      var buffer = new byte[4096];
      // Closing disposes the port, which makes a blocked Read throw; the flag then ends the loop.
      while (Volatile.Read(ref closed) == 0)
      {
         int n;
         try
         {
            n = port.Read(buffer, 0, buffer.Length);
         }
         catch (TimeoutException)
         {
            // A read timeout is just an idle link, not a failure.
            continue;
         }
         catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException or OperationCanceledException)
         {
            // A failure after our own close is expected and not logged.
            if (Volatile.Read(ref closed) == 0)
            {
               log.LogInformation("Serial port {Port} closed: {Message}", Name, ex.Message);
            }
            Close(ex);
            break;
         }
         if (n > 0)
         {
            // A copy is handed out because the buffer is reused on the next read.
            DataReceived?.Invoke(buffer.AsSpan(0, n).ToArray());
         }
      }
   }

   private void Close(Exception? reason)
   {
      // Only the first caller disposes the port and raises Closed; later calls return at once.
      if (Interlocked.Exchange(ref closed, 1) != 0)
      {
         return;
      }
      try
      {
         port.Dispose();
      }
      catch (Exception ex) when (ex is IOException or InvalidOperationException or UnauthorizedAccessException)
      {
         log.LogDebug("Closing {Port}: {Message}", Name, ex.Message);
      }
      Closed?.Invoke(reason);
   }
}
