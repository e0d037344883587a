/*
 * Follows a watched door's open state and disables colliders on this object, and on its children
 * when selected, while the door is open.
 */
using UnityEngine;

public class DisableCollidersWhenDoorOpen : MonoBehaviour
{
    [Header("Door to watch")]
    public DoorVanish door;

    [Header("Options")]
    public bool affectChildren = true;

    private Collider[] colliders;
    private bool lastState;

    private void Awake()
    {
        colliders = affectChildren
            ? GetComponentsInChildren<Collider>(true)
            : GetComponents<Collider>();
    }

    private void Update()
    {
        if (!door) return;

        // Colliders only change when the state flips; lastState starts false, so a door that
        // begins closed leaves them untouched.
        if (door.IsOpen != lastState)
        {
            lastState = door.IsOpen;

            for (int i = 0; i < colliders.Length; i++)
            {
                var c = colliders[i];
                if (!c) continue;
                c.enabled = !door.IsOpen; // open -> collider OFF
            }
        }
    }
}
