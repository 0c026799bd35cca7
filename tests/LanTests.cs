using System.Threading;
using UnityEngine;
using Xunit;

public class LanTests
{
    [Fact]
    public void HostAdvertisesMenuKeepsTheFoundAddressAndJoinConnectsToIt()
    {
        Game.Start();
        DiscoveryResponse found = null;
        Game.Find<CustomNetworkDiscovery>().OnServerFound.AddListener(r => found = r);
        Game.Run("call MainMenu HostGame", "wait 3");
        for (int i = 0; i < 200 && found == null; i++) { Thread.Sleep(5); Game.Run("frames 1"); }

        Assert.Equal(Game.Find<CustomNetworkDiscovery>().ServerId, found.serverId);
        Assert.Equal(1, found.players);
        Assert.Equal("127.0.0.1", found.uri.Host);
        Assert.Equal(found.EndPoint.Address.ToString(), found.uri.Host);

        Game.Run("call UIManager Disconnect", "frames 2");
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
