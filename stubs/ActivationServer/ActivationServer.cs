// A stand-in for the maker's activation server, for local runs and tests. It answers every
// activation request with a refusal and its reason; it holds no key and issues no licence.
using System.Net;
using System.Net.Sockets;
using System.Text.Json;

namespace CymeMex.Stubs;

public sealed class ActivationServer : IDisposable
{
    private readonly HttpListener listener = new();

    /// <summary>The URL to give the app (CYMEMEX_ACTIVATION_URL) or ActivationClient.</summary>
    public string BaseUrl { get; }

    private ActivationServer(int port)
    {
        BaseUrl = $"http://127.0.0.1:{port}/";
        listener.Prefixes.Add(BaseUrl);
    }

    /// <summary>Listens on 127.0.0.1 at the port, or at a free one when it is 0.</summary>
    public static ActivationServer Start(int port = 0)
    {
        if (port == 0)
        {
            // HttpListener cannot bind port 0, so a free port is taken from the system first.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
        }
        var server = new ActivationServer(port);
        server.listener.Start();
        _ = server.ServeAsync();
        return server;
    }

    private record Request(string? UniqueId, byte DeviceType, byte? KeyId);

    private async Task ServeAsync()
    {
        while (listener.IsListening)
        {
            HttpListenerContext context;
            try { context = await listener.GetContextAsync(); }
            catch (Exception) when (!listener.IsListening) { return; }
            using var response = context.Response;
            Request? request = null;
            try { request = JsonSerializer.Deserialize<Request>(context.Request.InputStream, JsonSerializerOptions.Web); }
            catch (JsonException) { }
            // A request that names no 8-byte unique id is malformed (400); any other is refused (403).
            string reason;
            if (context.Request.HttpMethod != "POST" || request?.UniqueId is not { Length: 16 } id || !id.All(char.IsAsciiHexDigit))
            {
                response.StatusCode = 400;
                reason = "the request does not name a device";
            }
            else
            {
                response.StatusCode = 403;
                reason = $"no licence is issued for device {id.ToUpperInvariant()} (type {request.DeviceType}) by this stand-in server";
            }
            response.ContentType = "application/json";
            await JsonSerializer.SerializeAsync(response.OutputStream, new { reason }, JsonSerializerOptions.Web);
        }
    }

    public void Dispose() => listener.Close();

    // Run alone: dotnet run --project stubs/ActivationServer -- PORT
    public static async Task Main(string[] args)
    {
        using var server = Start(args.Length > 0 ? int.Parse(args[0]) : 0);
        Console.WriteLine($"Activation stand-in (always refuses) at {server.BaseUrl}");
        await Task.Delay(Timeout.Infinite);
    }
}
