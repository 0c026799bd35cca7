/*
 * Checks Steam lobby hosting, browsing and joining by starting several simulated copies of the
 * game one after another, each signed in as its own user. Game.Start points every copy at the
 * shared folder Game.Lobbies, so a lobby hosted by one copy is still there for the next; each test
 * therefore deletes that folder first, to start from no lobbies. HostLobby goes through the
 * create-game screen with a password and returns the lobby ID the game saved in its settings.
 * Browse restarts as the user alice with the server browser open.
 */
using System.IO;
using System.Linq;
using Mirror;
using Steamworks;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class LobbyTests
{
    const ulong HostId = 76561197960265729;

    static CSteamID HostLobby(string user, ulong id, string password)
    {
        Game.Start(user: user, id: id);
        Game.Run("call MainMenu ShowCreateGame", "frames 1", "call CreateGame ShowNextMap", "type PasswordInput " + password,
            "call LobbyManager HostLobby", "frames 3");
        return new CSteamID(ulong.Parse(PlayerPrefs.GetString("CurrentLobbyID")));
    }

    static void Browse()
    {
        Game.Start(user: "alice", id: 76561197960265740);
        Game.Run("call MainMenu ShowServerBrowser", "wait 1");
    }

    static LobbyEntry Entry(string name) => Engine.Find<LobbyEntry>().Single(e => e.lobbyName == name);

    [Fact]
    public void HostedLobbyStartsOnChosenMapHoldsItsDataAndIsLeftAtNextStart()
    {
        // Lobbies left from earlier tests would otherwise add browser entries and change the
        // member counts below.
        if (Directory.Exists(Game.Lobbies)) Directory.Delete(Game.Lobbies, true);
        CSteamID lobby = HostLobby("hosty", HostId, " pw ");

        Assert.Equal("Graveyard", SceneManager.GetActiveScene().name);
        Assert.True(NetworkServer.active);
        // The host's Steam ID is the address a joining client connects to, as the join test's log
        // shows.
        Assert.Equal(HostId.ToString(), SteamMatchmaking.GetLobbyData(lobby, "HostAddress"));
        Assert.Equal("hosty's lobby", SteamMatchmaking.GetLobbyData(lobby, "name"));
        Assert.Equal(Application.version, SteamMatchmaking.GetLobbyData(lobby, "version"));
        // The password was typed with spaces around it and decrypts to pw, so the spaces are
        // trimmed before encryption.
        Assert.Equal("pw", LobbyManager.Decrypt(SteamMatchmaking.GetLobbyData(lobby, "password"), "CHANGE-ME-16CHAR"));

        // Restarting the same user with its settings kept leaves CurrentLobbyID in place, and the
        // start leaves that lobby, so its member count falls from 1 to 0.
        Game.Start(keepSettings: true, user: "hosty", id: HostId);
        Assert.Equal(0, SteamMatchmaking.GetNumLobbyMembers(lobby));
    }

    [Fact]
    public void BrowserListsLobbiesOfThisVersionWithLockAndRefreshClearsTheOldList()
    {
        if (Directory.Exists(Game.Lobbies)) Directory.Delete(Game.Lobbies, true);
        HostLobby("hosty", HostId, "secret");
        HostLobby("opie", HostId + 2, "");
        CSteamID blank = HostLobby("blank", HostId + 4, "");
        // A lobby with an empty name is still listed, shown as Empty.
        SteamMatchmaking.SetLobbyData(blank, "name", "");
        CSteamID old = HostLobby("olde", HostId + 3, "");
        SteamMatchmaking.SetLobbyData(old, "version", "0.9");

        Browse();
        Assert.Contains("Lobby ip: 127.0.0.1", Game.log);
        // Four lobbies exist, and the one set to version 0.9 no longer matches
        // Application.version, so it is the one left out, which gives three entries.
        Assert.Equal(3, Engine.Find<LobbyEntry>().Count());
        Assert.Equal("Empty", Entry("").lobbyNameText.text);
        LobbyEntry locked = Entry("hosty's lobby"), open = Entry("opie's lobby");
        // One member out of ten slots, no ping value, and the lock sprite because a password was
        // set; the lobby hosted with an empty password gets the unlocked sprite.
        Assert.Equal(("1 / 10", "N/A", "locked"), (locked.lobbyPlayersText.text, locked.lobbyPingText.text, locked.lockImage.sprite.name));
        Assert.Equal("unlocked", open.lockImage.sprite.name);

        // Opening the browser twice before the one-second wait still gives three entries, so each
        // refresh clears the old list instead of adding to it.
        Game.Run("call MainMenu ShowServerBrowser", "call MainMenu ShowServerBrowser", "wait 1");
        Assert.Equal(3, Engine.Find<LobbyEntry>().Count());
    }

    [Fact]
    public void OpenLobbyJoinsAtOnceLockedOneNeedsItsPasswordAndAnInviteJoins()
    {
        if (Directory.Exists(Game.Lobbies)) Directory.Delete(Game.Lobbies, true);
        CSteamID locked = HostLobby("hosty", HostId, "secret");
        HostLobby("opie", HostId + 2, "");

        Browse();
        // The entry is picked by its position in Engine.Find<LobbyEntry>(), taken in that same
        // order here. An open lobby connects at once to the host's Steam ID and loads Meadow as a
        // client only.
        Game.Run("call LobbyEntry:" + Engine.Find<LobbyEntry>().ToList().IndexOf(Entry("opie's lobby")) + " JoinLobby", "frames 2");
        Assert.Contains("Starting client, connecting to " + (HostId + 2), Game.log);
        Assert.Equal("Meadow", SceneManager.GetActiveScene().name);
        Assert.True(Game.Find<UIManager>().isClientOnly);

        Browse();
        Game.Run("call LobbyEntry:" + Engine.Find<LobbyEntry>().ToList().IndexOf(Entry("hosty's lobby")) + " JoinLobby", "frames 1");
        // A locked lobby opens the AskPassword panel instead of connecting, and a wrong password
        // leaves the user in the menu scene.
        Assert.NotNull(GameObject.Find("AskPassword"));
        Game.Run("type LobbyPasswordInput wrong", "call LobbyManager TryToJoinLobby", "frames 2");
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().name);
        Game.Run("type LobbyPasswordInput secret", "call LobbyManager TryToJoinLobby", "frames 2");
        Assert.Contains("Starting client, connecting to " + HostId, Game.log);
        // After the right password the lobby holds two members, the host and alice.
        Assert.Equal(2, SteamMatchmaking.GetNumLobbyMembers(locked));

        Browse();
        // An invite by lobby ID reaches the locked lobby's host with no password step.
        Game.Run("invite " + locked.m_SteamID, "frames 2");
        Assert.Contains("Starting client, connecting to " + HostId, Game.log);
    }

    [Fact]
    public void HostGoneShowsKickNoticeOnceAndDisconnectShowsNone()
    {
        if (Directory.Exists(Game.Lobbies)) Directory.Delete(Game.Lobbies, true);
        CSteamID lobby = HostLobby("opie", HostId + 2, "");
        Browse();
        // drop cuts the connection as if the host had gone. The notice shows the reason, alice's
        // membership ends and only the host is left, and kickedReason is emptied once shown, so
        // the notice comes up only once.
        Game.Run("invite " + lobby.m_SteamID, "frames 2", "drop", "frames 1");
        Assert.Equal("Reason: Host disconnected", Game.Text("KickedReason"));
        Assert.Equal(1, SteamMatchmaking.GetNumLobbyMembers(lobby));
        Assert.Equal("", LobbyKickListener.kick.kickedReason);

        // After Escape closes the notice, a rejoin followed by a chosen Disconnect returns to the
        // menu with no Kicked panel.
        Game.Run("press Escape", "invite " + lobby.m_SteamID, "frames 3", "call UIManager Disconnect", "frames 2");
        Assert.Equal(Scenes.Menu, SceneManager.GetActiveScene().name);
        Assert.Null(GameObject.Find("Kicked"));
    }
}
