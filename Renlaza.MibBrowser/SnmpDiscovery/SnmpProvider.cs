/*
 * Wraps a PowerSNMP Manager to walk or query one agent, building security from the DiscoveryModel,
 * which must be set before either call.
 */
using System.Net;
using Renlaza.MibBrowser.Common;
using Dart.Snmp;


namespace Renlaza.MibBrowser.SnmpDiscovery;

public class SnmpProvider
{
    private readonly Manager Manager;

    public DiscoveryModel DiscoveryModel { get; set; }
    public int Port { get; set; }
    public SnmpVersion Version { get; set; }
    /// <summary>
    /// Applied as the socket receive timeout in milliseconds, so the default waits up to 30000 ms.
    /// </summary>
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(30);

    public SnmpProvider()
    {
        License.Set("YOUR_POWERSNMP_RUNTIME_LICENSE");
        Manager = new Manager();
    }

    public async Task<VariableList> GetResponseAsync(IPAddress address, Variable variable)
    {
        VariableList variableList = null;
        using (SnmpSocket client = new SnmpSocket(Manager))
        {
            try
            {
                client.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
                // The blocking Walk runs on a thread pool thread so the awaiting caller is not
                // blocked; it starts at variable.Id and passes both the community and the security
                // from GetSecurity.
                variableList = await Task.Run(() => client.Walk(variable.Id, Version, DiscoveryModel.Community, GetSecurity(), new IPEndPoint(address, Port),0));
            }
            finally
            {
                client.Close();
            }
        }

        return variableList;
    }


    public ResponseMessage GetResponse(IPAddress address, RequestMessage request)
    {
        ResponseMessage result;
        SnmpSocket socket = new SnmpSocket(Manager);
        try
        {
            // Stamps version, security and community onto the caller's request object, changing it
            // in place.
            ConfigureRequest(request);
            socket.ReceiveTimeout = (int)Timeout.TotalMilliseconds;
            result = socket.GetResponse(request, new IPEndPoint(address, Port));
        }
        finally
        {
            socket?.Close();
        }

        return result;
    }

    private void ConfigureRequest(RequestMessage request)
    {
        request.Version = Version;
        request.Security = GetSecurity();
        // An empty or null community leaves the request's existing community untouched.
        if (!string.IsNullOrEmpty(DiscoveryModel.Community))
        {
            request.Community = DiscoveryModel.Community;
        }
    }

    private Security GetSecurity()
    {
        var security = new Security();
        // For v1 and v2c an empty Security is returned; only v3 gets a user.
        if (Version == SnmpVersion.Three)
        {
            security.User = new User(DiscoveryModel.AuthenticationUser, DiscoveryModel.Password,
                                     DiscoveryModel.AuthenticationProtocol.ToEnum<AuthenticationProtocol>(),
                                     DiscoveryModel.EncryptionKey, DiscoveryModel.EncryptionProtocol.ToEnum<PrivacyProtocol>());

            // A null or empty Context yields a zero-length context name.
            security.ContextName = !string.IsNullOrEmpty(DiscoveryModel.Context) ? System.Text.Encoding.ASCII.GetBytes(DiscoveryModel.Context) : System.Text.Encoding.ASCII.GetBytes("");
        }

        return security;
    }
}
