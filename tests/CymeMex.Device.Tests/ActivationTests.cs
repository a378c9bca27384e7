/*
 * Connects a RemapperDevice over SerialTransport to the device from StandIn() and asks
 * ActivationServer, through ActivationClient, to activate it. The ActivationException must name
 * the device's serial, and afterwards both the license read from the device and a refreshed
 * identity must still show it as not licensed.
 */
using CymeMex.Device.Activation;
using CymeMex.Device.Protocol;
using CymeMex.Device.Transport;
using CymeMex.Stubs;

namespace CymeMex.Device.Tests;

/// <summary>Online activation of the device stand-in against the activation stand-in, which always refuses.</summary>
public sealed class ActivationTests : StandInTest
{
    [Fact]
    public async Task A_refusal_carries_the_servers_reason_and_leaves_the_device_not_activated()
    {
        using var standIn = StandIn();
        using var server = ActivationServer.Start();
        using var device = await RemapperDevice.ConnectAsync(SerialTransport.Open(standIn.Start().Link));
        var client = new ActivationClient(new HttpClient(), server.BaseUrl);

        var refusal = await Assert.ThrowsAsync<ActivationException>(() => client.ActivateAsync(device));

        Assert.Contains(standIn.Serial, refusal.Message);
        Assert.NotEqual(DeviceLicenseState.Valid, (await device.GetLicenseAsync()).State);
        Assert.False((await device.RefreshIdentityAsync()).IsLicensed);
    }
}
