/*
 * Checks that LobbyManager.Encrypt with the game key changes a lobby password, and that Decrypt
 * with the same key gives it back, the empty password included.
 */
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class LobbyPasswordTests
{
    const string GameKey = "CHANGE-ME-16CHAR";

    [Fact]
    public void PasswordWrittenByHostReadsBackInBrowser()
    {
        string stored = LobbyManager.Encrypt("secret pass", GameKey);

        Assert.NotEqual("secret pass", stored);
        Assert.Equal("secret pass", LobbyManager.Decrypt(stored, GameKey));
        Assert.Equal("", LobbyManager.Decrypt(LobbyManager.Encrypt("", GameKey), GameKey));
    }
}
