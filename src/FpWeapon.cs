/*
 * Sets up the first-person weapon visuals. It keeps the hand model for the player's team and
 * switches the tank material by damage type.
 */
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
        // A team that is neither Angel nor Skeleton leaves both hand models as they are.
        if (myTeam == (int)Team.Angel)
        {
            angelHand.SetActive(true);
            Destroy(skeletonHand);
        }
        else if (myTeam == (int)Team.Skeleton)
        {
            skeletonHand.SetActive(true);
            Destroy(angelHand);
        }
    }

    public void ChangeTankMaterial(int damageType)
    {
        // Normal damage selects healMat; any other damage type selects hurtMat.
        Material newMat = damageType == (int)DamageType.Normal ? healMat : hurtMat;

        tankMesh.material = newMat;
    }
}
