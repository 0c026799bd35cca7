/*
 * A pickup that spins and bobs at a spawn point. When the local player's own object touches it, it
 * refills that player's ammo, plays a sound and asks the AmmoSpawner by command to remove it and
 * schedule a replacement. The synced index picks which of the spawner's spawn points the pickup
 * sits under. Start parents the pickup there when it has no parent yet.
 */
using Mirror;
using UnityEngine;

public class Ammo : NetworkBehaviour
{
    private AudioSource audioSource;
    private AmmoSpawner spawner;
    public float animSpeed = 30;

    public int ammoType;
    private float animTime;

    private Vector3 startPos;

    /// <summary>
    /// Set on the server before the network spawn, so clients already hold it when Start parents
    /// the object.
    /// </summary>
    [SyncVar] public int index;


    // Start is called before the first frame update
    void Start()
    {
        audioSource = GetComponent<AudioSource>();
        spawner = FindObjectOfType<AmmoSpawner>();

        if (transform.parent == null)
        {
            transform.SetParent(spawner.spawnPoints[index]);
            transform.localPosition = Vector3.zero;
        }
        else
        {
            transform.localPosition = Vector3.zero;
        }

        // The bob loop snaps back to the parent's position, so the pickup stays centred on its
        // spawn point.
        startPos = transform.parent.position;
    }

    // Update is called once per frame
    void Update()
    {
        transform.Rotate(new Vector3(0, -animSpeed * Time.deltaTime, 0));

        animTime += Time.deltaTime;

        // With animSpeed 30 it rises 30/50 = 0.6 units over the first second, sinks the same
        // amount over the next, then resets.
        if (animTime < 1)
        {
            transform.position += new Vector3(0, animSpeed * Time.deltaTime / 50, 0);
        }
        else if (animTime > 1 && animTime < 2)
        {
            transform.position += new Vector3(0, -animSpeed * Time.deltaTime / 50, 0);
        }
        else if (animTime > 2)
        {
            transform.position = startPos;
            animTime = 0;
        }
    }

    private void OnTriggerEnter(Collider collider)
    {
        if (collider.tag == "Player")
        {
            if (spawner != null)
            {
                Player player = collider.GetComponent<Player>();

                // The hasAuthority check means only the client that owns this player refills and
                // sends the request, not every client that sees the collision.
                if (player != null && player.hasAuthority)
                {
                    collider.GetComponent<WeaponManager>().RefillAmmo(ammoType);

                    audioSource.Play();

                    spawner.CMD_DestroyAmmo(index, this.gameObject);

                    FindObjectOfType<UIManager>().UpdateWeaponFills();
                }
            }
        }
    }
}
