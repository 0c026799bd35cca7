/*
 * Runs the main menu. Awake hides every window and shows the kicked popup once if
 * LobbyKickListener holds a reason. Start restores the cursor, the saved volumes and the minimum
 * window size, and begins LAN discovery. Button handlers host, join, or toggle windows, and each
 * toggle closes the other windows, so at most one stays open; Escape closes them all. Joining uses
 * the address of the last server that discovery reported through OnDiscoveredServer.
 */
using UnityEngine;
using Mirror;
using TMPro;

public class MainMenu : MonoBehaviour
{
    private Canvas canvas;
    private NetworkManager networkManager;
    private CustomNetworkDiscovery networkDiscovery;
    private AudioSource audioSrc;

    private AudioSource MusicSource;

    [Header("Root Windows")]
    public GameObject serverBrowserRoot;
    public GameObject createGameRoot;
    public GameObject optionsRoot;
    public GameObject helpRoot;

    [Header("Min rezize window pixels")]
    public int width = 800;
    public int height = 600;

    [Header("Kicked Popup")]
    public GameObject kickedRoot;
    public TextMeshProUGUI kickedReasonText;

    [Header("Version")]
    public TextMeshProUGUI versionText;

    [Header("Audio")]
    public AudioClip hoverSound;
    public AudioClip clickSound;

    private string ipForGame;

    private void Awake()
    {
        serverBrowserRoot.SetActive(false);
        createGameRoot.SetActive(false);
        optionsRoot.SetActive(false);
        helpRoot.SetActive(false);

        // Handles the case where this Awake runs before the listener's own Awake, so kick is set
        // before it is read below.
        if (LobbyKickListener.kick == null)
        {
            FindObjectOfType<LobbyKickListener>().SetupSingleton();
        }

        if (LobbyKickListener.kick.kickedReason == "")
        {
            kickedRoot.SetActive(false);
        }
        else
        {
            kickedRoot.SetActive(true);
            kickedReasonText.text = "Reason: " + LobbyKickListener.kick.kickedReason;
            // Cleared after display, so the popup shows only once per kick.
            LobbyKickListener.kick.kickedReason = "";
        }
    }

    private void Start()
    {
        canvas = GetComponentInChildren<Canvas>();
        networkManager = FindObjectOfType<NetworkManager>();
        networkDiscovery = FindObjectOfType<CustomNetworkDiscovery>();
        audioSrc = GetComponent<AudioSource>();

        MusicSource = GameObject.Find("Music").GetComponent<AudioSource>();

        versionText.text = "Version: " + Application.version;

        // Unlock the mouse and make it visible
        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        // If first time running the game, create mouse sensitivity preset PlayerPref
        if (!PlayerPrefs.HasKey("mousesensitivity"))
        {
            // Seeded only when absent, so a saved sensitivity is never overwritten.
            PlayerPrefs.SetFloat("mousesensitivity", OptionsMenu.defaultMouseSensitivity);
        }

        // Load volume
        AudioListener.volume = PlayerPrefs.GetFloat("masterVolume", OptionsMenu.defaultMasterVolume);

        // The guard covers a Music object that has no AudioSource.
        if (MusicSource != null)
        {
            MusicSource.volume = PlayerPrefs.GetFloat("musicVolume", OptionsMenu.defaultMusicVolume);
        }

        // Passes width and height, 800 and 600 by default, to MinimumWindowSize; QuitGame calls
        // its Reset before quitting.
        MinimumWindowSize.Set(width, height);

        // Look for LAN servers
        networkDiscovery.StartDiscovery();
    }

    private void Update()
    {
        GetInput();
    }

    private void GetInput()
    {
        if (Input.GetKeyDown(KeyCode.Escape))
        {
            // The password prompt is closed whether or not any window is open.
            LobbyManager.lobby.HideAskPassword();

            if (serverBrowserRoot.activeSelf)
            {
                serverBrowserRoot.SetActive(false);
            }

            if (createGameRoot.activeSelf)
            {
                createGameRoot.SetActive(false);
            }

            if (optionsRoot.activeSelf)
            {
                optionsRoot.SetActive(false);
            }

            if (helpRoot.activeSelf)
            {
                helpRoot.SetActive(false);
            }

            if (kickedRoot.activeSelf)
            {
                kickedRoot.SetActive(false);
            }
        }
    }

    public void HostGame()
    {
        // The host is started before advertising, so discovery has a running server to announce.
        networkManager.StartHost();
        networkDiscovery.AdvertiseServer();
    }

    /// <summary>
    /// Wired to CustomNetworkDiscovery.OnServerFound; JoinGame connects to the last server found.
    /// </summary>
    public void OnDiscoveredServer(DiscoveryResponse info)
    {
        // Overwritten on every response, so with several LAN servers JoinGame uses whichever
        // answered last. Only the host part of the URI is kept.
        ipForGame = info.uri.Host;
    }

    public void JoinGame()
    {
        // ipForGame stays null until some server has been found.
        networkManager.networkAddress = ipForGame;
        networkManager.StartClient();
    }

    public void QuitGame()
    {
        MinimumWindowSize.Reset();
        Application.Quit();
    }

    public void PlayHoverSound()
    {
        audioSrc.PlayOneShot(hoverSound);
    }

    public void PlayClickSound()
    {
        audioSrc.PlayOneShot(clickSound);
    }


    public void DiscordButton()
    {
        Application.OpenURL("https://discord.gg/exampleinvite");
    }

    public void ShowServerBrowser()
    {
        // A second click closes the browser again.
        serverBrowserRoot.SetActive(!serverBrowserRoot.activeSelf);

        if (serverBrowserRoot.activeSelf)
        {
            // The lobby list is fetched only when the browser opens; closing it hides the password
            // prompt instead.
            LobbyManager.lobby.GetLobbiesList();
        }
        else
        {
            LobbyManager.lobby.HideAskPassword();
        }

        createGameRoot.SetActive(false);
        optionsRoot.SetActive(false);
        helpRoot.SetActive(false);
        kickedRoot.SetActive(false);
    }

    public void ShowCreateGame()
    {
        createGameRoot.SetActive(!createGameRoot.activeSelf);

        LobbyManager.lobby.HideAskPassword();

        serverBrowserRoot.SetActive(false);
        optionsRoot.SetActive(false);
        helpRoot.SetActive(false);
        kickedRoot.SetActive(false);
    }

    public void ShowOptions()
    {
        optionsRoot.SetActive(!optionsRoot.activeSelf);

        LobbyManager.lobby.HideAskPassword();

        serverBrowserRoot.SetActive(false);
        createGameRoot.SetActive(false);
        helpRoot.SetActive(false);
        kickedRoot.SetActive(false);
    }

    public void ShowHelp()
    {
        helpRoot.SetActive(!helpRoot.activeSelf);

        LobbyManager.lobby.HideAskPassword();

        serverBrowserRoot.SetActive(false);
        createGameRoot.SetActive(false);
        optionsRoot.SetActive(false);
        kickedRoot.SetActive(false);
    }
}
