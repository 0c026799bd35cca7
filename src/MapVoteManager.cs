/*
 * Runs a three-way map vote over the network. On the server, Start finds the map of the active
 * scene, draws three distinct other maps, and sends their scene indices to clients, which turn
 * them back into Map assets. A late client can ask for a resend through GetVotableMaps. Votes go
 * from AddVoteForMap to the server, which moves the sender's single vote between maps and
 * broadcasts the new totals so each client refreshes its UIManager. GetMostVotedMap picks the
 * winner from the current totals.
 */
using System.Collections.Generic;
using Mirror;
using UnityEngine;
using UnityEngine.SceneManagement;

public class MapVoteManager : NetworkBehaviour
{
    public static MapVoteManager mapManager;

    public Map currentMap;
    public Map[] allMaps;

    [Header("Map Voting")]

    public Map firstMap;
    public int firstMapVotes;

    public Map secondMap;
    public int secondMapVotes;

    public Map thirdMap;
    public int thirdMapVotes;

    private readonly Dictionary<int, int> votesByConnection = new Dictionary<int, int>();

    void Awake()
    {
        // Each instance overwrites the static in Awake, so mapManager points to the last one
        // awakened.
        mapManager = this;
    }

    private void Start()
    {
        if (isServer)
        {
            Debug.LogError("I'm server, generating maps!");
            // Must run before GenerateVotableMaps, which excludes currentMap.
            GetCurrentMap();
            GenerateVotableMaps();
        }
    }

    private void GetCurrentMap()
    {
        int sceneIndex = SceneManager.GetActiveScene().buildIndex;

        // Matches on build index; if no map matches, currentMap keeps its previous value.
        foreach (Map map in allMaps)
        {
            if (map.sceneIndex == sceneIndex)
            {
                currentMap = map;
                return;
            }
        }
    }

    void GenerateVotableMaps()
    {
        // Each slot is rerolled until it differs from the current map and the earlier slots, so
        // allMaps needs at least three maps besides currentMap for these loops to end. A slot that
        // already holds a valid map is kept.
        while (firstMap == null || firstMap == currentMap)
        {
            firstMap = allMaps[Random.Range(0, allMaps.Length)];
        }

        while (secondMap == null || secondMap == currentMap || secondMap == firstMap)
        {
            secondMap = allMaps[Random.Range(0, allMaps.Length)];
        }

        while (thirdMap == null || thirdMap == currentMap || thirdMap == firstMap || thirdMap == secondMap)
        {
            thirdMap = allMaps[Random.Range(0, allMaps.Length)];
        }

        // Sent as scene indices, not Map objects; each client resolves them against its own
        // allMaps.
        RPC_GetVotableMaps(firstMap.sceneIndex, secondMap.sceneIndex, thirdMap.sceneIndex);
    }

    public Map GetMostVotedMap()
    {
        // No draw, one map wins
        if (firstMapVotes > secondMapVotes && firstMapVotes > thirdMapVotes)
        {
            return firstMap;
        }
        else if (secondMapVotes > firstMapVotes && secondMapVotes > thirdMapVotes)
        {
            return secondMap;
        }
        else if (thirdMapVotes > firstMapVotes && thirdMapVotes > secondMapVotes)
        {
            return thirdMap;
        }

        // Reached only when the top count is tied. E.g. votes 2, 2, 1 match the first branch
        // below, and a roll under 0.5 picks firstMap.
        float winRandom = Random.Range(0.0f, 1.0f);

        // One has draw, 50% chance to win for each one ...

        // A = B
        if (firstMapVotes == secondMapVotes && secondMapVotes != thirdMapVotes)
        {
            if (winRandom < 0.5f)
            {
                return firstMap;
            }
            else if (winRandom >= 0.5f)
            {
                return secondMap;
            }
        }
        else if (firstMapVotes == thirdMapVotes && firstMapVotes != secondMapVotes)
        {
            if (winRandom < 0.5f)
            {
                return firstMap;
            }
            else if (winRandom >= 0.5f)
            {
                return thirdMap;
            }
        }
        else if (secondMapVotes == thirdMapVotes && firstMapVotes != secondMapVotes)
        {
            if (winRandom < 0.5f)
            {
                return secondMap;
            }
            else if (winRandom >= 0.5f)
            {
                return thirdMap;
            }
        }

        // Multiple wins
        if (firstMapVotes == secondMapVotes && secondMapVotes == thirdMapVotes)
        {
            // With all counts equal, a roll below 0.33 picks the first map, 0.33 to 0.66 the
            // second, and the rest the third.
            if (winRandom < 0.33f)
            {
                return firstMap;
            }
            else if (winRandom >= 0.33f && winRandom < 0.66f)
            {
                return secondMap;
            }
            else if (winRandom >= 0.66f)
            {
                return thirdMap;
            }
        }

        return firstMap;
    }

    public void GetVotableMaps()
    {
        CMD_GetVotableMaps();
    }

    public void AddVoteForMap(int index, int lastVotedIndex)
    {
        CMD_AddVoteForMap(index, lastVotedIndex);
    }

    /// <summary>
    /// With requiresAuthority false, any client may call this; the RPC answers every client, not
    /// just the caller.
    /// </summary>
    [Command(requiresAuthority = false)] 
    void CMD_GetVotableMaps()
    {
        RPC_GetVotableMaps(firstMap.sceneIndex, secondMap.sceneIndex, thirdMap.sceneIndex);
    }

    [Command(requiresAuthority = false)] 
    void CMD_AddVoteForMap(int index, int lastVotedIndex, NetworkConnectionToClient sender = null)
    {
        if (sender != null)
        {
            int previousIndex;
            if (!votesByConnection.TryGetValue(sender.connectionId, out previousIndex))
            {
                // -1 marks a connection with no earlier vote, so nothing is taken back below.
                previousIndex = -1;
            }

            votesByConnection[sender.connectionId] = index;
            // Whenever the sender is known, the server's record replaces the client-supplied
            // lastVotedIndex. E.g. a connection voting 0 then 2 first adds to the first map, then
            // adds to the third and removes from the first; voting the same map twice nets zero.
            lastVotedIndex = previousIndex;
        }

        // An index outside 0 to 2 adds nothing, yet it is still recorded as the sender's vote, so
        // it withdraws the earlier one.
        if (index == 0)
        {
            firstMapVotes++;
        }
        else if (index == 1)
        {
            secondMapVotes++;
        }
        else if (index == 2)
        {
            thirdMapVotes++;
        }

        if (lastVotedIndex == 0)
        {
            firstMapVotes--;

            // Floored at zero so a stale lastVotedIndex cannot push the count negative.
            if (firstMapVotes < 0)
            {
                firstMapVotes = 0;
            }
        }
        else if (lastVotedIndex == 1)
        {
            secondMapVotes--;

            if (secondMapVotes < 0)
            {
                secondMapVotes = 0;
            }
        }
        else if (lastVotedIndex == 2)
        {
            thirdMapVotes--;

            if (thirdMapVotes < 0)
            {
                thirdMapVotes = 0;
            }
        }

        RPC_UpdateMapVotes(firstMapVotes, secondMapVotes, thirdMapVotes);
    }

    [ClientRpc]
    void RPC_GetVotableMaps(int firstMapIndex, int secondMapIndex, int thirdMapIndex)
    {
        Debug.LogError("RPC_GetVotableMaps!");

        // Loop all maps
        foreach (Map map in allMaps)
        {
            // The else-if chain lets one map fill at most one slot; each slot takes the last map
            // in allMaps with that scene index.
            if (firstMapIndex == map.sceneIndex)
            {
                firstMap = map;
            }
            else if (secondMapIndex == map.sceneIndex)
            {
                secondMap = map;
            }
            else if (thirdMapIndex == map.sceneIndex)
            {
                thirdMap = map;
            }
        }
    }

    [ClientRpc]
    void RPC_UpdateMapVotes(int firstMapVotes, int secondMapVotes, int thirdMapVotes)
    {
        Debug.LogError("RPC_UpdateMapVotes");

        // this. is needed because the parameters share the field names.
        this.firstMapVotes = firstMapVotes;
        this.secondMapVotes = secondMapVotes;
        this.thirdMapVotes = thirdMapVotes;

        FindObjectOfType<UIManager>().UpdateMapVotes();
    }
}
