/*
 * Kicks a transform's local rotation by random amounts and then eases it back. AddRecoil adds a
 * random offset to each axis, clamped to ±maxRecoil. Update pulls that target toward zero at
 * returnSpeed and slerps the applied angles toward it at recoilSpeed.
 */
using UnityEngine;

public class Recoil : MonoBehaviour
{
    public Vector3 maxRecoil = new Vector3(2f, 1f, 2f);
    public float recoilSpeed = 10f;
    public float returnSpeed = 20f;

    private Vector3 currentRecoil;
    private Vector3 recoilEulers;

    private void Start()
    {
        
    }

    private void Update()
    {
        currentRecoil = Vector3.Lerp(currentRecoil, Vector3.zero, returnSpeed * Time.deltaTime);
        recoilEulers = Vector3.Slerp(recoilEulers, currentRecoil, recoilSpeed * Time.deltaTime);
        transform.localRotation = Quaternion.Euler(recoilEulers);
    }

    public void AddRecoil()
    {
        currentRecoil.x += Random.Range(-maxRecoil.x, maxRecoil.x);
        // However many kicks stack, each axis stays within its limit; by default x stays in [-2,
        // 2].
        currentRecoil.x = Mathf.Clamp(currentRecoil.x, -maxRecoil.x, maxRecoil.x);

        currentRecoil.y += Random.Range(-maxRecoil.y, maxRecoil.y);
        currentRecoil.y = Mathf.Clamp(currentRecoil.y, -maxRecoil.y, maxRecoil.y);

        currentRecoil.z += Random.Range(-maxRecoil.z, maxRecoil.z);
        currentRecoil.z = Mathf.Clamp(currentRecoil.z, -maxRecoil.z, maxRecoil.z);
    }
}
