/*
 * Parses a string into an enum member, case-insensitively by default, so "three" gives
 * SnmpVersion.Three; null or empty input throws ArgumentException.
 */
namespace Renlaza.MibBrowser.Common;

public static class EnumExtensions
{
    public static T ToEnum<T>(this string value, bool ignoreCase = true)
        where T : struct
    {
        if (string.IsNullOrEmpty(value))
        {
            throw new ArgumentException("Argument cannot be null or empty.", nameof(value));
        }

        if (!typeof(T).IsEnum)
        {
            throw new ArgumentException("T must be an enumerated type.");
        }

        // Unknown names throw from Enum.Parse.
        return (T)Enum.Parse(typeof(T), value, ignoreCase);
    }
}
