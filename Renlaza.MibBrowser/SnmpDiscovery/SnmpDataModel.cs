/*
 * Holds walk results as OID and value text pairs, both defaulting to empty strings.
 */
namespace Renlaza.MibBrowser.SnmpDiscovery;

public class SnmpDataModel
{
    public List<SnmpItem> Items { get; set; } = new();
}

public class SnmpItem
{
    public string Oid { get; set; } = string.Empty;
    public string Value { get; set; } = string.Empty;
}
