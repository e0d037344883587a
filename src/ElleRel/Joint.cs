using UnityEngine;

namespace ElleRel
{
    /// <summary>
    /// Joint helpers between Unity's physics joints and the SDK's joint types.
    /// </summary>
    internal static class Joint
    {
        /// <summary>
        /// The joint type of a non-root ArticulationBody: Revolute gives REVOLUTE, Spherical CONE,
        /// Prismatic PRISMATIC, Fixed FIXED; anything else is FLOATING.
        /// </summary>
        internal static VG_JointType GetJointTypeArticulationBody(ArticulationJointType jointType)
        {
            switch (jointType)
            {
                case ArticulationJointType.RevoluteJoint:
                    return VG_JointType.REVOLUTE;
                case ArticulationJointType.SphericalJoint:
                    return VG_JointType.CONE;
                case ArticulationJointType.PrismaticJoint:
                    return VG_JointType.PRISMATIC;
                case ArticulationJointType.FixedJoint:
                    return VG_JointType.FIXED;
                default:
                    return VG_JointType.FLOATING;
            }
        }
    }
}
