/*
 * Runs the match lifecycle for a networked Mirror scene: a pre-game countdown, the match timer,
 * the music and the switch between the scene camera and player views. On the server, Update
 * watches the connected player count and, once enough players are present, counts down
 * gameStartDelay before setting the synced gameStarted flag. Every machine then runs its own match
 * timer, but clients only start ticking after RPC_GetTime has pushed the server's remaining time.
 * When the timer reaches zero, each machine shows the end screen once, and the server destroys all
 * Player objects.
 */
using UnityEngine;
using Mirror;

public class GameManager : NetworkBehaviour
{
    /// <summary>
    /// Set by the first instance to run Awake; later instances leave it unchanged.
    /// </summary>
    public static GameManager game;

    NetworkManager networkManager;

    [SyncVar]
    public int playerCount;
    int lastPlayerCount;

    /// <summary>
    /// Minimum connected players before the start countdown runs.
    /// </summary>
    int neededPlayerCount = 2;

    [Header("Game Starting")]
    [SyncVar]
    public bool gameStarted = false;
    public float gameStartDelay = 10f;

    [SyncVar]
    float timeLeftToStart;
    /// <summary>
    /// Whole-second value last pushed to timeLeftToStart, so the countdown is written once per
    /// second rather than every frame.
    /// </summary>
    int lastTimeLeftToStart;

    [Header("Components")]
    public Camera sceneCamera;
    public AudioSource musicSrc;

    public bool gameEnded;

    [Header("Game Stats")]
    public float matchDuration = 300f; // seconds
    /// <summary>
    /// Not synced: each machine ticks its own copy, and clients receive the server's value through
    /// RPC_GetTime.
    /// </summary>
    float timeLeft;

    [Header("Spawnpoints")]
    public Transform[] spawnpoints;

    [Header("Musics")]
    public AudioClip startMusic;
    public AudioClip endMusic;

    // some functions in the GameManager might generate multiple Rpcs to all clients and we need to make sure that the game manager
    // is initialized on all machines before doing stuff
    bool initialized = false;

    void Awake()
    {
        networkManager = FindObjectOfType<NetworkManager>();

        if (game == null)
        {
            game = this;
        }

        if (!sceneCamera.enabled)
        {
            sceneCamera.enabled = true;
            sceneCamera.GetComponent<AudioListener>().enabled = true;
        }

        // Clients stay uninitialized here and wait for RPC_GetTime before their timer runs.
        if (hasAuthority)
        {
            initialized = true;
        }

        timeLeft = matchDuration;
        timeLeftToStart = gameStartDelay;
        lastTimeLeftToStart = Mathf.CeilToInt(timeLeftToStart);

        musicSrc.volume = PlayerPrefs.GetFloat("musicVolume", 0.5f);
    }

    private void Update()
    {
        HandleWaiting();
        HandleTimer();
    }

    void HandleWaiting()
    {
        // Only the server counts players and drives the countdown; clients get these values
        // through the SyncVars.
        if (isServer && !gameStarted)
        {
            lastPlayerCount = playerCount;
            playerCount = networkManager.numPlayers;

            if (playerCount != lastPlayerCount)
            {
                CMD_UpdatePlayerCount(playerCount);
            }

            if (playerCount >= neededPlayerCount)
            {
                timeLeftToStart -= Time.deltaTime;

                // With a 10 second delay the mark starts at 10; at 9.98 the ceiling is still 10,
                // and at 8.99 it becomes 9, which triggers one update.
                if (Mathf.CeilToInt(timeLeftToStart) < lastTimeLeftToStart)
                {
                    lastTimeLeftToStart = Mathf.CeilToInt(timeLeftToStart);
                    CMD_UpdateTimeLeftToStart(timeLeftToStart);
                }

                if (timeLeftToStart <= 0f)
                {
                    // the delay is passed and the game can start!
                    timeLeftToStart = 0f;
                    CMD_UpdateGameStarted(true);
                }
            }
            else
            {
                // Dropping below the needed count restarts the full delay and un-starts the game.
                timeLeftToStart = gameStartDelay;
                if (gameStarted)
                {
                    CMD_UpdateGameStarted(false);
                }
            }
        }

        // Runs on every machine, handing the view from the scene camera to the players once the
        // game starts.
        if (gameStarted && !gameEnded && sceneCamera.enabled)
        {
            sceneCamera.enabled = false;
            sceneCamera.GetComponent<AudioListener>().enabled = false;
        }

        // Lobby music plays while the countdown runs and restarts whenever it stops.
        if (!gameStarted && playerCount >= neededPlayerCount && !musicSrc.isPlaying)
        {
            musicSrc.clip = startMusic;
            musicSrc.Play();
        }
    }

    void HandleTimer()
    {
        if (initialized && gameStarted)
        {
            if (timeLeft > 0f)
            {
                timeLeft = Mathf.Max(0f, timeLeft - Time.deltaTime);

                // The end music starts only once nothing else is playing and 58 seconds or less
                // remain.
                if (!musicSrc.isPlaying && timeLeft <= 58f)
                {
                    musicSrc.clip = endMusic;
                    musicSrc.Play();
                }
            }
            else
            {
                timeLeft = 0f;

                // The gameEnded flag makes the end-of-match steps run once per machine.
                if (!gameEnded)
                {
                    gameEnded = true;
                    sceneCamera.enabled = true;
                    sceneCamera.GetComponent<AudioListener>().enabled = true;

                    FindObjectOfType<UIManager>().ShowGameEnded();

                    if (isServer)
                    {
                        SVR_DestroyPlayers();
                    }
                }
            }
        }
    }

    public void ChangeMap()
    {
        CMD_ChangeMap();
    }

    public Transform GetRandomSpawnpoint()
    {
        // The integer overload of Random.Range excludes its upper bound, so the index stays within
        // the array.
        int ran = Random.Range(0, spawnpoints.Length);
        return spawnpoints[ran];
    }

    public string GetTimeAsString()
    {
        // For example, 125 seconds gives 2 minutes and 5 seconds, producing "2m 5s".
        float mins = Mathf.FloorToInt(timeLeft / 60);
        float secs = Mathf.FloorToInt(timeLeft - mins * 60);

        string formattedTime = mins.ToString() + "m " + secs.ToString() + "s";
        return formattedTime;
    }

    public void GetTime()
    {
        CMD_GetTime();
    }

    public float GetTimeLeftToStart()
    {
        return timeLeftToStart;
    }
    #region COMMANDS
    [Server]
    void CMD_UpdateGameStarted(bool started)
    {
        gameStarted = started;
    }

    [Server]
    void CMD_UpdateTimeLeftToStart(float newTime)
    {
        timeLeftToStart = newTime;
    }

    [Server]
    void CMD_UpdatePlayerCount(int count)
    {
        playerCount = count;
    }

    /// <summary>
    /// Any client may call this without owning the object; the server loads the most-voted map for
    /// everyone.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CMD_ChangeMap()
    {
        string newScene = MapVoteManager.mapManager.GetMostVotedMap().sceneName;
        FindObjectOfType<NetworkManager>().ServerChangeScene(newScene);
    }

    [Command(requiresAuthority = false)]
    void CMD_GetTime()
    {
        // Sends the server's own remaining time to all clients.
        RPC_GetTime(timeLeft);
    }

    #endregion

    #region RPCS
    [ClientRpc]
    void RPC_GetTime(float newTimeLeft)
    {
        // Receiving the server's time is what lets a client's HandleTimer start ticking.
        initialized = true;
        timeLeft = newTimeLeft;
    }
    #endregion

    #region SERVER
    
    [Server]
    void SVR_DestroyPlayers()
    {
        // Removing the player objects returns every view to the scene camera, which was re-enabled
        // above.
        Player[] players = FindObjectsOfType<Player>();
        foreach (Player p in players)
        {
            Destroy(p.gameObject);
        }
    }
    #endregion
}
