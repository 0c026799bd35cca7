using UnityEngine;

public class FpWeapon : MonoBehaviour
{
    public Transform muzzlePos;

    [Header("Hand Models")]
    public GameObject angelHand;
    public GameObject skeletonHand;

    [Header("Tank Material")]
    public MeshRenderer tankMesh;
    public Material healMat;
    public Material hurtMat;

    public void SetupHandModel(int myTeam)
    {
        // Team 0 keeps the angel hand and team 1 keeps the skeleton hand. Any other value changes
        // nothing.
        if (myTeam == 0)
        {
            angelHand.SetActive(true);
            Destroy(skeletonHand);
        }
        else if (myTeam == 1)
        {
            skeletonHand.SetActive(true);
            Destroy(angelHand);
        }
    }

    public void ChangeTankMaterial(int damageType)
    {
        // Damage type 0 means heal, and every other value uses the hurt material.
        Material newMat = damageType == 0 ? healMat : hurtMat;

        tankMesh.material = newMat;
    }
}
