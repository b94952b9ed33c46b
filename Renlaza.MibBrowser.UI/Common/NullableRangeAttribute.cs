/*
 * Checks an optional integer against an inclusive range. Null and non-int values pass. An int
 * outside the range fails; for example, 0 or 70000 with (1, 65535) gives "Port must be between 1
 * and 65535".
 */
using System.ComponentModel.DataAnnotations;

namespace Renlaza.MibBrowser.UI.Common;

public class NullableRangeAttribute : ValidationAttribute
{
    private readonly int Min;
    private readonly int Max;

    public NullableRangeAttribute(int min, int max)
    {
        Min = min;
        Max = max;
    }

    protected override ValidationResult IsValid(object value, ValidationContext validationContext)
    {
        if (value == null)//because is an optional field
        {
            return ValidationResult.Success!;
        }

        if (value is int intValue)
        {
            if (intValue < Min || intValue > Max)
            {
                return new ValidationResult($"Port must be between {Min} and {Max}");
            }
        }

        return ValidationResult.Success!;
    }
}
