using System.Threading;
using Mirror;
using UnityEngine;
using Xunit;

public class LanTests
{
    /// <summary>Another copy of the program on this machine: its discovery, with no game of its own.</summary>
    static CustomNetworkDiscovery OtherCopy()
    {
        CustomNetworkDiscovery other = new GameObject("OtherCopy").AddComponent<CustomNetworkDiscovery>();
        other.OnServerFound = new ServerFoundUnityEvent();
        return other;
    }

    [Fact]
    public void HostAdvertisesMenuKeepsTheFoundAddressAndJoinConnectsToIt()
    {
        Game.Start();
        Game.Run("call MainMenu HostGame", "frames 2");
        DiscoveryResponse found = null;
        CustomNetworkDiscovery looking = OtherCopy();
        looking.OnServerFound.AddListener(r => found = r);
        looking.StartDiscovery();
        for (int i = 0; i < 200 && found == null; i++) { Thread.Sleep(5); Game.Run("frames 1"); }

        Assert.Equal(NetworkManager.singleton.GetComponent<CustomNetworkDiscovery>().ServerId, found.serverId);
        Assert.Equal(1, found.players);
        Assert.Equal("127.0.0.1", found.uri.Host);
        Assert.Equal(found.EndPoint.Address.ToString(), found.uri.Host);

        // Back in the menu the host no longer advertises, so the other copy can host on the same port.
        Game.Run("call UIManager Disconnect", "frames 2");
        OtherCopy().AdvertiseServer();
        string address = null;
        for (int i = 0; i < 400 && address != "127.0.0.1"; i++)
        {
            Thread.Sleep(5);
            Game.Run("frames 10");
            address = Match.Field<string>(Game.Find<MainMenu>(), "ipForGame");
        }
        Game.Run("call MainMenu JoinGame", "frames 2");
        Assert.Contains("Starting client, connecting to 127.0.0.1", Game.log);
    }
}
