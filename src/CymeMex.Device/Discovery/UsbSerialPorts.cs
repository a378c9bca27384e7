namespace CymeMex.Device.Discovery;

/// <summary>
/// A serial port, with the USB identifiers of the device behind it when the operating system
/// knows them.
/// </summary>
public sealed record UsbSerialPort(string PortName, ushort? VendorId, ushort? ProductId, string? SerialNumber = null)
{
    /// <summary>Raspberry Pi Vendor ID 0x2E8A, Re-Mapper Product ID 0x000A.</summary>
    public bool IsRemapperCandidate => VendorId == RemapperDevice.UsbVendorId && ProductId == RemapperDevice.UsbProductId;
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

/// <summary>
/// The machine's serial ports. On Linux, the USB serial device nodes with the IDs sysfs gives
/// for them; elsewhere every port name, with the IDs unknown.
/// </summary>
public sealed class UsbSerialPorts : IUsbSerialPortEnumerator
{
    public IReadOnlyList<UsbSerialPort> GetPorts()
    {
        if (!OperatingSystem.IsLinux())
        {
            return [.. System.IO.Ports.SerialPort.GetPortNames().Select(name => new UsbSerialPort(name, null, null))];
        }
        return [.. new[] { "ttyACM*", "ttyUSB*" }
            .SelectMany(pattern => Directory.GetFiles("/dev", pattern))
            .Order(StringComparer.Ordinal)
            .Select(Read)];
    }

    /// <summary>
    /// /sys/class/tty/NAME/device is the USB interface; the USB device with its ID files is its
    /// parent. A node sysfs does not know, or without those files, has its IDs null.
    /// </summary>
    private static UsbSerialPort Read(string path)
    {
        // The link is resolved by hand: File.Exists would fold "device/.." into the tty folder.
        var link = new DirectoryInfo(Path.Combine("/sys/class/tty", Path.GetFileName(path), "device"));
        if (!link.Exists)
        {
            return new UsbSerialPort(path, null, null);
        }
        var usb = Path.GetDirectoryName(link.ResolveLinkTarget(true)?.FullName ?? link.FullName)!;
        return new UsbSerialPort(path, Hex(usb, "idVendor"), Hex(usb, "idProduct"), Text(usb, "serial"));
    }

    private static ushort? Hex(string folder, string name)
        => ushort.TryParse(Text(folder, name), System.Globalization.NumberStyles.HexNumber, null, out var value) ? value : null;

    private static string? Text(string folder, string name)
    {
        try
        {
            var file = Path.Combine(folder, name);
            return File.Exists(file) ? File.ReadAllText(file).Trim() : null;
        }
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
            return null;
        }
    }
}
