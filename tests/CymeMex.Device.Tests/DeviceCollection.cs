namespace CymeMex.Device.Tests;

/// <summary>
/// Tests that run the device stand-in (stubs/DeviceStandIn) on a /dev/ttyACM* path. They run one at a
/// time and apart from the rest, since a DeviceWatcher probes every such path it finds.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class DeviceCollection
{
    public const string Name = "Device";

    private static int last = 40;

    /// <summary>A path of its own for each stand-in, away from ttyACM0 where a real device would be.</summary>
    public static string NextPort() => "/dev/ttyACM" + Interlocked.Increment(ref last);
}
