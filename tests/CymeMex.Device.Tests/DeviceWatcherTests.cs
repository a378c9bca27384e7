/*
 * Drives DeviceWatcher by hand, one ScanAsync at a time, over three listed ports: one with the
 * Re-Mapper's USB IDs, one with none and one with other IDs. Open records every port opened, can
 * refuse locked ports and hands out FakeTransport objects that answer like a Re-Mapper only on the
 * first path. Clock is moved by hand to cross the five-second wait before a rejected port is tried
 * again.
 */
using System.Text;
using CymeMex.Device.Discovery;
using CymeMex.Device.Protocol;
using CymeMex.Device.Transport;
using Xunit;

namespace CymeMex.Device.Tests;

public class DeviceWatcherTests
{
    /// <summary>
    /// These paths do not exist, which the last test relies on to see HeldByAnotherProgram false.
    /// </summary>
    private const string Remapper = "/nonexistent/ttyACM0";
    private const string Unknown = "/nonexistent/ttyACM1";
    private const string Bridge = "/nonexistent/ttyUSB0";

    private sealed class Ports : IUsbSerialPortEnumerator
    {
        public List<UsbSerialPort> List { get; } =
        [
            new(Remapper, RemapperDevice.UsbVendorId, RemapperDevice.UsbProductId),
            new(Unknown, null, null),
            new(Bridge, 0x0403, 0x6001),
        ];

        public IReadOnlyList<UsbSerialPort> GetPorts() => [.. List];
    }

    private sealed class Clock : TimeProvider
    {
        public DateTimeOffset Now { get; set; } = new(2025, 1, 1, 0, 0, 0, TimeSpan.Zero);

        public override DateTimeOffset GetUtcNow() => Now;
    }

    /// <summary>Answers the connect handshake as a Re-Mapper would, or as another serial device.</summary>
    private sealed class FakeTransport(string name, bool isRemapper) : IDeviceTransport
    {
        /// <summary>
        /// Gathers written bytes and yields each whole frame; the label 77 reply is the only one
        /// that differs between the two kinds of port.
        /// </summary>
        private readonly FrameParser parser = new();

        public string Name => name;
        public bool Disposed { get; private set; }

        public event Action<byte[]>? DataReceived;
        public event Action<Exception?>? Closed;

        public void Write(byte[] data)
        {
            foreach (var frame in parser.Push(data))
            {
                byte[]? reply = (frame.Label, isRemapper) switch
                {
                    (77, true) => [0x4C, 0x07, .. "Test"u8],
                    (77, false) => [0x00, 0x00],
                    (78, _) => [0, 0, .. Encoding.ASCII.GetBytes(RemapperDevice.NamePrefix + " X")],
                    (10, _) => Convert.FromHexString("0011223344556677" + "0302"),
                    (11, _) => new byte[9],
                    _ => null,
                };
                if (reply is not null)
                {
                    DataReceived?.Invoke(Frame.Encode(frame.Label, reply));
                }
            }
        }

        /// <summary>
        /// Raises Closed as an unplug would but leaves Disposed false, so a true Disposed shows
        /// what the watcher itself did.
        /// </summary>
        public void Close() => Closed?.Invoke(new IOException("unplugged"));

        public void Dispose() => Disposed = true;
    }

    private readonly Ports ports = new();
    private readonly Clock clock = new();
    private readonly List<string> opened = [];
    private readonly Dictionary<string, FakeTransport> transports = [];
    private readonly HashSet<string> locked = [];
    private readonly DeviceWatcher watcher;

    public DeviceWatcherTests()
    {
        watcher = new DeviceWatcher(ports, Open, time: clock);
    }

    private IDeviceTransport Open(string port)
    {
        // The lock keeps the list and dictionary whole should ports be opened from several
        // threads; the dictionary keeps the newest transport per port.
        lock (opened)
        {
            opened.Add(port);
            if (locked.Contains(port))
            {
                throw new UnauthorizedAccessException("busy");
            }
            return transports[port] = new FakeTransport(port, port == Remapper);
        }
    }

    [Fact]
    public async Task Scan_opens_only_candidates_and_keeps_what_answers()
    {
        var arrived = new List<RemapperDevice>();
        watcher.DeviceArrived += (_, d) => arrived.Add(d);
        await watcher.ScanAsync();

        // The port with other USB IDs is never opened, while the one without IDs is opened,
        // rejected and its transport disposed.
        Assert.Equal([Remapper, Unknown], opened);
        var device = Assert.Single(arrived);
        Assert.Equal(Remapper, device.PortName);
        Assert.Equal("0011223344556677", device.Identity.Serial);
        Assert.Equal([device], watcher.Devices);
        Assert.True(transports[Unknown].Disposed);
    }

    /// <summary>
    /// The first scan opens two ports and keeps the Re-Mapper, so only the rejected one can reopen:
    /// 4.9 s later opened still has 2 entries, 5 s later 3.
    /// </summary>
    [Theory]
    [InlineData(4.9, false)]
    [InlineData(5, true)]
    public async Task Rejected_port_is_retried_after_five_seconds(double seconds, bool retried)
    {
        await watcher.ScanAsync();
        clock.Now += TimeSpan.FromSeconds(seconds);
        await watcher.ScanAsync();
        Assert.Equal(retried ? 3 : 2, opened.Count);
    }

    [Fact]
    public async Task Rejection_is_forgotten_when_the_port_goes_away()
    {
        // Dropping the port from the list clears its rejection, so it is opened again at once
        // without the clock moving.
        await watcher.ScanAsync();
        var unknown = ports.List[1];
        ports.List.Remove(unknown);
        await watcher.ScanAsync();
        ports.List.Add(unknown);
        await watcher.ScanAsync();
        Assert.Equal([Remapper, Unknown, Unknown], opened);
    }

    [Fact]
    public async Task Paused_port_is_not_probed_until_resumed_which_forgets_rejection()
    {
        await watcher.ScanAsync();
        Assert.Single(watcher.Devices);
        // With both paused, closing the Re-Mapper removes it at once and a scan a minute later
        // opens nothing. After Resume the clock goes back, so the retry wait has not passed and
        // the unknown port reopens only because Resume forgot its rejection.
        watcher.Pause(Unknown);
        watcher.Pause(Remapper);
        transports[Remapper].Close();
        Assert.Empty(watcher.Devices);
        clock.Now += TimeSpan.FromMinutes(1);
        await watcher.ScanAsync();
        Assert.Equal(2, opened.Count);

        watcher.Resume(Remapper);
        watcher.Resume(Unknown);
        clock.Now -= TimeSpan.FromMinutes(1);
        await watcher.ScanAsync();
        Assert.Equal([Remapper, Unknown, Remapper, Unknown], opened);
        Assert.Single(watcher.Devices);
    }

    [Fact]
    public async Task Device_is_removed_when_its_port_vanishes_or_closes()
    {
        var removed = new List<RemapperDevice>();
        watcher.DeviceRemoved += (_, d) => removed.Add(d);
        await watcher.ScanAsync();
        var first = watcher.Devices[0];

        // Close removes the device without a scan; the next scan probes the still listed port and
        // makes a new device object, and dropping the port then removes that one and disposes its
        // transport.
        transports[Remapper].Close();
        Assert.Equal([first], removed);
        Assert.False(first.IsConnected);

        await watcher.ScanAsync(); // still listed: probed again
        var second = Assert.Single(watcher.Devices);
        Assert.NotSame(first, second);

        ports.List.RemoveAt(0);
        await watcher.ScanAsync();
        Assert.Equal([first, second], removed);
        Assert.Empty(watcher.Devices);
        Assert.True(transports[Remapper].Disposed);
    }

    [Fact]
    public async Task Refused_open_is_reported_on_each_retry()
    {
        // Each refused open is reported once per retry, five seconds apart, with the exception the
        // opener threw.
        locked.Add(Remapper);
        var failures = new List<PortProbeFailure>();
        watcher.PortOpenFailed += (_, f) => failures.Add(f);
        await watcher.ScanAsync();
        clock.Now += TimeSpan.FromSeconds(5);
        await watcher.ScanAsync();

        Assert.Equal(2, failures.Count);
        Assert.All(failures, f => Assert.Equal(Remapper, f.PortName));
        Assert.IsType<UnauthorizedAccessException>(failures[0].Error);
        Assert.False(failures[0].HeldByAnotherProgram); // the path does not exist
        Assert.Empty(watcher.Devices);
    }
}
