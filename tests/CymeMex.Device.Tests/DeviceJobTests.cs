/*
 * Runs the device jobs against a device started by StandIn() and connected through
 * SerialTransport.Open and RemapperDevice.ConnectAsync. xUnit makes a new instance for each test,
 * with its own Root folder, so InitializeAsync starts and connects a fresh device every time and
 * nothing one test writes, saves or starts reaches another. The mapping and settings tests check
 * each step twice, once by reading values back and once by the unsaved flags in GetStatusAsync.
 */
using CymeMex.Device.Discovery;
using CymeMex.Device.Mappings;
using CymeMex.Device.Protocol;
using CymeMex.Device.Test;
using CymeMex.Device.Transport;
using CymeMex.Stubs;

namespace CymeMex.Device.Tests;

/// <summary>The device jobs on a stand-in, through SerialTransport and RemapperDevice as the watcher connects them.</summary>
public sealed class DeviceJobTests : StandInTest, IAsyncLifetime
{
    private DeviceStandIn standIn = null!;
    private RemapperDevice device = null!;

    /// <summary>
    /// The device is started and stored before the connect; if Start or ConnectAsync throws, the
    /// device field stays null.
    /// </summary>
    public async Task InitializeAsync() => device = await RemapperDevice.ConnectAsync(SerialTransport.Open((standIn = StandIn().Start()).Link));

    /// <summary>
    /// The null-conditional calls cover an InitializeAsync that failed part way, and the connection
    /// is disposed before the device it talks to.
    /// </summary>
    public Task DisposeAsync()
    {
        device?.Dispose();
        standIn?.Dispose();
        return Task.CompletedTask;
    }

    [Fact]
    public async Task Mapping_is_written_whole_and_by_entry_and_read_back()
    {
        // A new device starts one-to-one; the whole table is then written, channel 512 is changed
        // alone, and the read-back must equal a local copy given the same two changes.
        Assert.True((await device.ReadMappingAsync()).SameAs(Mapping.OneToOne()));
        var mapping = Mapping.OneToOne();
        mapping.Set(1, MappingEntry.Fixed(9));
        await device.WriteMappingAsync(mapping);
        await device.WriteMappingEntryAsync(512, MappingEntry.Digital(2, 30, inverted: true));
        mapping.Set(512, MappingEntry.Digital(2, 30, inverted: true));
        Assert.True((await device.ReadMappingAsync()).SameAs(mapping));
        Assert.True((await device.GetStatusAsync()).MappingUnsaved);
    }

    [Fact]
    public async Task Mapping_is_saved_and_reverted_to_the_saved_one()
    {
        await device.WriteMappingEntryAsync(1, MappingEntry.Fixed(5));
        // Saving clears the unsaved flag; the revert drops the unsaved change to channel 2, keeps
        // the saved one on channel 1 and leaves nothing unsaved.
        await device.SaveMappingAsync();
        Assert.False((await device.GetStatusAsync()).MappingUnsaved);
        await device.WriteMappingEntryAsync(2, MappingEntry.Fixed(6));
        await device.RevertMappingAsync();
        var mapping = await device.ReadMappingAsync();
        Assert.Equal(MappingEntry.Fixed(5), mapping[1]);
        Assert.True(mapping[2].IsOneToOne(2));
        Assert.False((await device.GetStatusAsync()).MappingUnsaved);
    }

    [Fact]
    public async Task Status_and_snapshots_show_the_input_through_the_mapping()
    {
        var mapping = Mapping.OneToOne();
        mapping.Set(1, MappingEntry.Input(10));
        mapping.Set(2, MappingEntry.Fixed(77));
        mapping.Set(3, MappingEntry.Digital(1, 200));
        mapping.Set(4, MappingEntry.Digital(1, 99, inverted: true));
        await device.WriteMappingAsync(mapping);
        // The input moves on every frame: read until the status and the three snapshots are of one frame.
        DeviceStatus status;
        FrameSnapshot input, mapped, output;
        // At most 50 rounds: if the reads never line up, the loop ends and the Equal below fails
        // instead of waiting forever.
        var tries = 0;
        do
        {
            status = await device.GetStatusAsync();
            input = await device.GetSnapshotAsync(SnapshotSource.Input);
            mapped = await device.GetSnapshotAsync(SnapshotSource.Mapped);
            output = await device.GetSnapshotAsync(SnapshotSource.Output2);
        }
        while (new[] { input.Sequence, mapped.Sequence, output.Sequence }.Any(s => s != status.Input1.Frames) && ++tries < 50);

        Assert.Equal(status.Input1.Frames, output.Sequence);
        Assert.True(status.Input1.IsActive);
        Assert.True(status.Uptime > TimeSpan.Zero);
        Assert.True(status.MappingUnsaved);
        Assert.False(status.IsLicensed);
        Assert.Equal(512, input.Channels.Length);
        var on = status.DigitalInput(1)!.Value;
        // Channel 1 takes input channel 10, index 9; channel 2 is fixed at 77; channel 3 is 200
        // when digital input 1 is on, else 0; channel 4 is inverted, 0 when on, else 99; channels
        // 5 to 512 pass through. With input 1 off the first four are [input[9], 77, 0, 99].
        byte[] expected = [input.Channels[9], 77, (byte)(on ? 200 : 0), (byte)(on ? 0 : 99), .. input.Channels[4..]];
        Assert.Equal(expected, mapped.Channels);
        Assert.Equal(expected, output.Channels);
        // Not activated, the device sends nothing on its output.
        Assert.False(output.OutputEnabled);
    }

    [Fact]
    public async Task Settings_are_read_set_saved_and_reset_to_defaults()
    {
        var settings = await device.GetSettingDescriptorsAsync();
        Assert.Equal(settings.Select(s => s.Default), await Values());
        // Each setting goes to its Max, or to its Min where the default is already Max, so each
        // value differs from its default unless Min equals Max.
        var changed = settings.Select(s => (s, s.Default == s.Max ? s.Min : s.Max)).ToList();
        Assert.True((await device.SetSettingValuesAsync(changed)).Ok);
        Assert.Equal(changed.Select(c => c.Item2), await Values());
        Assert.True((await device.GetStatusAsync()).SettingsUnsaved);
        Assert.True(await device.SaveSettingsAsync());
        Assert.False((await device.GetStatusAsync()).SettingsUnsaved);
        await device.ResetSettingsAsync();
        Assert.Equal(settings.Select(s => s.Default), await Values());
        Assert.True((await device.GetStatusAsync()).SettingsUnsaved);

        async Task<IEnumerable<uint>> Values()
        {
            var values = await device.GetSettingValuesAsync();
            return settings.Select(s => values[s.Id]);
        }
    }

    [Theory]
    [InlineData(true, SetSettingsStatus.UnknownSetting)]
    [InlineData(false, SetSettingsStatus.OutOfRange)]
    public async Task Settings_refuse_an_unknown_id_or_a_value_out_of_range_and_keep_all(bool unknown, SetSettingsStatus refusal)
    {
        var settings = await device.GetSettingDescriptorsAsync();
        var valid = settings[0];
        // Takes the first setting whose Max is below the largest number its Size in bytes holds,
        // so Max + 1 still fits: for Size 1 that limit is 255, and a Max of 100 is sent as 101.
        // The unknown case sends the same descriptor under Id 200.
        var bad = settings.First(s => s.Max < (1UL << 8 * s.Size) - 1);
        (SettingDescriptor, uint) wrong = unknown ? (bad with { Id = 200 }, bad.Default) : (bad, bad.Max + 1);
        // The valid change is first in the batch; the refusal must name the wrong entry's Id and
        // the valid setting must keep its default, so none of a refused batch is applied.
        var result = await device.SetSettingValuesAsync([(valid, valid.Default == valid.Max ? valid.Min : valid.Max), wrong]);
        Assert.Equal(refusal, result.Status);
        Assert.Equal(wrong.Item1.Id, result.Id);
        Assert.Equal(valid.Default, (await device.GetSettingValuesAsync())[valid.Id]);
    }

    [Fact]
    public async Task Identify_runs_for_the_seconds_asked()
    {
        // Without an argument identifying starts; a duration of 0 stops it.
        Assert.True(await device.IdentifyAsync());
        Assert.True((await device.GetStatusAsync()).Identifying);
        Assert.True(await device.IdentifyAsync(0));
        Assert.False((await device.GetStatusAsync()).Identifying);
    }

    [Fact]
    public async Task Test_is_refused_while_not_activated()
    {
        // The refused test leaves no test running and all digital outputs off.
        await Assert.ThrowsAsync<DeviceTestRefusedException>(() => device.SendTestAsync(0x0F, new byte[512]));
        var status = await device.GetStatusAsync();
        Assert.False(status.TestActive);
        Assert.Equal((byte)0, status.DigitalOutputs);
    }

    [Theory]
    [InlineData(true, "signature invalid")]
    [InlineData(false, "not for this device")]
    public async Task License_is_not_activated_and_a_stored_record_is_refused(bool forThisBoard, string reason)
    {
        var license = await device.GetLicenseAsync();
        Assert.Equal(DeviceLicenseState.NotActivated, license.State);
        Assert.Equal(device.Identity.Serial, license.UniqueIdHex);
        // Only the offsets set below are filled; with the device's own unique ID the record must
        // fail as "signature invalid", with eight zero bytes instead it must fail as "not for this
        // device".
        var record = new byte[DeviceLicenseRecord.Size];
        "DCLI"u8.CopyTo(record);
        record[4] = 1;
        record[6] = DeviceLicenseRecord.JalneTecPico2;
        (forThisBoard ? license.UniqueId : new byte[8]).CopyTo(record, 8);
        record[16] = (byte)DeviceLicenseRecord.FeatureRemapper;
        var refused = await Assert.ThrowsAsync<DeviceLicenseException>(() => device.StoreLicenseAsync(record));
        Assert.Contains(reason, refused.Message);
        Assert.False((await device.GetLicenseAsync()).IsValid);
        Assert.False(device.Identity.IsLicensed);
    }
}

/// <summary>Finding the stand-in with DeviceWatcher and SerialTransport, as the app does.</summary>
public sealed class DeviceDiscoveryTests : StandInTest
{
    /// <summary>The ports the watcher sees: those the list gives.</summary>
    private sealed class Ports(Func<IEnumerable<UsbSerialPort>> list) : IUsbSerialPortEnumerator
    {
        public IReadOnlyList<UsbSerialPort> GetPorts() => [.. list()];
    }

    [Fact]
    public async Task Watcher_finds_the_device_and_drops_it_when_it_leaves()
    {
        // The machine's own port list, as the app's watcher reads it, with only this test's port left in:
        // a /dev name no real device takes, so what else is plugged in is neither probed nor replaced.
        var standIn = new DeviceStandIn("/dev/ttyACM-cymemex-test") { DriveRoot = Root }.Start();
        // Reads the machine's list through UsbSerialPorts but keeps only the port named as the
        // device's Link.
        await using var watcher = new DeviceWatcher(
            new Ports(() => new UsbSerialPorts().GetPorts().Where(p => p.PortName == standIn.Link)), interval: TimeSpan.FromMilliseconds(100));
        var arrived = new TaskCompletionSource<RemapperDevice>();
        var removed = new TaskCompletionSource<RemapperDevice>();
        watcher.DeviceArrived += (_, d) => arrived.TrySetResult(d);
        watcher.DeviceRemoved += (_, d) => removed.TrySetResult(d);
        RemapperDevice device;
        // Leaving this block disposes the device, which makes the watcher remove what it found;
        // Assert.Same shows it is the very object that arrived.
        using (standIn)
        {
            watcher.Start();
            device = await arrived.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.Equal(standIn.Serial, device.Identity.Serial);
            Assert.StartsWith(RemapperDevice.NamePrefix, device.Name);
            Assert.False(device.RequiresFirmwareUpdate);
        }
        Assert.Same(device, await removed.Task.WaitAsync(TimeSpan.FromSeconds(10)));
    }

    /// <summary>
    /// One case has a foreign ESTA ID with a Re-Mapper name, the other the Re-Mapper ESTA ID with
    /// another name; both are rejected, so either alone is enough to turn a device away.
    /// </summary>
    [Theory]
    [InlineData((ushort)0x1234, RemapperDevice.NamePrefix + " Re-Mapper")]
    [InlineData(RemapperDevice.EstaId, "DMX Core Other")]
    public async Task Watcher_rejects_another_device(ushort esta, string name)
    {
        // Both are probed: the watcher takes the Re-Mapper and not the other.
        using var other = new DeviceStandIn(Path.Combine(Root, "ttyACM0")) { DriveRoot = Root, EstaId = esta, Name = name }.Start();
        using var standIn = StandIn("ttyACM1").Start();
        // Both ports have null USB IDs and the watcher is never started; one ScanAsync is run and
        // finished before the Assert.
        await using var watcher = new DeviceWatcher(new Ports(() => [new(other.Link, null, null), new(standIn.Link, null, null)]));
        await watcher.ScanAsync();
        Assert.Equal(standIn.Serial, Assert.Single(watcher.Devices).Identity.Serial);
    }
}
