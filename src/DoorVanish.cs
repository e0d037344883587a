/*
 * Opens a door by hiding its renderers and disabling its colliders, and closes it by restoring
 * both, playing an optional clip for each change. Renderers and colliders are gathered once in
 * Awake, including children when affectChildren is set, and IsOpen lets other components follow
 * the state.
 */
using UnityEngine;

public class DoorVanish : MonoBehaviour
{
    [Header("Options")]
    public bool affectChildren = true;

    [Header("Audio")]
    public AudioSource audioSource;     // ideally the door's own AudioSource
    public AudioClip openClip;
    public AudioClip closeClip;

    private Renderer[] renderers;
    private Collider[] colliders;
    private bool isOpen;

    public bool IsOpen => isOpen;

    private void Awake()
    {
        if (affectChildren)
        {
            renderers = GetComponentsInChildren<Renderer>(true);
            colliders = GetComponentsInChildren<Collider>(true);
        }
        else
        {
            renderers = GetComponents<Renderer>();
            colliders = GetComponents<Collider>();
        }
    }

    public void OpenVanish()
    {
        // Repeated opens do nothing, so the open clip never replays on an already open door.
        if (isOpen) return;
        isOpen = true;

        if (audioSource && openClip)
            audioSource.PlayOneShot(openClip);

        foreach (var r in renderers) if (r) r.enabled = false;
        foreach (var c in colliders) if (c) c.enabled = false;
    }

    public void CloseAppear()
    {
        if (!isOpen) return;
        isOpen = false;

        // Every gathered renderer and collider is enabled on close, whatever its state was before
        // the door opened.
        foreach (var r in renderers) if (r) r.enabled = true;
        foreach (var c in colliders) if (c) c.enabled = true;

        if (audioSource && closeClip)
            audioSource.PlayOneShot(closeClip);
    }
}
