/*
 * Drives a networked first-person character on Mirror. Only the owning client runs the per-frame
 * chain in Update: gravity, input, mouselook, movement, strafe tilt, footsteps, animation, water
 * fog, jetpack, breath, name lookup and rocket-jump decay. The steps share state through fields
 * such as gravDir, moveDir, isGrounded, inWater and rocketJumped, and Gravity has to run first
 * because it settles grounding and vertical speed for the rest. Damage and rocket jumps go client
 * to Command to server to ClientRpc, so every client changes its own copy of health. On death the
 * owner switches team, spawns a death camera, updates kill and death counts and asks the server to
 * respawn it through its controller, which destroys this object.
 */
using UnityEngine;
using Mirror;
using TMPro;


public class Player : NetworkBehaviour {

    [Header("Health")]
    public float maxHealth = 100;

    [Header("Movement")]
    public float moveSpeed = 10;
    public float jumpForce = 6;
    public float gravity = 18;
    /// <summary>
    /// Camera roll in degrees at full sideways input; with the default 2, moveX of 1 tilts
    /// strafeRoot toward -2 degrees around z.
    /// </summary>
    public float maxAngle = 2;
    /// <summary>
    /// Minimum seconds between two footstep sounds.
    /// </summary>
    public float footstepDelay = 0.25f;

    [Header("Diving & Breathing")]
    public float maxBreath = 3;
    /// <summary>
    /// Once breath is zero, 10 damage is dealt every interval; the default 0.25 gives 40 damage per
    /// second.
    /// </summary>
    public float drownInterval = 0.25f;
    public float underWaterFogAmount = 0.05f;

    // private
    private InGameController controller;
    private WeaponManager weaponMan;
    private CharacterController cc;
    private AudioSource audioSrc;
    private Animator anim;
    private UIManager UI;

    /// <summary>
    /// ownerID is matched against InGameController.ID in Start to find the parent controller;
    /// myTeam is compared with Team values cast to int.
    /// </summary>
    [SyncVar] public int ownerID;
    [SyncVar] public int myTeam;

    [Header("3rd Person")]
    public GameObject bodyRoot;
    public GameObject angel;
    public GameObject skeleton;
    public RuntimeAnimatorController angelAnim;
    public RuntimeAnimatorController skeletonAnim;
    public Avatar angelAvatar;
    public Avatar skeletonAvatar;
    public TrailRenderer trail;

    [Header("Effects")]
    public GameObject angelDeathPrefab;
    public GameObject skeletonDeathPrefab;
    public AudioClip teleportSound;
    public GameObject deathCameraPrefab;

    private float health;
    /// <summary>
    /// Seconds of jetpack lift, refilled to 1 whenever Gravity sees the player grounded and drained
    /// by AngelJetpack.
    /// </summary>
    private float angelFuel = 1f;

    [Header("Mouselook")]
    public Transform cameraRoot;
    private float mouseSens;

    [Header("Strafing")]
    public Transform strafeRoot;

    [Header("Footsteps")]
    public AudioClip[] footsteps;
    private float lastFootstepAt;

    private float normalFogAmount;
    private float lastDrowned;
    private float breath;

    [Header("Enemy Name")]
    public LayerMask nameTriggerLayer;

    private bool rocketJumped;
    /// <summary>
    /// Extra horizontal speed added to moveSpeed in Movement; set to 12 by a rocket jump and
    /// decayed by UpdateRocketJump.
    /// </summary>
    private float rocketJumpSpeed;
    private bool inElevator;
    private bool hasAngelFuel;
    /// <summary>
    /// Set for a single frame by Jump so that Gravity skips its grounded branch, which would
    /// otherwise overwrite jumpForce with -2 or -15.
    /// </summary>
    private bool jumped;
    private bool inWater;
    private bool swimming;
    private bool underwater;
    private bool isGrounded;
    private bool isHittingCeiling;
    private float moveX, moveZ;
    private float mouseX, mouseY;
    private float cameraXRot;
    /// <summary>
    /// Y of the water trigger's transform; WaterOverlay compares the camera height against it.
    /// </summary>
    private float waterSurfaceHeight;
    private Vector3 moveDir;
    /// <summary>
    /// Only y is used: vertical speed per second, scaled by deltaTime in Gravity's cc.Move.
    /// </summary>
    private Vector3 gravDir;
    private float originalStepOffset;

    void Start() {
        weaponMan = GetComponent<WeaponManager>();
        cc = GetComponent<CharacterController>();
        audioSrc = GetComponent<AudioSource>();
        anim = GetComponent<Animator>();
        UI = FindObjectOfType<UIManager>();

        // Attach to the owning controller
        foreach (InGameController g in FindObjectsOfType<InGameController>()) {
            // The loop stops at the first controller whose ID matches. Parenting puts the player
            // under that controller, and RPC_TakeDamage relies on this when it takes a killer
            // controller's first child as its body.
            if (g.ID == ownerID) {
                transform.SetParent(g.transform);
                controller = g;
                break;
            }
        }

        // Skeleton players ignore collisions with the first collider in each UndeadWall-tagged
        // object's children, so they can pass through those walls.
        if (myTeam == (int)Team.Skeleton)
        {
            Collider coll = GetComponent<CharacterController>();
            GameObject[] undeadWalls = GameObject.FindGameObjectsWithTag("UndeadWall");
            Debug.Log(undeadWalls.Length);
            for (int i = 0; i < undeadWalls.Length; i++)
            {
                Physics.IgnoreCollision(coll, undeadWalls[i].GetComponentInChildren<Collider>());
            }
        }

        // Only the owner locks the cursor, registers with the UI and applies team scene settings.
        // Other copies destroy their child cameras so that only the local player's camera renders.
        if (hasAuthority) {
            // Set cursor
            Cursor.lockState = CursorLockMode.Locked;
            Cursor.visible = false;

            // The owner's own trail stays off, and UpdateTeamModel recolours a trail only while it
            // is enabled.
            trail.enabled = false;

            UI.SetPlayer(this);
            SetupTeam(myTeam);
        }
        else {
            Camera[] allCams = GetComponentsInChildren<Camera>();
            foreach (Camera c in allCams) {
                Destroy(c.gameObject);
            }
        }

        // Hide both models before choosing one
        angel.SetActive(false);
        skeleton.SetActive(false);

        // Both models were just deactivated, so UpdateTeamModel's early-return check fails and the
        // swap always runs once at startup.
        UpdateTeamModel();

        // Health
        health = maxHealth;
        breath = maxBreath;

        // Set Character Controller step offset value
        originalStepOffset = cc.stepOffset;

        // Get default fog amount
        normalFogAmount = RenderSettings.fogDensity;

        // Falls back to OptionsMenu.defaultMouseSensitivity when nothing is saved;
        // SetMouseSensitivity repeats this read.
        mouseSens = PlayerPrefs.GetFloat("mousesensitivity", OptionsMenu.defaultMouseSensitivity);
    }

    void Update() {
        // Move only if has authority
        if (!hasAuthority || GameManager.game.gameEnded) {
            return;
        }

        /* All Functions */
        Gravity(); // always run this 1st else it'll cause some choppy movement
        GetInput();
        Mouselook();
        Movement();
        Strafing();
        Footsteps();
        Animations();
        WaterOverlay();
        AngelJetpack();
        Breathing();
        CheckForPlayerName();
        UpdateRocketJump();
    }

    /// <summary>
    /// Fills moveX, moveZ, mouseX and mouseY for the rest of the frame and starts jumps or swimming
    /// strokes.
    /// </summary>
    private void GetInput() {
        // Only when we're not paused!
        if (!UI.CanTakeInput()) {
            // Should not move while in menu
            moveX = 0; moveZ = 0; mouseX = 0; mouseY = 0;
            return;
        }

        // To smoothen movement
        moveX = Mathf.MoveTowards(moveX, 0, 6f * Time.deltaTime);
        moveZ = Mathf.MoveTowards(moveZ, 0, 6f * Time.deltaTime);

        // Game input
        if (Input.GetKey(KeyCode.W)) { // forward
            moveZ++;
        }
        if (Input.GetKey(KeyCode.S)) { // backward
            moveZ--;
        }
        if (Input.GetKey(KeyCode.A)) { // left
            moveX--;
        }
        if (Input.GetKey(KeyCode.D)) { // right
            moveX++;
        }

        moveX = Mathf.Clamp(moveX, -1f, 1f);
        moveZ = Mathf.Clamp(moveZ, -1f, 1f);

        // Swimming handler
        if (inWater) {
            // Any input in water counts as swimming. Space sets an upward speed of 6, and other
            // input holds the vertical speed at 0. Without input, Gravity makes the player sink at
            // 1 per second.
            swimming = Input.GetKey(KeyCode.Space) || moveX != 0 || moveZ != 0;

            if (swimming) {
                if (Input.GetKey(KeyCode.Space)) {
                    gravDir.y = 6;
                }
                else {
                    gravDir.y = 0;
                }
            }
        }
        else {
            // GetKeyDown is true only on the frame of the press, and jumping is possible only out
            // of water while grounded.
            if (isGrounded && Input.GetKeyDown(KeyCode.Space)) {
                Jump();
            }
        }

        mouseX = Input.GetAxis("Mouse X");
        mouseY = Input.GetAxis("Mouse Y");
    }

    private void Mouselook() {
        // Aiming halves the mouse deltas, which halves turn speed.
        if (weaponMan.IsAiming()) {
            mouseX /= 2f;
            mouseY /= 2f;
        }

        // Pitch goes on cameraRoot and is clamped to ±80 degrees, while yaw turns the whole body.
        cameraXRot -= mouseY * mouseSens;
        cameraXRot = Mathf.Clamp(cameraXRot, -80f, 80f);
        cameraRoot.localRotation = Quaternion.Euler(new Vector3(cameraXRot, 0, 0));
        transform.Rotate(Vector3.up * (mouseX * mouseSens));
    }

    private void Movement() {
        // If is in water...
        if (inWater) {
            // In water the camera's forward is used, so looking up or down while moving forward
            // also swims up or down.
            Vector3 camForward = cameraRoot.forward;
            moveDir = transform.right * moveX + camForward * moveZ;
            moveDir = Vector3.ClampMagnitude(moveDir, 1f);
        }
        else {
            // Rocket jumped?
            if (rocketJumped) {
                // After a rocket jump, input steers the existing moveDir at 2 units per second
                // instead of replacing it, so the blast direction carries on until the rocket jump
                // ends.
                Vector3 newMoveDir = transform.right * moveX + transform.forward * moveZ;
                moveDir += newMoveDir * 2 * Time.deltaTime;
                moveDir = Vector3.ClampMagnitude(moveDir, 1f);
            }
            else {
                moveDir = transform.right * moveX + transform.forward * moveZ;
                moveDir = Vector3.ClampMagnitude(moveDir, 1f);
            }
        }

        // A fresh rocket jump gives 10 + 12 = 22 units per second at full moveDir with the
        // defaults.
        cc.Move(moveDir * (moveSpeed + rocketJumpSpeed) * Time.deltaTime);
    }

    private void Gravity() {
        if (inWater) {
            // Entering water ends a rocket jump.
            if (rocketJumped) {
                rocketJumped = false;
            }

            if (!swimming) {
                gravDir.y = -1;
            }
        }
        else if (!jumped) {
            // On the ground the jetpack refills and a rocket jump ends. A small downward push
            // keeps the controller touching the ground, with -15 on slopes so it stays down when
            // walking downhill.
            if (isGrounded) {
                angelFuel = 1;

                if (rocketJumped) {
                    rocketJumped = false;
                }

                // Apply slope gravity check
                if (OnSlope()) {
                    gravDir.y = -15;
                }
                else {
                    gravDir.y = -2;
                }
                cc.stepOffset = originalStepOffset; // restore step offset
            }
            else {
                // In the air, vertical speed drops by gravity per second; the step offset is
                // restored once grounded.
                gravDir.y -= gravity * Time.deltaTime;
                cc.stepOffset = 0;
            }
        }
        else {
            // The jump frame leaves jumpForce in gravDir and only clears the flag.
            jumped = false;
        }

        // Vertical motion is its own Move call, separate from Movement's horizontal one, and
        // grounding is read only from its Below flag.
        isGrounded = (cc.Move(gravDir * Time.deltaTime) & CollisionFlags.Below) != 0;
        isHittingCeiling = ((cc.collisionFlags & CollisionFlags.Above) != 0);

        // Hitting a ceiling zeroes upward speed so the player starts falling at once.
        if (isHittingCeiling) {
            gravDir.y = 0;
        }
    }

    private void Strafing() {
        // Slerp with t = 10 * deltaTime covers about a sixth of the gap to the target roll per
        // frame at 60 fps.
        float strafeDir = (moveX) * maxAngle;
        strafeRoot.localRotation = Quaternion.Slerp(strafeRoot.localRotation, 
            Quaternion.Euler(0, 0, -strafeDir),
            10 * Time.deltaTime
        );
    }

    private void Jump() {
        jumped = true;
        gravDir.y = jumpForce;
    }

    private void Animations() {
        // Update grounded bool
        anim.SetBool("Grounded", isGrounded);

        // Update moveX&Z values
        anim.SetFloat("MoveX", moveX);
        anim.SetFloat("MoveZ", moveZ);

        // Look Up
        if (cameraRoot.localEulerAngles.x > 0 && cameraRoot.localEulerAngles.x < 180) {
            float amount = Mathf.Clamp(
                Vector3.Dot(-transform.up, cameraRoot.forward),
                0f,
                1f
            );

            // fixate the animation value so it won't jiggle like a moving spring
            amount = 0.5f + (amount / 2f);

            anim.SetFloat("Rotation", amount);
        }
        // Look Down
        else {
            // Negative pitch: -30 gives a dot of 0.5 and Rotation 0.25; level gives 0.5. The ±80
            // range maps to about 0.01 to 0.99.
            float amount = Mathf.Clamp(
                Vector3.Dot(transform.up, cameraRoot.forward),
                0f,
                1f
            );

            // fixate the animation value so it won't jiggle like a moving spring
            amount = 0.5f - (amount / 2f);

            anim.SetFloat("Rotation", amount);
        }
    }

    void SetupTeam(int index) {
        SceneSettings scene = FindObjectOfType<SceneSettings>();

        if (scene != null) {
            scene.SetIndex(index);
        }
    }

    void Footsteps() {
        if (
            isGrounded && IsMoving() && Time.time >= (lastFootstepAt + footstepDelay)
        ) {
            lastFootstepAt = Time.time;
            // The int Random.Range excludes its maximum, so the index stays inside footsteps. The
            // index is sent on so other clients play the same clip.
            int random = Random.Range(0, footsteps.Length);
            audioSrc.PlayOneShot(footsteps[random], 0.5f);
            CMD_Footstep(random);
        }
    }

    void WaterOverlay() {
        // Skipped after death so the fog reset done in RPC_TakeDamage stays in place.
        if (health <= 0) {
            return;
        }

        if (inWater) {
            if (cameraRoot.position.y < waterSurfaceHeight) {
                underwater = true;

                // Under water
                if (!UI.waterOverlay.activeSelf) {
                    UI.waterOverlay.SetActive(true);
                }

                // Fog amount
                if (RenderSettings.fogDensity != underWaterFogAmount) {
                    // When the underwater density is above the normal one, fog moves at four times
                    // the difference per second, about a quarter second for the full change.
                    // Surfacing uses five times, about a fifth of a second.
                    float dif = underWaterFogAmount - normalFogAmount;
                    RenderSettings.fogDensity = Mathf.MoveTowards(RenderSettings.fogDensity, 
                        underWaterFogAmount, dif * 4f * Time.deltaTime);
                }
            }
            else {
                underwater = false;

                // Above water
                if (UI.waterOverlay.activeSelf) {
                    UI.waterOverlay.SetActive(false);
                }            
                
                // Fog amount
                if (RenderSettings.fogDensity != normalFogAmount) {
                    float dif = underWaterFogAmount - normalFogAmount;
                    RenderSettings.fogDensity = Mathf.MoveTowards(RenderSettings.fogDensity,
                        normalFogAmount, dif * 5.0f * Time.deltaTime);
                }
            }
        }
        else {
            underwater = false;

            // Above water
            if (UI.waterOverlay.activeSelf) {
                UI.waterOverlay.SetActive(false);
            }

            // Fog amount
            if (RenderSettings.fogDensity != normalFogAmount) {
                // Leaving the water entirely snaps the fog straight back to normal.
                RenderSettings.fogDensity = normalFogAmount;
            }
        }
    }

    void AngelJetpack() {
        if (myTeam != (int)Team.Angel) {
            return;
        }

        if (angelFuel <= 0f) {
            hasAngelFuel = false;
        }
        else if (angelFuel > 0f) {
            hasAngelFuel = true;
        }

        // Holding Space with fuel sets gravity to -5, so Gravity's airborne branch raises the
        // vertical speed by 5 per second. Fuel drains 1 per second, giving one second of lift from
        // a full tank; on the ground Gravity ignores gravity.
        if (Input.GetKey(KeyCode.Space) && hasAngelFuel) {
            gravity = -5f;
            angelFuel -= Time.deltaTime;
        }
        else if (!inElevator) {
            gravity = 18f;
        }
    }

    void Breathing() {
        // If in skeleton team, don't bother with breath.
        if (myTeam == (int)Team.Angel) {
            // Only the Angel team tracks breath.
            if (underwater) {

                // Decrease breath every second
                breath = Mathf.MoveTowards(breath, 0, 1 * Time.deltaTime);

                // Drowning damage uses this player's own controller ID as the killer, which makes
                // RPC_TakeDamage treat it as a death by the player's own controller.
                if (breath == 0 && Time.time >= (lastDrowned + drownInterval)) {
                    lastDrowned = Time.time;
                    TakeDamage(10f, controller.ID);
                }
            }
            else {
                // Breath refills at 1 per second while out of water.
                breath = Mathf.MoveTowards(breath, maxBreath, 1 * Time.deltaTime);
            }
        }
    }

    public void Combo2() {
    }

    public void EndCombo2() {
    }

    /// <summary>
    /// Re-reads the saved sensitivity so that a changed option takes effect without respawning.
    /// </summary>
    public void SetMouseSensitivity() {
        mouseSens = PlayerPrefs.GetFloat("mousesensitivity", OptionsMenu.defaultMouseSensitivity);
    }

    void CheckForPlayerName() {
        RaycastHit hit;
        // A 200-unit ray from the camera on nameTriggerLayer that includes triggers; a hit shows
        // that controller's username, and an empty string clears the label.
        if (
            Physics.Raycast(cameraRoot.position, cameraRoot.forward, out hit, 200f, 
            nameTriggerLayer, QueryTriggerInteraction.Collide)
        ) {
            InGameController plr = hit.transform.GetComponentInParent<InGameController>();
            UI.ShowEnemyName(plr.username);
        }
        else {
            UI.ShowEnemyName("");
        }
    }

    void UpdateRocketJump() {
        // decrease rocket jump speed over time
        if (rocketJumped) {
            // Decays at 4 per second, so 12 lasts three seconds. The last step can leave it
            // slightly below zero until rocketJumped clears and it is reset to 0.
            if (rocketJumpSpeed > 0) {
                rocketJumpSpeed -= Time.deltaTime * 4f;
            }
        }
        else {
            rocketJumpSpeed = 0;
        }
    }

    void UpdateTeamModel() {
        // So that it won't execute unneccessarily when this is done for each player!
        if ((myTeam == (int)Team.Angel && angel.activeSelf) || (myTeam == (int)Team.Skeleton && skeleton.activeSelf)) {
            return;
        }

        // Get network animator component
        NetworkAnimator netAnim = GetComponent<NetworkAnimator>();
        netAnim.enabled = false;

        if (myTeam == (int)Team.Angel) {
            angel.SetActive(true);
            skeleton.SetActive(false);

            anim.runtimeAnimatorController = angelAnim;
            anim.avatar = angelAvatar;

            // Make angel invisible if this is me.
            if (hasAuthority) {
                SkinnedMeshRenderer[] r = angel.GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int i = 0; i < r.Length; i++) r[i].enabled = false;
            }
        }
        else {
            angel.SetActive(false);
            skeleton.SetActive(true);

            anim.runtimeAnimatorController = skeletonAnim;
            anim.avatar = skeletonAvatar;

            // Make skeleton invisible if this is me.
            if (hasAuthority) {
                SkinnedMeshRenderer[] r = skeleton.GetComponentsInChildren<SkinnedMeshRenderer>();
                for (int i = 0; i < r.Length; i++) r[i].enabled = false;
            }
        }

        netAnim.enabled = true;

        // Update trail renderer
        if (trail.enabled) {
            Color color = myTeam == (int)Team.Angel ? Color.green : Color.magenta;
            Gradient g = new Gradient();
            g.SetKeys(
                new GradientColorKey[] { new GradientColorKey(color, 0f), new GradientColorKey(color, 1f) },
                new GradientAlphaKey[] { new GradientAlphaKey(0f, 0f), new GradientAlphaKey(1f, 1f) }
            );
            trail.colorGradient = g;
        }
    }

    /// <summary>
    /// Invokes the ClientRpc so that every client sets myTeam and swaps the model.
    /// </summary>
    public void UpdateTeamModelOnJoin() {
        // Call me after I'm spawned to tell everyone for me to update model!
        RPC_UpdateTeamModelOnJoin(myTeam);
    }

    [Command]
    void CMD_Footstep(int random) {
        // The server relays the clip index to every client except the owner, which already played
        // it locally.
        RPC_Footstep(random);
    }

    [ClientRpc(includeOwner = false)]
    void RPC_Footstep(int random) {
        if (audioSrc != null) {
            audioSrc.PlayOneShot(footsteps[random], 0.5f);
        }
    }

    /// <summary>
    /// Needs no authority, so any client, such as the one that dealt the hit, can damage this
    /// player; the server relays it to all clients.
    /// </summary>
    [Command(requiresAuthority = false)]
    void CMD_TakeDamage(float amount, int killerID) {
        RPC_TakeDamage(amount, killerID);
    }

    [ClientRpc]
    void RPC_UpdateTeamModelOnJoin(int team) {
        // myTeam is set locally before the swap so that UpdateTeamModel picks the right model.
        myTeam = team;
        UpdateTeamModel();
    }

    [ClientRpc]
    void RPC_TakeDamage(float amount, int killerID) {
        // Ignored after the game ends or once health is zero, so a death is handled only once per
        // client.
        if (GameManager.game.gameEnded || health <= 0) {
            return;
        }

        // A negative amount heals, capped at maxHealth.
        health -= amount;
        if (health > maxHealth) {
            health = maxHealth;
        }

        // Health is clamped to exactly 0, which the owner's death check below tests. The team's
        // death effect spawns facing up and is destroyed after one second.
        if (health <= 0) {
            health = 0;

            // Death effect
            Destroy(
                Instantiate(myTeam == (int)Team.Angel ? angelDeathPrefab : skeletonDeathPrefab, transform.position, Quaternion.LookRotation(Vector3.up)), 
            1f);
        }

        // Only the owner runs the death flow; other clients only change health and show the
        // effect.
        if (hasAuthority)
        {
            Debug.LogError("I took damage! Health: " + health);
            UI.ShowBloodyScreen(amount);

            if (health == 0)
            {
                // Switches team, restores fog, unregisters from the UI, and places a death camera
                // 1.6 above the feet facing the camera's direction that is destroyed after three
                // seconds.
                controller.ChangeTeam();

                // Restore fog
                RenderSettings.fogDensity = normalFogAmount;

                // Remove this player from UIManager's target list.
                UI.SetPlayer(null);

                // Spawn a death camera
                Vector3 deathCamPos = new Vector3(
                    transform.position.x, 
                    transform.position.y + 1.6f, 
                    transform.position.z
                );
                GameObject deathCam = Instantiate(deathCameraPrefab, deathCamPos, Quaternion.LookRotation(cameraRoot.forward));
                Destroy(deathCam, 3f);

                bool foundKiller = false;
                // Each controller is checked. A matching killer that is not ours gets a kill, a
                // killed message, and the death camera aimed at its first child. A match that is
                // ours reads "yourself". Our own controller gets a death. If no ID matches, as
                // with the KillZone's ID 0, the name falls back to "yourself".
                foreach (InGameController p in FindObjectsOfType<InGameController>())
                {
                    if (p.ID == killerID)
                    {

                        if (!p.isMine)
                        {
                            // Update someone else's kd ratio
                            p.UpdateKdRatio(p.kills + 1, p.deaths);

                            p.ShowKilled(controller.username);

                            if (p.transform.childCount > 0)
                            {
                                // Set the death cam to look at it's body!
                                Transform body = p.transform.GetChild(0);
                                if (body != null)
                                {
                                    deathCam.GetComponent<DeathCamera>().target = body;
                                }
                            }

                            UI.SetKillerName(p.username);

                            foundKiller = true;
                        }
                        else
                        { // out of bound or drowning
                            UI.SetKillerName("yourself");

                            foundKiller = true;
                        }
                    }

                    if (p.isMine)
                    {
                        p.UpdateKdRatio(p.kills, p.deaths + 1);
                    }
                }

                if (!foundKiller)
                {
                    UI.SetKillerName("yourself");
                }

                // Respawn me!
                CMD_RespawnPlayer(controller.gameObject);
            }
        }
        else
        {
            Debug.LogError("Other took damage! Health: " + health);
        }
    }

    /// <summary>
    /// Public entry point; damage always goes through the server so that every client applies it.
    /// </summary>
    public void TakeDamage(float amount, int killerID) {
        CMD_TakeDamage(amount, killerID);
    }

    [Command(requiresAuthority = false)]
    void CMD_RocketJump(Vector3 explosionPos) {
        RPC_RocketJump(explosionPos);
    }

    [ClientRpc]
    void RPC_RocketJump(Vector3 explosionPos) {
        // Only the owner simulates movement, so only the owner applies the push.
        if (!hasAuthority) {
            return;
        }

        // Clearing isGrounded sends the next Gravity call into the airborne branch instead of
        // resetting gravDir and ending the rocket jump.
        isGrounded = false;
        rocketJumped = true;
        rocketJumpSpeed = 12f;
        Vector3 dir = (transform.position - explosionPos).normalized;
        // The flattened direction is not renormalized, so a blast from below gives a shorter
        // moveDir and a slower horizontal push.
        moveDir = new Vector3(dir.x, 0f, dir.z);
        gravDir.y += rocketJumpSpeed;
        // Upward speed is capped at jumpForce + 12 - 2. With the defaults the cap is 16: grounded
        // at -2 the push gives 10, while already rising at 8 the push gives 20, which is capped to
        // 16.
        if (gravDir.y > ((jumpForce + rocketJumpSpeed) - 2)) {
            gravDir.y = (jumpForce + rocketJumpSpeed) - 2;
        }
    }

    public void RocketJump(Vector3 explosionPos) {
        CMD_RocketJump(explosionPos);
    }

    public void Teleport(Transform destination) {
        audioSrc.PlayOneShot(teleportSound);
        // The CharacterController is disabled while the transform is set, because an enabled one
        // can override direct position writes.
        cc.enabled = false;
        transform.position = destination.position;
        transform.rotation = destination.rotation;
        cc.enabled = true;
    }

    [Command]
    void CMD_RespawnPlayer(GameObject owner) {
        RespawnPlayer(owner);
    }

    [Server]
    void RespawnPlayer(GameObject owner) {
        // Asks the owning controller to spawn a new player, passing 3f, then destroys this object
        // on the server and all clients.
        owner.GetComponent<InGameController>().SVR_SpawnPlayer(3f, owner);

        // Destroy ourselves
        NetworkServer.Destroy(gameObject);
    }

    public float GetHealth()
    {
        return health;
    }

    public float GetBreath()
    {
        return breath;
    }

    public bool IsGrounded() {
        return isGrounded;
    }

    public bool IsMoving() {
        // Fading input after a key is released still counts as moving, so footsteps carry on
        // briefly.
        if (moveX != 0 || moveZ != 0) {
            return true;
        }

        return false;
    }

    bool OnSlope() {
        RaycastHit hit;

        // Casts 1 unit down from 0.5 above the pivot on all layers, ignoring triggers; a normal
        // more than 15 degrees from up counts as a slope.
        if (Physics.Raycast(new Vector3(transform.position.x, transform.position.y + 0.5f, transform.position.z),
            Vector3.down, out hit, 1f, -1, QueryTriggerInteraction.Ignore)) {

            // We're on a slope
            if (Vector3.Angle(Vector3.up, hit.normal) > 15f) {
                Debug.Log("On slope!");
                return true;
            }
        }

        return false;
    }

    void OnTriggerEnter(Collider collider) {
        if (collider.tag == "Water") {
            inWater = true;
            // The water trigger's own y is used as the surface height.
            waterSurfaceHeight = collider.transform.position.y;
        }
        else if (collider.tag == "Elevator") {
            inElevator = true;
            // Negative gravity makes the airborne branch push the player up by 18 per second
            // squared while inside.
            gravity = -18;
        }
        else if (collider.tag == "KillZone" && hasAuthority) {
            // 200 damage with killer ID 0, beyond the default maxHealth, so one touch kills.
            TakeDamage(200, 0);
        }
    }

    void OnTriggerExit(Collider collider) {
        if (collider.tag == "Water") {
            inWater = false;
            // Clears the surface height far below any camera position.
            waterSurfaceHeight = -1000;
        }
        else if (collider.tag == "Elevator") {
            inElevator = false;
            gravity = 18;
        }
    }

    void OnControllerColliderHit(ControllerColliderHit hit) {
        // stop when hit objects
        if (rocketJumped) {
            rocketJumped = false;
        }
    }
}
