/*
 * Stand-in for the MIB side of the commercial PowerSNMP library (Dart.Snmp), which no package
 * registry here serves, with only the members that the browser calls. MibNodes parses SMI module
 * texts, resolves each OID-valued definition to its numeric OID and holds one MibNode for each, in
 * numeric OID order. Reset loads the default modules SNMPv2-SMI, SNMPv2-TC and SNMPv2-CONF from a
 * compact text that keeps their OID definitions and type names only.
 */
using System.Collections.ObjectModel;
using System.Text;

namespace Dart.Snmp;

/// <summary>
/// Parse splits module text into tokens and records each module's imports, type names and
/// OID-valued definitions, replacing any module of the same name, but resolves nothing.
/// GenerateNodes then walks every module and resolves each definition's first arc through the
/// module itself, its IMPORTS source or any parsed module. It caches dotted OIDs, using an empty
/// entry to catch a definition that refers to itself, and checks that an OBJECT-TYPE's SYNTAX names
/// a known type. It then rebuilds the collection, sorted arc by arc as numbers. Names such as
/// enterprises resolve only after Reset has loaded the default modules.
/// </summary>
public enum Usage
{
    other,
    module,
    objectIdentity,
    objectType,
    notification,
    conformance
}

public class MibNode
{
    public string Name { get; init; } = "";
    public string Module { get; init; } = "";
    public string Oid { get; init; } = "";
    public string Syntax { get; init; } = "";
    public string Description { get; init; } = "";
    public Usage Usage { get; init; }
}

public class MibNodes : Collection<MibNode>
{
    private static readonly Dictionary<string, Usage> Macros = new()
    {
        ["MODULE-IDENTITY"] = Usage.module,
        ["OBJECT-IDENTITY"] = Usage.objectIdentity,
        ["OBJECT-TYPE"] = Usage.objectType,
        ["NOTIFICATION-TYPE"] = Usage.notification,
        ["TRAP-TYPE"] = Usage.notification,
        ["OBJECT-GROUP"] = Usage.conformance,
        ["NOTIFICATION-GROUP"] = Usage.conformance,
        ["MODULE-COMPLIANCE"] = Usage.conformance,
        ["AGENT-CAPABILITIES"] = Usage.conformance,
    };

    // A SYNTAX that starts with one of these is an ASN.1 type, not a name to look up.
    private static readonly HashSet<string> KeywordTypes = ["INTEGER", "OCTET", "OBJECT", "BITS", "SEQUENCE", "NULL"];

    private static readonly Dictionary<string, string> RootArcs = new()
    {
        ["ccitt"] = "0",
        ["iso"] = "1",
        ["joint-iso-ccitt"] = "2",
    };

    private const string DefaultModules = """
        SNMPv2-SMI DEFINITIONS ::= BEGIN
        org OBJECT IDENTIFIER ::= { iso 3 }
        dod OBJECT IDENTIFIER ::= { org 6 }
        internet OBJECT IDENTIFIER ::= { dod 1 }
        directory OBJECT IDENTIFIER ::= { internet 1 }
        mgmt OBJECT IDENTIFIER ::= { internet 2 }
        mib-2 OBJECT IDENTIFIER ::= { mgmt 1 }
        transmission OBJECT IDENTIFIER ::= { mib-2 10 }
        experimental OBJECT IDENTIFIER ::= { internet 3 }
        private OBJECT IDENTIFIER ::= { internet 4 }
        enterprises OBJECT IDENTIFIER ::= { private 1 }
        security OBJECT IDENTIFIER ::= { internet 5 }
        snmpV2 OBJECT IDENTIFIER ::= { internet 6 }
        snmpDomains OBJECT IDENTIFIER ::= { snmpV2 1 }
        snmpProxys OBJECT IDENTIFIER ::= { snmpV2 2 }
        snmpModules OBJECT IDENTIFIER ::= { snmpV2 3 }
        zeroDotZero OBJECT IDENTIFIER ::= { 0 0 }
        ObjectName ::= OBJECT IDENTIFIER
        NotificationName ::= OBJECT IDENTIFIER
        ObjectSyntax ::= CHOICE { simple SimpleSyntax, application-wide ApplicationSyntax }
        SimpleSyntax ::= CHOICE { integer-value INTEGER, string-value OCTET STRING, objectID-value OBJECT IDENTIFIER }
        ApplicationSyntax ::= CHOICE { ipAddress-value IpAddress, counter-value Counter32, timeticks-value TimeTicks,
            arbitrary-value Opaque, big-counter-value Counter64, unsigned-integer-value Unsigned32 }
        Integer32 ::= INTEGER (-2147483648..2147483647)
        IpAddress ::= [APPLICATION 0] IMPLICIT OCTET STRING (SIZE (4))
        Counter32 ::= [APPLICATION 1] IMPLICIT INTEGER (0..4294967295)
        Gauge32 ::= [APPLICATION 2] IMPLICIT INTEGER (0..4294967295)
        Unsigned32 ::= [APPLICATION 2] IMPLICIT INTEGER (0..4294967295)
        TimeTicks ::= [APPLICATION 3] IMPLICIT INTEGER (0..4294967295)
        Opaque ::= [APPLICATION 4] IMPLICIT OCTET STRING
        Counter64 ::= [APPLICATION 6] IMPLICIT INTEGER (0..18446744073709551615)
        ExtUTCTime ::= OCTET STRING (SIZE (11 | 13))
        END

        SNMPv2-TC DEFINITIONS ::= BEGIN
        IMPORTS TimeTicks FROM SNMPv2-SMI;
        DisplayString ::= OCTET STRING (SIZE (0..255))
        PhysAddress ::= OCTET STRING
        MacAddress ::= OCTET STRING (SIZE (6))
        TruthValue ::= INTEGER { true(1), false(2) }
        TestAndIncr ::= INTEGER (0..2147483647)
        AutonomousType ::= OBJECT IDENTIFIER
        InstancePointer ::= OBJECT IDENTIFIER
        VariablePointer ::= OBJECT IDENTIFIER
        RowPointer ::= OBJECT IDENTIFIER
        RowStatus ::= INTEGER { active(1), notInService(2), notReady(3), createAndGo(4), createAndWait(5), destroy(6) }
        TimeStamp ::= TimeTicks
        TimeInterval ::= INTEGER (0..2147483647)
        DateAndTime ::= OCTET STRING (SIZE (8 | 11))
        StorageType ::= INTEGER { other(1), volatile(2), nonVolatile(3), permanent(4), readOnly(5) }
        TDomain ::= OBJECT IDENTIFIER
        TAddress ::= OCTET STRING (SIZE (1..255))
        END

        SNMPv2-CONF DEFINITIONS ::= BEGIN
        END
        """;

    // Parsed modules in the order first parsed.
    private readonly List<ModuleDefinition> Modules = new();

    /// <summary>
    /// Parses one or more modules from the stream, which is left open. A module parsed again
    /// replaces its earlier copy. Nothing is resolved until GenerateNodes.
    /// </summary>
    public void Parse(Stream stream)
    {
        string text;
        using (var reader = new StreamReader(stream, leaveOpen: true))
        {
            text = reader.ReadToEnd();
        }

        var input = new TokenReader(text);
        var parsed = new List<ModuleDefinition>();
        do
        {
            parsed.Add(ParseModule(input));
        }
        while (input.Peek() != "");

        foreach (var module in parsed)
        {
            var index = Modules.FindIndex(m => m.Name == module.Name);
            if (index >= 0)
            {
                Modules[index] = module;
            }
            else
            {
                Modules.Add(module);
            }
        }
    }

    /// <summary>
    /// Resolves every definition of every parsed module and replaces the nodes with one node each,
    /// parents before their children. Throws at the first name that cannot be resolved; where the
    /// name is imported from a module that is not parsed, that module is named in angle brackets.
    /// </summary>
    public void GenerateNodes()
    {
        var oids = new Dictionary<Definition, string>();
        var nodes = new List<MibNode>();
        foreach (var module in Modules)
        {
            foreach (var definition in module.Definitions.Values)
            {
                var oid = Resolve(module, definition, oids);
                var type = definition.Syntax.Split(' ', '(', '{')[0];
                if (definition.Usage == Usage.objectType && !KeywordTypes.Contains(type))
                {
                    Lookup(module, type, m => m.Types.Contains(type), "syntax");
                }

                nodes.Add(new MibNode
                {
                    Name = definition.Name,
                    Module = module.Name,
                    Oid = oid,
                    Syntax = definition.Syntax,
                    Description = definition.Description,
                    Usage = definition.Usage,
                });
            }
        }

        Clear();
        foreach (var node in nodes.OrderBy(n => n.Oid, Comparer<string>.Create(CompareOids)))
        {
            Add(node);
        }
    }

    /// <summary>
    /// Empties the nodes and the parsed modules, then loads the default modules.
    /// </summary>
    public void Reset()
    {
        Clear();
        Modules.Clear();
        using (var stream = new MemoryStream(Encoding.UTF8.GetBytes(DefaultModules)))
        {
            Parse(stream);
        }

        GenerateNodes();
    }

    private static ModuleDefinition ParseModule(TokenReader input)
    {
        var module = new ModuleDefinition(input.Next());
        if (input.Next() != "DEFINITIONS")
        {
            throw new FormatException($"{module.Name} does not start a MIB module: DEFINITIONS ::= BEGIN expected");
        }

        while (input.Next() != "::=")
        {
        }

        if (input.Next() != "BEGIN")
        {
            throw new FormatException($"BEGIN expected in {module.Name}");
        }

        for (var word = input.Next(); word != "END"; word = input.Next())
        {
            var next = input.Peek();
            if (word is "IMPORTS")
            {
                ParseImports(input, module);
            }
            else if (word is "EXPORTS" || next is "MACRO")
            {
                // Exports and macro bodies carry no definitions.
                var end = word is "EXPORTS" ? ";" : "END";
                while (input.Next() != end)
                {
                }
            }
            else if (next is "::=")
            {
                input.Next();
                module.Types.Add(word);
                SkipToDefinition(input);
            }
            else if (next is "OBJECT" && input.Peek(1) is "IDENTIFIER" && input.Peek(2) is "::=")
            {
                input.Next();
                input.Next();
                input.Next();
                module.Definitions[word] = new Definition(word, Usage.other, ReadValue(input));
            }
            else if (Macros.TryGetValue(next, out var usage))
            {
                input.Next();
                module.Definitions[word] = ParseMacro(input, word, usage);
            }
            else
            {
                SkipToDefinition(input);
            }
        }

        return module;
    }

    private static void ParseImports(TokenReader input, ModuleDefinition module)
    {
        var symbols = new List<string>();
        for (var token = input.Next(); token != ";"; token = input.Next())
        {
            if (token == "FROM")
            {
                var source = input.Next();
                symbols.ForEach(symbol => module.Imports[symbol] = source);
                symbols.Clear();
            }
            else if (token != ",")
            {
                symbols.Add(token);
            }
        }
    }

    private static Definition ParseMacro(TokenReader input, string name, Usage usage)
    {
        string syntax = "", enterprise = "";
        string? description = null;
        var depth = 0;
        while (depth > 0 || input.Peek() != "::=")
        {
            var token = input.Next();
            if (depth == 0 && token == "SYNTAX" && usage == Usage.objectType && syntax == "")
            {
                syntax = ReadSyntax(input);
            }
            else if (depth == 0 && token == "DESCRIPTION" && description == null)
            {
                description = input.Next().Trim('"');
            }
            else if (depth == 0 && token == "ENTERPRISE")
            {
                enterprise = input.Next();
            }
            else
            {
                depth += Depth(token);
            }
        }

        input.Next();
        return new Definition(name, usage, ReadValue(input))
        {
            Syntax = syntax,
            Description = description ?? "",
            Enterprise = enterprise,
        };
    }

    // The SYNTAX clause as written, comments left out and each run of white space made one space.
    private static string ReadSyntax(TokenReader input)
    {
        var syntax = new StringBuilder();
        var depth = 0;
        var end = -1;
        while (depth > 0 || input.Peek() is not ("UNITS" or "MAX-ACCESS" or "ACCESS" or "STATUS" or "::="))
        {
            var token = input.NextToken();
            syntax.Append(end >= 0 && token.Start > end ? " " : "").Append(token.Text);
            depth += Depth(token.Text);
            end = token.End;
        }

        return syntax.ToString();
    }

    // An OID value "{ parent 2 }", "{ iso org(3) 6 }" or "{ 1 3 6 }" as its arcs, the numbers of
    // named arcs taken; a TRAP-TYPE's value is a single number.
    private static List<string> ReadValue(TokenReader input)
    {
        if (input.Peek() != "{")
        {
            return [input.Next()];
        }

        input.Next();
        var arcs = new List<string>();
        for (var token = input.Next(); token != "}"; token = input.Next())
        {
            if (token == "(")
            {
                arcs[^1] = input.Next();
                input.Next();
            }
            else
            {
                arcs.Add(token);
            }
        }

        return arcs;
    }

    // Skips a type assignment or a construct that defines no OID, up to the next definition.
    private static void SkipToDefinition(TokenReader input)
    {
        var depth = 0;
        while (depth > 0 || !(input.Peek() is "END" || input.Peek(1) is "::=" or "MACRO" || Macros.ContainsKey(input.Peek(1))
                              || input.Peek(1) is "OBJECT" && input.Peek(2) is "IDENTIFIER" && input.Peek(3) is "::="))
        {
            depth += Depth(input.Next());
        }
    }

    private static int Depth(string token)
    {
        return token is "{" or "(" ? 1 : token is "}" or ")" ? -1 : 0;
    }

    private string Resolve(ModuleDefinition module, Definition definition, Dictionary<Definition, string> oids)
    {
        if (oids.TryGetValue(definition, out var oid))
        {
            // "" marks a definition being resolved: meeting it again is a loop.
            return oid != "" ? oid : throw new FormatException($"The OID of {definition.Name} in {module.Name} refers to itself");
        }

        oids[definition] = "";
        var arcs = definition.Value.ToList();
        if (definition.Enterprise != "")
        {
            arcs.Insert(0, "0");
            arcs.Insert(0, definition.Enterprise);
        }

        if (!arcs[0].All(char.IsAsciiDigit))
        {
            arcs[0] = ResolveName(module, arcs[0], oids);
        }

        return oids[definition] = string.Join(".", arcs);
    }

    private string ResolveName(ModuleDefinition module, string name, Dictionary<Definition, string> oids)
    {
        if (RootArcs.TryGetValue(name, out var arc))
        {
            return arc;
        }

        var owner = Lookup(module, name, m => m.Definitions.ContainsKey(name), "OID parent");
        return Resolve(owner, owner.Definitions[name], oids);
    }

    // Looks a name up in its own module, then in the module that its IMPORTS clause names, then in
    // any parsed module.
    private ModuleDefinition Lookup(ModuleDefinition module, string name, Func<ModuleDefinition, bool> defines, string kind)
    {
        module.Imports.TryGetValue(name, out var source);
        var owner = defines(module) ? module : Modules.Find(m => m.Name == source && defines(m)) ?? Modules.Find(m => defines(m));
        if (owner != null)
        {
            return owner;
        }

        if (source != null && !Modules.Exists(m => m.Name == source))
        {
            throw new FormatException($"Module <{source}> is not loaded ({name}, used by {module.Name})");
        }

        throw new FormatException($"Undefined {kind} {name} in {module.Name}");
    }

    private static int CompareOids(string x, string y)
    {
        var left = x.Split('.');
        var right = y.Split('.');
        for (var i = 0; i < Math.Min(left.Length, right.Length); i++)
        {
            // Arcs are whole numbers of any size: the shorter is the smaller.
            var order = left[i].Length != right[i].Length ? left[i].Length - right[i].Length : string.CompareOrdinal(left[i], right[i]);
            if (order != 0)
            {
                return order;
            }
        }

        return left.Length - right.Length;
    }

    private class ModuleDefinition(string name)
    {
        public string Name { get; } = name;
        public Dictionary<string, string> Imports { get; } = new();
        public OrderedDictionary<string, Definition> Definitions { get; } = new();
        public HashSet<string> Types { get; } = new();
    }

    private class Definition(string name, Usage usage, List<string> value)
    {
        public string Name { get; } = name;
        public Usage Usage { get; } = usage;
        public List<string> Value { get; } = value;
        public string Syntax { get; init; } = "";
        public string Description { get; init; } = "";
        public string Enterprise { get; init; } = "";
    }

    private record struct Token(string Text, int Start, int End);

    // Splits a MIB text into words, numbers, strings and punctuation, leaving out comments: "--"
    // to the end of the line or to the next "--".
    private class TokenReader
    {
        private readonly List<Token> Tokens = new();
        private int Position;

        public TokenReader(string text)
        {
            var i = 0;
            while (i < text.Length)
            {
                var start = i;
                var c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                    continue;
                }

                if (text.AsSpan(i).StartsWith("--"))
                {
                    var close = text.IndexOf("--", i + 2, StringComparison.Ordinal);
                    var line = text.IndexOfAny(['\r', '\n'], i + 2);
                    i = Math.Min(close < 0 ? text.Length : close + 2, line < 0 ? text.Length : line);
                    continue;
                }

                if (c is '"' or '\'')
                {
                    i = text.IndexOf(c, i + 1) + 1;
                    if (i == 0)
                    {
                        throw new FormatException($"Unclosed string at offset {start}");
                    }

                    // A binary or hexadecimal string ends in B or H.
                    i += c == '\'' && i < text.Length && char.IsLetter(text[i]) ? 1 : 0;
                }
                else if (text.AsSpan(i).StartsWith("::="))
                {
                    i += 3;
                }
                else if (text.AsSpan(i).StartsWith(".."))
                {
                    i += 2;
                }
                else if (char.IsLetterOrDigit(c) || c is '-' or '_')
                {
                    i++;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_' || text[i] == '-' && !text.AsSpan(i).StartsWith("--")))
                    {
                        i++;
                    }
                }
                else
                {
                    i++;
                }

                Tokens.Add(new Token(text[start..i], start, i));
            }
        }

        /// <summary>The token k places ahead, "" past the end.</summary>
        public string Peek(int k = 0)
        {
            return Position + k < Tokens.Count ? Tokens[Position + k].Text : "";
        }

        public string Next()
        {
            return NextToken().Text;
        }

        public Token NextToken()
        {
            if (Position >= Tokens.Count)
            {
                throw new FormatException("The MIB text ends before its END");
            }

            return Tokens[Position++];
        }
    }
}
