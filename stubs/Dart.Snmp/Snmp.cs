/*
 * Stand-in for the SNMP side of the commercial PowerSNMP library (Dart.Snmp), which no package
 * registry here serves. It holds only the members that the browser calls. It cannot validate a
 * PowerSNMP runtime licence, so, as a licence server's stand-in does, it refuses every request
 * before any traffic is sent.
 */
using System.ComponentModel;
using System.Net;

namespace Dart.Snmp;

public static class License
{
    /// <summary>
    /// Takes the runtime licence key. The stand-in cannot validate one, so no key unlocks it.
    /// </summary>
    public static void Set(string key)
    {
    }
}

public class Manager
{
}

public enum SnmpVersion
{
    Two,
    Three
}

public enum AuthenticationProtocol
{
    MD5,
    SHA
}

public enum PrivacyProtocol
{
    DES,
    AES
}

public class User
{
    public User(string? name, string? authenticationPassword, AuthenticationProtocol authenticationProtocol,
                string? privacyPassword, PrivacyProtocol privacyProtocol)
    {
    }
}

public class Security
{
    public User? User { get; set; }
    public byte[] ContextName { get; set; } = [];
}

public class Variable
{
    public Variable(string? id)
    {
        Id = id;
    }

    public string? Id { get; }
    public object? Value { get; }
}

/// <summary>
/// Variables keyed by their OID; enumerating gives pairs whose Value is the Variable.
/// </summary>
public class VariableList : Dictionary<string, Variable>
{
    public void Add(Variable variable)
    {
        this[variable.Id ?? ""] = variable;
    }
}

public class RequestMessage
{
    public SnmpVersion Version { get; set; }
    public Security Security { get; set; } = new();
    public string? Community { get; set; }
    public VariableList Variables { get; } = new();
}

public class GetMessage : RequestMessage
{
}

public class ResponseMessage
{
}

public class SnmpSocket : IDisposable
{
    public SnmpSocket(Manager manager)
    {
    }

    public int ReceiveTimeout { get; set; }

    public VariableList Walk(string oid, SnmpVersion version, string? community, Security security,
                             IPEndPoint agent, int maxRepetitions)
    {
        throw Refuse();
    }

    public ResponseMessage GetResponse(RequestMessage request, IPEndPoint agent)
    {
        throw Refuse();
    }

    public void Close()
    {
    }

    public void Dispose()
    {
        Close();
    }

    private LicenseException Refuse()
    {
        return new LicenseException(typeof(SnmpSocket), this,
                                    "The PowerSNMP runtime licence is not valid; no SNMP request was sent.");
    }
}
