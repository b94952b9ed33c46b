/*
 * Tests MibManager against MIB modules written to disk at run time, taking a new instance from the
 * Core service registration. WriteMib and ObjectType build the module texts. A file that a test
 * loads directly goes in a new temp folder, while a module meant to be found as an import goes in
 * the Mibs folder beside the test binary. The tests check node names, OIDs, syntax and description
 * after a load, imports followed through several levels, the errors for missing or misnamed
 * modules and for plain text, and that Initialize lists only SNMPv2-SMI.
 */
using Dart.Snmp;
using Microsoft.Extensions.DependencyInjection;
using Renlaza.MibBrowser.Core;
using Renlaza.MibBrowser.MibParse;

namespace Renlaza.MibBrowser.Tests;

public class MibManagerTests
{
    /// <summary>
    /// There is no closing semicolon; each test that uses it writes the ';' after the
    /// interpolation.
    /// </summary>
    private const string Header = """
        IMPORTS
            MODULE-IDENTITY, OBJECT-TYPE, enterprises FROM SNMPv2-SMI
            DisplayString FROM SNMPv2-TC
        """;

    /// <summary>
    /// xUnit creates a new class instance for each test, so each test gets its own manager from a
    /// new service provider.
    /// </summary>
    private readonly IMibManager MibManager = new ServiceCollection().AddMibBrowserCore().BuildServiceProvider()
                                                                     .GetRequiredService<IMibManager>();

    /// <summary>
    /// Modules written here are the ones MibManager is expected to find when another module imports
    /// them. These files stay between tests and runs, so each test uses its own module names and
    /// OID numbers.
    /// </summary>
    private static readonly string Library = Path.Combine(AppContext.BaseDirectory, "Mibs");

    // Writes a MIB file into a folder of its own, or into the library folder, and returns its path.
    private static string WriteMib(string module, string body, bool library = false, string? fileName = null)
    {
        // A new temp subfolder keeps a directly loaded file apart from other tests' files.
        // CreateDirectory matters only for the library folder, which may not exist yet.
        var folder = library ? Library : Directory.CreateTempSubdirectory().FullName;
        Directory.CreateDirectory(folder);
        var path = Path.Combine(folder, (fileName ?? module) + ".txt");
        File.WriteAllText(path, $"{module} DEFINITIONS ::= BEGIN\n{body}\nEND\n");
        return path;
    }

    private static string ObjectType(string name, string syntax, string parent)
    {
        // The $$ raw string keeps single braces literal, so the ::= { parent } value is written as
        // is while the doubled-brace holes interpolate.
        return $$"""
            {{name}} OBJECT-TYPE
                SYNTAX {{syntax}}
                MAX-ACCESS read-only
                STATUS current
                DESCRIPTION "The {{name}} value"
                ::= { {{parent}} }
            """;
    }

    [Fact]
    public void LoadMibFiles_ModuleImportingDefaultModules_GivesItsNodes()
    {
        var file = WriteMib("IMPORT-TEST-MIB", $$"""
            {{Header}};
            importTest MODULE-IDENTITY
                LAST-UPDATED "202601010000Z"
                ORGANIZATION "Renlaza"
                CONTACT-INFO "none"
                DESCRIPTION "Test module"
                ::= { enterprises 99901 }
            {{ObjectType("importTestStatus", "INTEGER { up(1), -- running\n down(2) }", "importTest 1")}}
            {{ObjectType("importTestName", "DisplayString (SIZE (0..32))", "importTest 2")}}
            """);

        // Another program holds the file open for reading while it loads.
        using (File.Open(file, FileMode.Open, FileAccess.Read, FileShare.Read))
        {
            // Loading has to succeed while another handle allows only shared reading, so it must
            // not ask for write access.
            MibManager.LoadMibFiles([file]);
        }

        Assert.Contains("IMPORT-TEST-MIB", MibManager.GetAllModules());
        var nodes = MibManager.GetMibNodes("IMPORT-TEST-MIB");
        Assert.Equal(["importTest", "importTestStatus", "importTestName"], nodes.Select(n => n.Name));
        // enterprises is 1.3.6.1.4.1, so the module identity at 99901 sorts first and its children
        // .1 and .2 follow in OID order.
        Assert.Equal(["1.3.6.1.4.1.99901", "1.3.6.1.4.1.99901.1", "1.3.6.1.4.1.99901.2"], nodes.Select(n => n.Oid));
        Assert.Equal(Usage.module, nodes[0].Usage);
        // The -- running comment and the line break after it are dropped, leaving one space
        // between the comma and down.
        Assert.Equal("INTEGER { up(1), down(2) }", nodes[1].Syntax);
        Assert.Equal("The importTestStatus value", nodes[1].Description);
        Assert.Equal(Usage.objectType, nodes[1].Usage);
        Assert.Equal("DisplayString (SIZE (0..32))", nodes[2].Syntax);
        // An unknown module gives an empty list, not an exception.
        Assert.Empty(MibManager.GetMibNodes("NO-SUCH-MIB"));
    }

    [Fact]
    public void LoadMibFiles_ImportsFromLibraryFolder_LoadsEachLevel()
    {
        // Only CHAIN-ONE-MIB is loaded directly; the other two must be found in the library folder
        // by following IMPORTS two levels deep. 99902, then .1 for chainTwo and .1 for chainOne,
        // gives 1.3.6.1.4.1.99902.1.1.
        WriteMib("CHAIN-THREE-MIB", "IMPORTS enterprises FROM SNMPv2-SMI;\nchainThree OBJECT IDENTIFIER ::= { enterprises 99902 }", library: true);
        WriteMib("CHAIN-TWO-MIB", "IMPORTS chainThree FROM CHAIN-THREE-MIB;\nchainTwo OBJECT IDENTIFIER ::= { chainThree 1 }", library: true);
        var file = WriteMib("CHAIN-ONE-MIB", "IMPORTS chainTwo FROM CHAIN-TWO-MIB;\nchainOne OBJECT IDENTIFIER ::= { chainTwo 1 }");

        MibManager.LoadMibFiles([file]);

        Assert.Equal("1.3.6.1.4.1.99902.1.1", MibManager.GetMibNodes("CHAIN-ONE-MIB").Single().Oid);
        Assert.Contains("CHAIN-TWO-MIB", MibManager.GetAllModules());
        Assert.Contains("CHAIN-THREE-MIB", MibManager.GetAllModules());
    }

    [Fact]
    public void LoadMibFiles_UnresolvedImports_ThrowParseExceptionAndLeaveDefaults()
    {
        var missing = WriteMib("MISSING-USER-MIB", "IMPORTS missingRoot FROM MISSING-LIB-MIB;\nmissingUser OBJECT IDENTIFIER ::= { missingRoot 1 }");
        var notFound = Assert.Throws<ParseException>(() => MibManager.LoadMibFiles([missing]));
        // No file for MISSING-LIB-MIB exists anywhere, so the load stops with this message naming
        // that module.
        Assert.Equal("Mib Files Not Found MISSING-LIB-MIB", notFound.Message);

        // The library file named after the module holds another one, so loading it changes nothing.
        WriteMib("OTHER-NAME-MIB", "otherRoot OBJECT IDENTIFIER ::= { iso 9 }", library: true, fileName: "MISNAMED-LIB-MIB");
        var misnamed = WriteMib("MISNAMED-USER-MIB", "IMPORTS misnamedRoot FROM MISNAMED-LIB-MIB;\nmisnamedUser OBJECT IDENTIFIER ::= { misnamedRoot 1 }");
        var unresolved = Assert.Throws<ParseException>(() => MibManager.LoadMibFiles([misnamed]));
        // The file is found, but misnamedRoot still cannot be resolved, and the error names the
        // imported module in angle brackets.
        Assert.Contains("<MISNAMED-LIB-MIB>", unresolved.Message);
        // After both failures only the defaults remain. SNMPv2-TC and SNMPv2-CONF define no OIDs
        // in the default text, so they give no nodes.
        Assert.Equal(["SNMPv2-SMI"], MibManager.GetAllModules());
    }

    [Fact]
    public void LoadMibFiles_UnimportedSyntax_ResolvesThroughAnotherFilesImport()
    {
        WriteMib("FALLBACK-TC-MIB", "FallbackString ::= OCTET STRING (SIZE (0..16))", library: true);
        // FALLBACK-USER-MIB uses FallbackString without importing it. The doubled braces of this $
        // string write single ones.
        var user = WriteMib("FALLBACK-USER-MIB", $"{Header};\nfallbackRoot OBJECT IDENTIFIER ::= {{ enterprises 99903 }}\n"
                                                 + ObjectType("fallbackName", "FallbackString", "fallbackRoot 1"));
        // This module's IMPORTS is what brings FALLBACK-TC-MIB in from the library. The user
        // module's lookup then falls back to any loaded module that defines the type.
        var importer = WriteMib("FALLBACK-IMPORTER-MIB", "IMPORTS FallbackString FROM FALLBACK-TC-MIB;");

        MibManager.LoadMibFiles([user, importer]);

        var node = MibManager.GetMibNodes("FALLBACK-USER-MIB").Single(n => n.Name == "fallbackName");
        Assert.Equal("FallbackString", node.Syntax);
        Assert.Equal("1.3.6.1.4.1.99903.1", node.Oid);
    }

    [Fact]
    public void LoadMibFiles_TextThatIsNoMib_ThrowsArgumentException()
    {
        var path = Path.Combine(Directory.CreateTempSubdirectory().FullName, "NOT-A-MIB.txt");
        File.WriteAllText(path, "just some notes, no module here");

        // The parser takes "just" as a module name and finds "some" where DEFINITIONS should be.
        // The manager is expected to report that as an ArgumentException with its own message.
        var exception = Assert.Throws<ArgumentException>(() => MibManager.LoadMibFiles([path]));

        Assert.Equal("Error reading Mib", exception.Message);
    }

    [Fact]
    public void Initialize_LoadsDefaultModules()
    {
        MibManager.Initialize();

        Assert.Equal(["SNMPv2-SMI"], MibManager.GetAllModules());
        // iso 1, org 3, dod 6, internet 1, private 4 and enterprises 1 give 1.3.6.1.4.1.
        Assert.Equal("1.3.6.1.4.1", MibManager.GetMibNodes("SNMPv2-SMI").Single(n => n.Name == "enterprises").Oid);
    }
}
