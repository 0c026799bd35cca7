/*
 * Teleports players of one team to a destination transform. It shows only that team's portal and
 * gate and spins the portal. forAngels chooses Angel or Skeleton; a player of the other team
 * passes through unchanged.
 */
using UnityEngine;

public class Teleporter : MonoBehaviour
{
    AudioSource audioSource;
    public Transform destination;
    public float rotationSpeed = 20f;
    Player player;

    public bool forAngels;

    public GameObject angelPortal;
    public GameObject undeadPortal;

    public GameObject angelGate;
    public GameObject undeadGate;

    private void Start() {
        audioSource = GetComponent<AudioSource>();

        if (forAngels) {
            angelPortal.SetActive(true);
            undeadPortal.SetActive(false);

            angelGate.SetActive(true);
            undeadGate.SetActive(false);
        } else {
            undeadPortal.SetActive(true);
            angelPortal.SetActive(false);

            undeadGate.SetActive(true);
            angelGate.SetActive(false);
        }
    }

    private void Update() {
        if (forAngels) {
            // Spins about local Y by rotationSpeed degrees per second, in the negative direction.
            angelPortal.transform.Rotate(new Vector3(0f, -rotationSpeed * Time.deltaTime, 0f));
        } else {
            undeadPortal.transform.Rotate(new Vector3(0f, -rotationSpeed * Time.deltaTime, 0f));
        }
    }

    private void OnTriggerEnter(Collider other) {
        if (other.tag == "Player") {
            player = other.GetComponent<Player>();

            if (forAngels && player.myTeam == (int)Team.Angel) {
                // Only the locally controlled player sees the teleport UI, but Teleport runs for
                // every player copy that enters the trigger.
                if (player.hasAuthority) FindObjectOfType<UIManager>().ShowTeleport();
                player.Teleport(destination);
            }
            else if(!forAngels && player.myTeam == (int)Team.Skeleton) {
                if(player.hasAuthority) FindObjectOfType<UIManager>().ShowTeleport();
                player.Teleport(destination);
            }
        }
    }
}
