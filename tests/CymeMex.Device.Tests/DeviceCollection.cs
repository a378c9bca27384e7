using CymeMex.Stubs;

namespace CymeMex.Device.Tests;

/// <summary>
/// Tests that run the device stand-in (stubs/DeviceStandIn) run one at a time. Each links its stand-ins
/// in a temp folder of its own, with their boot drives there too (the test of the machine's port list
/// takes one /dev name no device has), so a Re-Mapper or a stand-in on /dev/ttyACM* is left alone.
/// </summary>
[CollectionDefinition(Name, DisableParallelization = true)]
public sealed class DeviceCollection
{
    public const string Name = "Device";
}

[Collection(DeviceCollection.Name)]
public abstract class StandInTest : IDisposable
{
    protected readonly string Root = Directory.CreateTempSubdirectory("remapper-").FullName;

    protected DeviceStandIn StandIn(string name = "ttyACM0") => new(Path.Combine(Root, name)) { DriveRoot = Root };

    public void Dispose() => Directory.Delete(Root, true);
}
