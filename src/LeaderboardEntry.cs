/*
 * Holds the three text fields of one leaderboard row, which LeaderboardManager fills in.
 */
using Mirror;
using TMPro;
using UnityEngine;

public class LeaderboardEntry : MonoBehaviour
{
    public TextMeshProUGUI positionText;
    public TextMeshProUGUI usernameText;
    public TextMeshProUGUI kdRatioText;
}
