namespace CymeMex.Device.Firmware;

/// <summary>
/// Installs a UF2 image on a Re-Mapper: restarts it into its boot loader, waits for the "RPI-RP2"
/// drive to appear, copies the image onto it. The RP2040 programs the flash and restarts by
/// itself; that is why copying a .uf2 with a file manager is all it takes.
/// </summary>
public sealed class FirmwareUpdater(
    Func<IReadOnlyList<BootDrive>>? findDrives = null,
    TimeSpan? driveTimeout = null,
    TimeSpan? pollInterval = null)
{
    /// <summary>How long the device gets to drop off the bus after it was asked to restart.</summary>
    private static readonly TimeSpan LeaveTimeout = TimeSpan.FromSeconds(5);

    private readonly Func<IReadOnlyList<BootDrive>> findDrives = findDrives ?? BootDrives.Find;
    private readonly TimeSpan driveTimeout = driveTimeout ?? TimeSpan.FromSeconds(30);
    private readonly TimeSpan pollInterval = pollInterval ?? TimeSpan.FromMilliseconds(250);

    /// <summary>
    /// Restarts <paramref name="device"/> into its boot loader, waits for the drive to appear and
    /// copies <paramref name="uf2"/> onto it. <paramref name="progress"/> receives one line per step.
    /// </summary>
    /// <exception cref="NotSupportedException">The device can't restart into its boot loader; the user has to hold BOOTSEL instead.</exception>
    /// <exception cref="BootDriveNotFoundException">No boot drive showed up in time.</exception>
    public async Task<BootDrive> InstallAsync(
        RemapperDevice device,
        byte[] uf2,
        string fileName,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!Uf2.IsUf2(uf2))
        {
            throw new InvalidDataException($"{fileName} is not a UF2 file");
        }
        // Drives present before the restart don't count.
        var before = findDrives().Select(d => d.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);

        progress?.Report("Restarting the Re-Mapper into its boot loader…");
        if (!await device.RebootToBootloaderAsync(cancellationToken).ConfigureAwait(false))
        {
            throw new NotSupportedException("this firmware can't restart into its boot loader; hold BOOTSEL while plugging in instead");
        }
        // The restart is acknowledged before it happens.
        if (!await LeftTheBusAsync(device, cancellationToken).ConfigureAwait(false))
        {
            throw new InvalidOperationException("the Re-Mapper did not restart into its boot loader");
        }

        progress?.Report("Waiting for its boot drive…");
        var drive = await WaitForDriveAsync(before, cancellationToken).ConfigureAwait(false);

        await CopyAsync(drive, uf2, fileName, progress, cancellationToken).ConfigureAwait(false);
        return drive;
    }

    /// <summary>
    /// Writes <paramref name="uf2"/> onto <paramref name="drive"/> and lets the boot loader take it
    /// from there. The RP2040 programs the flash and restarts on its own the moment the last
    /// sector lands — a copy that ends with an error or with a racing eject is still a success.
    /// </summary>
    public static async Task CopyAsync(
        BootDrive drive,
        byte[] uf2,
        string fileName,
        IProgress<string>? progress = null,
        CancellationToken cancellationToken = default)
    {
        if (!Uf2.IsUf2(uf2))
        {
            throw new InvalidDataException($"{fileName} is not a UF2 file");
        }
        progress?.Report($"Copying {fileName} to {drive.Path}…");
        // FileStream writes block, so the copy runs on the thread pool; cancellation stops it only
        // before it starts.
        await Task.Run(() => Copy(uf2, Path.Combine(drive.Path, fileName)), cancellationToken).ConfigureAwait(false);
    }

    /// <summary>
    /// A bounded, unbuffered write with a flush to the device, so a copy that ends with the drive
    /// vanishing is not treated as a failure.
    /// </summary>
    private static void Copy(byte[] uf2, string target)
    {
        try
        {
            using var stream = new FileStream(
                target, FileMode.Create, FileAccess.Write, FileShare.None, 4096, FileOptions.WriteThrough);
            stream.Write(uf2.AsSpan());
            stream.Flush(flushToDisk: true);
        }
        catch (IOException) when (File.Exists(target) || !Directory.Exists(Path.GetDirectoryName(target)))
        {
            // Most of the data went through and the device restarted while the copy ran.
        }
    }

    /// <summary>
    /// Waits for the device to stop answering, so the boot drive that shows up afterwards is the
    /// one this device has. A device that cannot restart itself never stops answering.
    /// </summary>
    private async Task<bool> LeftTheBusAsync(RemapperDevice device, CancellationToken cancellationToken)
    {
        var limit = DateTime.UtcNow + LeaveTimeout;
        while (DateTime.UtcNow < limit)
        {
            // The delay comes first, so a device that reacts within one interval is still seen as
            // gone on the first check.
            await Task.Delay(pollInterval, cancellationToken).ConfigureAwait(false);
            if (!device.IsConnected)
            {
                return true;
            }
            // A device that stopped talking without the port closing is gone too.
            try
            {
                // A reply means the device is still running its firmware, so polling continues
                // until LeaveTimeout.
                await device.GetStatusAsync(cancellationToken).ConfigureAwait(false);
            }
            catch (Exception e) when (e is Transport.DeviceDisconnectedException
                or Transport.DeviceTimeoutException or ObjectDisposedException or Transport.DeviceProtocolException)
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>The boot drives that are there right now, before the restart is asked for.</summary>
    public HashSet<string> CurrentDrives() =>
        findDrives().Select(d => d.Path).ToHashSet(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// The first boot drive that is not in <paramref name="before"/>, polled until
    /// <see cref="driveTimeout"/>.
    /// </summary>
    public async Task<BootDrive> WaitForDriveAsync(HashSet<string> before, CancellationToken cancellationToken)
    {
        var limit = DateTime.UtcNow + driveTimeout;
        while (DateTime.UtcNow < limit)
        {
            await Task.Delay(pollInterval, cancellationToken).ConfigureAwait(false);
            // Only a path missing from the earlier snapshot counts, so a boot drive that was
            // already mounted is never chosen.
            var drive = findDrives().FirstOrDefault(d => !before.Contains(d.Path));
            if (drive is not null)
            {
                return drive;
            }
        }
        throw new BootDriveNotFoundException($"no boot drive (RPI-RP2) appeared within {driveTimeout.TotalSeconds:0} s");
    }
}

/// <summary>No boot drive showed up after the device asked to restart into it.</summary>
public sealed class BootDriveNotFoundException(string message) : Exception(message);
