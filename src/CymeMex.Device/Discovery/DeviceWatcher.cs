using Microsoft.Extensions.Logging;

namespace CymeMex.Device.Discovery;

/// <summary>
/// Keeps track of the Re-Mappers plugged into the machine. Serial ports don't announce their
/// arrival, so it asks <see cref="IUsbSerialPortEnumerator"/> once a second and opens what it
/// doesn't know about, cheaply: only the ports whose USB IDs are a Re-Mapper's, or whose USB IDs
/// the operating system doesn't know, are opened at all.
/// Whatever answers as a Re-Mapper is one.
/// </summary>
public sealed class DeviceWatcher : IAsyncDisposable
{
    private static readonly TimeSpan ProbeTimeout = TimeSpan.FromSeconds(4);
    private static readonly TimeSpan RetryRejected = TimeSpan.FromSeconds(5);

    private readonly ILogger log = AppLog.For<DeviceWatcher>();
    private readonly IUsbSerialPortEnumerator enumerator;
    private readonly Func<string, Transport.IDeviceTransport> openTransport;
    private readonly TimeSpan interval;
    private readonly TimeProvider time;

    private readonly Lock sync = new();
    private readonly Dictionary<string, RemapperDevice> devices = new(StringComparer.Ordinal);
    // Ports that were probed but are not Re-Mappers, with when they were tried:
    // a machine with a GPS module on a serial port must not be opened all the time.
    private readonly Dictionary<string, DateTimeOffset> rejected = new(StringComparer.Ordinal);
    // Ports that stay off while a multi-step operation — a firmware install — takes them apart.
    private readonly HashSet<string> paused = new(StringComparer.Ordinal);

    private CancellationTokenSource? loop;
    private Task? loopTask;

    public DeviceWatcher(
        IUsbSerialPortEnumerator? enumerator = null,
        Func<string, Transport.IDeviceTransport>? openTransport = null,
        TimeSpan? interval = null,
        TimeProvider? time = null)
    {
        this.enumerator = enumerator ?? new UsbSerialPorts();
        this.openTransport = openTransport ?? (static name => Transport.SerialTransport.Open(name));
        this.interval = interval ?? TimeSpan.FromSeconds(1);
        this.time = time ?? TimeProvider.System;
    }

    public event EventHandler<RemapperDevice>? DeviceArrived;

    public event EventHandler<RemapperDevice>? DeviceRemoved;

    /// <summary>
    /// A candidate port that could not be opened. Raised again on every retry of the port;
    /// whoever shows this to the user should say something once.
    /// </summary>
    public event EventHandler<PortProbeFailure>? PortOpenFailed;

    public IReadOnlyList<RemapperDevice> Devices
    {
        // Returns a copy so callers can iterate without holding the lock.
        get { lock (sync) { return [.. devices.Values]; } }
    }

    /// <summary>Scans once at once and then once every <see cref="interval"/>.</summary>
    public void Start()
    {
        // A second call while running is ignored; Start is not thread-safe against itself.
        if (loop is not null)
        {
            return;
        }
        var cancellation = new CancellationTokenSource();
        loop = cancellation;
        var token = cancellation.Token;
        loopTask = Task.Run(async () =>
        {
            while (!token.IsCancellationRequested)
            {
                try
                {
                    await ScanAsync(token).ConfigureAwait(false);
                    await Task.Delay(interval, time, token).ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    break;
                }
                catch (Exception e)
                {
                    log.LogWarning(e, "Device scan failed");
                }
            }
        }, token);
    }

    /// <summary>
    /// Leaves a port alone while an operation such as a firmware install restarts the device
    /// into its boot loader and back; scans don't probe it until <see cref="Resume"/>.
    /// </summary>
    public void Pause(string portName)
    {
        lock (sync)
        {
            paused.Add(portName);
        }
    }

    /// <summary>Lets scans probe the port again at once, forgetting an earlier rejection.</summary>
    public void Resume(string portName)
    {
        lock (sync)
        {
            paused.Remove(portName);
            // Clearing the rejection matters because a device coming back from a restart may have
            // been probed and rejected while it was away.
            rejected.Remove(portName);
        }
    }

    /// <summary>One round: reconciles what's there with what was found before, and probes what's new.</summary>
    public async Task ScanAsync(CancellationToken cancellationToken = default)
    {
        var available = enumerator.GetPorts();
        // Ports with no known Vendor ID are probed as well, since the OS may not report IDs for a
        // Re-Mapper.
        var candidates = available.Where(p => p.IsRemapperCandidate || p.VendorId is null)
            .Select(p => p.PortName).ToHashSet(StringComparer.Ordinal);
        var now = time.GetUtcNow();
        List<RemapperDevice> stale;
        List<string> toProbe;
        lock (sync)
        {
            // A device is dropped when its port vanished or its connection closed, even if it is
            // still listed.
            stale = [.. devices.Where(d => !candidates.Contains(d.Key) || !d.Value.IsConnected).Select(d => d.Value)];
            foreach (var device in stale)
            {
                devices.Remove(device.PortName);
            }
            foreach (var port in rejected.Keys.Where(p => !candidates.Contains(p)).ToList())
            {
                rejected.Remove(port);
            }
            // Ordinal ordering makes the probe order the same from scan to scan.
            toProbe = [.. candidates.Where(p => !devices.ContainsKey(p) && !paused.Contains(p)
                && (!rejected.TryGetValue(p, out var at) || now - at >= RetryRejected)).Order(StringComparer.Ordinal)];
        }
        // Disposal and events run outside the lock so handlers can call back into the watcher.
        foreach (var device in stale)
        {
            Remove(device);
        }
        foreach (var port in toProbe)
        {
            // Probes run one after another, so one slow port delays the others by up to
            // ProbeTimeout.
            var candidate = await ProbeAsync(port, cancellationToken).ConfigureAwait(false);
            if (candidate is null)
            {
                lock (sync)
                {
                    // The rejection time is taken after the probe, so RetryRejected counts from
                    // when it failed.
                    rejected[port] = time.GetUtcNow();
                }
                continue;
            }
            lock (sync)
            {
                devices[port] = candidate;
            }
            // The handler is attached after the device is stored, so OnDisconnected finds it in
            // the dictionary.
            candidate.Disconnected += OnDisconnected;
            DeviceArrived?.Invoke(this, candidate);
        }
    }

    /// <returns>
    /// The open device if the port is one, otherwise <see langword="null"/>: either it did not
    /// answer as a Re-Mapper in time, or it could not be opened. <see cref="PortOpenFailed" />
    /// reports an open that was refused.
    /// </returns>
    private async Task<RemapperDevice?> ProbeAsync(string port, CancellationToken cancellationToken)
    {
        // Opening and connecting do their own I/O and resist cancellation, and can outlive the
        // caller's limit by a transport timeout. When that happens the task is abandoned —
        // otherwise the device it may open later would be thrown away with the transport — and
        // disposed from its continuation instead.
        var probe = Task.Run(() => RemapperDevice.ConnectAsync(openTransport(port), cancellationToken), cancellationToken);
        try
        {
            return await probe.WaitAsync(ProbeTimeout, cancellationToken).ConfigureAwait(false);
        }
        catch (TimeoutException)
        {
            log.LogWarning("No answer from {Port} within {Timeout} s", port, ProbeTimeout.TotalSeconds);
            // Only a probe that later succeeds yields a device to dispose; a probe that later
            // fails leaves nothing open.
            _ = probe.ContinueWith(
                t => t.Result.Dispose(), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
        }
        // Disposing the watcher cancels the wait, not the probe: a device the probe opens later is
        // disposed the same way, and the cancellation goes on to the scan loop.
        catch (OperationCanceledException)
        {
            _ = probe.ContinueWith(
                t => t.Result.Dispose(), CancellationToken.None, TaskContinuationOptions.OnlyOnRanToCompletion, TaskScheduler.Default);
            throw;
        }
        // The port exists but another program has it open, or the user may not open it at all.
        catch (UnauthorizedAccessException e)
        {
            // Asked only after the open failed, so the check never takes a port itself.
            var held = PortAccess.IsHeldByAnotherProgram(port);
            log.LogInformation("{Port} could not be opened ({Reason}): {Message}",
                port, held ? "another program has it open" : "access refused", e.Message);
            PortOpenFailed?.Invoke(this, new PortProbeFailure(port, e, HeldByAnotherProgram: held));
        }
        catch (Exception e) when (e is not OperationCanceledException)
        {
            log.LogInformation("{Port} is not a Re-Mapper (or not available): {Message}", port, e.Message);
        }
        return null;
    }

    private void OnDisconnected(object? sender, EventArgs e)
    {
        if (sender is not RemapperDevice device)
        {
            return;
        }
        var removed = false;
        lock (sync)
        {
            // Only once: the user may have closed the device already.
            if (devices.TryGetValue(device.PortName, out var known) && ReferenceEquals(known, device))
            {
                removed = devices.Remove(device.PortName);
            }
        }
        if (removed)
        {
            Remove(device);
        }
    }

    private void Remove(RemapperDevice device)
    {
        // Unsubscribing first stops Dispose from raising Disconnected back into this watcher.
        device.Disconnected -= OnDisconnected;
        device.Dispose();
        log.LogInformation("Re-Mapper on {Port} removed", device.PortName);
        DeviceRemoved?.Invoke(this, device);
    }

    public async ValueTask DisposeAsync()
    {
        if (loop is not null)
        {
            await loop.CancelAsync().ConfigureAwait(false);
            if (loopTask is not null)
            {
                try
                {
                    await loopTask.ConfigureAwait(false);
                }
                catch (OperationCanceledException)
                {
                    // Normal shutdown.
                }
            }
            loop.Dispose();
        }
        // Devices is a copy, so disposing while iterating is allowed; the dictionary itself is not
        // cleared.
        foreach (var device in Devices)
        {
            device.Disconnected -= OnDisconnected;
            device.Dispose();
        }
    }
}
