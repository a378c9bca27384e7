using CymeMex.Device;
using CymeMex.Device.Firmware;
using CymeMex.Stubs;
using CymeMex.ViewModels;

namespace CymeMex.App.Tests;

/// <summary>The window's device list and the firmware dialog, over device stand-ins a watcher finds.</summary>
public sealed class MainViewModelTests : StandInTest
{
    [Fact]
    public async Task A_device_arrives_selected_a_second_gives_the_chooser_and_one_plugged_back_is_selected_again()
    {
        using var a = StandIn("ttyACM0").Start();
        using var b = StandIn("ttyACM1");
        var unplugged = false;
        using var main = Main(() => new[] { a.Link, b.Link }.Where(l => File.Exists(l) && !(unplugged && l == a.Link)));
        await Until(() => main.SelectedDevice?.FullSerial == a.Serial);
        Assert.False(main.HasSeveralDevices);

        b.Start();
        await Until(() => main.Devices.Count == 2);
        Assert.True(main.HasSeveralDevices);
        Assert.Equal(a.Serial, main.SelectedDevice!.FullSerial);

        // Unplugged, the shown one goes and the other is shown; plugged back, it is shown again.
        unplugged = true;
        await Until(() => main.Devices.Count == 1);
        Assert.Equal(b.Serial, main.SelectedDevice!.FullSerial);
        unplugged = false;
        await Until(() => main.Devices.Count == 2);
        Assert.Equal(a.Serial, main.SelectedDevice!.FullSerial);

        // A stopped stand-in leaves the list.
        b.Dispose();
        await Until(() => main.Devices.Count == 1);
        Assert.Equal(a.Serial, main.Devices[0].FullSerial);
    }

    [Theory]
    [InlineData(true, "but another program has it open")]
    [InlineData(false, "but Linux does not let this app open it yet")]
    public async Task A_port_that_cannot_be_opened_says_why(bool permitted, string why)
    {
        // Root may open every port, so the opener refuses; a path we may read and write is held by another program.
        var port = Path.Combine(Root, "ttyACM9");
        if (permitted) File.WriteAllText(port, "");
        using var main = Main(() => [port], _ => throw new UnauthorizedAccessException("refused"));
        await Until(() => main.HasProblem);
        Assert.StartsWith($"Found a Re-Mapper on {port}, {why}", main.Problem);
        Assert.Equal(!permitted && UdevRule.CanInstall, main.NeedsPortPermission);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public async Task Firmware_dialog_lists_the_feed_warns_and_installs_with_the_device_coming_back(bool bareDrive)
    {
        using var feed = FirmwareFeed.Start();
        using var standIn = StandIn().Start(bootLoader: bareDrive);
        using var main = Main(() => new[] { standIn.Link }.Where(File.Exists));
        FirmwareViewModel firmware;
        if (bareDrive)
        {
            firmware = new(main, BootDrives.Read(standIn.Drive)!, Catalog(feed.ReleasesUrl));
        }
        else
        {
            await Until(() => main.SelectedDevice is not null);
            // The dialog's updater looks for boot drives where the stand-in mounts its own.
            var updater = new FirmwareUpdater(() => Directory.GetDirectories(Root).Select(BootDrives.Read).OfType<BootDrive>().ToList());
            firmware = new(main, main.SelectedDevice!, Catalog(feed.ReleasesUrl), updater);
        }

        await firmware.LoadAsync();
        // The prerelease and the release without an image are left out.
        Assert.Equal(["3.5.0", "3.4.0"], firmware.ReleaseChoices.Select(c => c.Split(' ')[0]));
        Assert.EndsWith("latest", firmware.ReleaseChoices[0]);
        Assert.StartsWith(bareDrive ? "An RPI-RP2 drive is what" : "An update is available: 3.5.0.", firmware.DeviceStatusText);
        Assert.False(firmware.HasSelectedWarning);
        firmware.SelectedIndex = 1;
        await Until(() => firmware.SelectedWarning == FirmwareViewModel.NoDeviceLicenseWarning);

        firmware.SelectedIndex = 0;
        await firmware.InstallCommand.ExecuteAsync(null);
        Assert.StartsWith("Done: the Re-Mapper is running firmware 3.5 (3.5.0).", firmware.ProgressText);
        Assert.Equal(standIn.Serial, main.SelectedDevice!.FullSerial);
        Assert.Equal("3.5.0", main.SelectedDevice.FirmwareVersion);
        Assert.False(main.IsInstallingFirmware);
    }

    [Fact]
    public async Task Firmware_dialog_says_when_the_feed_cannot_be_read()
    {
        var feed = FirmwareFeed.Start();
        feed.Dispose();
        using var main = new MainViewModel(null!, Ui);
        var firmware = new FirmwareViewModel(main, new BootDrive(Root, "RP2350"), Catalog(feed.ReleasesUrl));
        await firmware.LoadAsync();
        Assert.StartsWith("Could not check for newer firmware: ", firmware.DeviceStatusText);
        Assert.False(firmware.HasReleases);
        Assert.False(firmware.InstallCommand.CanExecute(null));
    }

    // The catalog takes the feed's address from the environment when it is made, as the app's does.
    private static FirmwareCatalog Catalog(string url)
    {
        Environment.SetEnvironmentVariable("CYMEMEX_FIRMWARE_FEED", url);
        try
        {
            return new FirmwareCatalog(FirmwareCatalog.CreateClient("CymeMex.Tests"));
        }
        finally
        {
            Environment.SetEnvironmentVariable("CYMEMEX_FIRMWARE_FEED", null);
        }
    }
}
