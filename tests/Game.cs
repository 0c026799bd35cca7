using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;

/// <summary>Starts the game as the start does, with its own settings file, and runs commands.</summary>
public static class Game
{
    public static readonly List<string> log = new List<string>();

    static Game()
    {
        Debug.Logged += log.Add;
    }

    public static readonly string Lobbies = Path.Combine(Path.GetTempPath(), "game-tests-lobbies");

    /// <summary>A copy of the program, signed in to Steam as that user and with its own settings file.</summary>
    public static void Start(bool keepSettings = false, string user = "Player", ulong id = 76561197960265729)
    {
        string prefs = Path.Combine(Path.GetTempPath(), "game-tests-prefs-" + user);
        if (!keepSettings) File.Delete(prefs);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        Environment.SetEnvironmentVariable("STEAM_LOBBY_DIR", Lobbies);
        Environment.SetEnvironmentVariable("STEAM_USER_NAME", user);
        Environment.SetEnvironmentVariable("STEAM_USER_ID", id.ToString());
        log.Clear();
        Scenes.Start();
    }

    public static string Run(params string[] lines) => string.Concat(lines.Select(Commands.Run));

    public static T Find<T>(int n = 0) where T : Component => Engine.Find<T>().ElementAt(n);

    public static string Text(string objectName) => GameObject.Find(objectName)?.GetComponent<TMPro.TMP_Text>().text;
}

/// <summary>A hosted match with bob, a simulated other player, joined and named.</summary>
public static class Match
{
    public static void Host(bool started = true, bool bobSpawned = false)
    {
        Game.Start();
        Game.Run("call MainMenu HostGame", "frames 2", "remote bob join", "remote bob cmd bob:InGameController CMD_SetUsername bob");
        if (started) Game.Run("wait 10.5");
        if (bobSpawned) Game.Run("remote bob cmd bob:InGameController CMD_SpawnPlayer 0 bob:InGameController", "frames 2");
    }

    public static Player Me => Engine.Find<Player>().FirstOrDefault(p => p.hasAuthority);
    public static Player Bob => Engine.Find<Player>().FirstOrDefault(p => !p.hasAuthority);
    public static InGameController MyController => Engine.Find<InGameController>().First(c => c.isMine);
    public static InGameController BobController => Engine.Find<InGameController>().First(c => !c.isMine);

    /// <summary>Puts a player somewhere, facing a direction, as a teleporter does.</summary>
    public static void Place(Player p, Vector3 position, float yaw = 0f)
    {
        CharacterController cc = p.GetComponent<CharacterController>();
        cc.enabled = false;
        p.transform.position = position;
        p.transform.rotation = Quaternion.Euler(0, yaw, 0);
        cc.enabled = true;
    }

    public static T Field<T>(object o, string name) =>
        (T)o.GetType().GetField(name, System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Public).GetValue(o);
}
