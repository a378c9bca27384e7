namespace CymeMex.Device.Transport;

/// <summary>A byte link to one device: what it receives comes in <see cref="DataReceived"/>, and
/// <see cref="Closed"/> fires once when it ends, with the cause or null.</summary>
public interface IDeviceTransport : IDisposable
{
   string Name { get; }

   event Action<byte[]>? DataReceived;
   event Action<Exception?>? Closed;

   void Write(byte[] data);
}
