/*
 * Runs LAN discovery on Mirror's NetworkDiscoveryBase. A server answers each request with its
 * random per-instance ServerId, the transport's URI and a fixed player count. A client that gets a
 * response replaces the URI's host with the address the reply came from and raises OnServerFound.
 * Start must pick the id and resolve the transport before the base class starts discovery.
 */
using Mirror.Discovery;
using System;
using System.Net;
using UnityEngine;
using UnityEngine.Events;

public class DiscoveryRequest : Mirror.NetworkMessage { }

public class DiscoveryResponse : Mirror.NetworkMessage
{
    public long serverId;

    // The endpoint of the server.
    public IPEndPoint EndPoint { get; internal set; }

    public Uri uri;

    /// <summary>
    /// ProcessRequest never sets ping or serverName, so they arrive at their default of zero.
    /// </summary>
    public int ping;
    public int players;
    public int serverName;
}

[Serializable]
public class ServerFoundUnityEvent : UnityEvent<DiscoveryResponse> { }

public class CustomNetworkDiscovery : NetworkDiscoveryBase<DiscoveryRequest, DiscoveryResponse>
{
    [Tooltip("Transport to be advertised during discovery")]
    public Mirror.Transport transport;

    [Tooltip("Invoked when a server is found")]
    public ServerFoundUnityEvent OnServerFound;

    public long ServerId { get; private set; }

    public override void Start()
    {
        ServerId = RandomLong();

        // With no transport assigned in the inspector, the active transport is used.
        if (transport == null)
            transport = Mirror.Transport.activeTransport;

        base.Start();
    }

    protected override void ProcessClientRequest(DiscoveryRequest request, IPEndPoint endpoint)
    {
        base.ProcessClientRequest(request, endpoint);
    }

    protected override DiscoveryResponse ProcessRequest(DiscoveryRequest request, IPEndPoint endpoint)
    {
        try
        {
            // The player count is always reported as 1.
            return new DiscoveryResponse
            {
                players = 1,
                serverId = ServerId,
                uri = transport.ServerUri()
            };
        }
        catch (NotImplementedException)
        {
            Debug.LogError($"Transport {transport} does not support network discovery");
            // The error is logged and then rethrown, so the caller still sees the failure.
            throw;
        }
    }

    protected override DiscoveryRequest GetRequest() => new DiscoveryRequest();

    protected override void ProcessResponse(DiscoveryResponse response, IPEndPoint endpoint)
    {
        response.EndPoint = endpoint;

        // modify the url host/ip with the sender's ip
        // this will allow clients to easily just connect to the url
        // returned of the response

        var builder = new UriBuilder(response.uri);
        // The server fills in the URI from its own side. Swapping in the sender's address keeps
        // the scheme, port and path, so the client can connect to the URI as it is.
        builder.Host = response.EndPoint.Address.ToString();
        response.uri = builder.Uri;

        OnServerFound.Invoke(response);
    }


}
