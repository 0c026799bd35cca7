/*
 * Shows one lobby in a browser list and passes a click on it to the lobby manager. The creator
 * fills the public data fields and then calls SetLobbyData, which turns them into the row's text,
 * ping colour and lock icon. JoinLobby later reads the same fields: lobbies with a password go to
 * the password prompt, and the others are joined directly.
 */
using Steamworks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class LobbyEntry : MonoBehaviour {
    public Button joinButton;
    public TextMeshProUGUI lobbyNameText;
    public TextMeshProUGUI lobbyPlayersText;
    public TextMeshProUGUI lobbyPingText;

    [Header("Locked")]
    public Image lockImage;
    public Sprite unlockedIcon, lockedIcon;

    [Header("Data")]
    public CSteamID lobbyID;
    public string lobbyName;
    public int lobbyPlayers;

    public int lobbyPing;
    public string lobbyPassword;

    /// <summary>
    /// A blank name shows as "Empty". The player count is shown out of a fixed 10, which matches
    /// the size HostLobby requests. lobbyPassword must be non-null because its Length is read.
    /// </summary>
    public void SetLobbyData() { // Call after setting the variables above

        if (lobbyName == "") {
            lobbyNameText.text = "Empty";
        }
        else {
            lobbyNameText.text = lobbyName;
        }

        lobbyPlayersText.text = lobbyPlayers.ToString() + " / " + 10.ToString();

        if (lobbyPing == 0) {
            lobbyPingText.text = "N/A";
        }
        else {
            lobbyPingText.text = lobbyPing.ToString() + "ms";
        }

        // A ping of 0 shows "N/A" in grey, 1–100 is green and 101–299 is yellow. A ping of 300 or
        // more, or a negative one, is red.
        if (lobbyPing == 0) {
            lobbyPingText.color = new Color(0.3f, 0.3f, 0.3f, 1);
        }
        else if (lobbyPing > 0 && lobbyPing <= 100) {
            lobbyPingText.color = Color.green;
        }
        else if (lobbyPing > 100 && lobbyPing < 300) {
            lobbyPingText.color = Color.yellow;
        }
        else {
            lobbyPingText.color = Color.red;
        }

        if (lobbyPassword.Length > 0) {
            lockImage.sprite = lockedIcon;
        }
        else {
            lockImage.sprite = unlockedIcon;
        }
    }

    public void JoinLobby() {
        if (lobbyPassword.Length > 0) {
            // The expected password goes to the prompt so that TryToJoinLobby can compare the
            // typed text with it.
            LobbyManager.lobby.AskPassword(lobbyID, lobbyPassword);
        }
        else {
            LobbyManager.lobby.JoinLobby(lobbyID);
        }
    }
}
