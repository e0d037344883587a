/*
 * Replaces the anchor's instant teleport with a coroutine that can fade the screen through a scene
 * FadeCanvas and then glide the XR origin's camera to the anchor along an eased path. Each of the
 * four event overrides sends only its matching trigger into the shared sequence and passes its
 * base handler as the fallback. If smooth dash is off or the origin or anchor is missing, the
 * fallback runs the base teleport behind the fade instead. An isTeleporting flag drops triggers
 * that arrive while a sequence is still running.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using UnityEngine.Events;
using Unity.XR.CoreUtils;

public class TeleportAnchorWithFade : TeleportationAnchor
{
    [Header("Fade")]
    [SerializeField] bool useFade = true;

    [Header("Smooth dash")]
    [SerializeField] bool smoothDash = true;
    [SerializeField, Range(0.05f, 1f)] float dashDuration = 0.25f;
    [SerializeField] AnimationCurve dashEase = AnimationCurve.EaseInOut(0, 0, 1, 1);

    FadeCanvas fadeCanvas;
    XROrigin xrOrigin;
    bool isTeleporting;

    protected override void Awake()
    {
        base.Awake();
        // Awake looks these up once, and either may be null. The code after this checks fadeCanvas
        // before each use.
        fadeCanvas = FindObjectOfType<FadeCanvas>();
        xrOrigin = FindObjectOfType<XROrigin>();
    }

    protected override void OnSelectEntered(SelectEnterEventArgs args)
    {
        // Events that don't match the trigger go straight to the base handler. A matching event
        // calls the base handler only on the fallback path.
        if (teleportTrigger == TeleportTrigger.OnSelectEntered)
        {
            StartCoroutine(TeleportSequence<SelectEnterEventArgs>(base.OnSelectEntered, args));
            return;
        }
        base.OnSelectEntered(args);
    }

    protected override void OnSelectExited(SelectExitEventArgs args)
    {
        if (teleportTrigger == TeleportTrigger.OnSelectExited)
        {
            StartCoroutine(TeleportSequence<SelectExitEventArgs>(base.OnSelectExited, args));
            return;
        }
        base.OnSelectExited(args);
    }

    protected override void OnActivated(ActivateEventArgs args)
    {
        if (teleportTrigger == TeleportTrigger.OnActivated)
        {
            StartCoroutine(TeleportSequence<ActivateEventArgs>(base.OnActivated, args));
            return;
        }
        base.OnActivated(args);
    }

    protected override void OnDeactivated(DeactivateEventArgs args)
    {
        if (teleportTrigger == TeleportTrigger.OnDeactivated)
        {
            StartCoroutine(TeleportSequence<DeactivateEventArgs>(base.OnDeactivated, args));
            return;
        }
        base.OnDeactivated(args);
    }

    IEnumerator TeleportSequence<T>(UnityAction<T> fallbackBaseAction, T args)
        where T : BaseInteractionEventArgs
    {
        // A second trigger during a running sequence exits here, so two dashes never drive the
        // camera at once.
        if (isTeleporting) yield break;
        isTeleporting = true;

        // Fallback: no origin or no anchor transform → fade + base teleport only.
        if (xrOrigin == null || teleportAnchorTransform == null || !smoothDash)
        {
            // This runs as a nested coroutine, and the flag is cleared only after it completes.
            yield return FadeThenCallBase(fallbackBaseAction, args);
            isTeleporting = false;
            yield break;
        }

        // Start fade (optional)
        if (useFade && fadeCanvas != null)
        {
            fadeCanvas.QuickFadeIn();
            yield return fadeCanvas.CurrentRoutine; // wait until faded
        }

        // --- Smooth dash while faded ---
        Camera cam = xrOrigin.Camera;
        // These are camera positions: the head lands its standing height above the anchor;
        // rotation is left unchanged.
        Vector3 start = cam.transform.position;
        // With the anchor at y=0 and the head 1.6 above the origin (up = world up), the target
        // lands at y=1.6.
        Vector3 target = teleportAnchorTransform.position
            + xrOrigin.Origin.transform.up * xrOrigin.CameraInOriginSpaceHeight;

        float t = 0f;
        // This keeps the divisor above zero if dashDuration is set outside the inspector range.
        float dur = Mathf.Max(0.01f, dashDuration);
        while (t < 1f)
        {
            // With dur=0.25 at 60 fps, t grows by about 0.067 per frame, so the dash takes about
            // 15 frames. The last step can overshoot 1, which the clamp absorbs.
            t += Time.deltaTime / dur;
            float e = dashEase.Evaluate(Mathf.Clamp01(t));
            Vector3 posThisFrame = Vector3.Lerp(start, target, e);
            xrOrigin.MoveCameraToWorldLocation(posThisFrame);
            yield return null;
        }
        // This places the camera exactly on target even if a custom curve doesn't end at 1.
        xrOrigin.MoveCameraToWorldLocation(target); // snap to final

        // Finish fade
        if (useFade && fadeCanvas != null)
        {
            // The fade-out is not awaited, so the flag clears while the screen is still fading
            // back.
            fadeCanvas.QuickFadeOut();
        }

        isTeleporting = false;
    }

    IEnumerator FadeThenCallBase<T>(UnityAction<T> action, T args)
        where T : BaseInteractionEventArgs
    {
        if (useFade && fadeCanvas != null)
        {
            fadeCanvas.QuickFadeIn();
            yield return fadeCanvas.CurrentRoutine;
        }

        // The base teleport happens while the screen is faded.
        action.Invoke(args); // classic teleport

        if (useFade && fadeCanvas != null)
        {
            fadeCanvas.QuickFadeOut();
        }
    }
}
