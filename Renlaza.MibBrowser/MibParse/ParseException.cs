/*
 * Thrown when node generation fails and the missing imports cannot be resolved from the library.
 */
namespace Renlaza.MibBrowser.MibParse;

public class ParseException : Exception
{
    public ParseException()
    {
    }

    public ParseException(string message) : base(message)
    {
    }

    public ParseException(string message, Exception innerException) : base(message, innerException)
    {
    }
}
