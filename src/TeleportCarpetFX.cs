/*
 * When an interactable on the same object is activated, plays an optional 2D teleport clip. If
 * fading is on and a fade canvas exists, it fades in and then back out after a short delay, using
 * either the quick or the regular fade pair. If none is assigned, the canvas is found in the
 * scene.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

public class TeleportCarpetFX : MonoBehaviour
{
    [Header("Fade")]
    public bool fadeEnabled = true;
    public bool useQuick = true;            // true -> QuickFadeIn/Out, false -> StartFadeIn/Out
    public float fadeBackDelay = 0.06f;     // small delay before fading back

    [Header("Refs")]
    public FadeCanvas fadeCanvas;

    [Header("Audio")]
    public AudioSource audio2D;              // somewhere in scene with spatialBlend=0
    public AudioClip teleportClip;

    private XRBaseInteractable interactable;

    private void Awake()
    {
        // No RequireComponent guarantees this, so it may be null; the enable and disable handlers
        // then register nothing.
        interactable = GetComponent<XRBaseInteractable>();
        if (!fadeCanvas) fadeCanvas = FindObjectOfType<FadeCanvas>();
    }

    private void OnEnable()
    {
        if (interactable == null) return;
        interactable.activated.AddListener(OnActivated);
    }

    private void OnDisable()
    {
        if (interactable == null) return;
        interactable.activated.RemoveListener(OnActivated);
    }

    private void OnActivated(UnityEngine.XR.Interaction.Toolkit.ActivateEventArgs args)
    {
        // sound (2D)
        if (audio2D && teleportClip)
            audio2D.PlayOneShot(teleportClip);

        // The sound still plays when fading is skipped.
        if (!fadeEnabled || fadeCanvas == null)
            return;

        if (useQuick)
            fadeCanvas.QuickFadeIn();
        else
            fadeCanvas.StartFadeIn();

        StartCoroutine(FadeBack());
    }

    private IEnumerator FadeBack()
    {
        // With the default 0.06, the fade out starts 0.06 seconds of scaled time after the fade in
        // began.
        yield return new WaitForSeconds(fadeBackDelay);

        if (useQuick)
            fadeCanvas.QuickFadeOut();
        else
            fadeCanvas.StartFadeOut();
    }
}
