/*
 * Pins the Animator's left hand to a LeftHandIKTarget found among this object's children. The
 * search repeats every frame until a target is found; with no target, the IK weights are zero and
 * the animation drives the hand.
 */
using Mirror;
using UnityEngine;

public class LeftHandIK : MonoBehaviour
{
    private Animator anim;
    private Transform leftHandIkTarget;

    void Start()
    {
        anim = GetComponent<Animator>();
        GetIKTarget();
    }

    void Update()
    {
        GetIKTarget();
    }

    /// <summary>
    /// Unity calls this only when IK Pass is enabled on an animator layer.
    /// </summary>
    void OnAnimatorIK(int layerIndex)
    {
        if(anim != null)
        {
            if(leftHandIkTarget != null)
            {
                // A weight of 1 fully overrides the animated hand position and rotation.
                anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, 1);
                anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, 1);
                anim.SetIKPosition(AvatarIKGoal.LeftHand, leftHandIkTarget.position);
                anim.SetIKRotation(AvatarIKGoal.LeftHand, leftHandIkTarget.rotation);
            }
            else
            {
                anim.SetIKPositionWeight(AvatarIKGoal.LeftHand, 0);
                anim.SetIKRotationWeight(AvatarIKGoal.LeftHand, 0);
            }
        }
    }

    void GetIKTarget()
    {
        // Once a target is found it stays cached; if the target is destroyed, this comparison
        // becomes true and the search resumes.
        if (leftHandIkTarget == null)
        {
            LeftHandIKTarget target = GetComponentInChildren<LeftHandIKTarget>();

            if (target != null)
            {
                leftHandIkTarget = target.transform;
            }
        }
    }
}
