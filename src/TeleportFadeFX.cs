/*
 * On each select of the required interactable, darkens a fade canvas to its maximum alpha, holds
 * it, then fades back to its minimum alpha. Selects made while a run is in progress are ignored.
 * Waits use real time, so the sequence ignores the time scale.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactables;

[RequireComponent(typeof(XRBaseInteractable))]
public class TeleportFadeFX : MonoBehaviour
{
    [Header("Timing")]
    public float fadeInTime = 0.20f;     // ne legyen 0!
    public float holdDarkTime = 0.06f;
    public float fadeOutTime = 0.60f;

    public FadeCanvas fadeCanvas;

    private XRBaseInteractable interactable;
    private bool running;

    private void Awake()
    {
        interactable = GetComponent<XRBaseInteractable>();
        // The true argument lets the search include inactive objects.
        if (!fadeCanvas) fadeCanvas = FindObjectOfType<FadeCanvas>(true);
    }

    private void OnEnable()
    {
        interactable.selectEntered.AddListener(OnSelectEntered);
    }

    private void OnDisable()
    {
        interactable.selectEntered.RemoveListener(OnSelectEntered);
    }

    private void OnSelectEntered(UnityEngine.XR.Interaction.Toolkit.SelectEnterEventArgs args)
    {
        if (running) return;
        StartCoroutine(Run());
    }

    private IEnumerator Run()
    {
        running = true;

        if (!fadeCanvas)
        {
            running = false;
            yield break;
        }

        fadeCanvas.FadeToCustom(fadeCanvas.maxAlpha, fadeInTime);
        // With the defaults, the fade back starts 0.20 + 0.06 = 0.26 s after the select, and
        // running clears 0.60 s later, at 0.86 s.
        yield return new WaitForSecondsRealtime(fadeInTime + holdDarkTime);

        fadeCanvas.FadeToCustom(fadeCanvas.minAlpha, fadeOutTime);
        yield return new WaitForSecondsRealtime(fadeOutTime);

        running = false;
    }
}
