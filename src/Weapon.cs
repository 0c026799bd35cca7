/*
 * Defines a weapon as a data asset, created from the editor's Create menu, holding damage, fire
 * rate, accuracy, ammo, animation, audio and projectile settings for other scripts to read.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "New Weapon", menuName = "Weapon", order = 1)]
public class Weapon : ScriptableObject {

    [Header("Stats")]
    public string weaponName = "New Weapon";
    public int damage = 40;
    public int rpm = 400;
    public int bulletsPerShot = 1;
    public float accuracy = 1f;
    public int maxAmmo = 6;

    [Header("Animations")]
    public string fireAnimName = "Fire";
    
    public GameObject fpWeapon, tpWeapon;
    
    [Header("Audio")]
    public AudioClip fireSound;

    [Header("Projectiles")]
    public bool isProjectile;
    public bool isSmoke;
    public GameObject projectile;
    public float projectileSpeed = 10f;
    public float explosiveRadius = 5f;
    public float duration = 10f;

    
    public bool isAutomatic, canAim;
    /// <summary>
    /// Current rounds, kept apart from the maxAmmo capacity.
    /// </summary>
    public int ammo;
}
