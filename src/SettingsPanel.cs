/*
 * Applies two comfort settings: distance grab by activating or deactivating both ray objects, and
 * turning style by enabling one turn provider.
 */
using UnityEngine;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit; // <-- to access the providers

public class SettingsPanel : MonoBehaviour
{
    [Header("Hands (Ray Interactors)")]
    public XRRayInteractor leftRay;
    public XRRayInteractor rightRay;

    [Header("Locomotion (Snap Turn)")]
    public SnapTurnProviderBase snapTurn;
    public ContinuousTurnProviderBase smoothTurn;

    public void SetDistanceGrab(bool enabled)
    {
        if (leftRay) leftRay.gameObject.SetActive(enabled);
        if (rightRay) rightRay.gameObject.SetActive(enabled);
    }

    public void SetSnapTurning(bool enabled)
    {
        if (snapTurn) snapTurn.enabled = enabled;
        // The providers are kept opposite, so only one turn mode is active when both are assigned.
        if (smoothTurn) smoothTurn.enabled = !enabled;
    }
}
