/*
 * Tests string extension helpers that pull module or syntax names out of MIB load error messages,
 * convert text to enum values, and read named numbers from an enumerated INTEGER syntax.
 */
using Dart.Snmp;
using Renlaza.MibBrowser.Common;

namespace Renlaza.MibBrowser.Tests;

public class StringExtensionTests
{
    [Fact]
    public void ErrorMessageHelpers_FindModulesOrSyntax()
    {
        // Every angle-bracketed name is returned in order; a message with no brackets yields an
        // empty list.
        Assert.Equal(["SNMPv2-TC", "IF-MIB"], "Module <SNMPv2-TC> and <IF-MIB> are not loaded".GetModulesMib());
        Assert.Empty("Undefined syntax FbString in MY-MIB".GetModulesMib());
        // With several bracketed names, the last one is taken. Without brackets, the word after
        // "Undefined syntax" is used; any other message gives an empty string.
        Assert.Equal("IF-MIB", "x <SNMPv2-TC> y <IF-MIB>".GetSyntaxMib());
        Assert.Equal("FbString", "Undefined syntax FbString in MY-MIB".GetSyntaxMib());
        Assert.Equal("", "Undefined OID parent fbRoot in MY-MIB".GetSyntaxMib());
    }

    [Fact]
    public void ToEnum_UnknownOrEmptyName_Throws()
    {
        // Matching ignores case, so "three" maps to Three; an unknown or empty name throws.
        Assert.Equal(SnmpVersion.Three, "three".ToEnum<SnmpVersion>());
        Assert.Throws<ArgumentException>(() => "Four".ToEnum<SnmpVersion>());
        Assert.Throws<ArgumentException>(() => "".ToEnum<SnmpVersion>());
    }

    [Fact]
    public void GetEnumValues_KeysLabelsByDeclaredNumbers()
    {
        Assert.Equal(new Dictionary<string, string> { ["1"] = "up", ["2"] = "down" }, "INTEGER { up(1), down(2) }".GetEnumValues());
        // Keys come from the numbers in parentheses, not from list position, so the gap in this
        // list keeps 3 as the key for testing.
        Assert.Equal(new Dictionary<string, string> { ["0"] = "other", ["1"] = "up", ["3"] = "testing" },
                     "INTEGER { other(0), up(1), testing(3) }".GetEnumValues());
        Assert.Null("Integer32".GetEnumValues());
    }
}
