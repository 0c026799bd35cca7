/*
 * Hosts a match with a remote player, bob, and replays his commands to check what this client
 * shows of him. His weapon equip, shots, projectile, shot effects and footstep are sent as remote
 * cmd lines. The test then inspects the spawned clones, particles, line renderer points and played
 * audio. It also checks bob's left hand IK and that the local angel's renderers are hidden while
 * bob's are shown, and that a newly joining player's setup brings bob's skeleton and its weapon up
 * to date.
 */
using System.Linq;
using UnityEngine;
using Xunit;

public class OtherPlayerTests
{
    [Fact]
    public void HisWeaponShotsRocketsFootstepsAndLeftHandShowHereAndMyModelIsHidden()
    {
        Match.Host(bobSpawned: true);
        Player bob = Match.Bob;
        WeaponManager his = bob.GetComponent<WeaponManager>();
        Game.Run("remote bob cmd bob:WeaponManager CMD_EquipWeapon 3", "frames 2");
        Assert.Equal("Rocket Launcher TP(Clone)", his.angelTpWeaponsRoot.GetChild(0).gameObject.name);

        Game.Run("remote bob cmd bob:WeaponManager CMD_Shoot",
            "remote bob cmd bob:WeaponManager CMD_ShootProjectile 0,1,5 1 " + Match.BobController.ID,
            "remote bob cmd bob:WeaponManager CMD_ShootEffects 0,1,0 0,0,1 0,1,5 0,0,-1 false 1",
            "remote bob cmd bob:Player CMD_Footstep 1");
        Assert.Contains(Engine.Find<ParticleSystem>(), p => p.gameObject.name == "MuzzleFlash(Clone)");
        Assert.False(Engine.Find<Projectile>().Single().canKill);
        Assert.Equal(new Vector3(0, 1, 5), Engine.Find<LineRenderer>().Single().positions[1]);
        Assert.Contains(Engine.Find<ParticleSystem>(), p => p.gameObject.name == "Particles" && p.transform.parent.name == "HitEffect(Clone)");
        Assert.Equal("footstep 2", bob.GetComponent<AudioSource>().lastPlayed.name);

        // One more frame runs before the left hand IK goal is read, which should sit on the target
        // at full weight.
        Game.Run("frames 1");
        Transform target = bob.GetComponentInChildren<LeftHandIKTarget>().transform;
        var hand = bob.GetComponent<Animator>().ik[AvatarIKGoal.LeftHand];
        Assert.Equal((target.position, 1f), (hand.position, hand.positionWeight));

        Assert.All(Match.Me.angel.GetComponentsInChildren<SkinnedMeshRenderer>(), r => Assert.False(r.enabled));
        Assert.All(bob.angel.GetComponentsInChildren<SkinnedMeshRenderer>(), r => Assert.True(r.enabled));

        // A newly joined player's setup brings every model and weapon up to date.
        bob.myTeam = 1;
        Game.Run("remote carl join", "remote carl cmd carl:InGameController CMD_SetupOtherPlayers", "frames 1");
        Assert.True(bob.skeleton.activeSelf);
        Assert.Equal("Rocket Launcher TP(Clone)", his.skeletonTpWeaponsRoot.GetChild(0).gameObject.name);
    }
}
