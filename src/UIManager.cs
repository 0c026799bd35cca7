/*
 * Drives the local player's heads-up display and menus through the lobby, play, death and
 * end-of-game phases, and plays interface sounds. Update polls input and refreshes health, breath,
 * timers, ammo and fading effects every frame until the game has ended; after that it only keeps
 * the pause menu and kill popup hidden. Other scripts push events in through the public methods.
 * SetPlayer and SetInGameController supply the references that the per-frame updates read, while
 * hits, kills, teleports and weapon switches start short fades. Ending the game opens map voting,
 * whose countdown runs on a repeating one-second invoke.
 */
using Mirror;
using System.Collections;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class UIManager : NetworkBehaviour
{
    private AudioSource audioSrc;
    public int votingTime = 30;
    
    //Inspector
    [Header("Root Windows")]
    public GameObject waitingRoot;
    public GameObject aliveRoot;
    public GameObject deadRoot;
    public GameObject gameEndRoot;
    public GameObject leaderboardRoot;
    public GameObject pauseMenu;

    [Header("Map Voting")]
    public GameObject mapVoteRoot;
    public Image[] mapIcons;
    public Button[] voteButtons;
    public TextMeshProUGUI timeLeftToVoteText;
    /// <summary>
    /// Whole seconds remaining in the map vote. It is set from votingTime when the game ends and
    /// lowered once per second by UpdateTimeToVote.
    /// </summary>
    private int timeLeftToVote;

    [Header("Info Text")]
    public TextMeshProUGUI infoText;
    public Color infoColor;
    /// <summary>
    /// Handle of the running info-text fade, kept so that a newer message can cancel it.
    /// </summary>
    private Coroutine hideInfoText;
    
    [Header("Health & Overlays")]
    public GameObject angelOverlay;
    public GameObject skeletonOverlay;
    public Image bloodyScreen;
    public TextMeshProUGUI healthText;
    public Image healthBarFill;

    [Header("Water")]
    public GameObject waterOverlay;
    public GameObject breathBar;
    public Image breathBarFill;

    [Header("Teleportation")]
    public Sprite angelTeleport;
    public Sprite skeletonTeleport;
    public Image teleportOverlay;
    public float teleportDuration = 1f;

    [Header("Weapons")]
    public TextMeshProUGUI weaponNameText;
    public TextMeshProUGUI weaponAmmoText;
    public TextMeshProUGUI comboText;
    public Image[] weaponIcons;
    public Image[] weaponAmmoFills;
    /// <summary>
    /// Size of a weapon icon's parent frame at start. The selected icon's frame is scaled from this
    /// baseline.
    /// </summary>
    private Vector2 iconNormalSize;

    [Header("Crosshair & Hitmarker")]
    public RectTransform crosshair;
    public GameObject angelCrosshair;
    public GameObject skeletonCrosshair;
    /// <summary>
    /// Crosshair size at start; the resting size is half of it times the current accuracy.
    /// </summary>
    private Vector2 originalCrosshairSize;
    public Image hitMarker;
    /// <summary>
    /// Last value passed to UpdateCrosshair. CrosshairAnimation uses it both as the scale of its
    /// target size and as the speed of its movement.
    /// </summary>
    private float accuracy;

    [Header("Enemy Name & Death")]
    public TextMeshProUGUI enemyNameText;
    public TextMeshProUGUI respawningText;
    public TextMeshProUGUI killedByText;

    [Header("Kill Popup")]
    public CanvasGroup killedCanvasGroup;
    public TextMeshProUGUI killedNameText;
    public float killedDuration = 2f;
    /// <summary>
    /// Time.time of the most recent kill popup; the fade waits killedDuration seconds after it.
    /// </summary>
    private float lastTimeKilled = 0f;

    [Header("Game Stats")]
    public TextMeshProUGUI timerText;
    public TextMeshProUGUI kdRatioText;

    [Header("Audio")]
    public AudioClip killSound;
    public AudioClip hitmarkerSound;
    public AudioClip hoverSound;
    public AudioClip clickSound;

    //Script References
    private ChatManager chat;
    private InGameController controller;
    private WeaponManager weaponMan;
    private Player player;

    //Map Voting
    private int lastVotedIndex = -1;
    

    //Local variables
    private int myTeam;
    /// <summary>
    /// Guards the end of voting so the host calls ChangeMap once, even though the countdown keeps
    /// ticking at zero.
    /// </summary>
    private bool voteTimeEnded;
    
    /// <summary>
    /// Sets the starting layout, where only the waiting screen is shown and fading images start
    /// fully transparent. The crosshair and icon sizes are captured here, before anything scales
    /// them.
    /// </summary>
    void Start()
    {
        audioSrc = GetComponent<AudioSource>();
        chat = GetComponentInChildren<ChatManager>();
        waitingRoot.SetActive(true);
        aliveRoot.SetActive(false);
        deadRoot.SetActive(false);
        gameEndRoot.SetActive(false);
        mapVoteRoot.SetActive(false);
        pauseMenu.SetActive(false);
        hitMarker.color = Color.clear;
        bloodyScreen.color = Color.clear;
        leaderboardRoot.SetActive(false);
        breathBar.SetActive(false);
        infoText.text = "";
        angelCrosshair.SetActive(false);
        skeletonCrosshair.SetActive(false);
        originalCrosshairSize = crosshair.sizeDelta;
        iconNormalSize = weaponIcons[0].transform.parent.GetComponent<RectTransform>().sizeDelta;
        // Presets the kick reason. Disconnect clears it, so only a session that ends some other
        // way keeps this text.
        LobbyKickListener.kick.kickedReason = "Host disconnected";
    }
    
    void Update()
    {
        //if the game has ended hide the pause menu and kill popup and return
        if (GameManager.game.gameEnded) {
            pauseMenu.SetActive(false);
            killedCanvasGroup.alpha = 0f;
            return;
        }
        
        // Before the start, the countdown text appears only once two players are present, with the
        // time rounded to whole seconds by the F0 format.
        if (!GameManager.game.gameStarted) { //game not started
            if (GameManager.game.playerCount >= 2)
                waitingRoot.GetComponentInChildren<TextMeshProUGUI>().text = "Game starts in " + GameManager.game.GetTimeLeftToStart().ToString("F0") + " seconds..";
            else
                waitingRoot.GetComponentInChildren<TextMeshProUGUI>().text = "Waiting for more players..";
        }
        
        // These also run in the lobby, where player and controller may still be unset; the methods
        // that read them check for null first.
        GetInput();
        UpdateHealth();
        UpdateBreath();
        UpdateBloodyScreen();
        UpdateHitmarker();
        UpdateKdRatio();
        UpdateTimer();
        UpdateKilled();
        UpdateAmmo();
        UpdateCombo();
        CrosshairAnimation();
    }

    /// <summary>
    /// Holding Tab shows the leaderboard and refreshes it once on opening, not every frame;
    /// releasing Tab hides it. Escape toggles the pause menu and cursor lock, but it is ignored
    /// while the chat reports typing.
    /// </summary>
    private void GetInput() {
        if (Input.GetKey(KeyCode.Tab)) {
            if (!leaderboardRoot.activeSelf) {
                leaderboardRoot.SetActive(true);
                leaderboardRoot.GetComponent<LeaderboardManager>().UpdateLeaderboard();
            }
        } else {
            if (leaderboardRoot.activeSelf)
                leaderboardRoot.SetActive(false);
        }

        if (Input.GetKeyDown(KeyCode.Escape) && chat != null && !chat.IsTyping()) {
            if (!pauseMenu.activeSelf) {
                pauseMenu.SetActive(true);
                Cursor.lockState = CursorLockMode.None;
                Cursor.visible = true;
            } else {
                pauseMenu.SetActive(false);
                Cursor.lockState = CursorLockMode.Locked;
                Cursor.visible = false;

                // Reapplies mouse sensitivity on unpausing; ResumeGame does the same.
                if (player != null)
                    player.SetMouseSensitivity();
            }
        }
    }

    /// <summary>
    /// Health is treated as a 0 to 100 value, so 75 gives a bar three quarters full. With no
    /// player, for example while dead, the bar shows empty and the text shows 0.
    /// </summary>
    private void UpdateHealth() {
        float playerHealth = 0f;
        if (player != null)
            playerHealth = player.GetHealth();

        float healthFill = playerHealth / 100f;
        healthBarFill.fillAmount = healthFill;
        healthText.text = "HP: " + playerHealth.ToString();
    }

    /// <summary>
    /// The breath bar appears only while breath is below its maximum, for example at 0.3 when
    /// breath is 3 of 10. With no player the fraction stays 1 and the bar hides.
    /// </summary>
    private void UpdateBreath() {
        float breathAmount = 1f;
        if (player != null)
            breathAmount = player.GetBreath() / player.maxBreath;

        if (breathAmount < 1f) {
            if (!breathBar.activeSelf)
                breathBar.SetActive(true);
            breathBarFill.fillAmount = breathAmount;
        } else {
            if (breathBar.activeSelf)
                breathBar.SetActive(false);
        }
    }

    /// <summary>
    /// Fades the damage flash at 1.5 alpha per second, clamped at zero. The 0.3 alpha set by
    /// ShowBloodyScreen therefore clears in 0.2 seconds.
    /// </summary>
    private void UpdateBloodyScreen() {
        if (bloodyScreen.color.a > 0f) {
            Color newCol = bloodyScreen.color;
            newCol.a -= 1.5f * Time.deltaTime;
            if (newCol.a < 0f)
                newCol.a = 0f;
            bloodyScreen.color = newCol;
        }
    }

    /// <summary>
    /// Eases toward clear by 8 times the frame time each frame, so the white marker from
    /// ShowHitmarker fades out quickly and exponentially rather than at a fixed rate.
    /// </summary>
    private void UpdateHitmarker() {
        hitMarker.color = Color.Lerp(hitMarker.color, Color.clear, 8f * Time.deltaTime);
    }

    private void UpdateKdRatio() {
        if (controller != null)
            kdRatioText.text = "KD: " + controller.kills.ToString() + " / " + controller.deaths.ToString();
    }

    private void UpdateTimer() {
        timerText.text = "Time left: " + GameManager.game.GetTimeAsString();
    }

    /// <summary>
    /// The kill popup holds at full alpha for killedDuration seconds after lastTimeKilled, then
    /// fades at one alpha per second. With the default of 2, it is gone 3 seconds after the kill.
    /// </summary>
    private void UpdateKilled() {
        if (killedCanvasGroup.alpha > 0f && Time.time >= lastTimeKilled + killedDuration) {
            killedCanvasGroup.alpha -= Time.deltaTime;
            if (killedCanvasGroup.alpha < 0f)
                killedCanvasGroup.alpha = 0f;
        }
    }

    private void UpdateAmmo() {
        //Update ammo
        if (player != null) {
            // Weapon slots 0 to 2 show no ammo count; slots from 3 on read their current ammo.
            if (weaponMan.equippedWeapon > 2) {
                weaponAmmoText.text = "Ammo: " + weaponMan.weapons[weaponMan.equippedWeapon].ammo.ToString();
            } else {
                weaponAmmoText.text = "Ammo: Unlimited";
            }
        }
    }

    private void UpdateCombo() {
        
    }

    /// <summary>
    /// Moves the crosshair toward half its original size times accuracy, at a speed that also grows
    /// with accuracy. With accuracy 1 and an original size of 100 by 100, it closes on 50 by 50 at
    /// 50 units per second. At accuracy 0 the speed is zero, so the crosshair stays where it is.
    /// </summary>
    private void CrosshairAnimation() {
        //Update crosshair
        float speed = accuracy * 50f;
        crosshair.sizeDelta = Vector2.MoveTowards(crosshair.sizeDelta, (originalCrosshairSize / 2f * accuracy), speed * Time.deltaTime);
    }

    /// <summary>
    /// Does the same as unpausing with Escape, and also closes chat input if it is open.
    /// </summary>
    public void ResumeGame() {
        Cursor.lockState = CursorLockMode.Locked;
        Cursor.visible = false;

        if (player != null)
            player.SetMouseSensitivity();

        pauseMenu.SetActive(false);

        if (chat.IsTyping())
            chat.ToggleTyping(false);
    }

    public void ShowEnemyName(string username) {
        enemyNameText.text = username;
    }

    public void ShowInfoText(string text) {
        infoText.color = infoColor;
        infoText.text = text;
        // A newer message stops the older fade, so it is shown its full two seconds.
        if (hideInfoText != null)
            StopCoroutine(hideInfoText);
        hideInfoText = StartCoroutine(HideInfoText(2f));
    }

    IEnumerator HideInfoText(float duration) {
        yield return new WaitForSeconds(duration);
        while (infoText.color.a > 0f) {
            Color newCol = infoText.color;
            newCol.a -= 1.5f * Time.deltaTime;
            infoText.color = newCol;
            yield return null;
        }
        infoText.color = Color.clear;
    }

    /// <summary>
    /// Counts the respawn text down in whole seconds, rewriting the string only when the rounded-up
    /// value drops. From a delay of 3 it shows 3, switches to 2 once the delay falls below 2, and
    /// ends after the frame where the delay reaches 0.
    /// </summary>
    IEnumerator UpdateDeathScreen(float delay) {
        int lastSeconds = Mathf.CeilToInt(delay);
        string nextTeam = (myTeam == (int)Team.Angel ? "<b>a skeleton</b>" : "<b>an angel</b>");
        respawningText.text = "Respawning as " + nextTeam + " in " + lastSeconds.ToString() + " seconds..";
        while (lastSeconds > 0) {
            delay -= Time.deltaTime;
            int calcSeconds = Mathf.CeilToInt(delay);
            if (calcSeconds < lastSeconds) {
                lastSeconds = calcSeconds;
                respawningText.text = "Respawning as " + nextTeam + " in " + lastSeconds.ToString() + " seconds..";
            }
            yield return null;
        }
    }

    /// <summary>
    /// Shows the chosen slot at full opacity and 1.2 times the normal frame size, dims the others
    /// to half alpha, then lets UpdateWeaponFills repaint the ammo slots. The fill pass keeps a
    /// white icon white, but it darkens the icon anyway when that weapon has no ammo.
    /// </summary>
    public void UpdateWeaponSelection(int index, string name) {
        //Update weapon name text
        weaponNameText.text = name;

        for (int i = 0; i < weaponIcons.Length; i++) {
            if (i == index)
                weaponIcons[i].color = Color.white;
            else
                weaponIcons[i].color = new Color(1f, 1f, 1f, 0.5f);
            
            RectTransform rt = weaponIcons[i].transform.parent.GetComponent<RectTransform>();
            if (i == index) {
                rt.sizeDelta = iconNormalSize * 1.2f;
            } else {
                rt.sizeDelta = iconNormalSize;
            }
        }
        UpdateWeaponFills();
    }

    /// <summary>
    /// Each fill element i maps to weapon and icon index i + 3, so 2 of 6 rounds gives a fill of
    /// about 0.33. An empty weapon turns its icon dark and its frame half-transparent red.
    /// Otherwise the frame is opaque red, and the icon stays as it is if selected or is set to
    /// dimmed white. Requires weaponMan to be set.
    /// </summary>
    public void UpdateWeaponFills() {
        for (int i = 0; i < weaponAmmoFills.Length; i++) {
            int index = i + 3; //only weapons from index 3 on have ammo stacks.

            float amount = (float)weaponMan.weapons[index].ammo / weaponMan.weapons[index].maxAmmo;
            weaponAmmoFills[i].fillAmount = amount;
            if (amount == 0) {
                weaponIcons[index].color = new Color(0f, 0f, 0f, 0.5f);
                weaponIcons[index].transform.parent.GetComponent<Image>().color = new Color(1f, 0f, 0f, 0.5f);
            } else {
                if (weaponIcons[index].color != Color.white)
                    weaponIcons[index].color = new Color(1f, 1f, 1f, 0.5f);
                weaponIcons[index].transform.parent.GetComponent<Image>().color = new Color(1f, 0f, 0f, 1f);
            }
        }
    }

    /// <summary>
    /// Jumps the crosshair to 1.5 times its resting size; CrosshairAnimation then shrinks it back
    /// over the following frames.
    /// </summary>
    public void CrosshairPopup() {
        crosshair.sizeDelta = (originalCrosshairSize / 2f * accuracy) * 1.5f;
    }

    /// <summary>
    /// Stores accuracy, snaps the crosshair to its resting size and shows the crosshair for the
    /// controller's team. At accuracy 0 only the first child of that crosshair stays visible; any
    /// other value shows every child. Needs controller and player to be set, since both are read
    /// without checks.
    /// </summary>
    public void UpdateCrosshair(float accuracy) {
        //Active appropriate crosshair
        this.accuracy = accuracy;
        crosshair.sizeDelta = (originalCrosshairSize / 2f * accuracy);
        if (controller.GetTeam() == (int)Team.Angel) {
            if (!angelCrosshair.activeSelf)
                angelCrosshair.SetActive(true);
            if (skeletonCrosshair.activeSelf)
                skeletonCrosshair.SetActive(false);
            if (accuracy == 0f) {
                int index = 0;
                foreach (Transform t in angelCrosshair.transform) {
                    if (index > 0)
                        t.gameObject.SetActive(false);
                    index++;
                }
            } else {
                foreach (Transform t in angelCrosshair.transform)
                    t.gameObject.SetActive(true);
            }
        } else {
            if (angelCrosshair.activeSelf)
                angelCrosshair.SetActive(false);
            if (!skeletonCrosshair.activeSelf)
                skeletonCrosshair.SetActive(true);
            
            if (accuracy == 0f) {
                int index = 0;
                foreach (Transform t in skeletonCrosshair.transform) {
                    if (index > 0)
                        t.gameObject.SetActive(false);
                    index++;
                }
            } else {
                foreach (Transform t in skeletonCrosshair.transform)
                    t.gameObject.SetActive(true);
            }
        }
        SetCrosshairColor(player.GetComponent<WeaponManager>().GetDamageType());
    }

    /// <summary>
    /// Normal damage gives green and any other type gives magenta. The colour goes to the Image
    /// components found under both crosshair roots.
    /// </summary>
    public void SetCrosshairColor(int damageType) {
        Color newCol = damageType == (int)DamageType.Normal ? Color.green : Color.magenta;

        Image[] angelImages = angelCrosshair.GetComponentsInChildren<Image>();
        foreach (Image im in angelImages)
            im.color = newCol;

        Image[] skeletonImages = skeletonCrosshair.GetComponentsInChildren<Image>();
        foreach (Image im in skeletonImages)
            im.color = newCol;
    }

    public void ShowHitmarker() {
        audioSrc.PlayOneShot(hitmarkerSound);
        hitMarker.color = Color.white;
    }

    /// <summary>
    /// A positive amount flashes red, and zero or a negative amount flashes green. Either way the
    /// flash starts at 0.3 alpha for UpdateBloodyScreen to fade.
    /// </summary>
    public void ShowBloodyScreen(float amount) {
        Color newCol = Color.white;
        if (amount > 0f)
            newCol = Color.red;
        else
            newCol = Color.green;
        newCol.a = 0.3f;
        bloodyScreen.color = newCol;
    }

    public void ShowKilled(string killedName) {
        // Restarting the timestamp on each kill keeps the popup at full alpha for another
        // killedDuration seconds.
        lastTimeKilled = Time.time;
        audioSrc.PlayOneShot(killSound);
        killedCanvasGroup.alpha = 1f;
        killedNameText.text = "Fragged " + killedName;
    }

    public void ShowTeleport() {
        // A team other than angel or skeleton keeps whichever sprite was last set.
        if (player.myTeam == (int)Team.Angel)
            teleportOverlay.sprite = angelTeleport;
        else if (player.myTeam == (int)Team.Skeleton)
            teleportOverlay.sprite = skeletonTeleport;

        teleportOverlay.color = Color.white;
        StartCoroutine(TeleportationAnimation());
    }

    /// <summary>
    /// Fades alpha by one unit every teleportDuration seconds while spinning at 360 degrees per
    /// second. With the default of 1 second, the overlay makes one full turn as it fades. Each
    /// ShowTeleport call starts its own coroutine.
    /// </summary>
    IEnumerator TeleportationAnimation() {
        RectTransform teleportRect = teleportOverlay.GetComponent<RectTransform>();
        while (teleportOverlay.color.a > 0f) {
            Color newCol = teleportOverlay.color;
            newCol.a -= (Time.deltaTime / teleportDuration);
            teleportOverlay.color = newCol;
            Vector3 eulerAngles = teleportRect.localEulerAngles;
            eulerAngles.z += 360f * Time.deltaTime;
            teleportRect.localEulerAngles = eulerAngles;
            yield return null;
        }
        teleportOverlay.color = new Color(1f, 1f, 1f, 0f);
    }

    /// <summary>
    /// False while the pause menu is open or chat is typing.
    /// </summary>
    public bool CanTakeInput() {
        if (pauseMenu.activeSelf || chat.IsTyping())
            return false;
        return true;
    }

    /// <summary>
    /// Switches to the end screen with the leaderboard forced open, frees the cursor, fills the
    /// vote slots and starts the countdown, whose first tick comes one second later. Update no
    /// longer calls GetInput once the game has ended, so Tab no longer hides this leaderboard.
    /// </summary>
    public void ShowGameEnded() {
        killedCanvasGroup.alpha = 0f;
        aliveRoot.SetActive(false);
        deadRoot.SetActive(false);
        gameEndRoot.SetActive(true);
        leaderboardRoot.SetActive(true);
        leaderboardRoot.GetComponent<LeaderboardManager>().UpdateLeaderboard();

        Cursor.lockState = CursorLockMode.None;
        Cursor.visible = true;

        SetupVotableMaps();

        timeLeftToVote = votingTime;
        InvokeRepeating("UpdateTimeToVote", 1f, 1f);
    }

    /// <summary>
    /// Fills the three fixed vote slots with icons and names, each starting at 0 votes; mapIcons
    /// needs at least three entries.
    /// </summary>
    private void SetupVotableMaps() {
        MapVoteManager man = MapVoteManager.mapManager;

        //First map
        mapIcons[0].sprite = MapVoteManager.mapManager.firstMap.mapIcon;
        mapIcons[0].GetComponentInChildren<TextMeshProUGUI>().text = man.firstMap.mapName + ": 0";

        //Second map
        mapIcons[1].sprite = MapVoteManager.mapManager.secondMap.mapIcon;
        mapIcons[1].GetComponentInChildren<TextMeshProUGUI>().text = man.secondMap.mapName + ": 0";

        //Third map
        mapIcons[2].sprite = MapVoteManager.mapManager.thirdMap.mapIcon;
        mapIcons[2].GetComponentInChildren<TextMeshProUGUI>().text = man.thirdMap.mapName + ": 0";
    }

    public void UpdateMapVotes() {
        MapVoteManager man = MapVoteManager.mapManager;
        mapIcons[0].GetComponentInChildren<TextMeshProUGUI>().text = man.firstMap.mapName + ": " + man.firstMapVotes.ToString();
        mapIcons[1].GetComponentInChildren<TextMeshProUGUI>().text = man.secondMap.mapName + ": " + man.secondMapVotes.ToString();
        mapIcons[2].GetComponentInChildren<TextMeshProUGUI>().text = man.thirdMap.mapName + ": " + man.thirdMapVotes.ToString();
    }

    /// <summary>
    /// Disables only the chosen button and re-enables the others, so a player can switch maps but
    /// cannot pick the same map again. The previous index travels with the new one.
    /// </summary>
    public void VoteForMap(int index) {
        for (int i = 0; i < voteButtons.Length; i++) {
            if (i == index) {
                voteButtons[i].interactable = false;
                voteButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = "Voted";
            } else {
                voteButtons[i].interactable = true;
                voteButtons[i].GetComponentInChildren<TextMeshProUGUI>().text = "Vote for map";
            }
        }

        MapVoteManager.mapManager.AddVoteForMap(index, lastVotedIndex);
        lastVotedIndex = index;
    }

    /// <summary>
    /// Called once a second by InvokeRepeating and never cancelled, so it keeps running at zero.
    /// From votingTime 30 it reaches 0 on the 30th tick, 30 seconds after ShowGameEnded.
    /// Client-only peers just count down.
    /// </summary>
    private void UpdateTimeToVote() {
        timeLeftToVote -= 1;
        if (timeLeftToVote <= 0) {
            timeLeftToVote = 0;

            if (!voteTimeEnded) {
                voteTimeEnded = true;

                if (!isClientOnly) { //Only the host changes map
                    GameManager.game.ChangeMap();
                    //Client: Waiting for host to send Rpc to change map
                }
            }
        }

        timeLeftToVoteText.text = "Time left to vote: " + timeLeftToVote.ToString() + "s..";
    }

    //UI Methods
    public void Disconnect() {
        NetworkManager manager = FindObjectOfType<NetworkManager>();
        LobbyKickListener.kick.kickedReason = "";

        // A client-only peer stops its client, while the host stops both server and client through
        // StopHost.
        if (isClientOnly) {
            manager.StopClient();
        } else
            manager.StopHost();
    }

    public void SetKillerName(string username) {
        killedByText.text = "Killed by: " + username;
    }

    /// <summary>
    /// Passing null means the local player has died, which shows the dead screen and a 3-second
    /// respawn countdown. A live player hides the waiting and dead screens and picks the overlay
    /// for its team. Its weapon manager is loaded before the ammo fills are drawn, because
    /// UpdateWeaponFills reads it.
    /// </summary>
    public void SetPlayer(Player player) {
        this.player = player;
        //Check if player is dead
        if (player == null) {
            aliveRoot.SetActive(false);
            deadRoot.SetActive(true);
            weaponMan = null;

            StartCoroutine(UpdateDeathScreen(3f));
            return;
        }

        //Overlays
        aliveRoot.SetActive(true);
        deadRoot.SetActive(false);
        waitingRoot.SetActive(false);
        myTeam = player.myTeam;
        if (myTeam == (int)Team.Angel) {
            angelOverlay.SetActive(true);
            skeletonOverlay.SetActive(false);
        } else {
            angelOverlay.SetActive(false);
            skeletonOverlay.SetActive(true);
        }

        weaponMan = player.GetComponent<WeaponManager>();
        UpdateWeaponFills();
    }

    public void SetInGameController(InGameController controller) {
        this.controller = controller;
        chat.SetInGameController(controller);
    }
    public void PlayHoverSound() {
        audioSrc.PlayOneShot(hoverSound);
    }

    public void PlayClickSound() {
        audioSrc.PlayOneShot(clickSound);
    }
}
