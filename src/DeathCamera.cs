/*
 * Turns the camera smoothly toward a target and narrows the field of view as the target gets
 * farther away, which zooms in. Nothing happens while the target is null.
 */
using UnityEngine;

public class DeathCamera : MonoBehaviour
{
    private Camera cam;

    public float followSpeed = 5;
    public float zoomMult = 2;

    public Transform target;

    private float normalFov;

    // Start is called before the first frame update
    void Start()
    {
        cam = GetComponent<Camera>();

        normalFov = cam.fieldOfView;
    }

    // Update is called once per frame
    void Update()
    {
        FollowTarget();
    }

    private void FollowTarget()
    {
        if (target != null)
        {
            Vector3 dir = (target.position - transform.position).normalized;
            Quaternion newRot = Quaternion.LookRotation(dir);
            transform.rotation = Quaternion.Slerp(transform.rotation, newRot, followSpeed * Time.deltaTime);

            // Roll is zeroed so the slerp toward the target never tilts the horizon.
            transform.localEulerAngles = new Vector3(transform.localEulerAngles.x, transform.localEulerAngles.y, 0);

            float distance = Vector3.Distance(transform.position, target.position);

            // With normalFov 60, zoomMult 2 and a distance of 10, the goal is 40. The clamp keeps
            // it between 8 and normalFov, so at these values the 8 floor is reached beyond 26
            // units.
            cam.fieldOfView = Mathf.Lerp(cam.fieldOfView, normalFov - (distance * zoomMult), followSpeed * Time.deltaTime);
            cam.fieldOfView = Mathf.Clamp(cam.fieldOfView, 8, normalFov);
        }
    }
}
