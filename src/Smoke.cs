/*
 * Deals damage or healing every interval seconds to players standing inside a trigger, with a
 * separate timer per player. Projectile calls SetData when the smoke spawns. Until then canKill is
 * false and nothing happens.
 */
using System.Collections.Generic;
using UnityEngine;

public class Smoke : MonoBehaviour {
    Player player;
    public float interval = 1f;
    Dictionary<Player, float> timeElapsed = new Dictionary<Player, float>();

    int damageT;
    int damage;
    bool canKill;
    int ownerId;

    public void SetData(int damageType, int damage, bool canKill, int ownerID) {
        damageT = damageType;
        this.damage = damage;
        this.canKill = canKill;
        ownerId = ownerID;
    }

    private void OnTriggerStay(Collider other) {
        if (canKill && other.tag == "Player") {
            player = other.GetComponent<Player>();

            // A player with no entry reads as 0, so timing starts on the first stay. Only frames
            // spent inside the trigger are counted.
            timeElapsed.TryGetValue(player, out float elapsed);
            timeElapsed[player] = elapsed + Time.deltaTime;

            // Example: with interval 1 at 50 fps, about 50 stays pass, then one tick fires and the
            // timer resets to 0.
            if (timeElapsed[player] >= interval) {
                timeElapsed[player] = 0f;

                // damage type ifology
                if (damageT == 0/*angel*/) {
                    if (player.myTeam == (int)Team.Angel) {
                        player.TakeDamage(-damage, ownerId);
                    }
                    else if (player.myTeam == (int)Team.Skeleton) {
                        player.TakeDamage(damage, ownerId);
                    }
                }
                else if (damageT == 1/*undead*/) {
                    if (player.myTeam == (int)Team.Skeleton) {
                        player.TakeDamage(-damage, ownerId);
                    }
                    else if (player.myTeam == (int)Team.Angel) {
                        player.TakeDamage(damage, ownerId);
                    }
                }
            }
        }
    }
}
