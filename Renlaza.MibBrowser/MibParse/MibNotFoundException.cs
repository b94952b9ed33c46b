/*
 * Plain exception type for a MIB that cannot be located, with the standard three constructors.
 */
namespace Renlaza.MibBrowser.MibParse;

public class MibNotFoundException : Exception
{
    public MibNotFoundException()
    {
    }

    public MibNotFoundException(string message) : base(message)
    {
    }

    public MibNotFoundException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
