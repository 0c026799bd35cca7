/*
 * Heals or harms players who stand in a trigger volume, depending on the pad's side and the
 * player's team. Start shows the pad's effect and material for its side. While a player stays
 * inside, only the machine with authority over that player counts time and applies the change once
 * per interval.
 */
using UnityEngine;
using Mirror;

public class HealingPad : MonoBehaviour
{
    /// <summary>
    /// Accumulates while an owned player stays in the trigger and resets after each tick.
    /// </summary>
    float timeElapsed;

    Player player;

    public float amount = 5f;
    public float healsEverySeconds = 1f;

    public bool forAngels;

    public ParticleSystem AngelEffect;
    public ParticleSystem UndeadEffect;

    public MeshRenderer plus;

    public Material undeadMat;
    public Material aliveMat;

    /// <summary>
    /// Angel pads show the angel effect and alive material; all other pads show the undead
    /// versions.
    /// </summary>
    private void Start()
    {
        if (forAngels)
        {
            AngelEffect.gameObject.SetActive(true);
            plus.material = aliveMat;
            return;
        }

        UndeadEffect.gameObject.SetActive(true);
        plus.material = undeadMat;
    }

    private void OnTriggerStay(Collider other)
    {
        if (other.tag == "Player")
        {
            player = other.GetComponent<Player>();

            // Only the owning machine applies the effect, so a player is not healed once per
            // connected client.
            if (player.hasAuthority)
            {
                timeElapsed += Time.deltaTime;

                if (timeElapsed >= healsEverySeconds)
                {
                    timeElapsed = 0f;

                    // A negative amount passed to TakeDamage heals; with amount 5 every second,
                    // matching-team players gain 5 and opposing-team players lose 5 per tick.
                    if (forAngels)
                    {
                        if (player.myTeam == (int)Team.Angel)
                        {
                            player.TakeDamage(-amount, 0);
                        }
                        else if (player.myTeam == (int)Team.Skeleton) // undead
                        {
                            player.TakeDamage(amount, 0);
                        }
                    }
                    else if (!forAngels)
                    {
                        if (player.myTeam == (int)Team.Skeleton) // undead
                        {
                            player.TakeDamage(-amount, 0);
                        }
                        else if (player.myTeam == (int)Team.Angel)
                        {
                            player.TakeDamage(amount, 0);
                        }
                    }
                }
            }
        }
    }
}
