/*
 * Opens the assigned door when an object is placed in the required socket, by default only on the
 * first placement.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

[RequireComponent(typeof(XRSocketInteractor))]
public class HatSocketOpensDoor : MonoBehaviour
{
    public DoorVanish door;
    public bool onlyOnce = true;

    private XRSocketInteractor socket;
    private bool done;

    private void Awake()
    {
        socket = GetComponent<XRSocketInteractor>();
    }

    private void OnEnable()
    {
        socket.selectEntered.AddListener(OnEntered);
    }

    private void OnDisable()
    {
        socket.selectEntered.RemoveListener(OnEntered);
    }

    private void OnEntered(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs args)
    {
        // done is set even when onlyOnce is off, so every placement then calls OpenVanish, which
        // ignores an already open door.
        if (done && onlyOnce) return;
        done = true;

        if (door) door.OpenVanish();
    }
}
