using UnityEngine;

public static partial class Scenes
{
    static GameObject controllerPrefab;

    static void MakeMatchPrefabs()
    {
    }

    static void BuildMap()
    {
    }
}
