/*
 * Closes the door when a Player-tagged collider enters this trigger, only the first time unless
 * once is false.
 */
using UnityEngine;

public class ReturnDoorOnEnter : MonoBehaviour
{
    public DoorVanish door;      // ⭐ door scripts Inspector เซ็ต
    public bool once = true;
    private bool done = false;

    void OnTriggerEnter(Collider other)
    {
        if (done && once) return;

        if (other.CompareTag("Player"))
        {
            door.CloseAppear();
            done = true;
        }
    }
}
