/*
 * Contract for walking one agent described by a DiscoveryModel.
 */
namespace Renlaza.MibBrowser.SnmpDiscovery;

public interface ISnmpPoller
{
    Task<List<SnmpItem>> GetSnmpResponse(DiscoveryModel discoveryModel);
}
