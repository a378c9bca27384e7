namespace CymeMex.Device.Transport;

/// <summary>The transport closed under a request: the cable was unplugged or the port failed.</summary>
public sealed class DeviceDisconnectedException(string message, Exception? inner = null) : Exception(message, inner);
