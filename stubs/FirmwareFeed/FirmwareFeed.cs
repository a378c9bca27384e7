// A stand-in for the maker's firmware feed, for local runs and tests. It serves a release list
// (newest first: a prerelease, a release, a release without an image, a release whose image lacks
// the device-licence support) and the UF2 images, which it builds itself. An image's flash data
// holds "FW-RELEASE=<release>\0", and "DCLI" when it carries the licence support: the device
// stand-in reads both from an image copied onto its boot drive.
using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;

namespace CymeMex.Stubs;

public sealed class FirmwareFeed : IDisposable
{
    private readonly HttpListener listener = new();
    private readonly Dictionary<string, byte[]> images = new();
    private readonly byte[] list;

    /// <summary>The server's root; the release list is <see cref="ReleasesUrl"/>.</summary>
    public string BaseUrl { get; }

    /// <summary>The URL to give the app (CYMEMEX_FIRMWARE_FEED).</summary>
    public string ReleasesUrl => BaseUrl + "releases.json";

    private FirmwareFeed(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseUrl);
        // tag, publish date, prerelease, image (null: none; false: without the licence marker), notes.
        (string Tag, string Date, bool Pre, bool? Licence, string Notes)[] releases =
        [
            ("v3.6.0-beta.1", "2025-06-01", true, true, "Beta of 3.6."),
            ("v3.5.0", "2025-05-01", false, true, "## App\n- Needs app 2.0.\n## Firmware\n- Keeps the activation across updates.\n## Known issues\n- None."),
            ("v3.4.1", "2025-04-01", false, null, "Source only; no image."),
            ("v3.4.0", "2025-03-01", false, false, "Older activation."),
        ];
        foreach (var r in releases.Where(r => r.Licence is not null))
        {
            images[$"remapper-{r.Tag[1..]}.uf2"] = Image(r.Tag[1..], r.Licence == true);
        }
        list = JsonSerializer.SerializeToUtf8Bytes(releases.Select(r => new
        {
            tag = r.Tag,
            published = DateTimeOffset.Parse(r.Date + "T12:00:00Z"),
            prerelease = r.Pre,
            uf2Asset = r.Licence is null ? null : new { name = $"remapper-{r.Tag[1..]}.uf2", url = $"{BaseUrl}remapper-{r.Tag[1..]}.uf2" },
            notes = r.Notes,
        }));
    }

    /// <summary>
    /// A UF2 image for the RP2350 in 512-byte blocks of 256 data bytes each, whose data carries the release text, and the
    /// licence record's magic "DCLI" when <paramref name="licence"/>.
    /// </summary>
    public static byte[] Image(string release, bool licence)
    {
        var data = new byte[1024];
        Encoding.ASCII.GetBytes($"FW-RELEASE={release}\0").CopyTo(data, 0);
        if (licence)
        {
            // In the second block, as firmware code would be somewhere further in.
            "DCLI"u8.CopyTo(data.AsSpan(300));
        }
        const int payload = 256;
        const int BlockSize = 512;
        var count = data.Length / payload;
        var image = new byte[count * BlockSize];
        for (var i = 0; i < count; i++)
        {
            var block = image.AsSpan(i * BlockSize, BlockSize);
            BinaryPrimitives.WriteUInt32LittleEndian(block, 0x0A324655);
            BinaryPrimitives.WriteUInt32LittleEndian(block[4..], 0x9E5D5157);
            BinaryPrimitives.WriteUInt32LittleEndian(block[8..], 0x2000); // family id present
            BinaryPrimitives.WriteUInt32LittleEndian(block[12..], (uint)(0x10000000 + i * payload));
            BinaryPrimitives.WriteUInt32LittleEndian(block[16..], payload);
            BinaryPrimitives.WriteUInt32LittleEndian(block[20..], (uint)i);
            BinaryPrimitives.WriteUInt32LittleEndian(block[24..], (uint)count);
            BinaryPrimitives.WriteUInt32LittleEndian(block[28..], 0xE48BFF59); // RP2350 (Arm)
            data.AsSpan(i * payload, payload).CopyTo(block[32..]);
            BinaryPrimitives.WriteUInt32LittleEndian(block[508..], 0x0AB16F30);
        }
        return image;
    }

    /// <summary>Listens on 127.0.0.1 at the port, or at a free one when it is 0.</summary>
    public static FirmwareFeed Start(int port = 0)
    {
        if (port == 0)
        {
            // HttpListener cannot bind port 0, so a free port is taken from the system first.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var feed = new FirmwareFeed(port);
        feed.listener.Start();
        _ = feed.ServeAsync();
        return feed;
    }

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) when (!listener.IsListening) { return; }
            using var response = context.Response;
            var name = context.Request.Url!.AbsolutePath.TrimStart('/');
            byte[]? body = name == "releases.json" ? list : images.GetValueOrDefault(name);
            if (body is null)
            {
                response.StatusCode = 404;
                continue;
            }
            response.ContentType = name.EndsWith(".json") ? "application/json" : "application/octet-stream";
            await response.OutputStream.WriteAsync(body);
        }
    }

    public void Dispose() => listener.Close();

    // Run alone: dotnet run --project stubs/FirmwareFeed -- PORT
    public static async Task Main(string[] args)
    {
        using var feed = Start(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine($"Firmware feed stand-in at {feed.ReleasesUrl}");
        await Task.Delay(Timeout.Infinite);
    }
}
