using UnityEngine;

/// <summary>
/// Keeps the game window at least a given size; Reset lifts the minimum.
/// </summary>
public static class MinimumWindowSize
{
    private static int minWidth;
    private static int minHeight;

    public static void Set(int width, int height)
    {
        minWidth = width;
        minHeight = height;

        // A smaller window is resized up to the minimum.
        if (Screen.width < minWidth || Screen.height < minHeight)
        {
            Screen.SetResolution(Mathf.Max(Screen.width, minWidth), Mathf.Max(Screen.height, minHeight), Screen.fullScreen);
        }
    }

    public static void Reset()
    {
        minWidth = 0;
        minHeight = 0;
    }
}
