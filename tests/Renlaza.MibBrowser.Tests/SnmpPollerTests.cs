/*
 * Tests the SNMP poller resolved through the core service registration. Each test builds a
 * discovery request aimed at the local host and checks how GetSnmpResponse fails. Without a valid
 * runtime licence, version Two and version Three requests both throw SnmpDiscoveryException. An
 * empty version string throws ArgumentException instead.
 */
using Microsoft.Extensions.DependencyInjection;
using Renlaza.MibBrowser.Core;
using Renlaza.MibBrowser.MibParse;
using Renlaza.MibBrowser.SnmpDiscovery;

namespace Renlaza.MibBrowser.Tests;

public class SnmpPollerTests
{
    /// <summary>
    /// The poller comes from a container built by AddMibBrowserCore, so these tests exercise the
    /// same registration the application uses rather than a hand-built instance.
    /// </summary>
    private readonly ISnmpPoller SnmpPoller = new ServiceCollection().AddMibBrowserCore().BuildServiceProvider()
                                                                     .GetRequiredService<ISnmpPoller>();

    /// <summary>
    /// Only the version varies between requests; address, community and OID stay fixed so failures
    /// depend on the version alone.
    /// </summary>
    private static DiscoveryModel Model(string version)
    {
        return new DiscoveryModel { DeviceIP = "127.0.0.1", SnmpVersion = version, Community = "public", Oid = "1.3.6.1.2.1.1" };
    }

    [Fact]
    public async Task GetSnmpResponse_WithoutRuntimeLicence_IsRefusedForEachVersion()
    {
        var v3 = Model("Three");
        v3.AuthenticationUser = "admin";
        v3.AuthenticationProtocol = "SHA";
        v3.Password = "authentication";
        v3.EncryptionProtocol = "AES";
        v3.EncryptionKey = "encryption";
        v3.Context = "context";

        // Both versions must give the same licence refusal, so the version Three credentials do
        // not change the outcome.
        foreach (var model in new[] { Model("Two"), v3 })
        {
            var exception = await Assert.ThrowsAsync<SnmpDiscoveryException>(() => SnmpPoller.GetSnmpResponse(model));
            Assert.Contains("runtime licence is not valid", exception.Message);
        }
    }

    [Fact]
    public async Task GetSnmpResponse_EmptyVersion_ThrowsArgumentException()
    {
        // An empty version is rejected as an argument error, which is a different exception type
        // from the licence refusal above.
        await Assert.ThrowsAsync<ArgumentException>(() => SnmpPoller.GetSnmpResponse(Model("")));
    }
}
