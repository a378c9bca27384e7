using CymeMex.Device;
using CymeMex.Device.Discovery;
using CymeMex.Device.Transport;
using CymeMex.Stubs;
using CymeMex.ViewModels;

namespace CymeMex.App.Tests;

/// <summary>
/// The tests that run stand-ins run one at a time. Each links its device stand-in in a temp folder
/// of its own, with its boot drive there too: a running app's watcher probes every /dev/ttyACM*.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class StandIns
{
    public const string Name = "Stand-ins";
}

/// <summary>Runs what the view models post at once, under a lock the tests read them under.</summary>
public sealed class Ui : IUiDispatcher
{
    public void Post(Action action)
    {
        lock (this) action();
    }
}

/// <summary>The ports a watcher sees: the names given, each with a Re-Mapper's USB IDs.</summary>
public sealed class Ports(Func<IEnumerable<string>> names) : IUsbSerialPortEnumerator
{
    public IReadOnlyList<UsbSerialPort> GetPorts() =>
        [.. names().Select(name => new UsbSerialPort(name, RemapperDevice.UsbVendorId, RemapperDevice.UsbProductId))];
}

[Collection(StandIns.Name)]
public abstract class StandInTest : IAsyncLifetime
{
    protected readonly string Root = Directory.CreateTempSubdirectory("cymemex-").FullName;
    protected readonly Ui Ui = new();

    protected DeviceStandIn StandIn(string name = "ttyACM0") => new(Path.Combine(Root, name)) { DriveRoot = Root };

    /// <summary>The window's view model with a watcher that scans the given ports every 100 ms.</summary>
    protected MainViewModel Main(Func<IEnumerable<string>> ports, Func<string, IDeviceTransport>? open = null) =>
        new(new DeviceWatcher(new Ports(ports), open, TimeSpan.FromMilliseconds(100)), Ui);

    protected async Task Until(Func<bool> condition)
    {
        for (var limit = DateTime.UtcNow.AddSeconds(30); ; await Task.Delay(50))
        {
            lock (Ui)
            {
                if (condition()) return;
            }
            Assert.True(DateTime.UtcNow < limit, "timed out");
        }
    }

    public virtual Task InitializeAsync() => Task.CompletedTask;

    public virtual Task DisposeAsync()
    {
        Directory.Delete(Root, true);
        return Task.CompletedTask;
    }
}
