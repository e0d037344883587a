/*
 * Plays a success clip when an object is placed in the required socket, by default only for the
 * first placement. An AudioSource on this object is used when none is assigned.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

[RequireComponent(typeof(XRSocketInteractor))]
public class SocketSuccessSound : MonoBehaviour
{
    public AudioSource audioSource;   // ideally on this object
    public AudioClip successClip;
    public bool playOnlyOnce = true;

    private XRSocketInteractor socket;
    private bool played;

    private void Awake()
    {
        socket = GetComponent<XRSocketInteractor>();
        if (!audioSource) audioSource = GetComponent<AudioSource>();
    }

    private void OnEnable()
    {
        socket.selectEntered.AddListener(OnSelectEntered);
    }

    private void OnDisable()
    {
        socket.selectEntered.RemoveListener(OnSelectEntered);
    }

    private void OnSelectEntered(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs args)
    {
        if (playOnlyOnce && played) return;
        // played is set before the clip check, so a first placement with no clip or source still
        // uses up the single play.
        played = true;

        if (audioSource && successClip)
            audioSource.PlayOneShot(successClip);
    }
}
