// Stand-in for the Unity engine's physics components (UnityEngine), written for this program:
// rigid and articulation bodies, joints and colliders as the program uses them. There is no
// physics simulation: bodies keep their settings and velocities, MovePosition/MoveRotation move
// the body's Transform (a body joined to it by a FixedJoint moves along).
using System;

namespace UnityEngine
{
    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezeAll = 126
    }

    public enum RigidbodyInterpolation
    {
        None = 0,
        Interpolate = 1
    }

    public enum CollisionDetectionMode
    {
        Discrete = 0
    }

    public enum ArticulationJointType
    {
        FixedJoint = 0,
        PrismaticJoint = 1,
        RevoluteJoint = 2,
        SphericalJoint = 3
    }

    public enum ArticulationDofLock
    {
        LockedMotion = 0,
        LimitedMotion = 1,
        FreeMotion = 2
    }

    /// <summary>A rigid body: its settings and velocities; moved through its Transform.</summary>
    public partial class Rigidbody : Component
    {
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; } = 0f;
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool isKinematic { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public RigidbodyConstraints constraints { get; set; } = RigidbodyConstraints.None;
        public RigidbodyInterpolation interpolation { get; set; } = RigidbodyInterpolation.None;
        public CollisionDetectionMode collisionDetectionMode { get; set; } = CollisionDetectionMode.Discrete;

        /// <summary>Moves the body to a world position.</summary>
        public void MovePosition(Vector3 position)
        {
            FixedJoint.Move(this, () => transform.position = position);
        }

        /// <summary>Turns the body to a world rotation.</summary>
        public void MoveRotation(Quaternion rot)
        {
            FixedJoint.Move(this, () => transform.rotation = rot);
        }
    }

    /// <summary>A body of an articulation: the nearest body among its ancestors is its parent link.</summary>
    public partial class ArticulationBody : Behaviour
    {
        public float mass { get; set; } = 1f;
        public float linearDamping { get; set; } = 0.05f;
        public float angularDamping { get; set; } = 0.05f;
        public bool useGravity { get; set; } = true;
        public bool immovable { get; set; }
        public Vector3 linearVelocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public CollisionDetectionMode collisionDetectionMode { get; set; } = CollisionDetectionMode.Discrete;
        public ArticulationJointType jointType { get; set; } = ArticulationJointType.FixedJoint;
        public Vector3 anchorPosition { get; set; }
        public Quaternion anchorRotation { get; set; } = Quaternion.identity;
        public ArticulationDofLock twistLock { get; set; } = ArticulationDofLock.LockedMotion;
        public ArticulationDofLock swingYLock { get; set; } = ArticulationDofLock.LockedMotion;
        public ArticulationDofLock swingZLock { get; set; } = ArticulationDofLock.LockedMotion;

        /// <summary>True when no ancestor holds an enabled ArticulationBody.</summary>
        public bool isRoot
        {
            get
            {
                for (Transform t = transform.parent; t != null; t = t.parent)
                {
                    if (t.TryGetComponent<ArticulationBody>(out ArticulationBody body) && body.enabled)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
    }

    /// <summary>A joint from this body to a connected rigid or articulation body.</summary>
    public partial class Joint : Component
    {
        public Vector3 anchor { get; set; }
        public Rigidbody connectedBody { get; set; }
        public ArticulationBody connectedArticulationBody { get; set; }
        public bool enablePreprocessing { get; set; } = true;
    }

    public partial class FixedJoint : Joint
    {
        /// <summary>The connected body and its pose in this body's frame when it was first moved with it.</summary>
        private Rigidbody m_held;
        private Matrix4x4 m_heldPose;

        /// <summary>Runs a move of body; the rigid bodies its fixed joints connect keep their pose relative to it.</summary>
        internal static void Move(Rigidbody body, Action move)
        {
            FixedJoint[] joints = body.GetComponents<FixedJoint>();
            foreach (FixedJoint joint in joints)
            {
                if (joint.connectedBody != null && joint.connectedBody != joint.m_held)
                {
                    joint.m_held = joint.connectedBody;
                    joint.m_heldPose = body.transform.worldToLocalMatrix * joint.m_held.transform.localToWorldMatrix;
                }
            }
            move();
            foreach (FixedJoint joint in joints)
            {
                if (joint.connectedBody != null)
                {
                    Matrix4x4 pose = body.transform.localToWorldMatrix * joint.m_heldPose;
                    joint.connectedBody.transform.SetPositionAndRotation(pose.GetColumn(3), pose.rotation);
                }
            }
        }
    }

    /// <summary>A sphere-shaped collider (the collider of a sphere primitive).</summary>
    public partial class SphereCollider : Collider
    {
        public float radius { get; set; } = 0.5f;
    }

    /// <summary>A box-shaped collider (the collider of a cube primitive).</summary>
    public partial class BoxCollider : Collider
    {
    }

    /// <summary>What a collision message carries: the other collider.</summary>
    public partial class Collision
    {
        public Collider collider { get; }
    }
}
