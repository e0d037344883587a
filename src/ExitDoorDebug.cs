/*
 * Logs hover enter, hover exit and select events from the required simple interactable, and plays
 * an optional clip on hover enter and on select. An AudioSource on the same object is used when
 * none is assigned. Listeners are added in OnEnable and removed in OnDisable, so toggling the
 * component does not stack duplicate handlers.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

[RequireComponent(typeof(XRSimpleInteractable))]
public class ExitDoorDebug : MonoBehaviour
{
    public AudioSource audioSource;
    public AudioClip hoverClip;
    public AudioClip selectClip;

    private XRSimpleInteractable interactable;

    private void Awake()
    {
        interactable = GetComponent<XRSimpleInteractable>();
        // Filled only when the inspector field is empty; with no source at all, the clips are
        // skipped.
        if (!audioSource) audioSource = GetComponent<AudioSource>();
    }

    private void OnEnable()
    {
        interactable.hoverEntered.AddListener(OnHoverEntered);
        interactable.hoverExited.AddListener(OnHoverExited);
        interactable.selectEntered.AddListener(OnSelectEntered);
    }

    private void OnDisable()
    {
        interactable.hoverEntered.RemoveListener(OnHoverEntered);
        interactable.hoverExited.RemoveListener(OnHoverExited);
        interactable.selectEntered.RemoveListener(OnSelectEntered);
    }

    private void OnHoverEntered(UnityEngine.XR.Interaction.Toolkit.HoverEnterEventArgs args)
    {
        if (audioSource && hoverClip)
            audioSource.PlayOneShot(hoverClip);

        Debug.Log("[ExitDoorDebug] Hover Entered");
    }

    /// <summary>
    /// Hover exit only logs; no sound is played.
    /// </summary>
    private void OnHoverExited(UnityEngine.XR.Interaction.Toolkit.HoverExitEventArgs args)
    {
        Debug.Log("[ExitDoorDebug] Hover Exited");
    }

    private void OnSelectEntered(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs args)
    {
        if (audioSource && selectClip)
            audioSource.PlayOneShot(selectClip);

        Debug.Log("[ExitDoorDebug] SELECT ENTERED (pressed)!");
    }
}
