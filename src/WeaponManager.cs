/*
 * Runs weapon handling for the owning client and mirrors its visible results to every other client
 * through Mirror. Start picks the third-person weapon root by team. On the owner it also finds the
 * local InGameController, clears the ammo slots, equips slot 0 and caches the base camera FOVs,
 * all before Update's input handling uses them. Each owner frame reads input, eases aim zoom,
 * fires, switches slots and toggles the damage type. Shots and equips go to the server as
 * commands, which relay them as client RPCs that skip the owner, because the owner has already
 * drawn its own effects.
 */
using System.Collections;
using System.Collections.Generic;
using Mirror;
using UnityEngine;

public class WeaponManager : NetworkBehaviour {
    private InGameController controller;
    private Player player;
    private UIManager UI;
    private Recoil recoil;
    /// <summary>
    /// The code indexes slots 0 to 5 directly, so this needs at least six entries. Slots 0 to 2 are
    /// switched to freely; slots 3 to 5 have their ammo zeroed in ResetAmmo and are refused by
    /// SwitchWeapon when empty.
    /// </summary>
    public Weapon[] weapons;
    private Weapon weapon;
    private FpWeapon fpWeapon;
    private TpWeapon tpWeapon;

    [Header("Combo")]
    public int combo;

    [Header("Cameras & Aiming")]
    public Camera mainCam;
    public Camera weaponCam;
    public float zoomSpeed = 8f;
    public float zoomAmount = 1.5f;
    private float mainCamFov;
    private float weaponCamFov;

    [Header("Components")]
    public Animator anim;
    public AudioSource audioSrc;

    [Header("General")]
    public LayerMask hitMask;
    public LayerMask invisColliderLayer;
    public Transform shootPoint;
    public Transform weaponsRoot;
    public Transform angelTpWeaponsRoot;
    public Transform skeletonTpWeaponsRoot;
    /// <summary>
    /// Set only in EquipWeapon on the owner; RPC_EquipWeapon on other clients changes weapon but
    /// not this index.
    /// </summary>
    public int equippedWeapon;

    [Header("Swaying")]
    public Transform swayRoot;
    /// <summary>
    /// Scales mouse deltas into sway Euler angles and also caps the length of the resulting angle
    /// vector.
    /// </summary>
    public float maxAngle;

    [Header("Effects")]
    public GameObject muzzleFlashPrefab;
    public GameObject bulletTrailPrefab;
    public GameObject hitEffectPrefab;

    [Header("Audio")]
    public AudioClip switchSound;
    public AudioClip refillSound;

    /// <summary>
    /// Parent for the third-person model; RPC_EquipWeapon re-points it when the player's team no
    /// longer matches it.
    /// </summary>
    private Transform tpWeaponsRoot;
    /// <summary>
    /// Muzzle of the current first-person model, refreshed on every equip; the local muzzle flash
    /// and local projectiles start here.
    /// </summary>
    private Transform muzzlePos;

    /// <summary>
    /// True for the whole 0.5 s of SwitchWeapon; GetInput returns at once while it is set.
    /// </summary>
    private bool isSwitching;
    private bool isAiming;

    /// <summary>
    /// Toggled by Q between DamageType.Normal and the value after it. Shoot compares it with a
    /// target's myTeam, so a matching value heals instead of damaging.
    /// </summary>
    private int damageType;

    /// <summary>
    /// Absolute Time.time before which no shot fires; Shoot adds firerate, which is 60 / rpm
    /// seconds, e.g. rpm 600 gives 0.1 s.
    /// </summary>
    private float nextTimeToFire;
    private float firerate;
    /// <summary>
    /// Written by GetInput and read by WeaponSway in the same frame; they keep their last values on
    /// frames where GetInput returns early.
    /// </summary>
    private float mouseX, mouseY;

    private bool hasCombo1, hasCombo2, hasCombo3;

    private void Start () {
        player = GetComponent<Player>();
        UI = FindObjectOfType<UIManager>();
        // Runs on every instance, not just the owner, because remote copies parent third-person
        // models here in RPC_EquipWeapon.
        tpWeaponsRoot = player.myTeam == (int)Team.Angel ? angelTpWeaponsRoot : skeletonTpWeaponsRoot;

        if (hasAuthority) {
            recoil = player.GetComponentInChildren<Recoil>();

            // Takes the first InGameController marked isMine; EquipWeapon needs it for the team
            // and Shoot needs it for the shooter ID.
            foreach (InGameController inGame in FindObjectsOfType<InGameController>()) {
                if (inGame.isMine) {
                    controller = inGame;
                    break;
                }
            }

            // ResetAmmo comes before equipping, and EquipWeapon(0) sets weapon and damage visuals
            // before the UI reads them.
            ResetAmmo();
            EquipWeapon(0);
            UI.SetCrosshairColor(damageType);
            UI.UpdateWeaponFills();

            // These cached values are the unzoomed targets GetInput returns to when aiming stops.
            mainCamFov = mainCam.fieldOfView;
            weaponCamFov = weaponCam.fieldOfView;
        }
    }

    private void Update () {
        // Non-owners do nothing per frame; their weapon visuals come only from the RPCs below.
        if (!hasAuthority || GameManager.game.gameEnded) {
            return;
        }

        GetInput();
        Animations();
        WeaponSway();
        Combo();
    }

    private void GetInput () {
        // Returning here also stops zoom easing and firing, so the FOV stays where it was until
        // switching ends.
        if (isSwitching || !UI.CanTakeInput()) {
            return;
        }

        mouseX = Input.GetAxis("Mouse X");
        mouseY = Input.GetAxis("Mouse Y");
        isAiming = weapon.canAim && Input.GetMouseButton(1);

        float camDeltaFov;
        float weaponCamDeltaFov;

        // The target FOV is the base divided by zoomAmount, and each frame moves by the whole zoom
        // distance times zoomSpeed. For example, base 60 and zoomAmount 1.5 give a target of 40
        // and a distance of 20; zoomSpeed 8 gives 160 degrees per second, so about 0.125 s each
        // way.
        if (isAiming) {
            camDeltaFov = mainCamFov - (mainCamFov / zoomAmount);
            weaponCamDeltaFov = weaponCamFov - (weaponCamFov / zoomAmount);
            mainCam.fieldOfView = Mathf.MoveTowards(mainCam.fieldOfView, mainCamFov / zoomAmount, camDeltaFov * zoomSpeed * Time.deltaTime);
            weaponCam.fieldOfView = Mathf.MoveTowards(weaponCam.fieldOfView, weaponCamFov / zoomAmount, weaponCamDeltaFov * zoomSpeed * Time.deltaTime);
        } else {
            camDeltaFov = mainCamFov - (mainCamFov / zoomAmount);
            weaponCamDeltaFov = weaponCamFov - (weaponCamFov / zoomAmount);
            mainCam.fieldOfView = Mathf.MoveTowards(mainCam.fieldOfView, mainCamFov, camDeltaFov * zoomSpeed * Time.deltaTime);
            weaponCam.fieldOfView = Mathf.MoveTowards(weaponCam.fieldOfView, weaponCamFov, weaponCamDeltaFov * zoomSpeed * Time.deltaTime);
        }

        // Automatic weapons fire while the button is held and others need a fresh press; both wait
        // until Shoot's cooldown has passed.
        if (Time.time >= nextTimeToFire) {
            if (weapon.isAutomatic) {
                if (Input.GetMouseButton(0)) {
                    Shoot();
                }
            } else {
                if (Input.GetMouseButtonDown(0)) {
                    Shoot();
                }
            }
        }

        // Keys 1 to 6 map to slots 0 to 5 and do nothing if that slot is already equipped; an
        // empty ammo slot is refused inside SwitchWeapon.
        if (Input.GetKeyDown(KeyCode.Alpha1)) {
            if (weapon != weapons[0]) {
                StartCoroutine(SwitchWeapon(0));
            }
        } else if (Input.GetKeyDown(KeyCode.Alpha2)) {
            if (weapon != weapons[1]) {
                StartCoroutine(SwitchWeapon(1));
            }
        } else if (Input.GetKeyDown(KeyCode.Alpha3)) {
            if (weapon != weapons[2]) {
                StartCoroutine(SwitchWeapon(2));
            }
        } else if (Input.GetKeyDown(KeyCode.Alpha4)) {
            if (weapon != weapons[3]) {
                StartCoroutine(SwitchWeapon(3));
            }
        } else if (Input.GetKeyDown(KeyCode.Alpha5)) {
            if (weapon != weapons[4]) {
                StartCoroutine(SwitchWeapon(4));
            }
        } else if (Input.GetKeyDown(KeyCode.Alpha6)) {
            if (weapon != weapons[5]) {
                StartCoroutine(SwitchWeapon(5));
            }
        }

        float d = Input.GetAxis("Mouse ScrollWheel");
        
        // Scrolling up goes to the previous slot and wraps from 0 to the last slot.
        if (d > 0f) {
            int i = System.Array.IndexOf(weapons, weapon);

            if (i > 0) {
                i--;
            } else {
                i = weapons.Length - 1;
            }

            // For an ammo slot, the loop searches down from i to slot 1 for the first slot with
            // ammo. If none has ammo, weaponFound stays true and slot 2 is chosen. Example: from
            // slot 0, i is 5; if slots 5 and 4 are empty and slot 3 has ammo, slot 3 is equipped.
            if (i >= 3) {
                bool weaponFound = true;

                for (int j = i; j > 0; j--) {
                    if (j <= i && weapons[j].ammo > 0) {
                        weaponFound = false;
                        StartCoroutine(SwitchWeapon(j));
                        break;
                    }
                }

                if (weaponFound) {
                    StartCoroutine(SwitchWeapon(2));
                }
            } else {
                StartCoroutine(SwitchWeapon(i));
            }
        } else if (d < 0f) {
            int k = System.Array.IndexOf(weapons, weapon);

            if (k < weapons.Length - 1) {
                k++;
            } else {
                k = 0;
            }

            // For an ammo slot, the loop searches up from k to the end for the first slot with
            // ammo, falling back to slot 0. Example: from slot 2, k is 3; if slot 3 is empty and
            // slot 4 has ammo, slot 4 is equipped.
            if (k >= 3) {
                bool weaponFound = true;

                for (int j = 0; j < weapons.Length; j++) {
                    if (j >= k && weapons[j].ammo > 0) {
                        weaponFound = false;
                        StartCoroutine(SwitchWeapon(j));
                        break;
                    }
                }

                if (weaponFound) {
                    StartCoroutine(SwitchWeapon(0));
                }
            } else {
                StartCoroutine(SwitchWeapon(k));
            }
        }

        // Q toggles the damage type and updates both the crosshair colour and the tank material on
        // the first-person weapon.
        if (Input.GetKeyDown(KeyCode.Q)) {
            if (damageType == (int)DamageType.Normal) {
                damageType++;
            } else {
                damageType = (int)DamageType.Normal;
            }

            UI.SetCrosshairColor(damageType);
            fpWeapon.ChangeTankMaterial(damageType);
            audioSrc.PlayOneShot(switchSound);
        }
    }

    private void Animations () {
        // The Moving animation flag is set only when the player is both grounded and moving.
        bool isMoving = player.IsGrounded() && player.IsMoving();
        anim.SetBool("Moving", isMoving);
    }

    private void WeaponSway () {
        // Halves the mouse input while aiming, so sway is smaller when zoomed.
        if (isAiming) {
            mouseX /= 2f;
            mouseY /= 2f;
        }

        // Vertical mouse movement tilts pitch, and horizontal movement adds yaw plus an opposite
        // roll. The vector is clamped to maxAngle and slerped at 10 * deltaTime, so the model
        // eases toward the target rather than snapping.
        Vector3 v = new Vector3(-mouseY * maxAngle, mouseX * maxAngle, -mouseX * maxAngle);
        v = Vector3.ClampMagnitude(v, maxAngle);
        swayRoot.localRotation = Quaternion.Slerp(swayRoot.localRotation, Quaternion.Euler(v), 10f * Time.deltaTime);
    }

    private void EquipWeapon (int index) {
        weapon = weapons[index];
        firerate = 60f / weapon.rpm;
        equippedWeapon = index;
        Debug.Log(equippedWeapon);

        // Only the first child of each root is destroyed, so each root is expected to hold one
        // model. Destroy happens at the end of the frame.
        if (weaponsRoot.childCount > 0) {
            fpWeapon = null;
            tpWeapon = null;
            Destroy(weaponsRoot.GetChild(0).gameObject);
            Destroy(tpWeaponsRoot.GetChild(0).gameObject);
        }

        // The model is parented under weaponsRoot with its local rotation zeroed, so it follows
        // the camera.
        GameObject fpWpn = Instantiate(weapon.fpWeapon, weaponsRoot.position, Quaternion.LookRotation(weaponsRoot.forward));
        fpWpn.transform.SetParent(weaponsRoot);
        fpWpn.transform.localEulerAngles = Vector3.zero;
        fpWeapon = fpWpn.GetComponent<FpWeapon>();
        fpWeapon.SetupHandModel(controller.GetTeam());
        fpWeapon.ChangeTankMaterial(damageType);
        muzzlePos = fpWpn.GetComponent<FpWeapon>().muzzlePos;

        GameObject tpWpn = Instantiate(weapon.tpWeapon, tpWeaponsRoot.position, Quaternion.identity);
        tpWpn.transform.SetParent(tpWeaponsRoot);
        tpWpn.transform.localEulerAngles = Vector3.zero;
        tpWeapon = tpWpn.GetComponent<TpWeapon>();

        // The owner's own third-person model is hidden so the owner sees only the first-person
        // model; other clients build a visible one in RPC_EquipWeapon.
        foreach (MeshRenderer renderer in tpWeaponsRoot.GetComponentsInChildren<MeshRenderer>()) {
            renderer.enabled = false;
        }

        UI.UpdateCrosshair(weapon.accuracy);
        UI.UpdateWeaponSelection(index, weapon.weaponName);
        // Tells the server the new slot so it can relay it to the other clients.
        CMD_EquipWeapon(index);
    }

    private IEnumerator SwitchWeapon (int index) {
        // An ammo slot with no ammo is ignored without playing the switch animation.
        if (index >= 3 && weapons[index].ammo <= 0) {
            yield break;
        }

        isSwitching = true;
        anim.SetTrigger("Switch");
        // The equip happens halfway through a 0.5 s window that blocks input, leaving time for the
        // Switch animation on both sides.
        yield return new WaitForSeconds(0.25f);
        EquipWeapon(index);
        yield return new WaitForSeconds(0.25f);
        isSwitching = false;
    }

    private void ResetAmmo () {
        // Only slots 3 to 5 are emptied; slots 0 to 2 keep their ammo values.
        weapons[3].ammo = 0;
        weapons[4].ammo = 0;
        weapons[5].ammo = 0;
        ResetCombo();
    }

    /// <summary>
    /// Fills the given slot to maxAmmo, shows a pickup message and plays the refill sound at volume
    /// 0.4.
    /// </summary>
    public void RefillAmmo (int index) {
        weapons[index].ammo = weapons[index].maxAmmo;
        UI.ShowInfoText("Picked up '" + weapons[index].weaponName + "' ammo");
        audioSrc.PlayOneShot(refillSound, 0.4f);
    }

    private void Combo () {
    }

    private void ResetCombo () {
    }

    private void Shoot () {
        // The cooldown and recoil are applied before the ammo check, so they happen even when the
        // check below fails.
        nextTimeToFire = Time.time + firerate;
        recoil.AddRecoil();

        // A weapon with no projectile prefab passes this check whatever its ammo count.
        if (weapon.ammo > 0 || !weapon.projectile) {
            UI.CrosshairPopup();
            anim.Play(weapon.fireAnimName, 0, 1f);
            audioSrc.PlayOneShot(weapon.fireSound, 0.6f);

            if (!weapon.isSmoke) {
                GameObject g = Instantiate(muzzleFlashPrefab, muzzlePos.position, Quaternion.LookRotation(muzzlePos.forward));
                g.transform.SetParent(muzzlePos);

                Destroy(g, 0.5f);
            }

            // Projectile path. The spread is a random offset of up to accuracy degrees on each
            // axis, clamped to a circle. A 200-unit ray finds the aim point, or the point 200
            // units ahead on a miss. The projectile is launched from the muzzle toward that point,
            // so it lands where the crosshair ray lands even though the muzzle is offset.
            if (weapon.isProjectile) {
                Vector3 aimOffset = new Vector3(
                    Random.Range(-weapon.accuracy, weapon.accuracy),
                    Random.Range(-weapon.accuracy, weapon.accuracy),
                    0f
                );

                aimOffset = Vector3.ClampMagnitude(aimOffset, weapon.accuracy);

                shootPoint.localRotation = Quaternion.Euler(aimOffset);

                RaycastHit hit;
                if (!Physics.Raycast(shootPoint.position, shootPoint.forward, out hit, 200f, hitMask | invisColliderLayer, QueryTriggerInteraction.Ignore)) {
                    hit.point = shootPoint.position + shootPoint.forward * 200f;
                }
                Vector3 direction = hit.point - shootPoint.position;
                GameObject projectile = Instantiate(weapon.projectile, muzzlePos.position, Quaternion.LookRotation(direction));
                // Keeps the projectile from colliding with the shooter's own character controller.
                Physics.IgnoreCollision(GetComponent<CharacterController>(), projectile.GetComponent<Collider>());
                // Passes true for the owner's copy; remote copies in RPC_ShootProjectile pass
                // false.
                projectile.GetComponent<Projectile>().SetData(damageType, controller.ID, true);
                Physics.IgnoreCollision(player.GetComponent<CharacterController>(), projectile.GetComponent<Collider>());
                // VelocityChange sets the speed to projectileSpeed immediately, whatever the
                // Rigidbody's mass.
                projectile.GetComponent<Rigidbody>().AddForce(Vector3.Normalize(direction) * weapon.projectileSpeed, ForceMode.VelocityChange);

                Destroy(projectile, 4f);
                // Only the aim point is sent; each remote client fires its own visual copy from
                // the third-person muzzle toward it.
                CMD_ShootProjectile(hit.point, damageType, controller.ID);
            } else {
                Vector3 origin = muzzlePos.position;
                Vector3 direct = Vector3.zero;
                List<Player> hittedPlayers = new List<Player>();

                // Hitscan path. Each of bulletsPerShot rays gets its own spread, and each pellet
                // that hits a player deals damage / bulletsPerShot. For example, 80 damage over 8
                // pellets is 10 per hit.
                for (int j = 0; j < weapon.bulletsPerShot; j++) {
                    Vector3 aimOffset = new Vector3(
                        Random.Range(-weapon.accuracy, weapon.accuracy),
                        Random.Range(-weapon.accuracy, weapon.accuracy),
                        0f
                    );

                    aimOffset = Vector3.ClampMagnitude(aimOffset, weapon.accuracy);

                    shootPoint.localRotation = Quaternion.Euler(aimOffset);
                    direct = shootPoint.forward;
                    // The shooter is moved to Ignore Raycast during the cast so the ray cannot hit
                    // its own collider, then restored to the Player layer. Unlike the projectile
                    // path, this mask excludes invisColliderLayer.
                    player.gameObject.layer = LayerMask.NameToLayer("Ignore Raycast");

                    if (Physics.Raycast(shootPoint.position, shootPoint.forward, out RaycastHit hit, 200f, hitMask & ~invisColliderLayer, QueryTriggerInteraction.Ignore)) {
                        bool hitPlayer = false;
                        Player hitted = hit.transform.GetComponent<Player>();

                        if (hitted != null) {
                            hitPlayer = true;

                            // A damage type that matches the target's team sends negative damage,
                            // which heals, and shows a hint to switch type.
                            if (damageType == hitted.myTeam) {
                                hitted.TakeDamage(-weapon.damage / weapon.bulletsPerShot, controller.ID);
                                UI.ShowInfoText("Healed enemy, press 'Q' to change damage type!");
                            } else {
                                hitted.TakeDamage(weapon.damage / weapon.bulletsPerShot, controller.ID);
                            }

                            // Every pellet deals damage, but the hitmarker shows only once per
                            // player per shot.
                            if (!hittedPlayers.Contains(hitted)) {
                                UI.ShowHitmarker();
                                hittedPlayers.Add(hitted);
                            }
                        } else {
                            GameObject hitE = Instantiate(hitEffectPrefab, hit.point, Quaternion.LookRotation(hit.normal));
                            Color particleColor = damageType == (int)DamageType.Normal ? Color.green : Color.magenta;
                            hitE.transform.GetChild(0).GetComponent<ParticleSystem>().startColor = particleColor;

                            Destroy(hitE, 2f);
                        }

                        // After the first hit, origin becomes the third-person muzzle, which is
                        // used both for the broadcast and for later local trails. Effects are sent
                        // only for rays that hit something.
                        origin = tpWeapon.muzzlePos.position;
                        CMD_ShootEffects(origin, direct, hit.point, hit.normal, hitPlayer, damageType);
                    }

                    player.gameObject.layer = LayerMask.NameToLayer("Player");

                    GameObject trail = Instantiate(bulletTrailPrefab, Vector3.zero, Quaternion.identity);
                    LineRenderer lineR = trail.GetComponent<LineRenderer>();

                    // The trail starts half a unit along the ray. On a miss, hit keeps its default
                    // value, whose point is Vector3.zero, so the end point becomes 100 units along
                    // the ray.
                    Vector3[] pos = new Vector3[] { origin + direct / 2f, hit.point };

                    if (hit.point == Vector3.zero) {
                        pos[1] = origin + direct * 100f;
                    }

                    lineR.SetPositions(pos);

                    // The trail is green for the normal damage type and magenta otherwise, with
                    // alpha rising from 0 at the start to 1 at the end.
                    if (damageType == (int)DamageType.Normal) {
                        Gradient gradient = new Gradient();
                        
                        gradient.SetKeys(
                            new GradientColorKey[] { new GradientColorKey(Color.green, 0f), new GradientColorKey(Color.green, 1f) },
                            new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) }
                        );

                        lineR.colorGradient = gradient;
                    } else {
                        Gradient gradient = new Gradient();

                        gradient.SetKeys(
                            new GradientColorKey[] { new GradientColorKey(Color.magenta, 0f), new GradientColorKey(Color.magenta, 1f) },
                            new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) }
                        );

                        lineR.colorGradient = gradient;
                    }

                    Destroy(trail, 0.2f);
                }

                // Sent once per shot, not per pellet, for the remote muzzle flash and sound.
                CMD_Shoot();
            }

            // Ammo is decremented on every shot that passed the check above, including weapons
            // without a projectile prefab.
            weapon.ammo--;

            // Weapons with any name other than these three refresh the UI fills and switch back to
            // slot 0 when their ammo runs out.
            if (weapon.name != "Assault Rifle" && weapon.name != "Sniper Rifle" && weapon.name != "Shotgun") {
                UI.UpdateWeaponFills();

                if (weapon.ammo <= 0) {
                    StartCoroutine(SwitchWeapon(0));
                }
            }
        }
    }

    /// <summary>
    /// Resends the current weapon's slot to the server, using 0 if weapon is not found in weapons.
    /// </summary>
    public void EquipWeaponOnJoin () {
        int i = 0;

        for (int j = 0; j < weapons.Length; j++) {
            if (weapon == weapons[j]) {
                i = j;
                break;
            }
        }

        CMD_EquipWeapon(i);
    }

    public int GetDamageType () {
        return damageType;
    }

    public bool IsAiming () {
        return isAiming;
    }

    /// <summary>
    /// Commands run on the server, log and relay to ClientRpcs. The RPCs skip the owner because it
    /// has already shown these effects.
    /// </summary>
    [Command]
    private void CMD_ShootEffects (Vector3 shootPos, Vector3 shootPosForward, Vector3 hitPos, Vector3 hitNormal, bool hitPlayer, int damageType) {
        Debug.LogError("CMD_ShootEffects");
        RPC_ShootEffects(shootPos, shootPosForward, hitPos, hitNormal, hitPlayer, damageType);
    }

    [Command]
    private void CMD_Shoot () {
        Debug.LogError("CMD_Shoot");
        RPC_Shoot();
    }

    [Command]
    private void CMD_ShootProjectile (Vector3 destination, int damageType, int ownerID) {
        Debug.LogError("CMD_ShootProjectile");
        RPC_ShootProjectile(destination, damageType, ownerID);
    }

    [Command]
    private void CMD_EquipWeapon (int index) {
        Debug.LogError("CMD_EquipWeapon");

        // The server ignores out-of-range indices; receivers check the range again before
        // indexing.
        if (index < 0 || index >= weapons.Length) {
            return;
        }

        RPC_EquipWeapon(index);
    }

    [ClientRpc(includeOwner = false)]
    private void RPC_Shoot () {
        Debug.LogError("RPC_Shoot");

        // Skips the flash when no third-person model exists yet or the weapon is a smoke weapon.
        // Here weapon is the last one set by RPC_EquipWeapon on this client.
        if (tpWeapon && !weapon.isSmoke) {
            GameObject muzzle = Instantiate(muzzleFlashPrefab, tpWeapon.muzzlePos.position, Quaternion.LookRotation(tpWeapon.muzzlePos.forward));
            muzzle.layer = LayerMask.NameToLayer("Default");
            muzzle.transform.SetParent(tpWeapon.muzzlePos);
            muzzle.transform.localScale = Vector3.one / 1.5f;

            Destroy(muzzle, 0.5f);
        }

        if (weapon && weapon.fireSound) {
            audioSrc.PlayOneShot(weapon.fireSound, 0.6f);
        }
    }

    [ClientRpc(includeOwner = false)]
    private void RPC_ShootProjectile (Vector3 destination, int damageType, int ownerID) {
        Debug.LogError("RPC_Shoot");

        // Builds a visual copy of the shot from the third-person muzzle toward the owner's aim
        // point, with SetData's last argument false, and ignores collisions with the shooter.
        if (tpWeapon) {
            if (weapon.projectile) {
                Vector3 direction = destination - tpWeapon.muzzlePos.position;
                GameObject projectile = Instantiate(weapon.projectile, tpWeapon.muzzlePos.position, Quaternion.LookRotation(direction));
                projectile.GetComponent<Projectile>().SetData(damageType, ownerID, false);
                Physics.IgnoreCollision(player.GetComponent<CharacterController>(), projectile.GetComponent<Collider>());
                projectile.GetComponent<Rigidbody>().AddForce(Vector3.Normalize(direction) * weapon.projectileSpeed, ForceMode.VelocityChange);

                Destroy(projectile, 4f);
            }

            GameObject g = Instantiate(muzzleFlashPrefab, tpWeapon.muzzlePos.position, Quaternion.LookRotation(tpWeapon.muzzlePos.forward));
            g.layer = LayerMask.NameToLayer("Default");
            g.transform.SetParent(tpWeapon.muzzlePos);
            g.transform.localScale = Vector3.one / 1.5f;
            
            Destroy(g, 0.5f);
        }

        // Plays at volume 1, where RPC_Shoot and the owner's Shoot use 0.6.
        if (weapon && weapon.fireSound) {
            audioSrc.PlayOneShot(weapon.fireSound, 1f);
        }
    }

    [ClientRpc(includeOwner = false)]
    private void RPC_ShootEffects (Vector3 shootPos, Vector3 shootPosForward, Vector3 hitPos, Vector3 hitNormal, bool hitPlayer, int damageType) {
        Debug.LogError("RPC_ShootEffects");

        // Impact effects appear only for non-player hits. The trail is built as in Shoot, except
        // the impact effect keeps its default colour here.
        if (!hitPlayer) {
            GameObject hitE = Instantiate(hitEffectPrefab, hitPos, Quaternion.LookRotation(hitNormal));

            Destroy(hitE, 2f);
        }

        GameObject trail = Instantiate(bulletTrailPrefab, Vector3.zero, Quaternion.identity);
        LineRenderer lineR = trail.GetComponent<LineRenderer>();
        Vector3[] pos = new Vector3[] { shootPos + shootPosForward / 2f, hitPos };

        if (hitPos == Vector3.zero) {
            pos[1] = shootPos + shootPosForward * 100f;
        }

        lineR.SetPositions(pos);

        if (damageType == (int)DamageType.Normal) {
            Gradient gradient = new Gradient();

            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.green, 0f), new GradientColorKey(Color.green, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) }
            );

            lineR.colorGradient = gradient;
        } else {
            Gradient gradient = new Gradient();

            gradient.SetKeys(
                new GradientColorKey[] { new GradientColorKey(Color.magenta, 0f), new GradientColorKey(Color.magenta, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) }
            );

            lineR.colorGradient = gradient;
        }

        Destroy(trail, 0.2f);
    }

    [ClientRpc(includeOwner = false)]
    private void RPC_EquipWeapon (int index) {
        if (index < 0 || index >= weapons.Length) {
            return;
        }

        weapon = weapons[index];

        // Does nothing until a root is assigned. It removes the old model, re-picks the root if
        // the team changed, and spawns the model, which stays visible on these clients.
        if (tpWeaponsRoot) {
            if (tpWeaponsRoot.childCount > 0) {
                tpWeapon = null;
                Destroy(tpWeaponsRoot.GetChild(0).gameObject);
            }

            if (player.myTeam == (int)Team.Angel && tpWeaponsRoot != angelTpWeaponsRoot) {
                tpWeaponsRoot = angelTpWeaponsRoot;
            } else if (player.myTeam == (int)Team.Skeleton && tpWeaponsRoot != skeletonTpWeaponsRoot) {
                tpWeaponsRoot = skeletonTpWeaponsRoot;
            }

            GameObject tpWpn = Instantiate(weapon.tpWeapon, tpWeaponsRoot.position, Quaternion.identity);
            tpWpn.transform.SetParent(tpWeaponsRoot);
            tpWpn.transform.localEulerAngles = Vector3.zero;
            tpWeapon = tpWpn.GetComponent<TpWeapon>();
        }
    }
}
