// Stand-in for the Unity packages XR Interaction Toolkit, XR Core Utils and TextMeshPro, written
// for this program: interactables and interactors raise their select/hover/activate events, a
// socket holds what it selects, a teleportation anchor queues a teleport that moves the XR Origin.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.XR.Interaction.Toolkit;
using UnityEngine.XR.Interaction.Toolkit.Interactables;
using UnityEngine.XR.Interaction.Toolkit.Interactors;
using UnityEngine.XR.Interaction.Toolkit.Locomotion;
using UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation;
using Unity.XR.CoreUtils;

namespace UnityEngine
{
    public static partial class EngineHost
    {
        /// <summary>
        /// The interactor (may be null) selects the interactable: the interactor's selectEntered, then the
        /// interactable's OnSelectEntered (which raises its selectEntered). False when the two cannot
        /// interact (inactive, disabled, or no interaction layer in common).
        /// </summary>
        public static bool SelectEnter(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!CanInteract(interactor, interactable)) return false;
            var args = new SelectEnterEventArgs { interactorObject = interactor, interactableObject = interactable };
            interactable.m_selectCount++;
            if (interactor) interactor.RaiseSelectEntered(args);
            interactable.RaiseSelectEntered(args);
            return true;
        }

        public static bool SelectExit(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!interactable) return false;
            var args = new SelectExitEventArgs { interactorObject = interactor, interactableObject = interactable };
            interactable.m_selectCount = Math.Max(0, interactable.m_selectCount - 1);
            if (interactor) interactor.RaiseSelectExited(args);
            interactable.RaiseSelectExited(args);
            return true;
        }

        public static bool HoverEnter(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!CanInteract(interactor, interactable)) return false;
            var args = new HoverEnterEventArgs { interactorObject = interactor, interactableObject = interactable };
            interactable.m_hoverCount++;
            if (interactor) interactor.RaiseHoverEntered(args);
            interactable.RaiseHoverEntered(args);
            return true;
        }

        public static bool HoverExit(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!interactable) return false;
            var args = new HoverExitEventArgs { interactorObject = interactor, interactableObject = interactable };
            interactable.m_hoverCount = Math.Max(0, interactable.m_hoverCount - 1);
            if (interactor) interactor.RaiseHoverExited(args);
            interactable.RaiseHoverExited(args);
            return true;
        }

        public static bool Activate(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!CanInteract(interactor, interactable)) return false;
            interactable.RaiseActivated(new ActivateEventArgs { interactorObject = interactor, interactableObject = interactable });
            return true;
        }

        public static bool Deactivate(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!interactable) return false;
            interactable.RaiseDeactivated(new DeactivateEventArgs { interactorObject = interactor, interactableObject = interactable });
            return true;
        }

        static bool CanInteract(XRBaseInteractor interactor, XRBaseInteractable interactable)
        {
            if (!interactable || !interactable.isActiveAndEnabled) return false;
            if (ReferenceEquals(interactor, null)) return true;
            return interactor && interactor.isActiveAndEnabled &&
                   (interactor.interactionLayers.value & interactable.interactionLayers.value) != 0;
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit
{
    /// <summary>Bit mask of interaction layers; an interactor and an interactable interact when their masks share a bit.</summary>
    [Serializable]
    public partial struct InteractionLayerMask
    {
        int m_Bits;

        public int value { get => m_Bits; set => m_Bits = value; }

        public static implicit operator int(InteractionLayerMask mask) => mask.m_Bits;
        public static implicit operator InteractionLayerMask(int intVal) => new InteractionLayerMask { m_Bits = intVal };
        public override string ToString() => m_Bits.ToString();
    }

    public abstract partial class BaseInteractionEventArgs
    {
        public XRBaseInteractor interactorObject { get; set; }
        public XRBaseInteractable interactableObject { get; set; }
    }

    public partial class SelectEnterEventArgs : BaseInteractionEventArgs { }
    public partial class SelectExitEventArgs : BaseInteractionEventArgs { }
    public partial class HoverEnterEventArgs : BaseInteractionEventArgs { }
    public partial class HoverExitEventArgs : BaseInteractionEventArgs { }
    public partial class ActivateEventArgs : BaseInteractionEventArgs { }
    public partial class DeactivateEventArgs : BaseInteractionEventArgs { }

    [Serializable] public sealed partial class SelectEnterEvent : UnityEvent<SelectEnterEventArgs> { }
    [Serializable] public sealed partial class SelectExitEvent : UnityEvent<SelectExitEventArgs> { }
    [Serializable] public sealed partial class HoverEnterEvent : UnityEvent<HoverEnterEventArgs> { }
    [Serializable] public sealed partial class HoverExitEvent : UnityEvent<HoverExitEventArgs> { }
    [Serializable] public sealed partial class ActivateEvent : UnityEvent<ActivateEventArgs> { }
    [Serializable] public sealed partial class DeactivateEvent : UnityEvent<DeactivateEventArgs> { }

    /// <summary>Turns the rig in fixed steps (input is not simulated: only its enabled state matters here).</summary>
    public abstract partial class SnapTurnProviderBase : LocomotionProvider { }

    /// <summary>Turns the rig smoothly (input is not simulated: only its enabled state matters here).</summary>
    public abstract partial class ContinuousTurnProviderBase : LocomotionProvider { }

    public partial class ActionBasedSnapTurnProvider : SnapTurnProviderBase { }
    public partial class ActionBasedContinuousTurnProvider : ContinuousTurnProviderBase { }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion
{
    public abstract partial class LocomotionProvider : MonoBehaviour
    {
        XROrigin m_xrOrigin;

        /// <summary>The rig it moves: the XR Origin above it or in the scene.</summary>
        public XROrigin xrOrigin
        {
            get
            {
                if (!m_xrOrigin) m_xrOrigin = GetComponentInParent<XROrigin>();
                if (!m_xrOrigin) m_xrOrigin = FindObjectOfType<XROrigin>();
                return m_xrOrigin;
            }
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Interactables
{
    public abstract partial class XRBaseInteractable : MonoBehaviour
    {
        internal int m_selectCount;
        internal int m_hoverCount;

        public SelectEnterEvent selectEntered { get; set; } = new SelectEnterEvent();
        public SelectExitEvent selectExited { get; set; } = new SelectExitEvent();
        public HoverEnterEvent hoverEntered { get; set; } = new HoverEnterEvent();
        public HoverExitEvent hoverExited { get; set; } = new HoverExitEvent();
        public ActivateEvent activated { get; set; } = new ActivateEvent();
        public DeactivateEvent deactivated { get; set; } = new DeactivateEvent();
        public InteractionLayerMask interactionLayers { get; set; } = 1;
        public List<Collider> colliders { get; } = new List<Collider>();
        public bool isSelected => m_selectCount > 0;

        /// <summary>Collects the colliders below it when none were given.</summary>
        protected virtual void Awake()
        {
            if (colliders.Count == 0) colliders.AddRange(GetComponentsInChildren<Collider>());
        }

        protected virtual void OnSelectEntered(SelectEnterEventArgs args) => selectEntered?.Invoke(args);
        protected virtual void OnSelectExited(SelectExitEventArgs args) => selectExited?.Invoke(args);
        protected virtual void OnHoverEntered(HoverEnterEventArgs args) => hoverEntered?.Invoke(args);
        protected virtual void OnHoverExited(HoverExitEventArgs args) => hoverExited?.Invoke(args);
        protected virtual void OnActivated(ActivateEventArgs args) => activated?.Invoke(args);
        protected virtual void OnDeactivated(DeactivateEventArgs args) => deactivated?.Invoke(args);

        internal void RaiseSelectEntered(SelectEnterEventArgs args) => OnSelectEntered(args);
        internal void RaiseSelectExited(SelectExitEventArgs args) => OnSelectExited(args);
        internal void RaiseHoverEntered(HoverEnterEventArgs args) => OnHoverEntered(args);
        internal void RaiseHoverExited(HoverExitEventArgs args) => OnHoverExited(args);
        internal void RaiseActivated(ActivateEventArgs args) => OnActivated(args);
        internal void RaiseDeactivated(DeactivateEventArgs args) => OnDeactivated(args);
    }

    public partial class XRSimpleInteractable : XRBaseInteractable { }

}

namespace UnityEngine.XR.Interaction.Toolkit.Interactors
{
    public abstract partial class XRBaseInteractor : MonoBehaviour
    {
        public SelectEnterEvent selectEntered { get; set; } = new SelectEnterEvent();
        public SelectExitEvent selectExited { get; set; } = new SelectExitEvent();
        public HoverEnterEvent hoverEntered { get; set; } = new HoverEnterEvent();
        public HoverExitEvent hoverExited { get; set; } = new HoverExitEvent();
        public InteractionLayerMask interactionLayers { get; set; } = -1;

        /// <summary>Where a selected object is held: its own transform.</summary>
        public Transform attachTransform => transform;

        protected virtual void OnSelectEntered(SelectEnterEventArgs args) => selectEntered?.Invoke(args);
        protected virtual void OnSelectExited(SelectExitEventArgs args) => selectExited?.Invoke(args);
        protected virtual void OnHoverEntered(HoverEnterEventArgs args) => hoverEntered?.Invoke(args);
        protected virtual void OnHoverExited(HoverExitEventArgs args) => hoverExited?.Invoke(args);

        internal void RaiseSelectEntered(SelectEnterEventArgs args) => OnSelectEntered(args);
        internal void RaiseSelectExited(SelectExitEventArgs args) => OnSelectExited(args);
        internal void RaiseHoverEntered(HoverEnterEventArgs args) => OnHoverEntered(args);
        internal void RaiseHoverExited(HoverExitEventArgs args) => OnHoverExited(args);
    }

    public partial class XRRayInteractor : XRBaseInteractor { }

    /// <summary>Holds what it selects: the object is moved onto the socket's attach point.</summary>
    public partial class XRSocketInteractor : XRBaseInteractor
    {
        protected override void OnSelectEntered(SelectEnterEventArgs args)
        {
            if (args.interactableObject)
            {
                Transform a = attachTransform;
                // This stub places any selected interactable on the socket's attach point at once,
                // during the select. In the toolkit the socket does not move the object itself: a
                // grab interactable moves itself toward the attach point in its later updates, and
                // a simple interactable is not moved at all.
                args.interactableObject.transform.SetPositionAndRotation(a.position, a.rotation);
            }
            base.OnSelectEntered(args);
        }
    }
}

namespace UnityEngine.XR.Interaction.Toolkit.Locomotion.Teleportation
{
    public partial struct TeleportRequest
    {
        /// <summary>
        /// In this stub a request carries only a position, so a teleport never turns the rig. The
        /// toolkit's request also carries a destination rotation and an orientation-matching mode,
        /// which the provider applies.
        /// </summary>
        public Vector3 destinationPosition;
    }

    /// <summary>Moves the XR Origin to queued destinations, one per frame (in its Update).</summary>
    public partial class TeleportationProvider : LocomotionProvider
    {
        TeleportRequest? m_pending;

        public virtual bool QueueTeleportRequest(TeleportRequest teleportRequest)
        {
            m_pending = teleportRequest;
            return true;
        }

        /// <summary>The feet of the rig land on the destination: the camera keeps its height above the origin.</summary>
        protected virtual void Update()
        {
            if (m_pending == null) return;
            TeleportRequest r = m_pending.Value;
            m_pending = null;
            XROrigin origin = xrOrigin;
            if (!origin) return;
            origin.MoveCameraToWorldLocation(r.destinationPosition + origin.Origin.transform.up * origin.CameraInOriginSpaceHeight);
        }
    }

    public abstract partial class BaseTeleportationInteractable : XRBaseInteractable
    {
        public enum TeleportTrigger
        {
            OnSelectExited = 0,
            OnSelectEntered = 1,
            OnActivated = 2,
            OnDeactivated = 3,
        }

        TeleportationProvider m_provider;

        public TeleportTrigger teleportTrigger { get; set; } = TeleportTrigger.OnSelectExited;

        /// <summary>The scene's provider, else one added to the XR Origin.</summary>
        public TeleportationProvider teleportationProvider
        {
            get
            {
                // When the scene has no provider, this stub adds one to the XR Origin. The toolkit
                // only searches for an existing provider and never creates one.
                if (!m_provider) m_provider = FindObjectOfType<TeleportationProvider>();
                if (!m_provider)
                {
                    XROrigin origin = FindObjectOfType<XROrigin>();
                    if (origin) m_provider = origin.gameObject.AddComponent<TeleportationProvider>();
                }
                return m_provider;
            }
        }

        internal virtual bool GenerateTeleportRequest(ref TeleportRequest request) => false;

        protected bool SendTeleportRequest(XRBaseInteractor interactor)
        {
            TeleportationProvider provider = teleportationProvider;
            if (!provider) return false;
            var request = new TeleportRequest();
            return GenerateTeleportRequest(ref request) && provider.QueueTeleportRequest(request);
        }

        protected override void OnSelectEntered(SelectEnterEventArgs args)
        {
            if (teleportTrigger == TeleportTrigger.OnSelectEntered) SendTeleportRequest(args.interactorObject);
            base.OnSelectEntered(args);
        }

        protected override void OnSelectExited(SelectExitEventArgs args)
        {
            if (teleportTrigger == TeleportTrigger.OnSelectExited) SendTeleportRequest(args.interactorObject);
            base.OnSelectExited(args);
        }

        protected override void OnActivated(ActivateEventArgs args)
        {
            if (teleportTrigger == TeleportTrigger.OnActivated) SendTeleportRequest(args.interactorObject);
            base.OnActivated(args);
        }

        protected override void OnDeactivated(DeactivateEventArgs args)
        {
            if (teleportTrigger == TeleportTrigger.OnDeactivated) SendTeleportRequest(args.interactorObject);
            base.OnDeactivated(args);
        }
    }

    /// <summary>Teleports to a fixed anchor (its own transform unless another is set).</summary>
    public partial class TeleportationAnchor : BaseTeleportationInteractable
    {
        Transform m_anchor;
        bool m_anchorSet;

        public Transform teleportAnchorTransform
        {
            get => m_anchorSet ? m_anchor : transform;
            set { m_anchor = value; m_anchorSet = true; }
        }

        internal override bool GenerateTeleportRequest(ref TeleportRequest request)
        {
            Transform anchor = teleportAnchorTransform;
            if (!anchor) return false;
            request.destinationPosition = anchor.position;
            return true;
        }
    }
}

namespace Unity.XR.CoreUtils
{
    /// <summary>The XR rig: the Origin object is moved to move the player; the camera is its descendant.</summary>
    public partial class XROrigin : MonoBehaviour
    {
        Camera m_camera;

        public Camera Camera
        {
            get
            {
                if (!m_camera) m_camera = GetComponentInChildren<Camera>(true);
                return m_camera;
            }
            set => m_camera = value;
        }

        public GameObject Origin => gameObject;

        /// <summary>Camera position in the Origin's space.</summary>
        public Vector3 CameraInOriginSpacePos => Camera ? Origin.transform.InverseTransformPoint(Camera.transform.position) : Vector3.zero;

        /// <summary>Camera height above the Origin.</summary>
        public float CameraInOriginSpaceHeight => CameraInOriginSpacePos.y;

        /// <summary>Moves the Origin so that the camera's world position becomes the given one; false without a camera.</summary>
        public bool MoveCameraToWorldLocation(Vector3 desiredWorldLocation)
        {
            Camera cam = Camera;
            if (!cam) return false;
            Transform origin = Origin.transform;
            origin.position += desiredWorldLocation - cam.transform.position;
            return true;
        }
    }
}

namespace TMPro
{
    public abstract partial class TMP_Text : MonoBehaviour
    {
        string m_text = "";

        public virtual string text
        {
            get => m_text;
            set => m_text = value ?? "";
        }

    }

    /// <summary>Text in the 3-D scene.</summary>
    public partial class TextMeshPro : TMP_Text { }

}
