/*
 * Switches both hand rays between two interaction layer masks, so distance grab changes which
 * interactables the rays can reach.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;

public class DistanceGrabToggle : MonoBehaviour
{
    public XRRayInteractor leftRay;
    public XRRayInteractor rightRay;

    [Tooltip("Layer mask that includes DistanceGrab")]
    public UnityEngine.XR.Interaction.Toolkit.InteractionLayerMask distanceGrabMask;

    [Tooltip("Layer mask without DistanceGrab")]
    public UnityEngine.XR.Interaction.Toolkit.InteractionLayerMask defaultMask;

    /// <summary>
    /// Both rays get the same mask on every call.
    /// </summary>
    public void SetDistanceGrab(bool enabled)
    {
        leftRay.interactionLayers  = enabled ? distanceGrabMask : defaultMask;
        rightRay.interactionLayers = enabled ? distanceGrabMask : defaultMask;
    }
}
