/*
 * Keeps one persistent instance across scene loads, whose kickedReason carries a kick message to
 * the main menu.
 */
using UnityEngine;

public class LobbyKickListener : MonoBehaviour
{
    public static LobbyKickListener kick;

    public string kickedReason = "";

    private void Awake()
    {
        SetupSingleton();
    }

    public void SetupSingleton()
    {
        if (kick == null)
        {
            kick = this;
            DontDestroyOnLoad(gameObject);
        }
        else
        {
            // A repeat call on the kept instance does nothing.
            if (kick.gameObject != gameObject)
            {
                Destroy(gameObject);
            }
        }
    }
}
