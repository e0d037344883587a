/*
 * Tracks the interaction state of one avatar hand and turns frame-to-frame changes into controller
 * events. Update is polled each frame: it reads sensor validity, grab strength and the interaction
 * mode from the native selection interface, keeps the previous mode, refreshes the selected and
 * upstream movable object IDs under mode-dependent rules, resolves those IDs back to transforms
 * and fires events such as grasped, released or selected. The static mode lists classify modes for
 * these transition tests. UpdateHandsUpstreamMovableObject refreshes the upstream movable object
 * on its own path, and CheckCollision raises collision events for haptics.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using ElleRel.ClientInterface;
using ElleRel.Helpers;

namespace ElleRel
{
    /// <summary>
    /// Helper class to store one granularity level of isolated VG_InteractionMode values.
    /// The default values are used to indicate an error.
    /// </summary>
    [System.Serializable]
    public class VG_HandStatus
    {
        /// <summary>
        /// Constructor to ease handstatus setup in Client Interface compliant systems.
        /// </summary>
        /// <param name="avatarID">The ID of the avatar to which this hand belongs.</param>
        /// <param name="side">The side of this hand.</param>
        /// <param name="hand">The transform of this hand's wrist.</param>
        /// <param name="isRemote">If the hand is from a proxy player in a multiplayer scene.</param>
        /// <param name="triggerHaptics">Trigger external controller haptics.</param>
        public VG_HandStatus(int avatarID, VG_HandSide side, Transform hand, bool isRemote, bool triggerHaptics)
        {
            // m_valid stays false and m_mode stays EMPTY until the first Update call, so a freshly
            // built hand reports nothing until it is polled.
            m_avatarID = avatarID;
            m_hand = hand;
            m_side = side;
            m_isRemote = isRemote;
            m_triggerHaptics = triggerHaptics;
            // The tracker receives the remote flag; it is later started when a hold begins and
            // stopped when a hold ends in Update.
            m_velocityTracker = new VG_VelocityTracker(isRemote);
        }

        /// <summary>If this hand is currently valid.</summary>
        [Tooltip("If this hand is currently valid.")]
        public bool m_valid;

        /// <summary>The side of this hand.</summary>
        [Tooltip("The side of this hand.")]
        public VG_HandSide m_side;

        /// <summary>The transform of this hand's wrist.</summary>
        [Tooltip("The transform of this hand's wrist.")]
        public Transform m_hand;

        /// <summary>The ID of the avatar to which this hand belongs.</summary>
        [Tooltip("The ID of the avatar to which this hand belongs.")]
        public int m_avatarID = -1;

        /// <summary>Trigger external controller haptics.</summary>
        [Tooltip("Trigger external controller haptics.")]
        public bool m_triggerHaptics;

        /// <summary>The current mode of the hand.</summary>
        [Tooltip("The current mode of the hand.")]
        public VG_InteractionMode m_mode = VG_InteractionMode.EMPTY;

        /// <summary>The currently selected object in this hand.</summary>
        [Tooltip("The currently selected object in this hand.")]
        public Transform m_selectedObject;

        /// <summary>The wrist grasp position relative to object.</summary>
        [Tooltip("The wrist grasp position relative to object.")]
        public Vector3 m_graspPos = Vector3.zero;

        /// <summary>The wrist grasp rotation relative to object.</summary>
        [Tooltip("The wrist grasp rotation relative to object.")]
        public Quaternion m_graspRot = Quaternion.identity;

        /// <summary>The current grab / closing value (0=open hand; 1=closed hand).</summary>
        [Tooltip("The current grab / closing value (0=open hand; 1=closed hand).")]
        public float m_grabStrength;

        /// <summary>The current closing velocity.</summary>
        [HideInInspector, Tooltip("The current closing velocity.")]
        internal float m_grabVelocity;

        /// <summary>If the hand is from a proxy player in a multiplayer scene.</summary>
        [Tooltip("If the hand is from a proxy player in a multiplayer scene.")]
        public bool m_isRemote;

        /// <summary>The currently upstream movable object in this hand, if same as Selected Object, will be null.</summary>
        [HideInInspector, Tooltip("The currently upstream movable object in this hand, if same as Selected Object, will be null.")]
        internal Transform m_upstreamMovableObject;

        /// <summary>
        /// Instance ID of the selected object's transform. Update resolves it back to
        /// m_selectedObject through VG_Controller.GetObject, and null means no selection.
        /// </summary>
        [HideInInspector]
        internal int? m_selectedObjectID;

        /// <summary>
        /// Selected ID from the end of the previous Update; comparing it with m_selectedObjectID
        /// detects a selection change, and null compared with null counts as unchanged.
        /// </summary>
        [HideInInspector]
        internal int? m_formerSelectedObjectID;

        /// <summary>
        /// Mode from the previous Update, overwritten just before the new mode is queried, so every
        /// transition test compares the last two polled modes.
        /// </summary>
        [HideInInspector]
        internal VG_InteractionMode m_formerMode = VG_InteractionMode.EMPTY;

        /// <summary>
        /// When this equals m_selectedObjectID, Update sets m_upstreamMovableObject to null, so the
        /// upstream field only names an object different from the selection.
        /// </summary>
        [HideInInspector]
        internal int? m_upstreamMovableObjectID;

        [HideInInspector]
        internal VG_VelocityTracker m_velocityTracker;

        /// <summary>
        /// Union of ONEHAND_HOLD_MODES and MULTIHAND_HOLD_MODES; IsHolding is true for any of the
        /// four hold or manipulate modes.
        /// </summary>
        internal static List<VG_InteractionMode> HOLD_MODES = new() {
            VG_InteractionMode.HOLD,
            VG_InteractionMode.HOLD_MULTIHAND,
            VG_InteractionMode.MANIPULATE,
            VG_InteractionMode.MANIPULATE_MULTIHAND
        };
        internal static List<VG_InteractionMode> ONEHAND_HOLD_MODES = new()
        {
            VG_InteractionMode.HOLD,
            VG_InteractionMode.MANIPULATE
        };
        internal static List<VG_InteractionMode> MULTIHAND_HOLD_MODES = new()
        {
            VG_InteractionMode.HOLD_MULTIHAND,
            VG_InteractionMode.MANIPULATE_MULTIHAND
        };
        internal static List<VG_InteractionMode> PUSH_MODES = new()
        {
            VG_InteractionMode.PUSHING,
            VG_InteractionMode.PUSHING_MULTIHAND
        };
        internal static List<VG_InteractionMode> GRASP_MODES = new()
        {
            VG_InteractionMode.GRASP,
            VG_InteractionMode.GRASP_TO_PREVIEW
        };
        /// <summary>
        /// EMPTY is included, so an empty hand also counts as releasing.
        /// </summary>
        internal static List<VG_InteractionMode> RELEASING_MODES = new()
        {
            VG_InteractionMode.RELEASE,
            VG_InteractionMode.EMPTY
        };
        
        /// <summary>
        /// Helper to test if the m_mode is in HOLD_MODES.
        /// </summary>
        /// <returns>If mode is contained in.</returns>
        public bool IsHolding() { return IsHolding(m_mode); }

        /// <summary>
        /// Each static test is a List.Contains scan over two to four entries; the instance
        /// overloads apply it to m_mode.
        /// </summary>
        internal static bool IsHolding(VG_InteractionMode mode) { return HOLD_MODES.Contains(mode); }
        internal static bool IsOneHandHolding(VG_InteractionMode mode) { return ONEHAND_HOLD_MODES.Contains(mode); }
        internal static bool IsMultiHandHolding(VG_InteractionMode mode) { return MULTIHAND_HOLD_MODES.Contains(mode); }
        /// <summary>
        /// Helper to test if the m_mode is in MULTIHAND_HOLD_MODES.
        /// </summary>
        /// <returns>If mode is contained in.</returns>
        public bool IsMultiHandHolding() { return IsMultiHandHolding(m_mode); }

        /// <summary>
        /// Helper to test if the m_mode is in PUSH_MODES.
        /// </summary>
        /// <returns>If mode is contained in.</returns>
        public bool IsPushing() { return IsPushing(m_mode); }
        internal static bool IsPushing(VG_InteractionMode mode) { return PUSH_MODES.Contains(mode); }
        internal bool IsGrasping() { return IsGrasping(m_mode); }
        internal static bool IsGrasping(VG_InteractionMode mode) { return GRASP_MODES.Contains(mode); }
        internal bool IsReleasing() { return IsReleasing(m_mode); }
        internal static bool IsReleasing(VG_InteractionMode mode) { return RELEASING_MODES.Contains(mode); }

        /// <summary>
        /// Helper to test if more then one grasp (precomp/primary) for the current object is available. This can be used
        /// to trigger a message in the UI in the user study.
        /// </summary>
        /// <returns>Number of grasps in the database.</returns>
        public int GetNumGraspsInDB() { return ElleRel.VG_Controller.GetNumGraspsInDB(m_selectedObject, m_avatarID, m_side); }
        /// <summary>
        /// Helper to test if more then one precomp grasp for the current object is available. This can be used
        /// to trigger a message in the UI in the user study.
        /// </summary>
        /// <returns>Number of primary grasps in the database.</returns>
        public int GetNumPrimaryGraspsInDB() { return ElleRel.VG_Controller.GetNumPrimaryGraspsInDB(m_selectedObject, m_avatarID, m_side); }

        /// <summary>
        /// If the controller reports no upstream object but one was stored, fires Removed, clears
        /// both fields, then fires Changed. If none is reported and none was stored, it returns
        /// without any event.
        /// </summary>
        internal void UpdateHandsUpstreamMovableObject()
        {
            VG_Object upstreamObj = VG_Controller.GetUpstreamMovableVgObject(m_avatarID, m_side);
            if (upstreamObj == null)
            {
                if (m_upstreamMovableObject != null)
                {
                    VG_Controller.OnUpstreamMovableObjectRemoved.Invoke(this);
                    m_upstreamMovableObjectID = null;
                    m_upstreamMovableObject = null;
                    VG_Controller.OnUpstreamMovableObjectChanged.Invoke(this);
                }

                return;
            }
            
            // An upstream object equal to the selected object is stored as null, matching the rule
            // applied at the end of Update.
            Transform upstreamMovable =
                upstreamObj.m_transform == m_selectedObject ? null : upstreamObj.m_transform;

            // Removed fires before the ID is rewritten. Changed below fires on every call that
            // reaches it, even if the object did not change.
            if (upstreamMovable != m_upstreamMovableObject)
            {
                VG_Controller.OnUpstreamMovableObjectRemoved.Invoke(this);

                if (upstreamMovable != null) // Largest upstream movable can never be null otherwise
                {
                    m_upstreamMovableObjectID = upstreamObj.m_transform.GetInstanceID();
                }
                else
                {
                    m_upstreamMovableObjectID = null;
                }
            }

            m_upstreamMovableObject = upstreamMovable;
            VG_Controller.OnUpstreamMovableObjectChanged.Invoke(this);
        }

        /// <summary>
        /// Native transform data is allocated here and deleted on both the failure and the success
        /// path, so any new early return must also delete it.
        /// </summary>
        internal void GetGraspPose()
        {
            IntPtr transformData = VG_TransformDataHelper.CreateDefaultTransformData();
            if (VG_SelectionInterface.DLLvgsGetRelativeGraspPose(m_avatarID, m_side, transformData) !=
                VG_ReturnCode.SUCCESS)
            {
                // On failure the grasp pose falls back to zero position and identity rotation
                // rather than keeping the previous frame's values.
                m_graspPos = Vector3.zero;
                m_graspRot = Quaternion.identity;
                VG_SelectionInterface.DLLvgsTransformDataDelete(transformData);
                return;
            }
            Matrix4x4 m = VG_SelectionInterface.DLLvgsTransformDataGetMatrix(transformData).ToMatrix();
            m_graspPos = m.ToPosition();
            m_graspRot = m.ToQuaternion();
            VG_SelectionInterface.DLLvgsTransformDataDelete(transformData);
        }

        public void Update()
        {
            // Grab strength and velocity are refreshed even for an invalid hand, before the early
            // return below.
            m_valid = !VG_Controller.IsMissingSensorData(m_avatarID, m_side);
            m_grabStrength = VG_Controller.GetGrabStrength(m_avatarID, m_side);
            m_grabVelocity = VG_Controller.GetGrabVelocity(m_avatarID, m_side);

            // An invalid hand with a wrist is moved to the world origin and the rest is skipped:
            // mode, selection and events keep last frame's state. An invalid hand without a wrist
            // transform is still processed fully.
            if (!m_valid && m_hand != null)
            {
                m_hand.position = Vector3.zero;
                return;
            }

            m_velocityTracker.Update(m_selectedObject);
            
            // Saved before the new mode is read; the tracker update above still sees the previous
            // m_selectedObject.
            m_formerMode = m_mode;
            m_mode = (VG_InteractionMode)VG_SelectionInterface.DLLvgsGetInteractionMode(m_avatarID, m_side);

            // The relative grasp pose is fetched every valid frame, whatever the mode.
            GetGraspPose();
            if (m_isRemote)
            {
                // For a remote hand the selection IDs are refreshed only on entering a hold mode
                // or GRASP from EMPTY; in every other case they keep their previous values.
                if (m_formerMode == VG_InteractionMode.EMPTY &&
                    (IsHolding(m_mode) || m_mode == VG_InteractionMode.GRASP))
                {
                    VG_Object current = VG_Controller.GetSelectedVgObject(m_avatarID, m_side);
                    if (current == null)
                    {
                        m_selectedObjectID = null;
                    }
                    else
                    {
                        m_selectedObjectID = current.m_transform.GetInstanceID();
                    }

                    VG_Object upstream = VG_Controller.GetUpstreamMovableVgObject(m_avatarID, m_side);

                    if (upstream == null)
                    {
                        m_upstreamMovableObjectID = null;
                    }
                    else
                    {
                        m_upstreamMovableObjectID = upstream.m_transform.GetInstanceID();
                    }
                }
            }
            else
            {
                bool selectionUpdated = false;
                // First local rule: coming from EMPTY or a hold mode into hold, GRASP or pushing,
                // the IDs are re-queried only if the mode actually changed. For example EMPTY to
                // GRASP refreshes, but HOLD staying HOLD does not.
                if (m_formerMode == VG_InteractionMode.EMPTY ||
                    IsHolding(m_formerMode))
                {
                    if (IsHolding(m_mode)
                        || m_mode == VG_InteractionMode.GRASP
                        || IsPushing(m_mode))
                    {
                        if (m_formerMode != m_mode)
                        {
                            VG_Object current = VG_Controller.GetSelectedVgObject(m_avatarID, m_side);
                            if (current == null)
                            {
                                m_selectedObjectID = null;
                            }
                            else
                            {
                                m_selectedObjectID = current.m_transform.GetInstanceID();
                            }

                            VG_Object upstream =
                                VG_Controller.GetUpstreamMovableVgObject(m_avatarID, m_side);

                            if (upstream == null)
                            {
                                m_upstreamMovableObjectID = null;
                            }
                            else
                            {
                                m_upstreamMovableObjectID = upstream.m_transform.GetInstanceID();
                            }

                            selectionUpdated = true;
                        }
                    }
                }

                // If not pushing from last mode
                if (!selectionUpdated && !IsPushing(m_formerMode))
                {
                    // Second rule, skipped if the first refreshed or the previous mode was
                    // pushing: IDs are re-queried every frame while in EMPTY, GRASP_TO_PREVIEW,
                    // PREVIEW or pushing. Because a previous pushing mode skips this rule, a push
                    // that stays a push keeps its selection.
                    if (m_mode == VG_InteractionMode.EMPTY
                        || m_mode == VG_InteractionMode.GRASP_TO_PREVIEW
                        || m_mode == VG_InteractionMode.PREVIEW
                        || IsPushing(m_mode))
                    {
                        VG_Object current = VG_Controller.GetSelectedVgObject(m_avatarID, m_side);
                        if (current == null)
                        {
                            m_selectedObjectID = null;
                        }
                        else
                        {
                            m_selectedObjectID = current.m_transform.GetInstanceID();
                        }

                        VG_Object upstream = VG_Controller.GetUpstreamMovableVgObject(m_avatarID, m_side);

                        if (upstream == null)
                        {
                            m_upstreamMovableObjectID = null;
                        }
                        else
                        {
                            m_upstreamMovableObjectID = upstream.m_transform.GetInstanceID();
                        }
                    }
                }
            }

            // Compares nullable IDs; changing from one object to another, from none to one, or
            // from one to none all count as a change.
            bool selectionChanged = m_formerSelectedObjectID != m_selectedObjectID; // With new object
            bool modeChanged = m_mode != m_formerMode;

            // m_selectedObject still holds the previous object here, because it is reassigned only
            // further down. Deselection and release events therefore report the old object, while
            // selection and grasp events report the new one.
            if (selectionChanged && m_selectedObject != null)
            {
                VG_Controller.OnObjectDeselected.Invoke(this);
            }

            // Push stopped fires only when a pushing mode goes directly to EMPTY.
            if (modeChanged && m_mode == VG_InteractionMode.EMPTY)
            {
                if(m_formerMode == VG_InteractionMode.PUSHING ||
                   m_formerMode == VG_InteractionMode.PUSHING_MULTIHAND)
                    VG_Controller.OnObjectPushStopped.Invoke(this);
            }

            // Release is a change from a hold mode to any non-hold mode while an object is still
            // assigned; the velocity tracker is stopped at that point.
            if (modeChanged && m_selectedObject != null && IsHolding(m_formerMode)
                && !IsHolding(m_mode))
            {
                VG_Controller.OnObjectReleased.Invoke(this);
                m_velocityTracker.Stop();
            }

            // The ID is resolved back to a transform only after the deselection and release events
            // have used the old one.
            m_selectedObject = m_selectedObjectID == null ? null : VG_Controller.GetObject((int)m_selectedObjectID);

            // Upstream resolves to null when it has no ID or shares the selected ID.
            m_upstreamMovableObject = m_upstreamMovableObjectID == null ||
                                      m_upstreamMovableObjectID == m_selectedObjectID
                ? null
                : VG_Controller.GetObject((int)m_upstreamMovableObjectID);
            
            // Fires on any change out of EMPTY, including into preview or pushing modes.
            if (modeChanged && m_formerMode == VG_InteractionMode.EMPTY && m_mode != VG_InteractionMode.EMPTY)
            {
                VG_Controller.OnHandNonEmptied.Invoke(this);
            }

            // Grasp triggered requires EMPTY directly before; for example GRASP_TO_PREVIEW to
            // GRASP does not fire it.
            if (modeChanged && m_formerMode == VG_InteractionMode.EMPTY &&
                (m_mode == VG_InteractionMode.GRASP || IsHolding(m_mode)))
            {
                VG_Controller.OnGraspTriggered.Invoke(this);
            }
            
            // Only a direct change from EMPTY into a pushing mode counts as the start of a push.
            if (modeChanged && m_formerMode == VG_InteractionMode.EMPTY &&
                (m_mode == VG_InteractionMode.PUSHING || m_mode == VG_InteractionMode.PUSHING_MULTIHAND))
            {
                VG_Controller.OnObjectPushed.Invoke(this);
            }

            // Fires for a change such as HOLD to HOLD_MULTIHAND; the reverse change fires the exit
            // event below.
            if (modeChanged && IsOneHandHolding(m_formerMode) && IsMultiHandHolding(m_mode))
            {
                VG_Controller.OnObjectEnter2HandMode.Invoke(this);
            }

            // Runs after reassignment, so listeners see the newly selected object.
            if (selectionChanged && m_selectedObject != null)
            {
                VG_Controller.OnObjectSelected.Invoke(this);
            }

            // Grasped means entering a hold mode from any non-hold mode with an object; the
            // tracker starts on that new object.
            if (modeChanged && m_selectedObject != null && !IsHolding(m_formerMode) && IsHolding(m_mode))
            {
                VG_Controller.OnObjectGrasped.Invoke(this);
                m_velocityTracker.Start(m_selectedObject);
            }

            // Fires on any change into EMPTY, after the push-stopped and release events above.
            if (modeChanged && m_formerMode != VG_InteractionMode.EMPTY && m_mode == VG_InteractionMode.EMPTY)
            {
                VG_Controller.OnHandEmptied.Invoke(this);
            }

            if (modeChanged && IsMultiHandHolding(m_formerMode) && IsOneHandHolding(m_mode))
            {
                VG_Controller.OnObjectExit2HandMode.Invoke(this);
            }

            // Stored last so the next Update compares against this frame's final selection.
            m_formerSelectedObjectID = m_selectedObjectID;
        }

        /// <summary>
        /// Needs a wrist transform and haptics enabled. When nothing is held, the wrist's
        /// VG_ColliderTest is checked; while holding, the selected object's is checked instead. The
        /// event fires on every call while colliding, not only when a collision starts.
        /// </summary>
        internal void CheckCollision()
        {
            if (m_hand == null || !m_triggerHaptics) return;
            if (m_selectedObject == null || !IsHolding(m_mode))
            {
                if (m_hand.TryGetComponent<VG_ColliderTest>(out VG_ColliderTest test) && test.m_colliding)
                {
                    VG_Controller.OnObjectCollided.Invoke(this);
                }
            }
            else
            {
                if (m_selectedObject.TryGetComponent<VG_ColliderTest>(out VG_ColliderTest test) && test.m_colliding)
                {
                    VG_Controller.OnObjectCollided.Invoke(this);
                }
            }
        }
    }
}
