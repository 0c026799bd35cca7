/*
 * Marker whose transform LeftHandIK finds among children for left-hand IK.
 */
using UnityEngine;

public class LeftHandIKTarget : MonoBehaviour
{
    public string info = "Used only for finding left hand transform";
}
