using System;
using UnityEngine;

/// <summary>
/// The start: builds the game's scenes, then reads commands from standard input, one a line, and
/// prints what the game logs. It ends at the end of the input or when the game quits.
/// </summary>
public static class Program
{
    public static void Main(string[] args)
    {
        Scenes.Start();
        string line;
        while (!Engine.quit && (line = Console.ReadLine()) != null)
        {
            try { Console.Write(Commands.Run(line)); }
            catch (Exception e) { Console.WriteLine("? " + e.Message); }
        }
    }
}
