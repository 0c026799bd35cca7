/*
 * Runs Steam lobby hosting, browsing and joining, and passes the address it finds to Mirror's
 * NetworkManager. To host, HostLobby creates a lobby; OnLobbyCreated then starts a Mirror host and
 * writes the host address, name, version, encrypted password and public IP into the lobby data. To
 * browse, GetLobbiesList asks Steam for lobbies and OnGetLobbyList requests each lobby's data.
 * Each data reply starts a coroutine that adds a LobbyEntry row for a lobby with the same version
 * and a name not yet listed. OnLobbyEntered points the client at the host address. The lobby ID is
 * saved in PlayerPrefs so the next run can leave that lobby once Steam is ready.
 */
using Mirror;
using Steamworks;
using System.Collections;
using System.Collections.Generic;
using System.Net;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using System.Text;
using TMPro;
using UnityEngine;

public class LobbyManager : MonoBehaviour {
    [Header("Lists")]
    public List<string> listOfLobbyNames = new List<string>();
    public List<GameObject> listOfLobbies = new List<GameObject>();
    /// <summary>
    /// Filled by OnGetLobbyList in result order and emptied by GetLobbiesList before each new
    /// request.
    /// </summary>
    public List<CSteamID> lobbyIDs = new List<CSteamID>();

    private NetworkManager networkManager;

    /// <summary>
    /// Set by the first instance whose Start runs. LobbyEntry reaches the manager through this
    /// field.
    /// </summary>
    public static LobbyManager lobby; // Singleton Pattern

    /// <summary>
    /// Handles from Callback.Create in Start. Each one routes one Steam callback type to its
    /// handler below.
    /// </summary>
    protected Callback<LobbyMatchList_t> lobbyList;
    protected Callback<LobbyDataUpdate_t> lobbyDataUpdated;
    protected Callback<LobbyCreated_t> lobbyCreated;
    protected Callback<GameLobbyJoinRequested_t> joinRequest;
    protected Callback<LobbyEnter_t> lobbyEntered;

    [Header("Lobby UI")]
    public GameObject lobbyEntryPrefab;
    public Transform lobbiesRoot;

    [Header("Ask Password")]
    public GameObject askPasswordRoot;
    public TMP_InputField passwordField;
    /// <summary>
    /// Target lobby saved by AskPassword and read by TryToJoinLobby.
    /// </summary>
    private CSteamID lobbyIdForPassword;
    /// <summary>
    /// Lobby most recently created or entered, also saved as CurrentLobbyID.
    /// </summary>
    private CSteamID currentLobbyID;
    private string password;

    /// <summary>
    /// TripleDES key shared by hosts and browsers. Its UTF-8 bytes become the cipher key, so both
    /// sides need the same string, or Decrypt of a stored password fails.
    /// </summary>
    const string cryptKey = "CHANGE-ME-16CHAR";
    /// <summary>
    /// Lobby data key under which the host publishes its Steam ID. Clients use that value as the
    /// Mirror network address.
    /// </summary>
    const string hostAddressKey = "HostAddress";

    string publicIp;
    /// <summary>
    /// Replaced with Application.version in Start. It is written into hosted lobbies and compared
    /// with each listed lobby's version entry.
    /// </summary>
    [SerializeField] string version;
    [SerializeField] string publicIpService = "https://api.ipify.org";
    /// <summary>
    /// Makes Update do the leftover-lobby cleanup only once.
    /// </summary>
    bool initialized;

    private void Start() {
        if (lobby == null) {
            lobby = this;
        }

        networkManager = FindObjectOfType<NetworkManager>();

        version = Application.version;
        // DownloadString blocks Start until the service replies. The response text is stored as
        // publicIp and later published in lobby data.
        publicIp = new WebClient().DownloadString(publicIpService);

        lobbyList = Callback<LobbyMatchList_t>.Create(OnGetLobbyList);
        lobbyDataUpdated = Callback<LobbyDataUpdate_t>.Create(OnGetLobbyData);
        lobbyCreated = Callback<LobbyCreated_t>.Create(OnLobbyCreated);
        joinRequest = Callback<GameLobbyJoinRequested_t>.Create(OnJoinRequest);
        lobbyEntered = Callback<LobbyEnter_t>.Create(OnLobbyEntered);

        askPasswordRoot.SetActive(false);

        Decrypt(Encrypt(publicIp, cryptKey), cryptKey);
    }

    /// <summary>
    /// Polls every frame until SteamManager reports it is initialized. It then leaves the lobby
    /// saved in PlayerPrefs by an earlier session.
    /// </summary>
    private void Update() {
        if (!initialized) {
            if (SteamManager.Initialized) {
                initialized = true;

                // leave the game lobby if we were in one
                try {
                    // A missing key returns an empty string, and ToUInt64 throws on empty or
                    // non-numeric text, so the catch handles the case where no lobby was ever
                    // saved.
                    ulong lobbyIDInt = System.Convert.ToUInt64(PlayerPrefs.GetString("CurrentLobbyID"));
                    currentLobbyID = new CSteamID(lobbyIDInt);

                    SteamMatchmaking.LeaveLobby(currentLobbyID);
                }
                catch {
                    Debug.LogError("Couldn't leave a lobby");
                }

            }
        }
    }

    /// <summary>
    /// Sends one ICMP echo with a 500 ms timeout and returns the round trip in milliseconds. It
    /// returns 0 when there is no reply object or an exception is thrown; LobbyEntry shows 0 as
    /// N/A.
    /// </summary>
    private int GetPing(string ipAddress) {
        try {
            System.Net.NetworkInformation.Ping pingSender = new System.Net.NetworkInformation.Ping();
            PingReply reply = pingSender.Send(ipAddress, 500);

            if (reply != null) {
                Debug.Log("IP: " + ipAddress + ", Status: " + reply.Status + ", Ping: " + reply.RoundtripTime);
                return (int)reply.RoundtripTime;
            }
            else {
                return 0;
            }
        }
        catch {
            return 0;
        }
    }

    /// <summary>
    /// Same logic as the coroutine, but all in one frame. It scans lobbyIDs for the lobby named in
    /// the data update. A row is added only when that lobby's version matches and its name is not
    /// yet listed.
    /// </summary>
    public void DisplayLobbies(List<CSteamID> lobbyIDs, LobbyDataUpdate_t result) {

        for (int i = 0; i < lobbyIDs.Count; i++) {
            // this is the lobby we want to work with
            if (lobbyIDs[i].m_SteamID == result.m_ulSteamIDLobby) {
                // but only if its on the same version!
                if (SteamMatchmaking.GetLobbyData(lobbyIDs[i], "version") == version) {
                    string lobbyName = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "name");

                    if (!listOfLobbyNames.Contains(lobbyName)) {
                        GameObject go = Instantiate(lobbyEntryPrefab);
                        LobbyEntry lobbyEntry = go.GetComponent<LobbyEntry>();

                        lobbyEntry.lobbyID = lobbyIDs[i];
                        lobbyEntry.lobbyName = lobbyName;
                        lobbyEntry.lobbyPlayers = SteamMatchmaking.GetNumLobbyMembers(lobbyIDs[i]);

                        string encryptedPass = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "password");
                        // The stored password is Base64 text encrypted under cryptKey. The plain
                        // text is kept on the row so JoinLobby can pass it to the prompt.
                        lobbyEntry.lobbyPassword = Decrypt(encryptedPass, cryptKey);

                        lobbyEntry.SetLobbyData();
                        go.transform.SetParent(lobbiesRoot);
                        // Sets the scale back to one after SetParent, so the row keeps its prefab
                        // size under lobbiesRoot.
                        go.transform.localScale = Vector3.one;

                        listOfLobbies.Add(go);
                        listOfLobbyNames.Add(lobbyEntry.lobbyName);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Uses the same filter as DisplayLobbies but spreads the work over frames. It yields every
    /// frame and moves i forward only when the 0.2 s timer runs out. The timer starts at 0, so ID 0
    /// is checked in the first frame; with 5 IDs, the last is checked about 0.8 s later.
    /// </summary>
    IEnumerator DisplayLobbiesCoroutine(List<CSteamID> lobbyIDs, LobbyDataUpdate_t result) {
        float updateRate = 0.2f;
        float timeLeftToUpdate = 0f;

        int i = 0;
        while (i < lobbyIDs.Count) {
            timeLeftToUpdate -= Time.deltaTime;

            if (timeLeftToUpdate <= 0f) {
                timeLeftToUpdate = updateRate;

                // this is the lobby we want to work with
                if (lobbyIDs[i].m_SteamID == result.m_ulSteamIDLobby) {
                    // but only if its on the same version!
                    if (SteamMatchmaking.GetLobbyData(lobbyIDs[i], "version") == version) {
                        string lobbyName = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "name");

                        if (!listOfLobbyNames.Contains(lobbyName)) {
                            GameObject go = Instantiate(lobbyEntryPrefab);
                            LobbyEntry lobbyEntry = go.GetComponent<LobbyEntry>();

                            lobbyEntry.lobbyID = lobbyIDs[i];
                            lobbyEntry.lobbyName = lobbyName;
                            lobbyEntry.lobbyPlayers = SteamMatchmaking.GetNumLobbyMembers(lobbyIDs[i]);

                            // Read only for logging; this local hides the publicIp field.
                            string publicIp = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "publicIp");
                            Debug.Log("Lobby ip: " + publicIp);
                            
                            string encryptedPass = SteamMatchmaking.GetLobbyData(lobbyIDs[i], "password");
                            lobbyEntry.lobbyPassword = Decrypt(encryptedPass, cryptKey);

                            lobbyEntry.SetLobbyData();
                            go.transform.SetParent(lobbiesRoot);
                            go.transform.localScale = Vector3.one;

                            listOfLobbies.Add(go);
                            listOfLobbyNames.Add(lobbyEntry.lobbyName);
                        }
                    }
                }

                i++;
            }

            yield return null;
        }
    }

    /// <summary>
    /// Clears the row objects only. GetLobbiesList clears listOfLobbyNames itself.
    /// </summary>
    public void DestroyLobbies() {
        foreach(GameObject g in listOfLobbies) {
            Destroy(g);
        }

        listOfLobbies.Clear();
    }

    public void HostLobby() {
        // Public lobby with room for 10 members. The result arrives in OnLobbyCreated.
        SteamMatchmaking.CreateLobby(ELobbyType.k_ELobbyTypePublic, 10);
    }

    public void JoinLobby(CSteamID lobbyID) {
        SteamMatchmaking.JoinLobby(lobbyID);
    }

    /// <summary>
    /// Shows the prompt and waits; nothing is joined until TryToJoinLobby finds a match.
    /// </summary>
    public void AskPassword(CSteamID lobbyID, string password) {
        lobbyIdForPassword = lobbyID;
        this.password = password;
        askPasswordRoot.SetActive(true);
    }

    public void HideAskPassword() {
        if (askPasswordRoot.activeSelf) {
            // Runs only if the prompt is visible. It clears the target and the expected password
            // before hiding the prompt.
            lobbyIdForPassword = new CSteamID(0);
            password = "";
            askPasswordRoot.SetActive(false);
        }
    }

    public void TryToJoinLobby() {
        // Exact, case-sensitive comparison. On a mismatch nothing happens and the prompt stays
        // open.
        if(passwordField.text == password) {
            JoinLobby(lobbyIdForPassword);
        }
    }

    /// <summary>
    /// Clears the earlier IDs, names and rows before asking Steam for at most 60 lobbies.
    /// </summary>
    public void GetLobbiesList() {
        if(lobbyIDs.Count > 0) {
            lobbyIDs.Clear();
        }

        if(listOfLobbyNames.Count > 0) {
            listOfLobbyNames.Clear();
        }

        if(lobby.listOfLobbies.Count > 0) {
            lobby.DestroyLobbies();
        }

        SteamMatchmaking.AddRequestLobbyListResultCountFilter(60);
        SteamMatchmaking.RequestLobbyList();
    }

    private void OnGetLobbyList(LobbyMatchList_t result) {
        // Each requested lobby later produces a LobbyDataUpdate_t, which goes to OnGetLobbyData.
        for(int i = 0; i < result.m_nLobbiesMatching; i++) {
            CSteamID lobbyID = SteamMatchmaking.GetLobbyByIndex(i);

            lobbyIDs.Add(lobbyID);

            SteamMatchmaking.RequestLobbyData(lobbyID);
        }
    }

    private void OnGetLobbyData(LobbyDataUpdate_t result) {
        // Starts one coroutine per update. Each coroutine walks the whole lobbyIDs list but only
        // acts on the lobby in its own result.
        StartCoroutine(DisplayLobbiesCoroutine(lobbyIDs, result));
    }

    private void OnJoinRequest(GameLobbyJoinRequested_t callback) {
        Debug.Log("Request to join lobby!");

        // Joins directly, without the password prompt that LobbyEntry uses.
        SteamMatchmaking.JoinLobby(callback.m_steamIDLobby);
    }

    private void OnLobbyEntered(LobbyEnter_t callback) {
        // Returns early when this process already runs a Mirror server, as the host does after
        // StartHost in OnLobbyCreated.
        if (NetworkServer.active) return;

        Debug.Log("Entered lobby!");

        string hostAdress = SteamMatchmaking.GetLobbyData(
            new CSteamID(callback.m_ulSteamIDLobby), 
            hostAddressKey
        );

        // The value is the host's Steam ID string, written in OnLobbyCreated.
        networkManager.networkAddress = hostAdress;
        networkManager.StartClient();

        currentLobbyID = new CSteamID(callback.m_ulSteamIDLobby);
        // Saved so that Update in a later session can leave this lobby.
        PlayerPrefs.SetString("CurrentLobbyID", currentLobbyID.ToString());
    }

    private void OnLobbyCreated(LobbyCreated_t callback) {
        // Failed creations are ignored. On success, the map chosen in CreateGame becomes Mirror's
        // online scene before StartHost.
        if (callback.m_eResult != EResult.k_EResultOK) return;

        Debug.Log("Created lobby!");

        CreateGame createGame = FindObjectOfType<CreateGame>();
        networkManager.onlineScene = createGame.GetSelectedMap().sceneName;

        networkManager.StartHost();

        // encryption for lobby password
        string encryptedPass = Encrypt(createGame.GetPassword(), cryptKey);

        // Browsers filter lobbies on "version" and read "name" and "password"; clients read the
        // host address on entry.
        SteamMatchmaking.SetLobbyData(
            new CSteamID(callback.m_ulSteamIDLobby),
            hostAddressKey,
            SteamUser.GetSteamID().ToString()
        );

        SteamMatchmaking.SetLobbyData(
            new CSteamID(callback.m_ulSteamIDLobby),
            "name",
            SteamFriends.GetPersonaName() + "'s lobby"
        );

        SteamMatchmaking.SetLobbyData(
            new CSteamID(callback.m_ulSteamIDLobby),
            "version",
            version
        );

        SteamMatchmaking.SetLobbyData(
            new CSteamID(callback.m_ulSteamIDLobby),
            "password",
            encryptedPass
        );

        SteamMatchmaking.SetLobbyData(
            new CSteamID(callback.m_ulSteamIDLobby),
            "publicIp",
            publicIp
        );

        // set the current lobby id for leaving when needed
        currentLobbyID = new CSteamID(callback.m_ulSteamIDLobby);
        PlayerPrefs.SetString("CurrentLobbyID", currentLobbyID.ToString());
    }

    /// <summary>
    /// TripleDES in ECB mode with PKCS7 padding, keyed by the UTF-8 bytes of key, with Base64
    /// output. The key must be 16 or 24 bytes, or the Key setter throws. An empty input still gives
    /// one padded 8-byte block, which is 12 Base64 characters.
    /// </summary>
    public static string Encrypt(string input, string key) {
        byte[] inputBytes = Encoding.UTF8.GetBytes(input);

        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
        tripleDes.Key = Encoding.UTF8.GetBytes(key);
        tripleDes.Mode = CipherMode.ECB;
        tripleDes.Padding = PaddingMode.PKCS7;

        byte[] resultBytes = tripleDes.CreateEncryptor().TransformFinalBlock(inputBytes, 0, inputBytes.Length);
        tripleDes.Clear();

        return System.Convert.ToBase64String(resultBytes, 0, resultBytes.Length);
    }

    /// <summary>
    /// Reverses Encrypt using the same key, mode and padding. Input that is not valid Base64 makes
    /// FromBase64String throw, and bytes that are not whole 8-byte blocks with valid padding make
    /// TransformFinalBlock throw.
    /// </summary>
    public static string Decrypt(string input, string key) {
        byte[] inputBytes = System.Convert.FromBase64String(input);

        TripleDESCryptoServiceProvider tripleDes = new TripleDESCryptoServiceProvider();
        tripleDes.Key = Encoding.UTF8.GetBytes(key);
        tripleDes.Mode = CipherMode.ECB;
        tripleDes.Padding = PaddingMode.PKCS7;

        byte[] resultBytes = tripleDes.CreateDecryptor().TransformFinalBlock(inputBytes, 0, inputBytes.Length);
        tripleDes.Clear();

        return Encoding.UTF8.GetString(resultBytes);
    }
}
