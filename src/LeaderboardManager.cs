/*
 * Rebuilds the leaderboard UI: destroys every existing row under content, then creates one row per
 * InGameController, ordered by kills with the highest first. Each row shows its rank, the username
 * and "kills / deaths".
 */
using Mirror;
using System.Linq;
using UnityEngine;

public class LeaderboardManager : MonoBehaviour
{
    public GameObject leaderboardEntryPrefab;
    public Transform content;
    
    void Start()
    {
        
    }


    void Update()
    {
        
    }

    public void UpdateLeaderboard()
    {
        //Clear shit
        foreach (Transform child in content) 
        {
            // Destroy is deferred until the end of the frame, so it is safe to call while
            // iterating over content.
            Destroy(child.gameObject);
        }

        //Get it sorted
        InGameController[] controllers = FindObjectsOfType<InGameController>().OrderByDescending(controller => controller.kills).ToArray();

        //Create new UI and get data to show
        int position = 1;

        foreach(InGameController item in controllers) 
        {
            GameObject spawnedObject = Instantiate(leaderboardEntryPrefab, content.position, Quaternion.identity);
            spawnedObject.transform.SetParent(content);
            // SetParent keeps world transforms, which can change the scale, so it is reset to one.
            spawnedObject.transform.localScale = Vector3.one;

            LeaderboardEntry leaderboardEntry = spawnedObject.GetComponent<LeaderboardEntry>();

            leaderboardEntry.positionText.text = position.ToString() + ".";
            leaderboardEntry.usernameText.text = item.username;
            leaderboardEntry.kdRatioText.text = item.kills.ToString() + " / " + item.deaths.ToString();

            position++;
        }

        
    }
}
