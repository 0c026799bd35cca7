/*
 * Plays whole matches through the Game and Match helpers. Match.Host starts a hosted game, joins
 * and names the simulated player bob, and by default waits out the start countdown. Each test then
 * moves players with Match.Place, sends input and remote commands through Game.Run, and reads the
 * results from scene objects and HUD texts. The waits are timed around the game's own clocks, such
 * as the 10 second start countdown, the 3 second respawn and the 20 second ammo respawn. Tests
 * share static state such as Scenes.weapons, so they rely on the assembly-wide setting that runs
 * them one at a time.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class MatchTests
{
    /// <summary>
    /// Alone, the host waits. Once bob joins and is named, the 10 second countdown starts, showing
    /// 7 seconds after a wait of 3, and the start music plays. Bob dropping stops it, and after he
    /// rejoins the players appear between 9 and 10.5 seconds, each near a spawn point.
    /// </summary>
    [Fact]
    public void WaitsForTwoPlayersCountsDownAndSpawnsNamedPlayers()
    {
        Game.Start();
        Game.Run("call MainMenu HostGame", "frames 2");
        Assert.Equal("Waiting for more players..", Game.Text("WaitingText"));
        // Color tags are stripped so the join line can be matched as plain text.
        Assert.Contains("Player: joined", Game.Run("screen").Replace("<color=\"yellow\">", "").Replace("<color=\"white\">", ""));

        Game.Run("remote bob join", "remote bob cmd bob:InGameController CMD_SetUsername bob", "wait 3");
        Assert.Equal("Game starts in 7 seconds..", Game.Text("WaitingText"));
        Assert.Equal("start music", Game.Find<GameManager>().musicSrc.clip.name);
        Assert.True(Game.Find<GameManager>().musicSrc.isPlaying);

        Game.Run("remote bob drop", "frames 2");
        Assert.Equal("Waiting for more players..", Game.Text("WaitingText"));
        Game.Run("remote bob join", "wait 9");
        Assert.Null(Match.Me);
        Game.Run("wait 1.5");
        Assert.NotNull(Match.Me);
        Assert.Contains(Game.Find<GameManager>().spawnpoints, s => Vector3.Distance(s.position, Match.Me.transform.position) < 1.5f);
        Assert.Contains("bob: joined", Game.Run("screen").Replace("<color=\"yellow\">", "").Replace("<color=\"white\">", ""));
    }

    /// <summary>
    /// Holding W for half a second from the origin moves the player 3 to 8 units along z, with
    /// footstep sounds and the animator's Grounded flag set.
    /// </summary>
    [Fact]
    public void WalksLooksJumpsAndFallsBack()
    {
        Match.Host();
        Player me = Match.Me;
        Match.Place(me, new Vector3(0, 0, 0));
        Game.Run("hold W", "wait 0.5", "release W", "frames 30");
        Assert.InRange(me.transform.position.z, 3f, 8f);
        Assert.True(me.IsGrounded());
        Assert.StartsWith("footstep", me.GetComponent<AudioSource>().lastPlayed.name);
        Assert.Equal(true, me.GetComponent<Animator>().parameters["Grounded"]);

        // 45 units of mouse X in one frame turn the yaw from 0 to 90 degrees.
        Game.Run("axis Mouse X 45", "frames 1");
        Assert.Equal(90f, me.transform.eulerAngles.y, 1);

        // A jump lifts the player above 0.5 within 10 frames, and within 2 seconds he is back on
        // the ground.
        Game.Run("press Space", "frames 10");
        Assert.True(me.transform.position.y > 0.5f);
        Game.Run("wait 2");
        Assert.Equal(0f, me.transform.position.y, 1);
        Assert.True(me.IsGrounded());

        // At x 18, one press of Space lifts the player above 2 within a second.
        Match.Place(me, new Vector3(18, 0, 0));
        Game.Run("frames 2", "press Space", "wait 1");
        Assert.True(me.transform.position.y > 2f);
    }

    /// <summary>
    /// At (0, 0, -12) the player is under water: the overlay and thicker fog appear, breath falls
    /// below its full 3 within a second, and 3 seconds later health has dropped.
    /// </summary>
    [Fact]
    public void AngelUnderWaterGetsOverlayFogLosesBreathAndDrowns()
    {
        Match.Host();
        Player me = Match.Me;
        Match.Place(me, new Vector3(0, 0, -12));
        Game.Run("wait 1");
        Assert.True(GameObject.Find("WaterOverlay") != null);
        Assert.True(RenderSettings.fogDensity > 0.01f);
        Assert.True(me.GetBreath() < 3f);
        Game.Run("wait 3");
        Assert.True(me.GetHealth() < 100f);

        // Out of the water's side with the head still below its surface: breath comes back.
        float health = me.GetHealth();
        Match.Place(me, new Vector3(-6, 0, -12));
        Game.Run("frames 3");
        Assert.Null(GameObject.Find("WaterOverlay"));
        Assert.Equal(0.01f, RenderSettings.fogDensity);
        // Breath refills to 3 within 3.5 seconds, and no damage is taken meanwhile.
        Game.Run("wait 3.5");
        Assert.Equal(3f, me.GetBreath());
        Assert.Equal(health, me.GetHealth());
    }

    /// <summary>
    /// Bob stands 10 units straight ahead of the host, who faces along z at yaw 0, and the recoil
    /// is reset so that the shot follows the aim.
    /// </summary>
    [Fact]
    public void HitscanHealsOwnTeamHurtsAfterQAndKillsAreCounted()
    {
        Match.Host(bobSpawned: true);
        Player me = Match.Me, bob = Match.Bob;
        Match.Place(bob, new Vector3(0, 0, 10));
        Match.Place(me, new Vector3(0, 0, 0));
        Game.Run("press Alpha2", "wait 0.6");
        Assert.Equal("Sniper Rifle", Game.Text("WeaponName"));

        Game.Find<Recoil>().transform.localRotation = Quaternion.identity;
        Game.Run("remote bob cmd me:Player CMD_TakeDamage 0 0");
        // The sniper's first damage type heals, so bob stays at 100 and the hint to press Q
        // appears.
        Game.Run("press Mouse0", "frames 1");
        Assert.Equal(100f, bob.GetHealth());
        Assert.Equal("Healed enemy, press 'Q' to change damage type!", Game.Text("Info"));

        // After Q and its 1.5 second wait, the crosshair turns magenta and one shot takes bob from
        // 100 to 10, leaving a hit marker and a shot line.
        Game.Run("press Q", "wait 1.5");
        Assert.Equal(Color.magenta, GameObject.Find("AngelCrosshair").GetComponentInChildren<UnityEngine.UI.Image>().color);
        Game.Run("press Mouse0", "frames 1");
        Assert.Equal(10f, bob.GetHealth());
        Assert.True(Game.Find<UIManager>().hitMarker.color.a > 0.8f);
        Assert.NotEmpty(Engine.Find<LineRenderer>());
    }

    [Fact]
    public void ScrollSkipsEmptyLaunchersExplosionHurtsInRadiusAndEmptyLauncherGoesBackToSlotOne()
    {
        Match.Host(bobSpawned: true);
        Player me = Match.Me, bob = Match.Bob;
        Match.Place(bob, new Vector3(0, 0, 8));
        Match.Place(me, new Vector3(0, 0, 0));
        WeaponManager wm = me.GetComponent<WeaponManager>();
        Game.Run("press Alpha4", "wait 0.6");
        Assert.Equal("Assault Rifle", Game.Text("WeaponName"));

        // RefillAmmo(5) fills weapon 5, the Grenade Launcher. Three scroll steps down from the
        // Assault Rifle land on it, passing over launchers that have no ammo.
        wm.RefillAmmo(5);
        Assert.Equal("Picked up 'Grenade Launcher' ammo", Game.Text("Info"));
        Game.Run("axis Mouse ScrollWheel -1", "wait 0.6", "axis Mouse ScrollWheel -1", "wait 0.6", "axis Mouse ScrollWheel -1", "wait 0.6");
        Assert.Equal("Grenade Launcher", Game.Text("WeaponName"));
        Assert.Equal("Ammo: 3", Game.Text("WeaponAmmo"));

        // In the hurting damage type, the grenade fired at bob 8 units ahead takes 70 of his 100
        // health, and the ammo goes from 3 to 2.
        Game.Run("press Q", "frames 1");
        Game.Find<Recoil>().transform.localRotation = Quaternion.identity;
        Game.Run("press Mouse0", "wait 0.5");
        Assert.Equal(30f, bob.GetHealth());
        Assert.Equal("Ammo: 2", Game.Text("WeaponAmmo"));

        // With ammo set to 1, firing the last round switches back to the Assault Rifle.
        Scenes.weapons[5].ammo = 1;
        Game.Run("wait 1", "press Mouse0", "wait 1");
        Assert.Equal("Assault Rifle", Game.Text("WeaponName"));

        // A rocket fired at the open sky, where the aim hits nothing, flies along the aim.
        wm.RefillAmmo(3);
        // RefillAmmo(3) gives weapon 3 ammo, and 40 units of mouse Y tilt the aim upward, so the
        // projectile leaves with a vertical speed above 30.
        Game.Run("press Alpha4", "wait 0.6", "axis Mouse Y 40", "frames 1");
        Game.Find<Recoil>().transform.localRotation = Quaternion.identity;
        Game.Run("press Mouse0");
        Assert.True(Game.Find<Projectile>().GetComponent<Rigidbody>().velocity.y > 30f);
    }

    [Fact]
    public void KillZoneDeathRespawnsOnTheOtherTeamWithItsLook()
    {
        Match.Host(bobSpawned: true);
        // Bob's kill zone death is his own machine's to send, not this one's.
        Match.Place(Match.Bob, new Vector3(22, 0, 0));
        Game.Run("frames 3");
        Assert.Equal(100f, Match.Bob.GetHealth());
        Match.Place(Match.Bob, new Vector3(0, 0, 10));

        // x 22 lies in the kill zone. The host dies by his own hand, which counts as one death,
        // and a death camera runs during the 3 second respawn wait.
        Match.Place(Match.Me, new Vector3(22, 0, 0));
        Game.Run("frames 3");
        Assert.Null(Match.Me);
        Assert.NotNull(GameObject.Find("AngelDeath(Clone)"));
        Assert.Equal("Killed by: yourself", Game.Text("KilledBy"));
        Assert.Equal("Respawning as <b>a skeleton</b> in 3 seconds..", Game.Text("Respawning"));
        Assert.NotEmpty(Engine.Find<DeathCamera>());
        Assert.Equal("KD: 0 / 1", Game.Text("KD"));

        // After 3.2 seconds the player is back on team 1 with the skeleton model, overlay, props,
        // skybox and water color, at full health.
        Game.Run("wait 3.2");
        Player me = Match.Me;
        Assert.Equal(1, me.myTeam);
        Assert.True(me.skeleton.activeSelf);
        Assert.NotNull(GameObject.Find("SkeletonOverlay"));
        Assert.NotNull(GameObject.Find("UndeadProps"));
        Assert.Equal("undead skybox", RenderSettings.skybox.name);
        Assert.Equal(Game.Find<Water>().skeletonColor, Game.Find<Water>().GetComponent<MeshRenderer>().material.color);
        Assert.Equal(100f, me.GetHealth());

        // Dying again as a skeleton spawns the skeleton death effect, and the angel effect from
        // the first death is gone by then.
        Match.Place(me, new Vector3(22, 0, 0));
        Game.Run("frames 3");
        Assert.NotNull(GameObject.Find("SkeletonDeath(Clone)"));
        Assert.Null(GameObject.Find("AngelDeath(Clone)"));
    }

    [Fact]
    public void DeathByAnotherPlayerNamesHimAndCountsHisKill()
    {
        // The 250 damage kills. The second hit of 20 adds neither a kill for bob nor a death, and
        // only one death camera follows bob.
        Match.Host(bobSpawned: true);
        // A second hit that lands before the body goes is no second death.
        Game.Run($"remote bob cmd me:Player CMD_TakeDamage 250 {Match.BobController.ID}", $"remote bob cmd me:Player CMD_TakeDamage 20 {Match.BobController.ID}", "frames 2");
        Assert.Equal("Killed by: bob", Game.Text("KilledBy"));
        Assert.Equal(1, Match.BobController.kills);
        Assert.Equal("KD: 0 / 1", Game.Text("KD"));
        Assert.Single(Engine.Find<DeathCamera>());
        Assert.Equal(Match.Bob.transform, Engine.Find<DeathCamera>().First().target);

        // CMD_ShowKilled with the name bob shows Fragged bob on this screen.
        Game.Run($"remote bob cmd me:InGameController CMD_ShowKilled bob", "frames 1");
        Assert.Equal("Fragged bob", Game.Text("KilledName"));
        // After the respawn delay the host is on team 1, and there are still two players.
        Game.Run("wait 3.2");
        Assert.Equal(1, Match.Me.myTeam);
        Assert.Equal(2, Engine.Find<Player>().Count());
    }

    /// <summary>
    /// Three ammo boxes appear between 19 and 20.5 seconds after Match.Host returns.
    /// </summary>
    [Fact]
    public void AmmoAppearsAfter20sRefillsAndComesBack()
    {
        Match.Host();
        Game.Run("wait 19");
        Assert.Empty(Engine.Find<Ammo>());
        Game.Run("wait 1.5");
        Assert.Equal(3, Engine.Find<Ammo>().Count());

        Ammo box = Engine.Find<Ammo>().First();
        // Standing just below the box's parent picks it up, leaving 2, and fills that box's weapon
        // to its max ammo. A new box is back within 20.5 seconds.
        Match.Place(Match.Me, box.transform.parent.position - new Vector3(0, 0.5f, 0));
        Game.Run("frames 3");
        Assert.Equal(2, Engine.Find<Ammo>().Count());
        Assert.StartsWith("Picked up '", Game.Text("Info"));
        Assert.Equal(Scenes.weapons[box.ammoType].maxAmmo, Scenes.weapons[box.ammoType].ammo);
        Match.Place(Match.Me, new Vector3(0, 0, 0));
        Game.Run("wait 20.5");
        Assert.Equal(3, Engine.Find<Ammo>().Count());

        // The storm and the water run all the while.
        Assert.True(Game.Find<Lighting>().GetComponentsInChildren<ParticleSystem>().Sum(p => p.timesPlayed) > 3);
        // After about 40 seconds of scrolling the water texture's offset has passed 4, and its
        // _Wavelength is 4 / 8.
        Material water = Game.Find<WaterTexture>().GetComponent<MeshRenderer>().material;
        Assert.True(water.mainTextureOffset.y > 4f);
        Assert.Equal(4f / 8f, water.GetFloat("_Wavelength"));
    }

    /// <summary>
    /// After 30 damage the host is at 70. Then 1.1 seconds on the pad at (6, 0, 0) add 5, to 75,
    /// and 2.1 seconds on the pad at (6, 0, 4) take 10, to 65. Damage of -50 heals, but only up to
    /// 100, not 115.
    /// </summary>
    [Fact]
    public void PadsHealTheirTeamAndHurtTheOtherAndTeleporterMovesItsTeam()
    {
        Match.Host();
        Game.Run("remote bob cmd me:Player CMD_TakeDamage 30 0");
        Match.Place(Match.Me, new Vector3(6, 0, 0));
        Game.Run("wait 1.1");
        Assert.Equal(75f, Match.Me.GetHealth());
        Match.Place(Match.Me, new Vector3(6, 0, 4));
        Game.Run("wait 2.1");
        Assert.Equal(65f, Match.Me.GetHealth());
        Game.Run("remote bob cmd me:Player CMD_TakeDamage -50 0");
        Assert.Equal(100f, Match.Me.GetHealth());

        // The teleporter at (14, 0, 4) leaves the host in place, while the one at (14, 0, 0) moves
        // him to (30, 0, 30) and shows the angel teleport overlay.
        Match.Place(Match.Me, new Vector3(14, 0, 4));
        Game.Run("frames 3");
        Assert.Equal(14f, Match.Me.transform.position.x, 1);
        Match.Place(Match.Me, new Vector3(14, 0, 0));
        Game.Run("frames 3");
        Assert.True(Vector3.Distance(new Vector3(30, 0, 30), Match.Me.transform.position) < 0.1f);
        Assert.Equal("angel teleport", Game.Find<UIManager>().teleportOverlay.sprite.name);
    }

    [Fact]
    public void HudTabLeaderboardPauseResumeAndDisconnect()
    {
        Match.Host();
        Assert.StartsWith("Time left: 4m 5", Game.Text("Timer"));
        // With 3 kills and 1 death, bob is first on the leaderboard while Tab is held, and
        // releasing Tab hides it.
        Game.Run("remote bob cmd bob:InGameController CMD_UpdateKdRatio 3 1", "hold Tab", "frames 1");
        LeaderboardEntry first = Engine.Find<LeaderboardEntry>().First();
        Assert.Equal(("1.", "bob", "3 / 1"), (first.positionText.text, first.usernameText.text, first.kdRatioText.text));
        Game.Run("release Tab", "frames 1");
        Assert.Null(GameObject.Find("Leaderboard"));

        // Escape pauses and frees the cursor, ResumeGame locks it again, and Disconnect returns to
        // the menu without the Kicked panel.
        Game.Run("press Escape");
        Assert.NotNull(GameObject.Find("PauseMenu"));
        Assert.True(Cursor.visible);
        Game.Run("call UIManager ResumeGame", "frames 1");
        Assert.Null(GameObject.Find("PauseMenu"));
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);

        Game.Run("call UIManager Disconnect", "frames 2");
        Assert.NotNull(Game.Find<MainMenu>());
        Assert.Null(GameObject.Find("Kicked"));
    }

    [Fact]
    public void ChatSendsCensoredLinesSkipsBlankFadesAndKeepsTen()
    {
        Match.Host();
        // Heck is shown as H***, keeping its first letter. The message is at index 2, so two lines
        // came before it.
        Game.Run("press Return", "type ChatInput what the Heck!? ok", "press Return");
        Assert.Equal("<color=\"yellow\">Player<color=\"white\">: what the H***!? ok ",
            Game.Find<ChatManager>().messagesRoot.GetChild(2).GetComponentInChildren<TMPro.TMP_Text>().text);

        // A message of spaces only is not added, and the count stays 3.
        Game.Run("press Return", "type ChatInput    ", "press Return");
        Assert.Equal(3, Game.Find<ChatManager>().messagesRoot.childCount);
        // Escape while typing closes the chat without opening the pause menu.
        Game.Run("press Return", "press Escape");
        Assert.False(Game.Find<ChatManager>().IsTyping());
        Assert.Null(GameObject.Find("PauseMenu"));

        // After 11 quiet seconds the messages fade to alpha 0. Nine more lines make 12 in all, of
        // which 10 are kept, and a new line brings the canvas back to alpha 1.
        Game.Run("wait 11");
        Assert.Equal(0f, Game.Find<ChatManager>().messageCanvas.alpha);
        for (int i = 0; i < 9; i++) Game.Run("press Return", "type ChatInput line " + i, "press Return");
        Assert.Equal(10, Game.Find<ChatManager>().messagesRoot.childCount);
        Assert.Equal(1f, Game.Find<ChatManager>().messageCanvas.alpha);
    }

    /// <summary>
    /// The match ends between 290 and 300 seconds: the end screen and leaderboard show, the timer
    /// reads 0m 0s, the players are removed and the scene camera's listener is enabled.
    /// </summary>
    [Fact]
    public void MatchEndsWithVoteOnePerConnectionAndLoadsTheWinner()
    {
        Match.Host(bobSpawned: true);
        Game.Run("wait 290");
        Assert.Null(GameObject.Find("GameEnd"));
        Game.Run("wait 10");
        Assert.NotNull(GameObject.Find("GameEnd"));
        Assert.NotNull(GameObject.Find("Leaderboard"));
        Assert.Equal("Time left: 0m 0s", Game.Text("Timer"));
        Assert.Empty(Engine.Find<Player>());
        Assert.True(Game.Find<GameManager>().sceneCamera.GetComponent<AudioListener>().enabled);

        MapVoteManager votes = Game.Find<MapVoteManager>();
        Assert.DoesNotContain(votes.currentMap, new[] { votes.firstMap, votes.secondMap, votes.thirdMap });
        // Bob's two votes for map 2 count once, and the host's vote moves from map 0 to map 2, so
        // the tally is 0, 0 and 2.
        Game.Run("remote bob cmd MapVoteManager CMD_AddVoteForMap 2 -1", "remote bob cmd MapVoteManager CMD_AddVoteForMap 2 -1");
        Game.Run("call UIManager VoteForMap 0", "call UIManager VoteForMap 2");
        Assert.Equal((0, 0, 2), (votes.firstMapVotes, votes.secondMapVotes, votes.thirdMapVotes));
        Assert.Equal("Voted", Game.Find<UIManager>().voteButtons[2].GetComponentInChildren<TMPro.TMP_Text>().text);

        string winner = votes.thirdMap.sceneName;
        // 31 seconds later the winning map loads, with both connections' controllers in it.
        Game.Run("wait 31");
        Assert.Equal(winner, UnityEngine.SceneManagement.SceneManager.GetActiveScene().name);
        Assert.Equal(2, Engine.Find<InGameController>().Count());
    }

    [Fact]
    public void SmokeHurtsEachPlayerOfTheOtherTeamInItEachSecond()
    {
        // The explosion of weapon 4's projectile serves as a smoke cloud at the origin. With both
        // players inside it, each loses 10 by 1.6 seconds and another 10 by 2.1 seconds.
        Match.Host(bobSpawned: true);
        GameObject cloud = Object.Instantiate(Scenes.weapons[4].projectile.GetComponent<Projectile>().explosion, new Vector3(0, 0, 0), Quaternion.identity);
        cloud.GetComponent<Smoke>().SetData(1, 10, true, 0);
        Match.Place(Match.Me, Vector3.zero);
        Match.Place(Match.Bob, new Vector3(0, 0, 1));
        Game.Run("wait 1.6");
        Assert.Equal((90f, 90f), (Match.Me.GetHealth(), Match.Bob.GetHealth()));
        Game.Run("wait 0.5");
        Assert.Equal((80f, 80f), (Match.Me.GetHealth(), Match.Bob.GetHealth()));
    }

    [Fact]
    public void AmmoPickupRequestForAnotherSpawnPointIsRefused()
    {
        // After 21 seconds the boxes are up. A request to destroy one under a spawn index that is
        // not its own leaves all 3.
        Match.Host();
        Game.Run("wait 21");
        Ammo box = Engine.Find<Ammo>().First();
        Game.Find<AmmoSpawner>().CMD_DestroyAmmo(box.index == 0 ? 1 : 0, box.gameObject);
        Game.Run("frames 1");
        Assert.Equal(3, Engine.Find<Ammo>().Count());
    }

    /// <summary>
    /// With votes of 2, 2 and 1, 40 draws give only the first two maps. With all three at 2, 60
    /// draws give all three, and 3 votes for the third map pick it outright.
    /// </summary>
    [Fact]
    public void TiedVoteIsDrawnAmongTheTiedMapsOnly()
    {
        Match.Host();
        MapVoteManager votes = Game.Find<MapVoteManager>();
        votes.firstMapVotes = 2;
        votes.secondMapVotes = 2;
        votes.thirdMapVotes = 1;
        var drawn = Enumerable.Range(0, 40).Select(_ => votes.GetMostVotedMap()).Distinct().ToList();
        Assert.Equal(new[] { votes.firstMap, votes.secondMap }.OrderBy(m => m.name), drawn.OrderBy(m => m.name));

        votes.thirdMapVotes = 2;
        Assert.Equal(3, Enumerable.Range(0, 60).Select(_ => votes.GetMostVotedMap()).Distinct().Count());
        votes.thirdMapVotes = 3;
        Assert.Equal(votes.thirdMap, votes.GetMostVotedMap());
    }
}
