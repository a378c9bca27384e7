/*
 * Exercises firmware handling against local doubles: a served release feed for listing and
 * downloading, version and release-note text rules, and a DeviceStandIn whose serial link and boot
 * drive both sit under a temp directory. Install tests either go through FirmwareUpdater on a
 * connected device or copy straight onto a boot drive. Both then wait in ComeBackAsync for the
 * port link to reappear and reconnect to read the new release. The catalog learns the feed address
 * only from an environment variable, so the variable is set before the catalog is built and
 * cleared afterwards.
 */
using System.Buffers.Binary;
using CymeMex.Device.Firmware;
using CymeMex.Device.Transport;
using CymeMex.Stubs;
using Xunit;

namespace CymeMex.Device.Tests;

public class FirmwareTests
{
    [Fact]
    public async Task Catalog_lists_the_feed_and_downloads_images()
    {
        using var feed = FirmwareFeed.Start();
        // The catalog is built with only a client, so the feed address must come from this
        // variable; the finally block clears it so later tests see no feed.
        Environment.SetEnvironmentVariable("CYMEMEX_FIRMWARE_FEED", feed.ReleasesUrl);
        try
        {
            var catalog = new FirmwareCatalog(FirmwareCatalog.CreateClient("CymeMex.Tests"));
            // Every release the feed lists, v3.6.0-beta.1, v3.5.0, v3.4.1 (no image) and v3.4.0, newest first.
            var all = await catalog.GetReleasesAsync();
            Assert.Equal(4, all.Count);
            Assert.True(all[1].Published > all[3].Published);
            // all[1] is v3.5.0, whose image carries a device licence, while the v3.4.0 image at
            // index 3 does not.
            var latest = await catalog.DownloadAsync(all[1].Uf2Asset!);
            Assert.True(Uf2.IsUf2(latest) && Uf2.HasDeviceLicense(latest));
            Assert.False(Uf2.HasDeviceLicense(await catalog.DownloadAsync(all[3].Uf2Asset!)));
            // What the feed serves that is not an image is refused.
            await Assert.ThrowsAsync<InvalidDataException>(() => catalog.DownloadAsync(new FirmwareAsset("x.uf2", feed.ReleasesUrl)));
        }
        finally
        {
            Environment.SetEnvironmentVariable("CYMEMEX_FIRMWARE_FEED", null);
        }
    }

    /// <summary>
    /// IsNewer(version, release) is true when the first version is ahead, so 3.5.0 beats 3.4.9.
    /// Against "v3.5" the missing patch counts as zero, so the two tie and the result is false. A
    /// null version is never newer.
    /// </summary>
    [Theory]
    [InlineData("3.5.0", "3.4.9", true)]
    [InlineData("3.5.0", "v3.5", false)]
    [InlineData(null, "3.5.0", false)]
    public void IsNewer_compares_versions_with_missing_parts_as_zero(string? version, string release, bool newer) =>
        Assert.Equal(newer, FirmwareVersion.IsNewer(version is null ? null : Version.Parse(version), release));

    /// <summary>
    /// Text that reads as a version, even with a leading v, is a release; text with extra suffixes
    /// after the version is a development build.
    /// </summary>
    [Theory]
    [InlineData("v3.5", false)]
    [InlineData("3.5.0-4-g1a2b3c4", true)]
    public void IsDevelopment_is_any_release_text_that_is_not_a_version(string release, bool development) =>
        Assert.Equal(development, FirmwareVersion.IsDevelopment(release));

    /// <summary>
    /// Null notes give an empty string, and plain notes are trimmed. When a "## Firmware" heading
    /// exists, only its body up to the next "## " heading is shown, with deeper "###" headings kept
    /// inside it.
    /// </summary>
    [Theory]
    [InlineData(null, "")]
    [InlineData(" Fixes.\n", "Fixes.")]
    [InlineData("## App\n- faster\n## Firmware\n- fix\n### Detail\nmore\n## Other\nx", "- fix\n### Detail\nmore")]
    public void ForFirmware_keeps_the_firmware_section_or_the_whole_notes(string? notes, string shown) =>
        Assert.Equal(shown, ReleaseNotes.ForFirmware(notes));

    [Fact]
    public async Task Install_on_a_connected_device_brings_it_back_with_the_new_release()
    {
        // The port link and the boot drive both live under this temp directory, so the updater's
        // drive lookup below can be confined to it.
        var root = Directory.CreateTempSubdirectory("remapper-").FullName;
        using var standIn = new DeviceStandIn(Path.Combine(root, "ttyACM0")) { DriveRoot = root }.Start();
        // The using block ends before ComeBackAsync, so the first connection is closed before the
        // same link is opened again.
        using (var device = await RemapperDevice.ConnectAsync(SerialTransport.Open(standIn.Link)))
        {
            Assert.NotEqual("3.5.0", device.ReleaseVersion);
            // Boot drives are looked for where the stand-in mounts its own.
            var updater = new FirmwareUpdater(() => Directory.GetDirectories(root).Select(BootDrives.Read).OfType<BootDrive>().ToList());
            await updater.InstallAsync(device, FirmwareFeed.Image("3.5.0", true), "remapper-3.5.0.uf2");
        }
        using var back = await ComeBackAsync(standIn);
        Assert.Equal("3.5.0", back.ReleaseVersion);
        Directory.Delete(root, true);
    }

    [Fact]
    public async Task Install_on_a_bare_boot_drive_starts_the_copied_release()
    {
        var root = Directory.CreateTempSubdirectory("remapper-").FullName;
        using var standIn = new DeviceStandIn(Path.Combine(root, "ttyACM0")) { DriveRoot = root }.Start(bootLoader: true);
        var drive = BootDrives.Read(standIn.Drive)!;
        Assert.True(FirmwareCatalog.IsRemapperBootDrive(drive));
        Assert.False(FirmwareCatalog.IsRemapperBootDrive(drive with { BoardId = "RPI-RP2" }));
        // CopyAsync is static and takes the drive directly, for a board already sitting as a boot
        // drive with no serial connection.
        await FirmwareUpdater.CopyAsync(drive, FirmwareFeed.Image("3.5.0", false), "remapper-3.5.0.uf2");
        using var back = await ComeBackAsync(standIn);
        Assert.Equal("3.5.0", back.ReleaseVersion);
        Directory.Delete(root, true);
    }

    // The board starts the image on its own and shows up on its port again.
    private static async Task<RemapperDevice> ComeBackAsync(DeviceStandIn standIn)
    {
        // Polls up to 100 times at 100 ms, about ten seconds, for the port link to reappear; the
        // connect below is still attempted once the wait runs out.
        for (var i = 0; i < 100 && !File.Exists(standIn.Link); i++)
        {
            await Task.Delay(100);
        }
        return await RemapperDevice.ConnectAsync(SerialTransport.Open(standIn.Link));
    }

    [Theory]
    [InlineData("short")]
    [InlineData("end magic")]
    public async Task A_file_that_is_not_UF2_is_refused(string fault)
    {
        var file = FirmwareFeed.Image("3.5.0", true);
        // Either the last byte is dropped, leaving an image one byte short, or the final block's
        // trailing four bytes are zeroed.
        if (fault == "short")
        {
            file = file[..^1];
        }
        else
        {
            // The last block's closing magic is broken, the other blocks stay whole.
            BinaryPrimitives.WriteUInt32LittleEndian(file.AsSpan(file.Length - 4), 0u);
        }
        // This drive path does not exist, yet the test expects InvalidDataException, so the image
        // must be judged on its content.
        var drive = new BootDrive(Path.Combine(Path.GetTempPath(), "no-such-drive"), "RP2350");
        await Assert.ThrowsAsync<InvalidDataException>(() => FirmwareUpdater.CopyAsync(drive, file, "x.uf2"));
    }

    [Fact]
    public async Task No_new_drive_within_the_timeout_throws()
    {
        // A drive mounted before the restart is not the device's.
        var updater = new FirmwareUpdater(() => [new BootDrive("/media/old", "RP2350")], TimeSpan.FromMilliseconds(300), TimeSpan.FromMilliseconds(50));
        // The snapshot already holds /media/old, and the provider never returns anything else, so
        // no new drive shows up before the 300 ms limit.
        var before = updater.CurrentDrives();
        await Assert.ThrowsAsync<BootDriveNotFoundException>(() => updater.WaitForDriveAsync(before, CancellationToken.None));
    }
}
