namespace JalneTec.Remapper.Device.Discovery;

/// <summary>
/// A serial port, with the USB identifiers of the device behind it when the operating system
/// knows them.
/// </summary>
public sealed record UsbSerialPort(string PortName, ushort? VendorId, ushort? ProductId, string? SerialNumber = null)
{
    /// <summary>Raspberry Pi Vendor ID 0x2E8A, Re-Mapper Product ID 0x000A.</summary>
    public bool IsRemapperCandidate => VendorId == 0x2E8A && ProductId == 0x000A;
}

/// <summary>
/// Lists the serial ports that belong to a USB device, with the Vendor ID / Product ID the
/// operating system knows — what tells a Re-Mapper apart from a USB-to-UART bridge, for
/// instance, without opening anything.
/// </summary>
public interface IUsbSerialPortEnumerator
{
    IReadOnlyList<UsbSerialPort> GetPorts();
}

/// <summary>A candidate serial port that could not be opened.</summary>
/// <param name="PortName">The serial port.</param>
/// <param name="Error">The <see cref="UnauthorizedAccessException"/> from opening it.</param>
/// <param name="HeldByAnotherProgram">
/// <see langword="true"/> when <see cref="PortAccess.IsHeldByAnotherProgram"/> could tell — on
/// Linux, when the port's permissions would have let us open it.
/// </param>
public sealed record PortProbeFailure(string PortName, Exception Error, bool HeldByAnotherProgram = false);
