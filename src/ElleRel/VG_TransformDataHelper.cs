/*
 * Copies a Unity transform's identity, pose, joint limits and grasp settings into a native
 * transform-data record created through VG_SelectionInterface. FillTransformDataFromObject runs
 * the full pass: it fills the pose, then the articulation, then the interaction settings. The rig
 * and origin fillers write only identity fields and a matrix. Every matrix goes through one static
 * buffer, aMatrix, which hMatrix wraps, so Init has to run before any pose is sent, and each
 * setter overwrites that buffer before passing hMatrix.ptr on. Axes and pivots set one component
 * at a time have their x component negated.
 */
using ElleRel.Helpers;
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Assertions;
using ElleRel.Core;

namespace ElleRel
{
    internal class VG_TransformDataHelper
    {
        /// <summary>
        /// Column-major matches the copy loops below, because Unity's Matrix4x4 indexer reads
        /// element i as row i % 4, column i / 4. As a result, aMatrix[12..14] hold the translation.
        /// </summary>
        internal static int UNITY_MATRIX = MatrixType.MATRIX_LHS | MatrixType.MATRIX_COLMAJ;
        internal static VG_InteractionType DEFAULT_INTERACTION_TYPE = VG_InteractionType.TRIGGER_GRASP;
        internal static VG_SynthesisMethod DEFAULT_SYNTHESIS_METHOD = VG_SynthesisMethod.DYNAMIC_GRASP;
        internal static float DEFAULT_THROW_VELOCITY_SCALE = 2.0f;
        internal static float DEFAULT_THROW_ANGULAR_VELOCITY_SCALE = 1.0f;

        internal static IntPtr CreateDefaultTransformData()
        {
            IntPtr t = VG_SelectionInterface.DLLvgsTransformDataCreate();
            VG_SelectionInterface.DLLvgsTransformDataSetMatrixType(t, UNITY_MATRIX);
            return t;
        }

        internal static void FillTransformDataPivotParams(IntPtr t, Vector3 pivotPosition, Quaternion pivotRotation)
        {
            // In VG LHS, x-axis flips!
            Vector3 z = pivotRotation * Vector3.forward;
            Vector3 y = pivotRotation * Vector3.up;
            // Sends the rotated forward vector as the primary axis and the rotated up vector as
            // the secondary axis. With identity rotation and pivot (1, 2, 3), native code gets
            // axis (0, 0, 1), axis2 (0, 1, 0) and pivot (-1, 2, 3).
            VG_SelectionInterface.DLLvgsTransformDataSetArticulationAxis(t, -z.x, z.y, z.z);
            VG_SelectionInterface.DLLvgsTransformDataSetArticulationAxis2(t, -y.x, y.y, y.z);
            VG_SelectionInterface.DLLvgsTransformDataSetArticulationPivot(t, -pivotPosition.x, pivotPosition.y, pivotPosition.z);
        }

        internal static void FillTransformDataLimitParams(IntPtr t, VG_JointType jointType, Vector2 limit, Vector2 limit2)
        {
            // Rotation and cone limits arrive in degrees and are sent in radians, so (-90, 90)
            // becomes about (-1.571, 1.571).
            if (jointType == VG_JointType.ROTATION || jointType == VG_JointType.CONE)
            {
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationRange(t, limit.x * Mathf.Deg2Rad, limit.y * Mathf.Deg2Rad);
            }
            else if (jointType == VG_JointType.PLANAR)
            {
                // Planar limits are negated and swapped, which keeps the lower bound first: (0.1,
                // 0.5) is sent as (-0.5, -0.1).
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationRange(t, -limit.y, -limit.x);
            }
            else
            {
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationRange(t, limit.x, limit.y);
            }
            // This zero has to be written before the planar branch below, which reuses the
            // velocity slot for limit2.x. In the other order, the zero would erase the planar
            // value.
            VG_SelectionInterface.DLLvgsTransformDataSetArticulationVelocity(t, 0.0f);  // deprecated

            // Different dimensions for PLANAR
            if (jointType == VG_JointType.PLANAR)
            {
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationVelocity(t, limit2.x);
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationScrewRate(t, limit2.y);
            }
        }
        internal static void FillTransformDataFromArticulation(IntPtr t, VG_ArticulationBase articulation)
        {
            // Init runs before ToPQ and before any m_ field is read, so the pivot and limits come
            // from the initialized component.
            articulation.Init();
            articulation.ToPQ(out Vector3 pivotP, out Quaternion pivotQ);
            VG_SelectionInterface.DLLvgsTransformDataSetArticulationType(t, (int)articulation.m_type);
            VG_SelectionInterface.DLLvgsTransformDataSetArticulationMotionType(t, (int)articulation.m_motionType);

            FillTransformDataPivotParams(t, pivotP, pivotQ);
            FillTransformDataLimitParams(t, articulation.m_type, new Vector2(articulation.m_min, articulation.m_max),
                                                                new Vector2(articulation.m_min2, articulation.m_max2));
            // Only rotation joints take m_screwRate here. A planar joint already got its screw
            // rate from m_max2 through limit2.y.
            if (articulation.m_type == VG_JointType.ROTATION)
            {
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationScrewRate(t, articulation.m_screwRate);
            }
            VG_SelectionInterface.DLLvgsTransformDataSetUserSpecifiedJointCenter(t, articulation.IsJointCenterSpecified());
            VG_SelectionInterface.DLLvgsTransformDataSetAffordance(t, articulation.GetAffordance());
        }

        /// <summary>
        /// Returns true for rigidbodies that are not kinematic and for articulation bodies.
        /// </summary>
        internal static bool IsPhysicalObject(Transform obj)
        {
            // A kinematic Rigidbody fails this test, but the object still counts as physical if it
            // also has an ArticulationBody.
            if (obj.TryGetComponent<Rigidbody>(out Rigidbody rb) && !rb.isKinematic)
            {
                // does not matter whether there is a joint, it is a physical object, so a JOINT cannot drift and be FLOATING
                return true;
            }
            return obj.TryGetComponent<ArticulationBody>(out _);
        }
        internal static void FillTransformDataFromArticulation(IntPtr t, Transform obj, bool isObject)
        {
            // External specification through VG_Articulation
            VG_ArticulationBase articulation = obj.GetEnabledComponent<VG_ArticulationBase>(true);
            // Even with an articulation component present, a physical body takes precedence.
            // Whatever m_type says, the record is registered as FLOATING with an up axis, a zero
            // pivot, zero range and velocity, and the translate affordance. The warning is logged
            // only when m_type was something other than FLOATING.
            if (articulation != null)
            {
                // check that this object is a physical object
                if (IsPhysicalObject(obj))
                {
                    if (articulation.m_type != VG_JointType.FLOATING)
                    {
                        VG_Debug.LogWarning("Object " + obj.name + " has ArticulationBody or Rigidbody, "
                                                    + "so though VG_Articulation is " + articulation.m_type 
                                                    + " can only register FLOATING type.");
                    }
                    Vector3 aOfFloating = Vector3.up;
                    VG_SelectionInterface.DLLvgsTransformDataSetArticulationType(t, (int)VG_JointType.FLOATING);
                    VG_SelectionInterface.DLLvgsTransformDataSetArticulationAxis(t, -aOfFloating.x, aOfFloating.y, aOfFloating.z);  // LHS
                    VG_SelectionInterface.DLLvgsTransformDataSetArticulationPivot(t, 0, 0, 0);    // no pivot: this is just the 0.
                    VG_SelectionInterface.DLLvgsTransformDataSetArticulationRange(t, 0, 0);  // also not used. 
                    VG_SelectionInterface.DLLvgsTransformDataSetArticulationVelocity(t, 0);
                    VG_SelectionInterface.DLLvgsTransformDataSetUserSpecifiedJointCenter(t, false);
                    VG_SelectionInterface.DLLvgsTransformDataSetAffordance(t, VG_Affordances.VG_AFFORD_TRANSLATE);
                }
                else
                {
                    FillTransformDataFromArticulation(t, articulation);
                }
            }
            else
            {
                // default: UI elements behavior for FLOATING articulated objects
                Vector3 aOfFloating = Vector3.up;
                // Without an articulation component, an object that has a MeshRenderer becomes
                // FLOATING. Anything else becomes ROOT.
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationType(t, (isObject && obj.TryGetComponent<MeshRenderer>(out _)) ? (int)VG_JointType.FLOATING : (int)VG_JointType.ROOT);
                // This check runs second and overwrites the type just set, so a physical body
                // turns a ROOT into FLOATING.
                if (IsPhysicalObject(obj))
                {
                    VG_SelectionInterface.DLLvgsTransformDataSetArticulationType(t, (int)VG_JointType.FLOATING);
                }
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationAxis(t, -aOfFloating.x, aOfFloating.y, aOfFloating.z);  // LHS
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationPivot(t, 0, 0, 0);    // no pivot: this is just the 0.
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationRange(t, 0, 0);  // also not used. 
                VG_SelectionInterface.DLLvgsTransformDataSetArticulationVelocity(t, 0);
                VG_SelectionInterface.DLLvgsTransformDataSetUserSpecifiedJointCenter(t, false);
                VG_SelectionInterface.DLLvgsTransformDataSetAffordance(t, VG_Affordances.VG_AFFORD_TRANSLATE);
            }
        }

        internal static void FillTransformDataFromObject(IntPtr t, Transform obj, bool useTScale = false)
        {
            // Instance ids serve as both record ids and parent links, and -1 marks a transform
            // with no parent.
            VG_SelectionInterface.DLLvgsTransformDataSetId(t, obj.GetInstanceID());
            // The cleaned name is copied into a fresh AllocCoTaskMem block, and that pointer goes
            // straight to native code.
            VG_SelectionInterface.DLLvgsTransformDataSetObjectName(t, ConversionHelper.StringToByteArray(obj.name, true));
            VG_SelectionInterface.DLLvgsTransformDataSetParentId(t, (obj.parent == null) ? -1 : obj.parent.GetInstanceID());
            VG_SelectionInterface.DLLvgsTransformDataSetMatrixType(t, UNITY_MATRIX);
            FillTransformDataPoseFromObject(t, obj, useTScale);  // Gets updated with final state!!! Hence Updating script orders is relevant!!!
            FillTransformDataFromArticulation(t, obj, UnityHelper.IsObject(obj));

            // Behavior selection
            if (!obj.TryGetComponent<VG_Interactable>(out VG_Interactable interactable))
            {
                VG_SelectionInterface.DLLvgsTransformDataSetInteractionType(t, (int)DEFAULT_INTERACTION_TYPE);
                VG_SelectionInterface.DLLvgsTransformDataSetSynthesisMethod(t, (int)DEFAULT_SYNTHESIS_METHOD);
                VG_SelectionInterface.DLLvgsTransformDataSetThrowVelocityScale(t, DEFAULT_THROW_VELOCITY_SCALE);
                VG_SelectionInterface.DLLvgsTransformDataSetThrowAngularVelocityScale(t, DEFAULT_THROW_ANGULAR_VELOCITY_SCALE);
            }
            else
            {
                VG_SelectionInterface.DLLvgsTransformDataSetInteractionType(t, (int)interactable.m_interactionType);
                // JUMP_PRIMARY_GRASP gets static grasp synthesis, and every other interaction type
                // gets dynamic synthesis.
                VG_SelectionInterface.DLLvgsTransformDataSetSynthesisMethod(t, (interactable.m_interactionType == VG_InteractionType.JUMP_PRIMARY_GRASP)
                                                                ? (int)VG_SynthesisMethod.STATIC_GRASP
                                                                : (int)VG_SynthesisMethod.DYNAMIC_GRASP);
                VG_SelectionInterface.DLLvgsTransformDataSetThrowVelocityScale(t, interactable.m_throwVelocityScale);
                VG_SelectionInterface.DLLvgsTransformDataSetThrowAngularVelocityScale(t, interactable.m_throwAngularVelocityScale);
            }

            // Push? this one needs to override the interactiontype. 
            VG_ArticulationBase articulation = obj.GetEnabledComponent<VG_ArticulationBase>(true);
            // This runs after both branches above, so a pushable articulation replaces whatever
            // interaction type they chose. Placed earlier, it would be overwritten by them.
            if (articulation != null && articulation.IsPushable())
            {
                VG_SelectionInterface.DLLvgsTransformDataSetInteractionType(t, (int)VG_InteractionType.PUSH_GRASP);
            }
        }

        internal static void FillTransformDataFromOrigin(IntPtr t, Transform obj)
        {
            VG_SelectionInterface.DLLvgsTransformDataSetMatrixType(t, UNITY_MATRIX);
            Matrix4x4 unityMatrix = Matrix4x4.identity;
            // When obj is null, the identity matrix is sent. Otherwise TRS uses unit scale, and
            // row 3 is replaced by the lossy scale with x negated. For example, scale (2, 1, 1)
            // puts (-2, 1, 1) in the first three entries of the bottom row.
            if (obj != null)
            {
                unityMatrix = Matrix4x4.TRS(obj.position, obj.rotation, Vector3.one);  // assume articulation pivot does not include scale.
                var s = obj.lossyScale.TrimEpsilon();
                s.x = -s.x;
                unityMatrix.SetRow(3, s);
            }
            for (int i = 0; i < 16; ++i) { aMatrix[i] = unityMatrix[i]; }
            VG_SelectionInterface.DLLvgsTransformDataSetMatrix(t, hMatrix.ptr);
        }

        /// <summary>
        /// A nonzero parentId overrides the hierarchy parent, because an instance id is never 0;
        /// otherwise -1 marks a root.
        /// </summary>
        internal static void FillTransformDataFromRig(IntPtr t, Transform obj, int parentId = 0)
        {
            VG_SelectionInterface.DLLvgsTransformDataSetId(t, obj.GetInstanceID());
            // Unlike FillTransformDataFromObject, the name is not cleaned, so it skips the
            // IsAlphaNum check and the rename to "unknown".
            VG_SelectionInterface.DLLvgsTransformDataSetObjectName(t, ConversionHelper.StringToByteArray(obj.name));
            VG_SelectionInterface.DLLvgsTransformDataSetParentId(t, parentId != 0 ?  parentId : (obj.parent == null) ? -1 : obj.parent.GetInstanceID());
            VG_SelectionInterface.DLLvgsTransformDataSetMatrixType(t, UNITY_MATRIX);
            // Rig records carry no scale row: the bottom row stays as TRS builds it.
            Matrix4x4 unityMatrix = Matrix4x4.TRS(obj.position.TrimEpsilon(), obj.rotation, Vector3.one);  // assume articulation pivot does not include scale.
            for (int i = 0; i < 16; ++i) { aMatrix[i] = unityMatrix[i]; }
            VG_SelectionInterface.DLLvgsTransformDataSetMatrix(t, hMatrix.ptr);
        }

        internal static IntPtr CreateTransformDataFromRig(Transform obj, int parentId = 0)
        {
            IntPtr t = VG_TransformDataHelper.CreateDefaultTransformData();
            VG_TransformDataHelper.FillTransformDataFromRig(t, obj, parentId);
            return t;
        }

        // Testing helpers
        internal static string ToString(IntPtr t)
        {
            // Reads the matrix back from the record rather than from a transform, so it reports
            // what native code holds.
            Matrix4x4 matrix = ElleRel.Helpers.UnityHelper.ToMatrix(VG_SelectionInterface.DLLvgsTransformDataGetMatrix(t));
            return "(" + matrix.ToPositionString() + ", " + matrix.ToQuaternionString() + ")";
        }

        // Static initialization / reset
        static float[] aMatrix = new float[16];
        static HandleHelper<float> hMatrix;
        /// <summary>
        /// Calling Init again builds a new HandleHelper over the same aMatrix array.
        /// </summary>
        internal static void Init()
        {
            // Unity initialization of the data structure
            hMatrix = new HandleHelper<float>(aMatrix, 1);
        }

        /// <summary>
        /// This is used for testing.
        /// </summary>
        internal static void FillTransformDataPose(IntPtr t, Matrix4x4 matrix, bool useTScale)
        {
            // Unlike FillTransformDataFromOrigin, the scale written into row 3 keeps its x sign.
            if (useTScale)
            {
                matrix.SetRow(3, matrix.lossyScale.TrimEpsilon());
            }

            for (int i = 0; i < 16; ++i)
            {
                aMatrix[i] = matrix[i];
            }
            VG_SelectionInterface.DLLvgsTransformDataSetMatrix(t, hMatrix.ptr);
        }

        /// <summary>
        /// FillTransformDataPose's parameter of the same name hides this field, so only
        /// FillTransformDataPoseFromObject writes it, and it is overwritten on every call.
        /// </summary>
        static Matrix4x4 matrix;
        internal static void FillTransformDataPoseFromObject(IntPtr t, Transform obj, bool useTScale = false) 
        {
            // With useTScale false, the bottom row stays (0, 0, 0, 1), so native code gets
            // position and rotation only. With it true, the first three entries of that row carry
            // the lossy scale.
            matrix = Matrix4x4.TRS(obj.position, obj.rotation, Vector3.one);
            if (useTScale)
            {
                matrix.SetRow(3, obj.lossyScale.TrimEpsilon());
                // Scale must be SIGNED here ... no easy way to retreive it.
            }

            for (int i = 0; i < 16; ++i) { aMatrix[i] = matrix[i]; }
            
            VG_SelectionInterface.DLLvgsTransformDataSetMatrix(t, hMatrix.ptr);
        }
    }
}
