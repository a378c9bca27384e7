using System.Buffers.Binary;
using System.Threading;
using CymeMex.Device.Mappings;
using CymeMex.Device.Protocol;
using CymeMex.Device.Test;
using CymeMex.Device.Transport;
using Microsoft.Extensions.Logging;

namespace CymeMex.Device;

/// <summary>
/// A Re-Mapper connected over a transport. Requests are sent one at a time, each waiting for its reply.
/// </summary>
public sealed class RemapperDevice : IDisposable
{
    /// <summary>ESTA manufacturer code (1860) the device reports.</summary>
    public const ushort EstaId = 0x074C;

    /// <summary>Prefix of the name a Re-Mapper reports.</summary>
    public const string NamePrefix = "DMX Core Pico2";

    /// <summary>USB vendor ID of the RP2350 (Raspberry Pi).</summary>
    public const ushort UsbVendorId = 0x2E8A;

    /// <summary>USB product ID of the Re-Mapper.</summary>
    public const ushort UsbProductId = 0x000A;

    /// <summary>First firmware that can report its output without protocol 2.</summary>
    public static readonly Version OutputReadVersion = new(1, 3);

    /// <summary>How long a request waits for its reply; a flash write gets its own timeout.</summary>
    public static readonly TimeSpan DefaultTimeout = TimeSpan.FromSeconds(1.0);
    private static readonly TimeSpan FlashTimeout = TimeSpan.FromSeconds(3.0);

    /// <summary>How long to wait for the extended info, which older firmware does not answer.</summary>
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromMilliseconds(400);

    /// <summary>How long the device may keep checking its license, and how often this asks after it.</summary>
    private static readonly TimeSpan LicenseCheckTimeout = TimeSpan.FromSeconds(6);
    private static readonly TimeSpan LicensePollInterval = TimeSpan.FromMilliseconds(100);

    /// <summary>The device stops a test after this much silence, so the test command has to be repeated
    /// within it.</summary>
    public static readonly TimeSpan TestKeepalive = TimeSpan.FromSeconds(2);

    private readonly IDeviceTransport transport;
    private readonly FrameParser parser = new();
    private readonly SemaphoreSlim gate = new(1, 1);
    private readonly Lock sync = new();
    private readonly ILogger log = AppLog.For<RemapperDevice>();

    private TaskCompletionSource<Frame>? pending;
    private byte pendingLabel;
    private bool disconnected;

    public string Manufacturer { get; private set; } = "";
    public string Name { get; private set; } = "";

    private RemapperDevice(IDeviceTransport transport)
    {
        this.transport = transport;
        transport.DataReceived += OnData;
        transport.Closed += OnClosed;
    }

    /// <summary>A cable or port disconnected, or the transport failed.</summary>
    public event EventHandler? Disconnected;

    public string PortName => transport.Name;
    public DeviceIdentity Identity { get; private set; } = null!;

    /// <summary>Null when the firmware does not answer command 11.</summary>
    public ExtendedInfo? ExtendedInfo { get; private set; }
    public int ProtocolVersion => ExtendedInfo?.ProtocolVersion ?? 1;
    public Version FirmwareVersion => Identity.FirmwareVersion;
    public string? ReleaseVersion => ExtendedInfo?.ReleaseVersion;

    public DeviceCapabilities Capabilities => ExtendedInfo?.Capabilities ?? DeviceCapabilities.None;

    /// <summary>False once <see cref="Disconnected"/> has fired.</summary>
    public bool IsConnected
    {
        get
        {
            using var _ = sync.EnterScope();
            return !disconnected;
        }
    }

    public bool Has(DeviceCapabilities capability) => (Capabilities & capability) == capability;

    public bool CanReadOutput => ProtocolVersion >= 2 || FirmwareVersion >= OutputReadVersion;

    public bool RequiresFirmwareUpdate => !Has(DeviceCapabilities.DeviceLicense);

    /// <summary>
    /// Confirms the transport leads to a Re-Mapper, reads its identity and extended info, and binds to it.
    /// Ownership of the transport passes to the returned device.
    /// </summary>
    public static async Task<RemapperDevice> ConnectAsync(IDeviceTransport transport, CancellationToken cancellationToken = default)
    {
        var device = new RemapperDevice(transport);
        try
        {
            // The first exchange gets a longer timeout than other requests. A payload shorter than
            // the two-byte ESTA code, or a different code, means the port leads to something else.
            var esta = await device.RequestAsync(77, [], TimeSpan.FromMilliseconds(1500), cancellationToken).ConfigureAwait(false);
            if (esta.Payload.Length < 2 || BinaryPrimitives.ReadUInt16LittleEndian(esta.Payload) != EstaId)
                throw new DeviceProtocolException($"{transport.Name} is not a DMX Core device");
            device.Manufacturer = Text(esta.Payload.AsSpan(2));

            var name = await device.RequestAsync(78, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
            // The first two bytes of the name reply are skipped; a reply of two bytes or fewer
            // gives an empty name, which fails the prefix check below.
            device.Name = name.Payload.Length > 2 ? Text(name.Payload.AsSpan(2)) : "";
            if (!device.Name.StartsWith(NamePrefix, StringComparison.Ordinal))
                throw new DeviceProtocolException($"{transport.Name} is a DMX Core device but not a Re-Mapper ({device.Name})");

            // Identity is read before the extended info because FirmwareVersion, and so
            // CanReadOutput, rests on it even when command 11 gets no answer.
            await device.RefreshIdentityAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                // Uses the short probe timeout, as older firmware stays silent; with ExtendedInfo
                // null, ProtocolVersion is 1 and Capabilities is None, so every capability check
                // fails.
                var info = await device.RequestAsync(11, [], ProbeTimeout, cancellationToken).ConfigureAwait(false);
                device.ExtendedInfo = Protocol.ExtendedInfo.Parse(info.Payload);
            }
            catch (DeviceTimeoutException)
            {
                device.ExtendedInfo = null; // older firmware does not answer command 11
            }
            // A board that can be licensed first finishes checking its license; once it reports a state, the
            // identity is read again so that it reflects the outcome.
            if (device.Has(DeviceCapabilities.DeviceLicense))
            {
                var license = await device.WaitForLicenseCheckAsync(cancellationToken).ConfigureAwait(false);
                // A default state means the check produced no outcome, and the identity read
                // earlier stands.
                if (license.State != default)
                    await device.RefreshIdentityAsync(cancellationToken).ConfigureAwait(false);
            }
            device.log.LogInformation("Connected to {Name} {Serial} on {Port}: firmware {Firmware} ({Release}), protocol {Protocol}, licensed {Licensed}",
                device.Name, device.Identity.Serial, transport.Name, device.FirmwareVersion, device.ReleaseVersion ?? "release unknown",
                device.ProtocolVersion, device.Identity.IsLicensed);
            return device;
        }
        catch
        {
            // Any failure, including cancellation, disposes the device and with it the transport,
            // so the caller never holds a half-connected device or an open port.
            device.Dispose();
            throw;
        }
    }

    public async Task<DeviceIdentity> RefreshIdentityAsync(CancellationToken cancellationToken = default)
    {
        var frame = await RequestAsync(10, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        return Identity = DeviceIdentity.Parse(frame.Payload);
    }

    public async Task<Mapping> ReadMappingAsync(CancellationToken cancellationToken = default)
    {
        var frame = await RequestAsync(81, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        // 1024 bytes is exactly what Mapping.FromBytes is given; any other length is rejected
        // before parsing.
        if (frame.Payload.Length != Mapping.ByteLength)
            throw new DeviceProtocolException($"mapping is {frame.Payload.Length} bytes, expected {Mapping.ByteLength}");
        return Mapping.FromBytes(frame.Payload);
    }

    /// <summary>Writes to the device's live copy; <see cref="SaveMappingAsync"/> makes it survive a power cycle.</summary>
    public Task WriteMappingAsync(Mapping mapping, CancellationToken cancellationToken = default)
        => RequestAsync(82, mapping.ToBytes(), DefaultTimeout, cancellationToken);

    /// <summary>Writes the entry of one channel.</summary>
    public Task WriteMappingEntryAsync(int channel, MappingEntry entry, CancellationToken cancellationToken = default)
    {
        if (!Mapping.IsValidChannel(channel))
            throw new ArgumentOutOfRangeException(nameof(channel));
        // The payload is the channel then the encoded entry, each as a little-endian 16-bit value:
        // channel 5 gives bytes 05 00 followed by the entry.
        var payload = new byte[4];
        BinaryPrimitives.WriteUInt16LittleEndian(payload, (ushort)channel);
        BinaryPrimitives.WriteUInt16LittleEndian(payload.AsSpan(2), entry.Encode());
        return RequestAsync(83, payload, DefaultTimeout, cancellationToken);
    }

    public Task RevertMappingAsync(CancellationToken cancellationToken = default)
        => RequestAsync(84, [], FlashTimeout, cancellationToken);

    public Task SaveMappingAsync(CancellationToken cancellationToken = default)
        => RequestAsync(85, [], FlashTimeout, cancellationToken);

    public async Task<DeviceLicenseInfo> GetLicenseAsync(CancellationToken cancellationToken = default)
    {
        Require(DeviceCapabilities.DeviceLicense);
        var frame = await RequestAsync(151, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        return DeviceLicenseInfo.Parse(frame.Payload);
    }

    /// <summary>Stores a license record and waits until the device has checked it.</summary>
    public async Task<DeviceLicenseInfo> StoreLicenseAsync(byte[] record, CancellationToken cancellationToken = default)
    {
        if (record.Length != 96)
            throw new ArgumentException($"a license record is {96} bytes, not {record.Length}", nameof(record));
        Require(DeviceCapabilities.DeviceLicense);
        var frame = await RequestAsync(152, record, DefaultTimeout, cancellationToken).ConfigureAwait(false);
        if (frame.Payload.Length != 1 || frame.Payload[0] != 1)
            throw new DeviceLicenseException("the license is not for this device (another board, device type or feature)");
        // Acceptance of the record only means it matched this board; the signature is checked
        // afterwards, so its verdict is awaited before IsValid is read. The identity is refreshed
        // even when the license turns out invalid.
        var info = await WaitForLicenseCheckAsync(cancellationToken).ConfigureAwait(false);
        await RefreshIdentityAsync(cancellationToken).ConfigureAwait(false);
        if (!info.IsValid)
            throw new DeviceLicenseException("the device found the license's signature invalid and did not store it");
        if (info.WriteFailed)
            log.LogWarning("License accepted by {Serial} but not written to flash; it holds until power-off", Identity.Serial);
        return info;
    }

    // Polls until the device has finished checking its license.
    private async Task<DeviceLicenseInfo> WaitForLicenseCheckAsync(CancellationToken cancellationToken)
    {
        // Each poll is a full request, so the deadline is checked after it: at least one answer is
        // always read, and the last poll may end up to one request timeout past the six seconds.
        var deadline = DateTime.UtcNow + LicenseCheckTimeout;
        while (true)
        {
            var info = await GetLicenseAsync(cancellationToken).ConfigureAwait(false);
            if (info.State != DeviceLicenseState.Checking)
                return info;
            if (DateTime.UtcNow >= deadline)
                throw new DeviceTimeoutException("the device did not finish checking its license");
            await Task.Delay(LicensePollInterval, cancellationToken).ConfigureAwait(false);
        }
    }

    public async Task<DeviceStatus> GetStatusAsync(CancellationToken cancellationToken = default)
    {
        if (Has(DeviceCapabilities.Status))
        {
            var frame = await RequestAsync(137, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
            var status = DeviceStatus.Parse(frame.Payload);
            // Digital outputs are cleared when the firmware does not claim them, whatever the
            // status payload holds.
            return Has(DeviceCapabilities.DigitalOutputs) ? status : status with { DigitalOutputs = null };
        }
        var legacy = await RequestAsync(136, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        // The legacy status carries no license flag, so it is taken from the identity as last
        // read.
        return DeviceStatus.ParseLegacy(legacy.Payload) with { IsLicensed = Identity.IsLicensed };
    }

    /// <summary>Works on both firmware generations.</summary>
    public async Task<FrameSnapshot> GetSnapshotAsync(SnapshotSource source, CancellationToken cancellationToken = default)
    {
        if (Has(DeviceCapabilities.Snapshot))
        {
            var frame = await RequestAsync(138, [(byte)source], DefaultTimeout, cancellationToken).ConfigureAwait(false);
            // An empty reply is how the device says it has no such source.
            if (frame.Payload.Length == 0)
                throw new DeviceProtocolException($"the device has no snapshot source {source}");
            return FrameSnapshot.Parse(frame.Payload);
        }
        // Without snapshot support, input and mapped frames come from their own legacy commands,
        // and output only from firmware 1.3 or later unless protocol 2 is reported.
        if (source is SnapshotSource.Input or SnapshotSource.Mapped)
        {
            byte label = source == SnapshotSource.Input ? (byte)129 : (byte)130;
            var reply = await RequestAsync(label, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
            return FrameSnapshot.ParseLegacyInput(source, reply.Payload);
        }
        if (!CanReadOutput)
            throw new NotSupportedException($"firmware {FirmwareVersion} can't report its output; 1.3 or later can");
        var output = await RequestAsync(131, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        return FrameSnapshot.ParseLegacyOutput(output.Payload);
    }

    /// <summary>The device's whole settings table, with the current value of each setting.</summary>
    public async Task<IReadOnlyList<SettingDescriptor>> GetSettingDescriptorsAsync(CancellationToken cancellationToken = default)
    {
        Require(DeviceCapabilities.Settings);
        var frame = await RequestAsync(144, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        return SettingCodec.ParseDescriptors(frame.Payload);
    }

    public async Task<IReadOnlyDictionary<byte, uint>> GetSettingValuesAsync(CancellationToken cancellationToken = default)
    {
        Require(DeviceCapabilities.Settings);
        var frame = await RequestAsync(145, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        return SettingCodec.ParseValues(frame.Payload);
    }

    /// <summary>
    /// Sets the given settings and returns the device's verdict on them.
    /// </summary>
    public async Task<SetSettingsResult> SetSettingValuesAsync(
        IEnumerable<(SettingDescriptor Descriptor, uint Value)> values, CancellationToken cancellationToken = default)
    {
        Require(DeviceCapabilities.Settings);
        var frame = await RequestAsync(146, SettingCodec.EncodeValues(values), DefaultTimeout, cancellationToken).ConfigureAwait(false);
        if (frame.Payload.Length < 2)
            throw new DeviceProtocolException("set settings reply is too short");
        // The first byte is the status and the second comes back with it, both unchecked beyond
        // the length.
        return new((SetSettingsStatus)frame.Payload[0], frame.Payload[1]);
    }

    /// <summary>Stores the running settings in flash; false when the device does not report success.</summary>
    public async Task<bool> SaveSettingsAsync(CancellationToken cancellationToken = default)
    {
        Require(DeviceCapabilities.Settings);
        var frame = await RequestAsync(147, [], FlashTimeout, cancellationToken).ConfigureAwait(false);
        // An empty reply, or any first byte but 1, counts as failure.
        return frame.Payload.Length > 0 && frame.Payload[0] == 1;
    }

    /// <summary>Restores the defaults for every setting.</summary>
    public Task ResetSettingsAsync(CancellationToken cancellationToken = default)
    {
        Require(DeviceCapabilities.Settings);
        return RequestAsync(148, [], DefaultTimeout, cancellationToken);
    }

    /// <summary>Reboots the device into its bootloader for a firmware update. Returns false if the firmware
    /// does not support the command.</summary>
    public async Task<bool> RebootToBootloaderAsync(CancellationToken cancellationToken = default)
    {
        if (!Has(DeviceCapabilities.Bootloader)) return false;
        await RequestAsync(149, [], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Runs the device's test transmitter with the given digital outputs and 1 to 512 channel values. Repeat it
    /// inside <see cref="TestKeepalive"/>, or the device stops the test.
    /// </summary>
    public async Task SendTestAsync(byte digitalOutputs, ReadOnlyMemory<byte> channels, CancellationToken cancellationToken = default)
    {
        Require(DeviceCapabilities.Test);
        if (channels.Length is < 1 or > TestPatterns.Channels)
            throw new ArgumentOutOfRangeException(nameof(channels), channels.Length, "a test frame has 1 to 512 channels");
        var payload = new byte[1 + channels.Length];
        // Only the low four bits are sent as digital outputs; for example 0xF3 becomes 0x03.
        payload[0] = (byte)(digitalOutputs & 0x0F);
        channels.Span.CopyTo(payload.AsSpan(1));
        var reply = await RequestAsync(153, payload, DefaultTimeout, cancellationToken).ConfigureAwait(false);
        // Only a reply of exactly one byte equal to 1 counts as accepted; an empty or longer reply
        // is a refusal too.
        if (reply.Payload is not [1])
            throw new DeviceTestRefusedException("the Re-Mapper refused the test: it is not activated, and an unactivated Re-Mapper sends nothing");
    }

    public Task StopTestAsync(CancellationToken cancellationToken = default)
        => Has(DeviceCapabilities.Test) ? RequestAsync(153, [], DefaultTimeout, cancellationToken) : Task.CompletedTask;

    /// <summary>
    /// Asks the device to identify itself for <paramref name="seconds"/> (0..60). Returns false when the
    /// firmware does not support the command.
    /// </summary>
    public async Task<bool> IdentifyAsync(int seconds = 5, CancellationToken cancellationToken = default)
    {
        if (!Has(DeviceCapabilities.Identify)) return false;
        // Out-of-range values are clamped, not rejected: 90 becomes 60 and -3 becomes 0.
        await RequestAsync(150, [(byte)Math.Clamp(seconds, 0, 60)], DefaultTimeout, cancellationToken).ConfigureAwait(false);
        return true;
    }

    /// <summary>Sends one command and waits for the reply with its label. One at a time per device; throws
    /// <see cref="DeviceTimeoutException"/> on silence and <see cref="DeviceDisconnectedException"/> once the
    /// transport has closed.</summary>
    public async Task<Frame> RequestAsync(byte label, byte[] payload, TimeSpan timeout, CancellationToken cancellationToken = default)
    {
        // The gate keeps one request in flight per device; matching replies only by label depends
        // on this, since two outstanding requests could share a label.
        await gate.WaitAsync(cancellationToken).ConfigureAwait(false);
        try
        {
            // Continuations run asynchronously so that TrySetResult, called from the transport's
            // receive callback in OnData, does not run the awaiting caller inline on the reader's
            // thread while it is still parsing frames.
            var wait = new TaskCompletionSource<Frame>(TaskCreationOptions.RunContinuationsAsynchronously);
            using (sync.EnterScope())
            {
                if (disconnected)
                    throw new DeviceDisconnectedException($"{PortName} is disconnected");
                // The pending reply and its label are published under the lock before the write,
                // so a reply arriving at once cannot be dropped as unexpected. Checking
                // disconnected under the same lock means OnClosed either sees this request and
                // fails it, or this request sees the flag and never writes.
                pending = wait;
                pendingLabel = label;
            }
            try
            {
                transport.Write(Frame.Encode(label, payload));
                return await wait.Task.WaitAsync(timeout, cancellationToken).ConfigureAwait(false);
            }
            catch (TimeoutException)
            {
                throw new DeviceTimeoutException($"no reply to 0x{label:X2} from {PortName} within {timeout.TotalMilliseconds:0} ms");
            }
            finally
            {
                // Cleared whether the request succeeded, timed out or was cancelled, so a late
                // reply to this label finds nothing pending and is only logged instead of
                // completing the next request.
                using (sync.EnterScope())
                    pending = null;
            }
        }
        finally
        {
            gate.Release();
        }
    }

    public void Dispose()
    {
        // Unhooked before the transport is disposed so no data is parsed into a device being torn
        // down; Closed stays hooked, and OnClosed is called directly afterwards in case the
        // transport raises nothing on Dispose.
        transport.DataReceived -= OnData;
        transport.Dispose();
        OnClosed(null);
    }

    private void Require(DeviceCapabilities capability)
    {
        if (!Has(capability))
            throw new NotSupportedException($"firmware {FirmwareVersion} does not support {capability}; update the firmware");
    }

    private void OnData(byte[] data)
    {
        IReadOnlyList<Frame> frames;
        // The parser keeps partial frames between calls, so it is only pushed under the lock;
        // completing the waiter happens outside the lock so that continuations never run while it
        // is held.
        using (sync.EnterScope())
            frames = parser.Push(data);
        foreach (var frame in frames)
        {
            TaskCompletionSource<Frame>? waiting = null;
            using (sync.EnterScope())
            {
                // A frame whose label differs from the pending request does not complete it; the
                // request keeps waiting for its own label or its timeout.
                if (pending is not null && pendingLabel == frame.Label)
                {
                    waiting = pending;
                    pending = null;
                }
            }
            if (waiting is not null)
                waiting.TrySetResult(frame);
            else // a reply nobody is waiting for, e.g. after its request timed out
                log.LogDebug("Unexpected reply 0x{Label:X2} ({Length} bytes) from {Port}", frame.Label, frame.Payload.Length, PortName);
        }
    }

    private void OnClosed(Exception? reason)
    {
        TaskCompletionSource<Frame>? waiting;
        using (sync.EnterScope())
        {
            // Runs at most once: a transport close followed by Dispose, or a second Dispose,
            // returns here without raising Disconnected again.
            if (disconnected)
                return;
            disconnected = true;
            waiting = pending;
            pending = null;
        }
        // Fails the request in flight with the transport's reason, so a caller learns of the
        // unplug at once instead of waiting out its timeout.
        waiting?.TrySetException(new DeviceDisconnectedException(PortName + " was disconnected", reason));
        Disconnected?.Invoke(this, EventArgs.Empty);
    }

    /// <summary>
    /// Device strings are padded with NULs or spaces, which are trimmed from the end only.
    /// </summary>
    private static string Text(ReadOnlySpan<byte> bytes) => System.Text.Encoding.ASCII.GetString(bytes).TrimEnd('\0', ' ');
}

/// <summary>Installing the udev rule that makes the serial ports usable by a plain user.</summary>
public static class UdevRule
{
    public const string RulePath = "/etc/udev/rules.d/61-jalnetec-remapper.rules";
    private const string PkexecPath = "/usr/bin/pkexec";
    /// <summary>
    /// Exit code pkexec returns when the authentication dialog is dismissed, reported as a cancel
    /// rather than a failure.
    /// </summary>
    private const int PkexecDismissed = 126;

    public static bool CanInstall => OperatingSystem.IsLinux() && File.Exists(PkexecPath);
    public static bool IsInstalled => OperatingSystem.IsLinux() && File.Exists(RulePath);

    /// <summary>
    /// <c>TAG+="uaccess"</c> hands the port to the active local session; <c>MODE="0660"</c> keeps it open to
    /// its owning group as well.
    /// </summary>
    public static string RuleLine(ushort vendorId, ushort productId) =>
        $"SUBSYSTEM==\"tty\", ATTRS{{idVendor}}==\"{vendorId:x4}\", ATTRS{{idProduct}}==\"{productId:x4}\", MODE=\"0660\", TAG+=\"uaccess\"";

    /// <summary>
    /// Opts the same ports out of ModemManager, which would otherwise probe the CDC-ACM ports this program opens.
    /// </summary>
    public static string ModemManagerLine(ushort vendorId, ushort productId) =>
        $"ATTRS{{idVendor}}==\"{vendorId:x4}\", ATTRS{{idProduct}}==\"{productId:x4}\", ENV{{ID_MM_DEVICE_IGNORE}}=\"1\"";

    /// <summary>Writes both rules and has udev apply them to the present serial ports.</summary>
    public static string InstallScript(ushort vendorId, ushort productId)
        => $"printf '%s\\n' '{RuleLine(vendorId, productId)}' '{ModemManagerLine(vendorId, productId)}' > {RulePath}"
           + " && udevadm control --reload-rules && udevadm trigger --subsystem-match=tty --action=change";

    /// <summary>The same command for the user to run themselves, for when pkexec is not available.</summary>
    public static string ManualCommand(ushort vendorId, ushort productId)
        => $"printf '%s\\n' '{RuleLine(vendorId, productId)}' '{ModemManagerLine(vendorId, productId)}' | sudo tee {RulePath}"
           + " && sudo udevadm control --reload-rules && sudo udevadm trigger --subsystem-match=tty --action=change";

    public static string RemapperManualCommand => ManualCommand(RemapperDevice.UsbVendorId, RemapperDevice.UsbProductId);

    public static Task<UdevRuleResult> InstallForRemapperAsync()
        => InstallAsync(RemapperDevice.UsbVendorId, RemapperDevice.UsbProductId);

    /// <summary>
    /// Writes the rule with polkit authentication. Re-running it overwrites the file.
    /// </summary>
    public static async Task<UdevRuleResult> InstallAsync(ushort vendorId, ushort productId)
    {
        if (!CanInstall)
            return UdevRuleResult.Failed;
        var start = new System.Diagnostics.ProcessStartInfo(PkexecPath) { UseShellExecute = false };
        // The script runs through sh -c as one argument, so the redirect into the rules file
        // happens as root rather than as this process.
        start.ArgumentList.Add("/bin/sh");
        start.ArgumentList.Add("-c");
        start.ArgumentList.Add(InstallScript(vendorId, productId));
        try
        {
            using var process = System.Diagnostics.Process.Start(start);
            if (process is null)
                return UdevRuleResult.Failed;
            await process.WaitForExitAsync().ConfigureAwait(false);
            return process.ExitCode switch
            {
                0 => UdevRuleResult.Installed,
                PkexecDismissed => UdevRuleResult.Cancelled,
                _ => UdevRuleResult.Failed,
            };
        }
        catch (Exception ex) when (ex is System.ComponentModel.Win32Exception or InvalidOperationException)
        {
            return UdevRuleResult.Failed;
        }
    }
}

/// <summary>How installing the udev rule ended.</summary>
public enum UdevRuleResult
{
    Installed,
    Cancelled,
    Failed,
}
