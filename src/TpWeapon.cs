/*
 * Exposes a muzzle position for other scripts to reference.
 */
using UnityEngine;

public class TpWeapon : MonoBehaviour {
    public Transform muzzlePos;
}
