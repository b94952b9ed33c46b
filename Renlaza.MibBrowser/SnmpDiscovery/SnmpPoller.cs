/*
 * Walks an agent from the requested OID and flattens the returned variables into SnmpItem pairs,
 * turning any library failure during the walk into an SnmpDiscoveryException.
 */
using System.Net;
using System.Net.Sockets;
using Dart.Snmp;
using Dart.Snmp.SimpleType;
using Renlaza.MibBrowser.Common;
using Renlaza.MibBrowser.MibParse;

namespace Renlaza.MibBrowser.SnmpDiscovery;

public class SnmpPoller : ISnmpPoller
{
    public SnmpPoller()
    {
    }

    public async Task<List<SnmpItem>> GetSnmpResponse(DiscoveryModel discoveryModel)
    {
        var result = new List<SnmpItem>();
        var provider = new SnmpProvider();
        // A port of 0, the int default when unset, falls back to the standard SNMP port 161.
        provider.Port = discoveryModel.Port == 0 ? 161 : discoveryModel.Port;
        // Throws ArgumentException if SnmpVersion is null or empty, before any network work
        // starts.
        provider.Version = discoveryModel.SnmpVersion.ToEnum<SnmpVersion>();
        provider.DiscoveryModel = discoveryModel;
        var request = new GetMessage();
        var address = IPAddress.Parse(discoveryModel.DeviceIP);
        request.Variables.Add(new Variable(discoveryModel.Oid));
        VariableList response;
        try
        {
            response = await provider.GetResponseAsync(address, new Variable(discoveryModel.Oid));
        }
        catch (Exception ex)
        {
            // Only the exception message is carried over; the original exception type and stack
            // are not kept.
            throw new SnmpDiscoveryException(ex.Message);
        }

        if (response != null && response.Count > 0)
        {
            // NoSuchObject and NoSuchInstance markers become empty strings, so those OIDs still
            // appear in the list with a blank value.
            result.AddRange(response.Select(x => x.Value).Cast<Variable>()
                .Select(item => new {item, value = item.Value is NoSuchObject or NoSuchInstance ? "" : item.Value.ToString()})
                .Select(i => new SnmpItem
                             {
                                 Oid = i.item.Id,
                                 Value = i.value,
                             }));
        }

        return result;
    }
}
