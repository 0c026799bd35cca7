using Mirror;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

/// <summary>
/// The map scenes and the prefabs of a match. Every map has the same layout (see README):
/// spawn points at (0,0,0) facing +z and (0,0,10) facing -z; to the right (+x) the healing
/// pads, ammo boxes, teleporters, elevator and kill zone; the water behind the first spawn point.
/// </summary>
public static partial class Scenes
{
    static GameObject controllerPrefab, playerPrefab, chatEntryPrefab, leaderboardEntryPrefab;
    static GameObject[] ammoPrefabs;
    public static Weapon[] weapons;

    static Material Mat(string name) => new Material(name);

    static GameObject Effect(string name, bool childParticles = false)
    {
        GameObject g = Make(name);
        if (childParticles) Make<ParticleSystem>("Particles", g.transform);
        else g.AddComponent<ParticleSystem>();
        return g;
    }

    static BoxCollider Box(string name, Vector3 position, Vector3 size, bool trigger, string tag = "Untagged", Transform parent = null)
    {
        GameObject g = Make(name, parent);
        g.tag = tag;
        g.transform.localPosition = position;
        BoxCollider box = g.AddComponent<BoxCollider>();
        box.size = size;
        box.isTrigger = trigger;
        return box;
    }

    static GameObject Projectile(string name, Weapon weapon, GameObject explosion)
    {
        GameObject g = Make(name);
        g.AddComponent<Rigidbody>();
        g.AddComponent<SphereCollider>().radius = 0.2f;
        Projectile p = g.AddComponent<Projectile>();
        p.rocketLauncher = weapon;
        p.explosion = explosion;
        p.trail = Make<TrailRenderer>("Trail", g.transform);
        return g;
    }

    static Weapon MakeWeapon(string name, int damage, int rpm, float accuracy, int maxAmmo, bool automatic = false, bool aim = false, int bullets = 1)
    {
        Weapon w = ScriptableObject.CreateInstance<Weapon>();
        w.name = w.weaponName = name;
        w.damage = damage;
        w.rpm = rpm;
        w.accuracy = accuracy;
        w.maxAmmo = maxAmmo;
        w.isAutomatic = automatic;
        w.canAim = aim;
        w.bulletsPerShot = bullets;
        w.fireSound = Clip(name + " shot", 0.3f);

        GameObject fp = Make(name + " FP");
        FpWeapon fpWeapon = fp.AddComponent<FpWeapon>();
        fpWeapon.muzzlePos = Make("Muzzle", fp.transform).transform;
        fpWeapon.muzzlePos.localPosition = new Vector3(0, 0, 0.8f);
        fpWeapon.angelHand = Make("AngelHand", fp.transform);
        fpWeapon.skeletonHand = Make("SkeletonHand", fp.transform);
        fpWeapon.angelHand.SetActive(false);
        fpWeapon.skeletonHand.SetActive(false);
        fpWeapon.tankMesh = Make<MeshRenderer>("Tank", fp.transform);
        fpWeapon.healMat = Mat("heal tank");
        fpWeapon.hurtMat = Mat("hurt tank");
        w.fpWeapon = fp;

        GameObject tp = Make(name + " TP");
        tp.AddComponent<MeshRenderer>();
        TpWeapon tpWeapon = tp.AddComponent<TpWeapon>();
        tpWeapon.muzzlePos = Make("Muzzle", tp.transform).transform;
        tpWeapon.muzzlePos.localPosition = new Vector3(0, 0, 0.8f);
        Make<LeftHandIKTarget>("LeftHandIKTarget", tp.transform).transform.localPosition = new Vector3(0, 0, 0.4f);
        w.tpWeapon = tp;
        return w;
    }

    static GameObject Model(string name, Transform parent, out Transform weaponRoot)
    {
        GameObject model = Make(name, parent);
        Make<SkinnedMeshRenderer>(name + "Mesh", model.transform);
        weaponRoot = Make(name + "WeaponRoot", model.transform).transform;
        weaponRoot.localPosition = new Vector3(0.3f, 1.3f, 0.4f);
        return model;
    }

    static void MakeMatchPrefabs() => Engine.Prefab(() =>
    {
        GameObject muzzleFlash = Effect("MuzzleFlash");
        GameObject hitEffect = Effect("HitEffect", true);
        GameObject bulletTrail = Make("BulletTrail");
        bulletTrail.AddComponent<LineRenderer>();

        weapons = new[]
        {
            MakeWeapon("Assault Rifle", 20, 600, 1f, 0, automatic: true, aim: true),
            MakeWeapon("Sniper Rifle", 90, 50, 0f, 0, aim: true),
            MakeWeapon("Shotgun", 80, 80, 4f, 0, bullets: 8),
            MakeWeapon("Rocket Launcher", 50, 60, 0.5f, 6),
            MakeWeapon("Smoke Launcher", 10, 60, 0.5f, 4),
            MakeWeapon("Grenade Launcher", 70, 60, 0.5f, 3)
        };
        GameObject explosion = Effect("Explosion");
        GameObject smoke = Effect("SmokeCloud");
        smoke.AddComponent<Smoke>();
        SphereCollider cloud = smoke.AddComponent<SphereCollider>();
        cloud.radius = 3f;
        cloud.isTrigger = true;
        foreach (Weapon w in new[] { weapons[3], weapons[4], weapons[5] })
        {
            w.isProjectile = true;
            w.projectileSpeed = 40f;
            w.duration = 2f;
        }
        weapons[4].isSmoke = true;
        weapons[4].duration = 10f;
        weapons[3].projectile = Projectile("Rocket", weapons[3], explosion);
        weapons[4].projectile = Projectile("SmokeGrenade", weapons[4], smoke);
        weapons[5].projectile = Projectile("Grenade", weapons[5], explosion);

        // The player: Player before WeaponManager, so the HUD knows the player before the first weapon.
        GameObject player = Make("Player");
        player.tag = "Player";
        player.layer = LayerMask.NameToLayer("Player");
        player.AddComponent<NetworkIdentity>();
        player.AddComponent<CharacterController>();
        player.AddComponent<AudioSource>();
        player.AddComponent<Animator>();
        player.AddComponent<NetworkAnimator>();
        Player p = player.AddComponent<Player>();
        WeaponManager wm = player.AddComponent<WeaponManager>();
        player.AddComponent<LeftHandIK>();

        p.strafeRoot = Make("StrafeRoot", player.transform).transform;
        p.cameraRoot = Make("CameraRoot", p.strafeRoot).transform;
        p.cameraRoot.localPosition = new Vector3(0, 1.6f, 0);
        Transform recoil = Make<Recoil>("Recoil", p.cameraRoot).transform;
        wm.mainCam = Make<Camera>("MainCamera", recoil);
        wm.mainCam.gameObject.AddComponent<AudioListener>();
        wm.weaponCam = Make<Camera>("WeaponCamera", recoil);
        wm.weaponCam.fieldOfView = 50f;
        wm.swayRoot = Make("SwayRoot", recoil).transform;
        wm.anim = Make<Animator>("WeaponsRoot", wm.swayRoot);
        wm.weaponsRoot = wm.anim.transform;
        wm.weaponsRoot.localPosition = new Vector3(0.3f, -0.3f, 0.5f);
        wm.shootPoint = Make("ShootPoint", recoil).transform;
        wm.audioSrc = player.GetComponent<AudioSource>();

        p.bodyRoot = Make("Body", player.transform);
        p.angel = Model("Angel", p.bodyRoot.transform, out wm.angelTpWeaponsRoot);
        p.skeleton = Model("Skeleton", p.bodyRoot.transform, out wm.skeletonTpWeaponsRoot);
        p.angelAnim = new RuntimeAnimatorController { name = "angel animator" };
        p.skeletonAnim = new RuntimeAnimatorController { name = "skeleton animator" };
        p.angelAvatar = new Avatar { name = "angel avatar" };
        p.skeletonAvatar = new Avatar { name = "skeleton avatar" };
        p.trail = Make<TrailRenderer>("Trail", player.transform);
        Box("NameTrigger", new Vector3(0, 1, 0), new Vector3(1, 2, 1), true, parent: player.transform)
            .gameObject.layer = LayerMask.NameToLayer("NameTrigger");
        p.nameTriggerLayer = LayerMask.GetMask("NameTrigger");
        p.angelDeathPrefab = Effect("AngelDeath");
        p.skeletonDeathPrefab = Effect("SkeletonDeath");
        p.teleportSound = Clip("teleport");
        p.footsteps = new[] { Clip("footstep 1", 0.2f), Clip("footstep 2", 0.2f) };
        GameObject deathCamera = Make("DeathCamera");
        deathCamera.AddComponent<Camera>();
        deathCamera.AddComponent<DeathCamera>();
        p.deathCameraPrefab = deathCamera;

        wm.weapons = weapons;
        wm.hitMask = LayerMask.GetMask("Default", "Player");
        wm.invisColliderLayer = LayerMask.GetMask("InvisCollider");
        wm.maxAngle = 2f;
        wm.muzzleFlashPrefab = muzzleFlash;
        wm.bulletTrailPrefab = bulletTrail;
        wm.hitEffectPrefab = hitEffect;
        wm.switchSound = Clip("switch");
        wm.refillSound = Clip("refill");
        playerPrefab = player;

        controllerPrefab = Make("InGameController");
        controllerPrefab.AddComponent<NetworkIdentity>();
        controllerPrefab.AddComponent<InGameController>().playerPrefab = playerPrefab;

        chatEntryPrefab = Make("ChatEntry", null, true);
        Text("Message", chatEntryPrefab.transform);

        leaderboardEntryPrefab = Make("LeaderboardEntry", null, true);
        LeaderboardEntry entry = leaderboardEntryPrefab.AddComponent<LeaderboardEntry>();
        entry.positionText = Text("Position", leaderboardEntryPrefab.transform);
        entry.usernameText = Text("Username", leaderboardEntryPrefab.transform);
        entry.kdRatioText = Text("KD", leaderboardEntryPrefab.transform);

        ammoPrefabs = new GameObject[3];
        for (int i = 0; i < 3; i++)
        {
            GameObject ammo = Box(weapons[i + 3].name + " Ammo", Vector3.zero, Vector3.one, true).gameObject;
            ammo.AddComponent<NetworkIdentity>();
            ammo.AddComponent<AudioSource>().clip = Clip("pickup");
            ammo.AddComponent<MeshRenderer>();
            ammo.AddComponent<Ammo>().ammoType = i + 3;
            ammoPrefabs[i] = ammo;
        }
        return player;
    });

    // ---- a map scene ----

    static void BuildMap()
    {
        Make<EventSystem>("EventSystem");
        Box("Ground", new Vector3(0, -0.5f, 0), new Vector3(200, 1, 200), false);
        Box("Ramp", new Vector3(-10, 0, 4), new Vector3(4, 1, 10), false).transform.localRotation = Quaternion.Euler(-20, 0, 0);

        Material angelSky = Mat("angel skybox"), undeadSky = Mat("undead skybox");
        RenderSettings.skybox = angelSky;
        RenderSettings.fogDensity = 0.01f;

        // Match
        Camera sceneCamera = Make<Camera>("SceneCamera");
        sceneCamera.enabled = false;
        sceneCamera.gameObject.AddComponent<AudioListener>();
        GameObject gm = Make("GameManager");
        gm.AddComponent<NetworkIdentity>();
        GameManager game = gm.AddComponent<GameManager>();
        game.sceneCamera = sceneCamera;
        game.musicSrc = gm.AddComponent<AudioSource>();
        game.startMusic = Clip("start music", 20f);
        game.endMusic = Clip("end music", 60f);
        Transform spawnA = Make("Spawnpoint A").transform, spawnB = Make("Spawnpoint B").transform;
        spawnB.localPosition = new Vector3(0, 0, 10);
        spawnB.localRotation = Quaternion.Euler(0, 180, 0);
        game.spawnpoints = new[] { spawnA, spawnB };

        GameObject votes = Make("MapVoteManager");
        votes.AddComponent<NetworkIdentity>();
        votes.AddComponent<MapVoteManager>().allMaps = maps;

        BuildHud();

        // Scene look
        SceneSettings look = Make<SceneSettings>("SceneSettings");
        look.angelProps = Make("AngelProps");
        look.undeadProps = Make("UndeadProps");
        look.angelProps.transform.localPosition = look.undeadProps.transform.localPosition = new Vector3(20, 0, 20);
        MeshRenderer grass = Make<MeshRenderer>("Grass");
        grass.sharedMaterials = new[] { Mat("grass"), Mat("dirt") };
        look.Ground = new[] { grass.gameObject };
        look.angelGrass = new[] { Mat("angel grass") };
        look.undeadGrass = new[] { Mat("undead grass") };
        look.angelSkybox = angelSky;
        look.undeadSkybox = undeadSky;
        Make<Light>("Alive Light").tag = "Alive";
        Make<Light>("Undead Light").tag = "Undead";

        BoxCollider waterBox = Box("Water", new Vector3(0, 3, -12), new Vector3(1, 3, 1), true, "Water");
        waterBox.center = new Vector3(0, -1.5f, 0);
        waterBox.transform.localScale = new Vector3(8, 1, 8);
        Material waterMat = Mat("water");
        waterMat.SetFloat("_Wavelength", 4f);
        waterMat.SetFloat("_Speed", 1f);
        waterBox.gameObject.AddComponent<MeshRenderer>().sharedMaterial = waterMat;
        look.water = waterBox.gameObject.AddComponent<Water>();
        look.water.angelColor = new Color(0.2f, 0.5f, 1f);
        look.water.skeletonColor = new Color(0.4f, 0.8f, 0.2f);
        waterBox.gameObject.AddComponent<WaterTexture>().offsetSpeedY = 0.1f;

        Lighting storm = Make<Lighting>("Lighting");
        storm.gameObject.AddComponent<AudioSource>();
        Make<Light>("Flash", storm.transform);
        Make<ParticleSystem>("Bolt 1", storm.transform);
        Make<ParticleSystem>("Bolt 2", storm.transform);
        storm.thunderSounds = new[] { Clip("thunder", 3f) };
        storm.normalColor = new Color(0.5f, 0.5f, 0.5f);
        storm.LightingColor = Color.white;

        // Map objects, in a row to the right of the first spawn point
        for (int i = 0; i < 2; i++)
        {
            bool angels = i == 0;
            HealingPad pad = Box(angels ? "AngelHealingPad" : "SkeletonHealingPad", new Vector3(6, 0, 4 * i), new Vector3(2, 0.2f, 2), true)
                .gameObject.AddComponent<HealingPad>();
            pad.forAngels = angels;
            pad.AngelEffect = Make<ParticleSystem>("AngelEffect", pad.transform);
            pad.UndeadEffect = Make<ParticleSystem>("UndeadEffect", pad.transform);
            pad.AngelEffect.gameObject.SetActive(false);
            pad.UndeadEffect.gameObject.SetActive(false);
            pad.plus = Make<MeshRenderer>("Plus", pad.transform);
            pad.aliveMat = Mat("alive plus");
            pad.undeadMat = Mat("undead plus");

            GameObject tele = Box(angels ? "AngelTeleporter" : "SkeletonTeleporter", new Vector3(14, 1, 4 * i), new Vector3(2, 2, 2), true).gameObject;
            tele.AddComponent<AudioSource>();
            Teleporter t = tele.AddComponent<Teleporter>();
            t.forAngels = angels;
            t.destination = Make(tele.name + " Destination").transform;
            t.destination.localPosition = new Vector3(30 + 4 * i, 0, 30);
            t.angelPortal = Make("AngelPortal", tele.transform);
            t.undeadPortal = Make("UndeadPortal", tele.transform);
            t.angelGate = Make("AngelGate", tele.transform);
            t.undeadGate = Make("UndeadGate", tele.transform);
        }

        AmmoSpawner ammo = Make<AmmoSpawner>("AmmoSpawner");
        ammo.gameObject.AddComponent<NetworkIdentity>();
        ammo.ammoBoxes = ammoPrefabs;
        ammo.spawnPoints = new Transform[3];
        for (int i = 0; i < 3; i++)
        {
            ammo.spawnPoints[i] = Make("AmmoPoint " + i, ammo.transform).transform;
            ammo.spawnPoints[i].localPosition = new Vector3(10, 0.5f, 4 * i);
        }

        Box("Elevator", new Vector3(18, 10, 0), new Vector3(2, 20, 2), true, "Elevator");
        Box("KillZone", new Vector3(22, 0.5f, 0), new Vector3(2, 1, 2), true, "KillZone");
        GameObject wall = Make("UndeadWall");
        wall.tag = "UndeadWall";
        Box("WallCollider", new Vector3(-6, 2, 0), new Vector3(0.5f, 4, 6), false, parent: wall.transform);
    }

    static void BuildHud()
    {
        GameObject ui = Make("UI");
        ui.AddComponent<NetworkIdentity>();
        ui.AddComponent<AudioSource>();
        UIManager hud = ui.AddComponent<UIManager>();
        Transform canvas = Make<Canvas>("Canvas", ui.transform, true).transform;
        hud.killSound = Clip("kill");
        hud.hitmarkerSound = Clip("hitmarker");
        hud.hoverSound = Clip("hover");
        hud.clickSound = Clip("click");
        hud.infoColor = Color.white;
        hud.angelTeleport = new Sprite { name = "angel teleport" };
        hud.skeletonTeleport = new Sprite { name = "skeleton teleport" };

        hud.waitingRoot = Panel("Waiting", canvas);
        Text("WaitingText", hud.waitingRoot.transform);

        hud.aliveRoot = Panel("Alive", canvas);
        Transform alive = hud.aliveRoot.transform;
        hud.healthText = Text("Health", alive);
        hud.healthBarFill = Make<Image>("HealthBarFill", alive, true);
        hud.angelOverlay = Panel("AngelOverlay", alive);
        hud.skeletonOverlay = Panel("SkeletonOverlay", alive);
        hud.breathBar = Panel("BreathBar", alive);
        hud.breathBarFill = Make<Image>("BreathBarFill", hud.breathBar.transform, true);
        hud.weaponNameText = Text("WeaponName", alive);
        hud.weaponAmmoText = Text("WeaponAmmo", alive);
        hud.comboText = Text("Combo", alive);
        hud.weaponIcons = new Image[6];
        hud.weaponAmmoFills = new Image[3];
        for (int i = 0; i < 6; i++)
        {
            Image frame = Make<Image>("WeaponSlot " + (i + 1), alive, true);
            ((RectTransform)frame.transform).sizeDelta = new Vector2(60, 60);
            hud.weaponIcons[i] = Make<Image>("WeaponIcon", frame.transform, true);
            if (i >= 3) hud.weaponAmmoFills[i - 3] = Make<Image>("AmmoFill", frame.transform, true);
        }
        hud.crosshair = (RectTransform)Make("Crosshair", alive, true).transform;
        hud.crosshair.sizeDelta = new Vector2(100, 100);
        hud.angelCrosshair = Make("AngelCrosshair", hud.crosshair, true);
        hud.skeletonCrosshair = Make("SkeletonCrosshair", hud.crosshair, true);
        foreach (GameObject c in new[] { hud.angelCrosshair, hud.skeletonCrosshair })
            foreach (string piece in new[] { "Dot", "Top", "Bottom", "Left", "Right" }) Make<Image>(piece, c.transform, true);
        hud.hitMarker = Make<Image>("Hitmarker", alive, true);

        hud.deadRoot = Panel("Dead", canvas);
        hud.respawningText = Text("Respawning", hud.deadRoot.transform);
        hud.killedByText = Text("KilledBy", hud.deadRoot.transform);

        hud.bloodyScreen = Make<Image>("BloodyScreen", canvas, true);
        hud.waterOverlay = Panel("WaterOverlay", canvas);
        hud.waterOverlay.SetActive(false);
        hud.teleportOverlay = Make<Image>("TeleportOverlay", canvas, true);
        hud.teleportOverlay.color = Color.clear;
        hud.enemyNameText = Text("EnemyName", canvas);
        hud.infoText = Text("Info", canvas);
        hud.timerText = Text("Timer", canvas);
        hud.kdRatioText = Text("KD", canvas);
        hud.killedCanvasGroup = Make<CanvasGroup>("KillPopup", canvas, true);
        hud.killedCanvasGroup.alpha = 0f;
        hud.killedNameText = Text("KilledName", hud.killedCanvasGroup.transform);

        // The vote sits on the end screen.
        hud.gameEndRoot = Panel("GameEnd", canvas);
        Text("GameOver", hud.gameEndRoot.transform, "Match over");
        hud.timeLeftToVoteText = Text("TimeLeftToVote", hud.gameEndRoot.transform);
        hud.mapIcons = new Image[3];
        hud.voteButtons = new Button[3];
        for (int i = 0; i < 3; i++)
        {
            hud.mapIcons[i] = Make<Image>("MapIcon " + (i + 1), hud.gameEndRoot.transform, true);
            Text("MapVotes", hud.mapIcons[i].transform);
            hud.voteButtons[i] = Make<Button>("VoteButton " + (i + 1), hud.gameEndRoot.transform, true);
            Text("VoteLabel", hud.voteButtons[i].transform, "Vote for map");
        }
        hud.mapVoteRoot = Panel("MapVote", canvas);

        hud.leaderboardRoot = Panel("Leaderboard", canvas);
        LeaderboardManager board = hud.leaderboardRoot.AddComponent<LeaderboardManager>();
        board.leaderboardEntryPrefab = leaderboardEntryPrefab;
        board.content = Make<VerticalLayoutGroup>("Entries", hud.leaderboardRoot.transform, true).transform;

        hud.pauseMenu = Panel("PauseMenu", canvas);
        Text("Resume", hud.pauseMenu.transform, "Resume");
        Text("Disconnect", hud.pauseMenu.transform, "Disconnect");

        ChatManager chat = Make<ChatManager>("Chat", canvas, true);
        chat.chatEntryPrefab = chatEntryPrefab;
        chat.censoredWords = new[] { "darn", "heck" };
        chat.messageCanvas = Make<CanvasGroup>("Messages", chat.transform, true);
        chat.messagesRoot = Make<VerticalLayoutGroup>("MessageList", chat.messageCanvas.transform, true).transform;
        chat.inputField = Input("ChatInput", chat.transform);
    }
}
