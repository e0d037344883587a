/*
 * Closes a door and starts a cleanup timer when the attached XR interactable is released from
 * selection or activated; both events route through Fire, which acts only once when once is set.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

[RequireComponent(typeof(XRBaseInteractable))]
public class CloseDoorOnTeleportCarpet : MonoBehaviour
{
    public DoorVanish door;
    public CleanupTimer cleanupTimer;
    public bool once = true;

    private bool done = false;
    private XRBaseInteractable interactable;

    void Awake()
    {
        interactable = GetComponent<XRBaseInteractable>();
    }

    void OnEnable()
    {
        // Awake has already cached interactable, so these subscriptions have a target; OnDisable
        // removes them.
        interactable.selectExited.AddListener(OnSelectExited);
        interactable.activated.AddListener(OnActivated);
    }

    void OnDisable()
    {
        interactable.selectExited.RemoveListener(OnSelectExited);
        interactable.activated.RemoveListener(OnActivated);
    }

    void Fire()
    {
        // With once false, each release or activation closes the door and restarts the timer
        // again.
        if (done && once) return;
        done = true;

        if (door) door.CloseAppear();
        if (cleanupTimer) cleanupTimer.StartTimer();
    }

    void OnSelectExited(SelectExitEventArgs args)
    {
        Fire();
    }

    void OnActivated(ActivateEventArgs args)
    {
        Fire();
    }
}
