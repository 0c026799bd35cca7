/*
 * Colours a rocket's trail by damage type. On its first collision it spawns a tinted explosion,
 * passes damage settings to any Smoke on that explosion, and applies area damage or healing.
 * SetData must run before impact so that the damage type, owner and canKill are set.
 * rocketLauncher supplies the damage, radius, explosion lifetime and the smoke flag. Players whose
 * team number equals the damage type are healed by the weapon's damage; all others take it.
 */
using UnityEngine;
using Mirror;

public class Projectile : MonoBehaviour {
    public Weapon rocketLauncher;
    public LayerMask hitLayer;
    public GameObject explosion;

    public TrailRenderer trail;

    public bool canKill;
    private int damageT;
    private int ownerID;

    public void SetData(int damageType, int ownerID, bool canKill) {
        damageT = damageType;
        this.ownerID = ownerID;
        this.canKill = canKill;

        // The Normal type gives green and any other type gives magenta. Alpha runs from 1 at the
        // head to 0 at the tail, so the trail fades out.
        Color startColor = damageT == (int)DamageType.Normal ? Color.green : Color.magenta;

        Gradient gradient = new Gradient();
        gradient.SetKeys(
            new GradientColorKey[] {
                new GradientColorKey(startColor, 0.0f),
                new GradientColorKey(startColor, 1.0f)
            },
            new GradientAlphaKey[] {
                new GradientAlphaKey(0.0f, 1.0f),
                new GradientAlphaKey(1.0f, 0.0f)
            }
        );

        trail.colorGradient = gradient;
    }

    private void OnCollisionEnter(Collision collision) {
        // explosion
        GameObject go = Instantiate(explosion, transform.position, transform.rotation);

        Color myCol = damageT == (int)DamageType.Normal ? Color.green : Color.magenta;
        go.transform.GetComponent<ParticleSystem>().startColor = myCol;

        Smoke smoke = go.GetComponent<Smoke>();
        if (smoke != null) {
            smoke.SetData(damageT, rocketLauncher.damage, canKill, ownerID);
        }

        // The explosion object is destroyed after rocketLauncher.duration seconds.
        Destroy(go, rocketLauncher.duration);

        // damage
        if (canKill) {
            // Runs only when canKill is set. Every collider tagged Player within explosiveRadius
            // of the impact point is affected.
            Collider[] cols = Physics.OverlapSphere(transform.position, rocketLauncher.explosiveRadius);

            foreach (Collider c in cols) {
                if (c.tag == "Player") {
                    Debug.Log("osui");
                    Player p = c.GetComponent<Player>();
                    // Non-smoke shots push each player in range before any damage is applied.
                    if(rocketLauncher.isSmoke == false) {
                        p.RocketJump(transform.position);
                    }
                    // A matching team gets negative damage, which heals. Healing anyone other than
                    // the shooter shows a hint.
                    if (damageT == p.myTeam) {
                        p.TakeDamage(-rocketLauncher.damage, ownerID);
                        if (p.ownerID != ownerID) {
                            FindObjectOfType<UIManager>().ShowInfoText("Healed enemy, press 'Q' to change damage type!");
                        }
                    }
                    else {
                        p.TakeDamage(rocketLauncher.damage, ownerID);
                    }
                }

            }

        }

        // destroy projectile object
        Destroy(gameObject);
    }
}
