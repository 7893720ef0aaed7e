using System.Net;
using Mirror;

public struct DiscoveryRequest : NetworkMessage { }

public struct DiscoveryResponse : NetworkMessage
{
    public string presence;
}

/// <summary>
/// Makes the game discoverable on the local network: each discovery request is answered with what
/// the game is doing now.
/// </summary>
public class RemoteNetworkDiscovery : NetworkDiscoveryBase<DiscoveryRequest, DiscoveryResponse>
{
    public static RemoteNetworkDiscovery current;

    static string presence = string.Empty;

    void Awake()
    {
        current = this;
    }

    public static void SetPresence(string text)
    {
        presence = text;
    }

    public void StartHosting()
    {
        AdvertiseServer();
    }

    protected override DiscoveryResponse ProcessRequest(DiscoveryRequest request, IPEndPoint endpoint)
    {
        return new DiscoveryResponse { presence = presence };
    }
}
