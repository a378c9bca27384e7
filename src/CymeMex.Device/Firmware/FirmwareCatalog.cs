using System.Net.Http.Json;
using System.Text.Json;

namespace CymeMex.Device.Firmware;

/// <summary>
/// The Re-Mapper firmware releases published on the download host: a JSON list of
/// <see cref="FirmwareRelease"/>, newest first, each naming its UF2 image by URL.
/// </summary>
public sealed class FirmwareCatalog(HttpClient http)
{
    /// <summary>The release list on the maker's download host.</summary>
    private const string DefaultFeedUrl = "https://downloads.jalnetec.com/firmware/remapper/releases.json";

    /// <summary>Overrides <see cref="DefaultFeedUrl"/>, so runs and tests can use a local feed.</summary>
    private const string FeedVariable = "CYMEMEX_FIRMWARE_FEED";

    /// <summary>The Board-ID the boot loader of the Re-Mapper's RP2350 (a Pico 2) writes to its drive.</summary>
    private const string BoardId = "RP2350";

    private readonly string feedUrl = Environment.GetEnvironmentVariable(FeedVariable) ?? DefaultFeedUrl;

    /// <summary>The client the catalog uses; <paramref name="product"/> is its User-Agent.</summary>
    public static HttpClient CreateClient(string product)
    {
        var client = new HttpClient();
        client.DefaultRequestHeaders.UserAgent.ParseAdd(product);
        return client;
    }

    /// <summary>Every release the feed lists, in its order (newest first), prereleases and releases without an image included.</summary>
    public async Task<IReadOnlyList<FirmwareRelease>> GetReleasesAsync() =>
        await http.GetFromJsonAsync<List<FirmwareRelease>>(feedUrl, JsonSerializerOptions.Web).ConfigureAwait(false) ?? [];

    /// <summary>The image's bytes.</summary>
    /// <exception cref="InvalidDataException">What came back is not a UF2 image.</exception>
    public async Task<byte[]> DownloadAsync(FirmwareAsset asset)
    {
        var data = await http.GetByteArrayAsync(asset.Url).ConfigureAwait(false);
        if (!Uf2.IsUf2(data))
        {
            throw new InvalidDataException($"{asset.Name} is not a UF2 file");
        }
        return data;
    }

    /// <summary>Whether the drive is the boot loader of the Re-Mapper's board, not some other one.</summary>
    public static bool IsRemapperBootDrive(BootDrive drive) => drive.BoardId == BoardId;
}
