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

    public static void Start(bool keepSettings = false)
    {
        string prefs = Path.Combine(Path.GetTempPath(), "game-tests-prefs");
        if (!keepSettings) File.Delete(prefs);
        Environment.SetEnvironmentVariable("PLAYERPREFS_FILE", prefs);
        Environment.SetEnvironmentVariable("STEAM_LOBBY_DIR", Path.Combine(Path.GetTempPath(), "game-tests-lobbies"));
        log.Clear();
        Scenes.Start();
    }

    public static string Run(params string[] lines) => string.Concat(lines.Select(Commands.Run));

    public static T Find<T>(int n = 0) where T : Component => Engine.Find<T>().ElementAt(n);

    public static string Text(string objectName) => GameObject.Find(objectName)?.GetComponent<TMPro.TMP_Text>().text;
}
