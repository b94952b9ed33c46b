/*
 * Raised by SnmpPoller when a walk fails, carrying only the underlying error's message.
 */
namespace Renlaza.MibBrowser.MibParse;

public class SnmpDiscoveryException : Exception
{
    public SnmpDiscoveryException()
    {
    }
    public SnmpDiscoveryException(string message) : base(message)
    {
    }

    public SnmpDiscoveryException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
