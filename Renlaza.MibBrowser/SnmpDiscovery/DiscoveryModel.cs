/*
 * Holds one SNMP request's target and credentials for SnmpPoller and SnmpProvider. The user,
 * protocol and key fields are read only when the version is Three.
 */
namespace Renlaza.MibBrowser.SnmpDiscovery;

public class DiscoveryModel
{
    public string? DeviceIP { get; set; }
    /// <summary>
    /// Zero means the poller falls back to port 161.
    /// </summary>
    public int Port { get; set; }
    public string? SnmpVersion { get; set; }
    public string? Community { get; set; }
    public string? AuthenticationUser { get; set; }
    public string? AuthenticationProtocol { get; set; }
    public string? Password { get; set; }
    public string? EncryptionProtocol { get; set; }
    public string? EncryptionKey { get; set; }
    public string? Context { get; set; }
    public string? Oid { get; set; }
}
