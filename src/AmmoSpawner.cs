/*
 * Spawns ammo pickups on the server at fixed spawn points. When the game starts, each point
 * schedules one random prefab after respawnTime seconds. The coroutine then creates the pickup as
 * a child of the point, stamps its index and spawns it on the network. When a client picks one up,
 * the command checks the request, marks the pickup taken, destroys it and schedules a new one at
 * the same point.
 */
using Mirror;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class AmmoSpawner : NetworkBehaviour
{
    public GameObject[] ammoBoxes;
    public Transform[]  spawnPoints;

    public int respawnTime = 20;

    private bool initialized;


    void Update()
    {
        if(!initialized && GameManager.game.gameStarted)
        {
            // The flag makes the first round of spawns happen once, on the first frame after the
            // game starts.
            initialized = true;

            for (int i = 0; i < spawnPoints.Length; i++)
            {
                SpawnAmmo(i);
            }
        }
    }

    /// <summary>
    /// requiresAuthority = false lets any client call this, even though no client owns the spawner.
    /// </summary>
    [Command(requiresAuthority = false)]
    public void CMD_DestroyAmmo(int index, GameObject ammo)
    {
        if (index < 0 || index >= spawnPoints.Length || ammo == null)
        {
            return;
        }

        Ammo ammoBox = ammo.GetComponent<Ammo>();

        // The pickup must still carry the index it was sent with. This rejects a mismatched pair
        // or a pickup already marked taken.
        if (ammoBox == null || ammoBox.index != index)
        {
            return;
        }

        // Taken: a second request before the deferred destroy no longer matches.
        ammoBox.index = -1;

        DestroyAmmo(index, ammo);
    }

    [Server]
    public void DestroyAmmo(int index, GameObject ammo)
    {
        Destroy(ammo);

        SpawnAmmo(index);
    }

    [Server]
    private void SpawnAmmo(int index)
    {
        // The integer overload excludes the upper bound: with 3 prefabs, random is 0, 1 or 2.
        int random = Random.Range(0, ammoBoxes.Length);

        StartCoroutine(SpawnNewAmmo(index, random));
    }

    [Server]
    private IEnumerator SpawnNewAmmo(int index, int random)
    {
        yield return new WaitForSeconds(respawnTime);

        GameObject newAmmo = Instantiate(ammoBoxes[random], spawnPoints[index].position, Quaternion.identity, spawnPoints[index]);
        newAmmo.transform.localPosition = Vector3.zero;

        // Set before NetworkServer.Spawn, so the synced index goes out with the spawn.
        newAmmo.GetComponent<Ammo>().index = index;

        NetworkServer.Spawn(newAmmo);
    }
}
