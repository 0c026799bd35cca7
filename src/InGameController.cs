/*
 * A Mirror network behaviour that holds one player's display name, net id, kill and death counts
 * and team, and relays changes from a client through server commands to client RPCs that apply
 * them on every client's copy. In Start, the owning client registers with the UIManager and sends
 * its Steam persona name, retrying every two seconds while the name is empty. It also has the
 * server push the other players' stats, team models and weapons out to clients, and loads the
 * votable maps. Once the game starts, the local player's Update requests one spawn. The server
 * then creates the player prefab at a random spawnpoint, stamps it with this controller's team and
 * ID, and spawns it under this object's owner.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class InGameController : NetworkBehaviour
{
    private NetworkManager networkManager;
    /// <summary>
    /// Cached so Start can read netId.
    /// </summary>
    private NetworkIdentity Identity;

    public GameObject playerPrefab;
    [Header("Info")]
    public string username;
    /// <summary>
    /// Set from netId in Start, overwritten by RPC_GetUsernameAndStats, and copied to the spawned
    /// Player as ownerID.
    /// </summary>
    public int ID;
    /// <summary>
    /// Snapshot of isLocalPlayer taken in Start; Update does nothing unless it is true.
    /// </summary>
    public bool isMine;
    [Header("Stats")]
    public int kills;
    public int deaths;
    /// <summary>
    /// Not synchronised on its own: each copy changes only through RPC_ChangeTeam, and the server's
    /// copy is what goes into the spawned Player.
    /// </summary>
    private int team;
    
    void Start()
    {
        networkManager = FindObjectOfType<NetworkManager>();
        Identity = GetComponent<NetworkIdentity>();

        // Only the owning client hands this controller to its UI.
        if (hasAuthority)
        {
            FindObjectOfType<UIManager>().SetInGameController(this);
        }

        ID = (int)Identity.netId;

        isMine = isLocalPlayer;

        GameManager.game.GetTime();

        if(hasAuthority)
        { 
            string name = Steamworks.SteamFriends.GetPersonaName();

            // An empty name is not sent; the retry coroutine keeps trying every two seconds until
            // it gets a non-empty name.
            if (name != "")
            {
                CMD_SetUsername(name);
            }
            else
            {
                StartCoroutine(TryToSendUsernameAgain(2.0f));
            }

            CMD_SetupOtherPlayers();

            MapVoteManager.mapManager.GetVotableMaps();
        }
    }

    /// <summary>
    /// Never reset, so each controller sends at most one spawn request.
    /// </summary>
    bool spawned;
    void Update()
    {
        if(!isMine)
        {
            return;
        }

        if(GameManager.game.gameStarted && !spawned)
        {
            spawned = true;
            CMD_SpawnPlayer(0.0f, this.gameObject);
        }
    }

    /// <summary>
    /// The command does not require authority, so any client can call this on any controller; the
    /// values replace kills and deaths on every client.
    /// </summary>
    public void UpdateKdRatio(int newKills, int newDeaths)
    {
        CMD_UpdateKdRatio(newKills, newDeaths);
    }

    public void ShowKilled(string killedName)
    {
        CMD_ShowKilled(killedName);
    }

    /// <summary>
    /// Calls a ClientRpc, so it must run on the server; CMD_SetupOtherPlayers invokes it for every
    /// other controller.
    /// </summary>
    public void GetUsernameAndStats()
    {
        RPC_GetUsernameAndStats(username, kills, deaths, ID);
    }

    public void SendChatMessage(string message)
    {
        CMD_SendChatMessage(message);
    }

    public void ChangeTeam()
    {
        CMD_ChangeTeam();
    }

    public int GetTeam()
    {
        return team;
    }

    /// <summary>
    /// Together with SendUsernameIfNotNull this forms a retry loop that ends only once a non-empty
    /// name is sent.
    /// </summary>
    IEnumerator TryToSendUsernameAgain(float delay)
    {
        yield return new WaitForSeconds(delay);
        SendUsernameIfNotNull();
    }

    void SendUsernameIfNotNull()
    {
        string name = Steamworks.SteamFriends.GetPersonaName();
        
        if (name != "")
        {
            CMD_SetUsername(name);
        }
        else
        {
            StartCoroutine(TryToSendUsernameAgain(2.0f));
        }
    }

    /// <summary>
    /// Runs on the server. It re-broadcasts every other player's name and stats, then asks each
    /// Player and WeaponManager to refresh, so a joining client gets the existing state.
    /// </summary>
    [Command] void CMD_SetupOtherPlayers()
    {
        foreach(InGameController item in FindObjectsOfType<InGameController>())
        {
            if (item != this)
            {
                item.GetUsernameAndStats();
            }
        }

        foreach(Player player in FindObjectsOfType<Player>())
        {
            player.UpdateTeamModelOnJoin();
        }

        foreach (WeaponManager wManager in FindObjectsOfType<WeaponManager>())
        {
            wManager.EquipWeaponOnJoin();
        }
    }

    [Command] void CMD_SetUsername(string username)
    {
        RPC_SetUsername(username);
    }
    
    [Command(requiresAuthority = false)] void CMD_ChangeTeam()
    {
        RPC_ChangeTeam();
    }

    [Command(requiresAuthority = false)] void CMD_UpdateKdRatio(int newKills, int newDeaths)
    {
        RPC_UpdateKdRatio(newKills, newDeaths);
    }

    [Command(requiresAuthority = false)] void CMD_ShowKilled(string killedName)
    {
        RPC_ShowKilled(killedName);
    }

    [Command(requiresAuthority = false)] void CMD_SpawnPlayer(float delay, GameObject owner)
    {
        // The server forwards with zero delay and this controller's object as the owner.
        SVR_SpawnPlayer(0.0f, this.gameObject);
    }

    [Command(requiresAuthority = false)] void CMD_SendChatMessage(string message)
    {
        RPC_SendChatMessage(message);
    }

    [ClientRpc] void RPC_GetUsernameAndStats(string username, int kills, int deaths, int ID)
    {
        // Each field is written only when it differs, which ends the same as writing all four.
        if(this.username != username) { this.username = username; }
        if (this.kills != kills) { this.kills = kills; }
        if (this.deaths != deaths) { this.deaths = deaths; }
        if (this.ID != ID) { this.ID = ID; }
    }

    [ClientRpc] void RPC_SetUsername(string username)
    {
        this.username = username;

        ChatManager chatManager = FindObjectOfType<ChatManager>();

        if(chatManager != null)
        {
            // Announces the join in chat, if a ChatManager exists in the scene.
            chatManager.AddMessageToChat(username, "joined");
        }
    }

    [ClientRpc] void RPC_ChangeTeam()
    {
        // Toggles between the two teams; any value other than Angel becomes Angel.
        if (team == (int)Team.Angel)
        {
            team = (int)Team.Skeleton;
        }
        else
        {
            team = (int)Team.Angel;
        }
    }

    [ClientRpc] void RPC_UpdateKdRatio(int newKills, int newDeaths)
    {
        kills = newKills;
        deaths = newDeaths;
    }

    [ClientRpc] void RPC_ShowKilled(string killedName)
    {
        // Every client runs this, but only the owner's UI shows the kill notice.
        if (hasAuthority)
        {
            FindObjectOfType<UIManager>().ShowKilled(killedName);
        }
    }

    [ClientRpc] void RPC_SendChatMessage(string message)
    {
        ChatManager chatManager = FindObjectOfType<ChatManager>();

        if (chatManager != null)
        {
            // The sender shown is this controller's username.
            chatManager.AddMessageToChat(username, message);
        }
    }

    [Server] public void SVR_SpawnPlayer(float delay, GameObject owner)
    {
        StartCoroutine(SVR_SpawnPlayerAfter(delay, owner));
    }

    [Server] IEnumerator SVR_SpawnPlayerAfter(float delay, GameObject owner)
    {
        // Runs on the server; if the game has ended by the time the delay elapses, nothing is
        // spawned.
        yield return new WaitForSeconds(delay);

        if (GameManager.game.gameEnded) { yield break; }

        //Spawn Player
        Transform spawnpoint = GameManager.game.GetRandomSpawnpoint();
        // The player faces along the spawnpoint's forward direction.
        GameObject player = Instantiate(playerPrefab, spawnpoint.position, Quaternion.LookRotation(spawnpoint.forward));

        Player pl = player.GetComponent<Player>();
        // Written on the server before NetworkServer.Spawn.
        pl.myTeam = team;
        pl.ownerID = ID;

        //Spawn on network
        NetworkServer.Spawn(player, owner);
    }
}
