namespace CymeMex.Device.Protocol;

/// <summary>The optional modules a firmware reports in its extended info, bit 0 first.</summary>
[Flags]
public enum DeviceCapabilities : uint
{
    None = 0,
    /// <summary>The 44 byte status (command 137).</summary>
    Status = 1 << 0,
    /// <summary>Snapshots of a port by source (command 138).</summary>
    Snapshot = 1 << 1,
    /// <summary>The settings table (commands 144 to 148).</summary>
    Settings = 1 << 2,
    /// <summary>Identify on request (command 150).</summary>
    Identify = 1 << 3,
    /// <summary>The hardware has a locate LED that identify lights.</summary>
    VisibleIdentify = 1 << 4,
    /// <summary>Restart into the boot loader on request (command 149).</summary>
    Bootloader = 1 << 5,
    /// <summary>The test transmitter (command 153).</summary>
    Test = 1 << 6,
    /// <summary>Four digital outputs, reported in the status.</summary>
    DigitalOutputs = 1 << 7,
    /// <summary>The device licence (commands 151 and 152).</summary>
    DeviceLicense = 1 << 8,
    /// <summary>The mapping and activation survive a restart into the boot loader.</summary>
    KeepPresetAfterRestart = 1 << 9,
}
