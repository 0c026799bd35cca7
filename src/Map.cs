/*
 * Asset describing one selectable map: its icon, display name, and scene to load.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Map", menuName = "Map")]
public class Map : ScriptableObject
{
    public Sprite mapIcon;
    public string mapName = "New map";

    [Header("Scene Info")]
    public string sceneName = "Scene";
    public int sceneIndex = 1;
}
