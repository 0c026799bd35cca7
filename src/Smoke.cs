using UnityEngine;

public class Smoke : MonoBehaviour {
    Player player;
    public float interval = 1f;
    float timeElapsed = 0f;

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

            timeElapsed += Time.deltaTime;

            if (timeElapsed >= interval) {
                timeElapsed = 0f;

                // damage type ifology
                if (damageT == 0/*angel*/) {
                    if (player.myTeam == 0) {
                        player.TakeDamage(-damage, ownerId);
                    }
                    else if (player.myTeam == 1) {
                        player.TakeDamage(damage, ownerId);
                    }
                }
                else if (damageT == 1/*undead*/) {
                    if (player.myTeam == 1) {
                        player.TakeDamage(-damage, ownerId);
                    }
                    else if (player.myTeam == 0) {
                        player.TakeDamage(damage, ownerId);
                    }
                }
            }
        }
    }
}
