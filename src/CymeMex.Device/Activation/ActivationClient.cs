using System.Net;
using System.Net.Http.Json;

namespace CymeMex.Device.Activation;

/// <summary>
/// Activates a Re-Mapper online: sends the device's licence check to the activation server, which
/// answers with the 96-byte licence record for that device, and stores the record on the device.
/// </summary>
public sealed class ActivationClient(HttpClient http, string? serverUrl)
{
    /// <summary>The maker's activation server.</summary>
    private const string DefaultUrl = "https://activation.jalnetec.com/remapper";

    /// <summary>Overrides <see cref="DefaultUrl"/>; a URL given to the constructor wins over both.</summary>
    private const string UrlVariable = "CYMEMEX_ACTIVATION_URL";

    private readonly string url = serverUrl ?? Environment.GetEnvironmentVariable(UrlVariable) ?? DefaultUrl;

    // The request and the reply, as JSON; the reply holds either the record (base64) or the reason for refusing it.
    private sealed record Request(string UniqueId, byte DeviceType, byte? KeyId);
    private sealed record Reply(string? License, string? Reason);

    /// <summary>
    /// Device and transport errors pass through as they are; a refusal from the server is an
    /// <see cref="ActivationException"/> with the server's reason.
    /// </summary>
    public async Task ActivateAsync(RemapperDevice device)
    {
        var check = await device.GetLicenseAsync().ConfigureAwait(false);
        using var response = await http.PostAsJsonAsync(url, new Request(check.UniqueIdHex, check.DeviceType, check.StoredKeyId))
            .ConfigureAwait(false);
        // 403 is a refusal with a reason; any other failure status is an HTTP error.
        if (response.StatusCode != HttpStatusCode.Forbidden)
            response.EnsureSuccessStatusCode();
        var reply = await response.Content.ReadFromJsonAsync<Reply>().ConfigureAwait(false);
        if (reply?.License is null)
            throw new ActivationException(reply?.Reason ?? "the activation server sent no licence");
        await device.StoreLicenseAsync(Convert.FromBase64String(reply.License)).ConfigureAwait(false);
    }
}

/// <summary>The activation server refused to license the device; the message is its reason.</summary>
public sealed class ActivationException(string message) : Exception(message);
