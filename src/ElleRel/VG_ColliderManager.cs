/*
 * Tracks physics contacts on grabbed objects and hands, and ties grabbed bodies to hidden helper
 * objects through FixedJoints. VG_ColliderTest components record collisions in one static
 * collider-to-tracker map and keep a per-instance m_colliding flag that Update clears once
 * recorded colliders or the own collider are disabled. VG_ColliderManager's constructor subscribes
 * its methods to VG_Controller events: grasping adds a tracker to the object and creates or reuses
 * its helper, and release destroys the helper and restores the object's physics. SetGrabJoints
 * moves each helper to the target pose SelectionInterface reports, and the joint drags the object
 * along. The static m_objectGrabJoints dictionary, keyed by the grabbed GameObject, is the state
 * every connect and disconnect path shares.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ElleRel
{
    /// <summary>
    /// Contact tracker added to grabbed objects and hands. Its collision callbacks write to a map
    /// shared by every instance, while m_colliding belongs to each instance, so TryDisable reaches
    /// a tracker only through that map.
    /// </summary>
    internal class VG_ColliderTest : MonoBehaviour
    {
        /// <summary>
        /// Set true on any collision enter and false on any exit, even if other contacts remain;
        /// Update and TryDisable also clear it.
        /// </summary>
        public bool m_colliding = false;
        /// <summary>
        /// Keyed only by the other collider, so when two trackers touch the same collider the later
        /// entry overwrites the earlier one, and either tracker's exit removes it.
        /// </summary>
        private static Dictionary<Collider, VG_ColliderTest> m_colliders = new Dictionary<Collider, VG_ColliderTest>();

        /// <summary>
        /// Only HAND is assigned in this file, by EnableHandColliderLimitMotion; ARTICULATED_OBJ is
        /// the type that RemoveObjectCollider leaves in place.
        /// </summary>
        internal enum ObjectType
        {
            UNARTICULATED_OBJ,
            ARTICULATED_OBJ,
            HAND,
        }

        /// <summary>
        /// A tracker added by EnableObjectCollider keeps this default, so RemoveObjectCollider
        /// destroys it on full release.
        /// </summary>
        internal ObjectType m_objectType = ObjectType.UNARTICULATED_OBJ;

        private void Start()
        {
            // Hide this component in the inspector.
            hideFlags = HideFlags.HideInInspector;
        }

        /// <summary>
        /// Reset runs when the component is added or reset in the editor; outside play mode the
        /// component removes itself at once, so it only persists when added at runtime.
        /// </summary>
        private void Reset()
        {
            if (!Application.isPlaying)
            {
                VG_Debug.LogError("VG_ColliderTest is an internal component that should only be added/removed by VG itself.", transform);
                DestroyImmediate(this);
                VG_Debug.LogWarning("This VG_ColliderTest component is now destroyed");
            }
        }

        /// <summary>
        /// Empties the map for all trackers; no m_colliding flag is changed.
        /// </summary>
        public static void ClearColliders() {
            m_colliders.Clear();
        }

        // Update is called once per frame
        void Update()
        {
            if (m_colliding == true)
            {
                // The scan covers entries recorded by every tracker, not just this one; an empty
                // map leaves this true, so the flag is cleared.
                bool allCollidersDisabled = true;
                foreach (var c in m_colliders)
                {
                    if (c.Key.enabled)
                    {
                        allCollidersDisabled = false;
                        break;
                    }
                }

                if (allCollidersDisabled)
                {
                    m_colliding = false;
                    return;
                }

                // TryGetComponent returns a single Collider on this GameObject; colliders on
                // children are not checked.
                if (TryGetComponent<Collider>(out Collider cd))
                {
                    if (cd.enabled == false)
                    {
                        m_colliding = false;
                    }
                }
            }
        }

        //Force disable
        public static void TryDisable(Collider collider) {
            // Clears only the flag of the tracker recorded for this collider; the map entry stays
            // until an exit or that tracker's destruction.
            if (m_colliders.TryGetValue(collider, out VG_ColliderTest cd))
            {
                cd.m_colliding = false;
            }
        }

        private void OnCollisionEnter(Collision collision)
        {
            // The indexer replaces an existing owner where Add would throw on a repeated contact.
            m_colliders[collision.collider] = this;
            m_colliding = true;
            return;
        }

        private void OnCollisionExit(Collision collision)
        {
            // Removing an absent key just returns false.
            m_colliders.Remove(collision.collider);
            m_colliding = false;
            return;
        }

        private void OnDestroy()
        {
            // A tracker destroyed while touching gets no exit, so the contacts it recorded go with it.
            foreach (Collider c in new List<Collider>(m_colliders.Keys))
            {
                // Entries recorded by other trackers are kept; the loop runs over a copy of the
                // keys because removing from a Dictionary while enumerating it throws.
                if (m_colliders[c] == this)
                {
                    m_colliders.Remove(c);
                }
            }
        }
    }

    /// <summary>
    /// Instance methods serve as event handlers, while the grab-joint dictionary is static, so the
    /// static connect and disconnect methods and every manager instance share one set of helpers.
    /// </summary>
    class VG_ColliderManager
    {
        // dictionary of transforms and joints
        private static Dictionary<GameObject, GameObject> m_objectGrabJoints = new Dictionary<GameObject, GameObject>();

        /// <summary>
        /// OnObjectGrasped gets three listeners, registered in this order: tracker, joint, then
        /// upstream refresh; OnObjectFullyReleased gets the matching tracker and joint removal.
        /// </summary>
        public VG_ColliderManager()
        {
            //Events that enables collider-grasp object (by compliant grasp)
            VG_Controller.OnObjectGrasped.AddListener(EnableObjectCollider);
            VG_Controller.OnObjectFullyReleased.AddListener(RemoveObjectCollider);
            VG_Controller.OnObjectGrasped.AddListener(ConnectObjectOnHand);
            VG_Controller.OnObjectFullyReleased.AddListener(DisconnectObjectOnHand);
            VG_Controller.OnUpstreamMovableObjectChanged.AddListener(ConnectUpstreamMovableObjectOnHand);
            VG_Controller.OnUpstreamMovableObjectFullyReleased.AddListener(DisconnectUpstreamMovableObject);

            // This pair frees the hand while a grasp is in progress and restores limits and
            // colliders once the hand is empty.
            VG_Controller.OnGraspTriggered.AddListener(DisableHandColliderFreeMotion);
            VG_Controller.OnHandEmptied.AddListener(EnableHandColliderLimitMotion);

            // update joint properties
            VG_Controller.OnObjectJointChanged.AddListener(UpdateAllHandsUpstreamMovableObjectOnArticulation);
            VG_Controller.OnObjectInternalJointChanged.AddListener(UpdateAllHandsUpstreamMovableObjectOnObject);
            VG_Controller.OnObjectGrasped.AddListener(UpdateAllHandsUpstreamMovableObjectOnHand);
            VG_Controller.OnObjectReleased.AddListener(UpdateAllHandsUpstreamMovableObjectOnHand);
        }

        /// <summary>
        /// Destroy is deferred to the end of the frame, so clearing the dictionary right after is
        /// fine; the null check skips helpers Unity already reports as destroyed.
        /// </summary>
        public void Clear() {
            foreach (var go in m_objectGrabJoints.Values) {
                if (go != null) {
                    GameObject.Destroy(go);
                }
            }
            m_objectGrabJoints.Clear();
        }

        /** @brief Check collision of both hands. It is called in every physics frame. */
        public static void CheckCollisions()
        {
            foreach (var hand in VG_Controller.GetHands()) {
                hand.CheckCollision();
            }
            
        }

        /// <summary>
        /// Each call teleports every helper to the target pose SelectionInterface reports for the
        /// grabbed object's Transform instance ID; the FixedJoint then pulls the object to it.
        /// </summary>
        public static void SetGrabJoints() {
            foreach (var grabKVP in m_objectGrabJoints)
            {
                // Skipped entries stay in the dictionary and are retried on the next call.
                if (grabKVP.Value.TryGetComponent<Rigidbody>(out Rigidbody jointRB) == false || 
                    grabKVP.Key.transform == null)
                {
                    continue;
                }

                VG_ReturnCode ret_status = SelectionInterface.GetPhysicalObjectTargetPose(grabKVP.Key.transform.GetInstanceID(), out var new_pos, out var new_rot);
                // A status of SUCCESS means a target pose is available; on any other status the helper
                // is left where it is.
                if (ret_status == VG_ReturnCode.SUCCESS)
                {
                    // Zeroing velocities on the helper and the connected body keeps motion from
                    // earlier steps from adding to the pose move.
                    jointRB.linearVelocity = Vector3.zero;
                    jointRB.angularVelocity = Vector3.zero;
                    jointRB.MoveRotation(new_rot);
                    jointRB.MovePosition(new_pos);

                    // ConnectObject sets only one of connectedBody and connectedArticulationBody,
                    // so at most one branch here applies.
                    if (grabKVP.Value.TryGetComponent<FixedJoint>(out FixedJoint joint))
                    {
                        if (joint.connectedBody != null)
                        {
                            joint.connectedBody.linearVelocity = Vector3.zero;
                            joint.connectedBody.angularVelocity = Vector3.zero;
                        }
                        else if (joint.connectedArticulationBody != null)
                        {
                            joint.connectedArticulationBody.linearVelocity = Vector3.zero;
                            joint.connectedArticulationBody.angularVelocity = Vector3.zero;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Manually connect an object with joint.
        /// </summary>
        public static void ConnectObjectWithJoint(VG_Object obj) { 
            // Returns when the object has neither a non-kinematic Rigidbody nor an
            // ArticulationBody.
            if ((obj.m_rigidbody == null || obj.m_rigidbody.isKinematic == true))
            {
                if (obj.m_articulationbody == null)
                {
                    return;
                }
            }

            // A joint is made only while at least one direct or indirect hand is on the object.
            if (obj.m_hands.Count == 0 && obj.m_indirectHands.Count == 0)
            {
                return;
            }
            
            ConnectObject(obj.m_rigidbody, obj.m_articulationbody);
        }

        /** @brief Connect the object with the target point. */
        internal static void ConnectObject(Rigidbody object_rb = null, ArticulationBody object_ab = null, VG_HandStatus hand = null)
        {
            // The helper is keyed by the body's GameObject, and the Rigidbody's GameObject is
            // preferred when both bodies are given.
            if (object_rb == null && object_ab == null)
            {
                return;
            }

            // True only when the helper is created on this call, so SetPhysicalPropertyForGrabbing
            // runs once per grab even if ConnectObject is called again for the same object.
            bool new_joint = false;

            // Try to find existing joints for this object
            GameObject grabObject = object_rb != null ? object_rb.gameObject : object_ab.gameObject;
            // An existing helper is reused, and it is snapped back to the object's current pose
            // below.
            if (m_objectGrabJoints.TryGetValue(grabObject, out GameObject jointObject) == false)
            {
                // joint not found, try to create new joint
                jointObject = new GameObject("grabJoint_"+grabObject.name);

                jointObject.hideFlags = HideFlags.HideInHierarchy;
                // The entry stays until a disconnect method, RemoveObjectGrabJoint or Clear
                // removes it.
                m_objectGrabJoints.Add(grabObject, jointObject);
                new_joint = true;
            }

            // Setup new joint at object location.
            jointObject.transform.SetPositionAndRotation(grabObject.transform.position, grabObject.transform.rotation);

            // Search for existing rigidbody
            if (!jointObject.TryGetComponent<Rigidbody>(out Rigidbody kinematicRigidbody))
            {
                // Rigidbody not found, create new one
                kinematicRigidbody = jointObject.AddComponent<Rigidbody>();
            }

            // Non-kinematic with no gravity, so only SetGrabJoints' MovePosition and MoveRotation
            // move the helper; zeroed velocities keep a reused helper from carrying old motion.
            kinematicRigidbody.useGravity = false;
            kinematicRigidbody.isKinematic = false;
            kinematicRigidbody.angularVelocity = Vector3.zero;
            kinematicRigidbody.linearVelocity = Vector3.zero;

            // Search for existing joint
            if (!jointObject.TryGetComponent<FixedJoint>(out FixedJoint fixedJoint))
            {
                // Joint not found, setup new one
                fixedJoint = jointObject.AddComponent<FixedJoint>();
            }

            // The helper was just placed at the object's pose, so the joint holds the object at
            // its current offset, which is zero.
            fixedJoint.anchor = Vector3.zero;
            fixedJoint.enablePreprocessing = false;

            // Change property for movement simulation
            if (new_joint && 
                SelectionInterface.m_objectHandler.TryGetObject(grabObject.transform.GetInstanceID(), out VG_Object obj))
            {
                // Undone by RecoverPhysicalPropertyForGrabbing in the disconnect paths.
                obj.SetPhysicalPropertyForGrabbing();
            }

            // Connect joint
            if (object_rb != null)
            {
                // If both bodies were passed, only the Rigidbody is connected.
                fixedJoint.connectedBody = object_rb;
                object_rb.linearVelocity = Vector3.zero;
                object_rb.angularVelocity = Vector3.zero;
            }
            else if (object_ab != null)
            {
                fixedJoint.connectedArticulationBody = object_ab;
                object_ab.linearVelocity = Vector3.zero;
                object_ab.angularVelocity = Vector3.zero;
            }
        }

        /** @brief Connect the selected object to hand. */
        public static void ConnectObjectOnHand(VG_HandStatus hand)
        {
            // Both guards log and return; the looked-up obj only confirms the object is
            // registered.
            if (hand.m_selectedObject == null)
            {
                VG_Debug.LogError(hand.m_side.ToString() + " hand's selected object is null, can not ConnectObjectOnHand!");
                return;
            }

            if (SelectionInterface.m_objectHandler.TryGetObject(hand.m_selectedObject.GetInstanceID(), out VG_Object obj) == false)
            {
                VG_Debug.LogError(hand.m_side.ToString() + " hand's selected object can not be found, can not ConnectObjectOnHand!");
                return;
            }

            Rigidbody object_rb = null;
            ArticulationBody object_ab = null;

            // && binds tighter than ||, so this reads (non-kinematic Rigidbody) or
            // ArticulationBody; when the first part holds, the ArticulationBody lookup is skipped
            // and object_ab stays null.
            if (hand.m_selectedObject.TryGetComponent<Rigidbody>(out object_rb) && 
                object_rb.isKinematic == false ||
                hand.m_selectedObject.TryGetComponent<ArticulationBody>(out object_ab))
            {
                ConnectObject(object_rb, object_ab, hand);
            }
            
            //if we have an additional movable object to be connected to the hand we also connect that one.
            if (hand.m_upstreamMovableObject == null || hand.m_upstreamMovableObject == hand.m_selectedObject)
            {
                return;
            }

            // The upstream object gets its own helper, keyed by its own GameObject.
            Rigidbody upstream_object_rb = null;
            ArticulationBody upstream_object_ab = null;

            if (hand.m_upstreamMovableObject.TryGetComponent<Rigidbody>(out upstream_object_rb) &&
                upstream_object_rb.isKinematic == false ||
                hand.m_upstreamMovableObject.TryGetComponent<ArticulationBody>(out upstream_object_ab))
            {
                ConnectObject(upstream_object_rb, upstream_object_ab, hand);
            }
        }

        /// <summary>
        /// The three UpdateAllHands variants differ only in parameter type to fit their events; the
        /// argument is ignored and only holding hands refresh their upstream object.
        /// </summary>
        internal static void UpdateAllHandsUpstreamMovableObjectOnArticulation(VG_Articulation art) {
            foreach (var hand in VG_Controller.GetHands()) {
                if (hand.IsHolding() == false) {
                    continue;
                }
                hand.UpdateHandsUpstreamMovableObject();
            }
        }

        /// <summary>
        /// Same as the articulation variant, for OnObjectInternalJointChanged.
        /// </summary>
        internal static void UpdateAllHandsUpstreamMovableObjectOnObject(Transform selectedObject)
        {
            foreach (var hand in VG_Controller.GetHands())
            {
                if (hand.IsHolding() == false)
                {
                    continue;
                }
                hand.UpdateHandsUpstreamMovableObject();
            }
        }

        /// <summary>
        /// Same again, for hand grasp and release events.
        /// </summary>
        internal static void UpdateAllHandsUpstreamMovableObjectOnHand(VG_HandStatus handStatus)
        {

            foreach (var hand in VG_Controller.GetHands())
            {
                if (hand.IsHolding() == false)
                {
                    continue;
                }
                hand.UpdateHandsUpstreamMovableObject();
            }
        }

        /** @brief Connect the selected upstream movable object to hand. */
        public static void ConnectUpstreamMovableObjectOnHand(VG_HandStatus hand)
        {
            // Matches the tail of ConnectObjectOnHand; if the upstream object already has a
            // helper, ConnectObject reuses it and snaps it to the object's pose.
            if (hand.m_upstreamMovableObject == null || hand.m_upstreamMovableObject == hand.m_selectedObject)
            {
                return;
            }

            if (SelectionInterface.m_objectHandler.TryGetObject(hand.m_upstreamMovableObject.GetInstanceID(), out VG_Object obj) == false)
            {
                VG_Debug.LogError(hand.m_side.ToString() + " hand's upstream movable object can not be found, can not ConnectUpstreamMovableObjectOnHand!");
                return;
            }

            Rigidbody object_rb = null;
            ArticulationBody object_ab = null;

            if (hand.m_upstreamMovableObject.TryGetComponent<Rigidbody>(out object_rb) &&
                object_rb.isKinematic == false ||
                hand.m_upstreamMovableObject.TryGetComponent<ArticulationBody>(out object_ab))
            {
                ConnectObject(object_rb, object_ab, hand);
            }
        }

        /// <summary>
        /// DestroyImmediate removes the helper now instead of at the end of the frame; unlike the
        /// hand-based disconnects, the object's physical properties are not restored here.
        /// </summary>
        public static void DisconnectObjectWithJoint(VG_Object obj) { 
            if (m_objectGrabJoints.TryGetValue(obj.m_transform.gameObject, out GameObject jointObject)) {
                // joint found, delete
                GameObject.DestroyImmediate(jointObject);

                // remove object from dictionary of joints
                m_objectGrabJoints.Remove(obj.m_transform.gameObject);
            }
        }
        /** @brief Disconnect the selected object and hand. */
        public static void DisconnectObjectOnHand(VG_HandStatus hand)
        {
            // The helper survives while indirect hands remain on the object, yet the physical
            // properties are restored either way.
            VG_Object obj;
            // obj stays null if the object is not registered; its joint is then removed all the same.
            SelectionInterface.m_objectHandler.TryGetObject(hand.m_selectedObject.GetInstanceID(), out obj);
            // search for joint of this object and hand combination
            if (m_objectGrabJoints.TryGetValue(hand.m_selectedObject.gameObject, out GameObject jointObject))
            {
                if (obj == null || obj.m_indirectHands.Count == 0)
                {
                    // joint found, delete
                    GameObject.DestroyImmediate(jointObject);
                    // remove object from dictionary of joints
                    m_objectGrabJoints.Remove(hand.m_selectedObject.gameObject);
                }
            }

            // Setup for selection
            if (obj != null)
            {
                obj.RecoverPhysicalPropertyForGrabbing();
            }
        }

        /** @brief Disconnect the selected object and hand. */
        public static void DisconnectUpstreamMovableObject(Transform obj)
        {
            // Removes the helper unconditionally, with no indirect-hand check.
            if (m_objectGrabJoints.TryGetValue(obj.gameObject, out GameObject jointObject))
            {
                GameObject.DestroyImmediate(jointObject);
                m_objectGrabJoints.Remove(obj.gameObject);
            }

            if (SelectionInterface.m_objectHandler.TryGetObject(obj.GetInstanceID(), out VG_Object vgObj))
            {
                vgObj.RecoverPhysicalPropertyForGrabbing();
            }
        }

        /// <summary>
        /// Adds a tracker only if none exists; it keeps the default UNARTICULATED_OBJ type.
        /// </summary>
        public void EnableObjectCollider(VG_HandStatus hand) 
        {
            if (hand.m_selectedObject != null)
            {
                if (!hand.m_selectedObject.TryGetComponent<VG_ColliderTest>(out VG_ColliderTest _))
                {
                    hand.m_selectedObject.gameObject.AddComponent<VG_ColliderTest>();
                }
            }
        }

        public void RemoveObjectCollider(VG_HandStatus hand) 
        {
            if (hand.m_selectedObject == null)
            {
                return;
            }

            if (hand.m_selectedObject.TryGetComponent<VG_ColliderTest>(out VG_ColliderTest cd)) {
                // DestroyImmediate runs the tracker's OnDestroy at once, so its contact entries
                // leave the shared map before this returns.
                if (cd.m_objectType != VG_ColliderTest.ObjectType.ARTICULATED_OBJ)
                {
                    GameObject.DestroyImmediate(cd);
                }
            }
        }

        /// <summary>
        /// Returns whether a helper existed; the entry is removed at once, but Destroy is deferred,
        /// so the joint keeps acting until the frame ends, and physical properties are not
        /// restored.
        /// </summary>
        public bool RemoveObjectGrabJoint(GameObject gameObject)
        {
            if (m_objectGrabJoints.TryGetValue(gameObject, out GameObject grabJointObject))
            {
                GameObject.Destroy(grabJointObject);
                m_objectGrabJoints.Remove(gameObject);
                return true;
            }
            return false;
        }

        /** @brief Disable hand collider when a grasp is triggered. */
        public void DisableHandColliderFreeMotion(VG_HandStatus hand)
        {
            // Destroying the hand's tracker first drops the contacts it recorded; TryDisable then
            // clears the flag of whichever tracker recorded contact with each hand collider.
            if (hand.m_hand.TryGetComponent<VG_ColliderTest>(out VG_ColliderTest tracker)) {
                GameObject.DestroyImmediate(tracker);
            }
            
            Collider[] colliders = hand.m_hand.GetComponentsInChildren<Collider>();
            foreach (var c in colliders)
            {
                c.enabled = false;
                VG_ColliderTest.TryDisable(c);
            }

            // The root body is skipped; spherical joints lose limits on all three axes and
            // revolute joints on twist, and other joint types are left unchanged.
            ArticulationBody[] articulationBodies = hand.m_hand.GetComponentsInChildren<ArticulationBody>();
            foreach (var ab in articulationBodies)
            {
                if(ab.isRoot) continue;
                if (ab.jointType == ArticulationJointType.SphericalJoint)
                {
                    ab.twistLock = ArticulationDofLock.FreeMotion;
                    ab.swingYLock = ArticulationDofLock.FreeMotion;
                    ab.swingZLock = ArticulationDofLock.FreeMotion;
                }
                else if (ab.jointType == ArticulationJointType.RevoluteJoint)
                {
                    ab.twistLock = ArticulationDofLock.FreeMotion;
                }
            }
        }

        /** @brief Enable hand collider when the hand is emptied. */
        public void EnableHandColliderLimitMotion(VG_HandStatus hand)
        {
            // Mirrors DisableHandColliderFreeMotion: a HAND tracker is added if missing, all child
            // colliders are enabled, and locks are set to LimitedMotion whatever they were before.
            if (!hand.m_hand.TryGetComponent<VG_ColliderTest>(out VG_ColliderTest _)) {
                VG_ColliderTest cp = hand.m_hand.gameObject.AddComponent<VG_ColliderTest>();
                cp.m_objectType = VG_ColliderTest.ObjectType.HAND;
            }

            Collider[] colliders = hand.m_hand.GetComponentsInChildren<Collider>();
            foreach (var c in colliders)
            {
                c.enabled = true;
            }

            ArticulationBody[] articulationBodies = hand.m_hand.GetComponentsInChildren<ArticulationBody>();
            foreach (var ab in articulationBodies)
            {
                if(ab.isRoot) continue;
                if (ab.jointType == ArticulationJointType.SphericalJoint)
                {
                    ab.twistLock = ArticulationDofLock.LimitedMotion;
                    ab.swingYLock = ArticulationDofLock.LimitedMotion;
                    ab.swingZLock = ArticulationDofLock.LimitedMotion;
                }
                else if (ab.jointType == ArticulationJointType.RevoluteJoint)
                {
                    ab.twistLock = ArticulationDofLock.LimitedMotion;
                }
            }
        }
    }
}
