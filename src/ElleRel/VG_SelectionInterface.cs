/*
 * Declares the managed bindings to the native "ellerel-selection" library and connects its
 * diagnostic output back into managed code. Each extern is a static P/Invoke declaration; the
 * runtime loads the library and looks up the export on the first call, so a wrong name shows up
 * then as a load or entry-point exception, not when the class is loaded. Strings, matrices, meshes
 * and arrays cross as IntPtr, so callers allocate, fill and free that memory themselves.
 * Variable-length results use count-then-fill pairs. Initialize, overriding the base Interface
 * class, registers the callback delegate held in a static field and then names the log file.
 */
using System;
using System.Runtime.InteropServices;
using UnityEngine;
using ElleRel.Pinvoke;
using ElleRel.Helpers;
using ElleRel.Defines;

namespace ElleRel
{
    /// <summary>
    /// Binds the entry points of the native "ellerel-selection" library. Every extern here
    /// resolves by the explicit EntryPoint string, so renaming a C# method is harmless, but
    /// changing an EntryPoint or a parameter list must match the native export exactly.
    /// </summary>
    class VG_SelectionInterface : Interface
    {
#region DLL
        /// <summary>
        /// Creates a native transform-data record and returns a handle to it. Every handle made
        /// here needs a matching call to DLLvgsTransformDataDelete, because nothing in this class
        /// frees it.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataCreate")]
        internal static extern System.IntPtr DLLvgsTransformDataCreate();
        /// <summary>
        /// Counterpart of DLLvgsTransformDataCreate. The handle is passed by value, so the caller's
        /// IntPtr variable keeps its old value after this call, and the caller must stop using it
        /// for the setters and getters below.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataDelete")]
        internal static extern void DLLvgsTransformDataDelete(System.IntPtr transformData);
        /// <summary>
        /// Fills a caller-supplied block with nElements records. The nElements passed to
        /// DLLvgsTransformDataListDelete must equal the count used here.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataListCreate")]
        internal static extern void DLLvgsTransformDataListCreate(System.IntPtr list, int nElements);
        /// <summary>
        /// Takes the same caller-supplied block pointer and element count that were given to
        /// DLLvgsTransformDataListCreate. The memory behind the block came from the caller, not
        /// from this binding.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataListDelete")]
        internal static extern void DLLvgsTransformDataListDelete(System.IntPtr list, int nElements);

        /// <summary>
        /// Strings cross this boundary as IntPtr, not string. Callers marshal the text themselves
        /// and must keep the buffer valid for the whole call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetObjectName")]
        internal static extern void DLLvgsTransformDataSetObjectName(System.IntPtr transformData, System.IntPtr objectName);
        /// <summary>
        /// The name comes back as a raw pointer, not a string. Callers turn it into managed text
        /// with a Marshal.PtrToString method whose encoding matches the bytes passed to the setter
        /// above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetObjectName")]
        internal static extern System.IntPtr DLLvgsTransformDataGetObjectName(System.IntPtr transformData);
        /// <summary>
        /// System.UInt32 and uint are the same type in C#, so a hash returned by
        /// DLLvgsGetObjectHash can be stored on a record here with no conversion.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetObjectHash")]
        internal static extern void DLLvgsTransformDataSetObjectHash(System.IntPtr transformData, uint hash);
        /// <summary>
        /// Reads back the hash stored by the setter above as an unsigned 32-bit value, the same
        /// type the hash-keyed queries such as DLLvgsHasGrasps take.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetObjectHash")]
        internal static extern System.UInt32 DLLvgsTransformDataGetObjectHash(System.IntPtr transformData);
        /// <summary>
        /// The record id is a plain int. Most per-object calls further down take an int objectId or
        /// objectID.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetId")]
        internal static extern void DLLvgsTransformDataSetId(System.IntPtr transformData, int id);
        /// <summary>
        /// Reads back the int id stored by DLLvgsTransformDataSetId.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetId")]
        internal static extern int DLLvgsTransformDataGetId(System.IntPtr transformData);
        /// <summary>
        /// The matrix goes in as a pointer, so the caller marshals the values into unmanaged memory
        /// and keeps that memory valid until the call returns. How the matrix is interpreted is set
        /// separately through DLLvgsTransformDataSetMatrixType.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetMatrix")]
        internal static extern void DLLvgsTransformDataSetMatrix(System.IntPtr transformData, System.IntPtr matrix);
        /// <summary>
        /// Returns a pointer rather than a Matrix4x4, so the caller copies the values out, for
        /// example with Marshal.PtrToStructure, before the record is deleted.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetMatrix")]
        internal static extern IntPtr DLLvgsTransformDataGetMatrix(System.IntPtr transformData);
        /// <summary>
        /// The parent link is held as an int, in the same form as the record ids set through
        /// DLLvgsTransformDataSetId.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetParentId")]
        internal static extern void DLLvgsTransformDataSetParentId(System.IntPtr transformData, int parent_id);
        /// <summary>
        /// Reads back the int parent id stored by the setter above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetParentId")]
        internal static extern int DLLvgsTransformDataGetParentId(System.IntPtr transformData);
        /// <summary>
        /// Unlike most record fields, this one has only a setter in this class. The type is passed
        /// as a raw int.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetMatrixType")]
        internal static extern void DLLvgsTransformDataSetMatrixType(System.IntPtr transformData, int matrix_type);

        /// <summary>
        /// Takes the interaction type as an int, while DLLvgsSetInteractionTypeForObject takes
        /// VG_InteractionType. An enum marshals as its underlying integer, so a value such as
        /// VG_Interactable.m_interactionType is cast to int to be passed here.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetInteractionType")]
        internal static extern void DLLvgsTransformDataSetInteractionType(System.IntPtr transformData, int interaction_type);
        /// <summary>
        /// Returns the raw int. The caller casts it back to VG_InteractionType to compare it with
        /// the enum values.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetInteractionType")]
        internal static extern int DLLvgsTransformDataGetInteractionType(System.IntPtr transformData);
        /// <summary>
        /// The synthesis method is passed as an int here, while the scene-wide and per-object
        /// setters further down take VG_SynthesisMethod.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetSynthesisMethod")]
        internal static extern void DLLvgsTransformDataSetSynthesisMethod(System.IntPtr transformData, int synthesis_method);
        /// <summary>
        /// Reads back the int synthesis method stored by the setter above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetSynthesisMethod")]
        internal static extern int DLLvgsTransformDataGetSynthesisMethod(System.IntPtr transformData);
        /// <summary>
        /// Stores a per-record throw velocity scale. VG_Interactable's default for this value is 2,
        /// and the per-object setter DLLvgsSetThrowVelocityScaleForObject takes the same float.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetThrowVelocityScale")]
        internal static extern void DLLvgsTransformDataSetThrowVelocityScale(System.IntPtr transformData, float scale);
        /// <summary>
        /// Reads back the float stored by DLLvgsTransformDataSetThrowVelocityScale.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetThrowVelocityScale")]
        internal static extern float DLLvgsTransformDataGetThrowVelocityScale(System.IntPtr transformData);
        /// <summary>
        /// Stores the angular counterpart of the throw scale. VG_Interactable's default for this
        /// value is 1.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetThrowAngularVelocityScale")]
        internal static extern void DLLvgsTransformDataSetThrowAngularVelocityScale(System.IntPtr transformData, float scale);
        /// <summary>
        /// Reads back the angular throw scale stored by the setter above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetThrowAngularVelocityScale")]
        internal static extern float DLLvgsTransformDataGetThrowAngularVelocityScale(System.IntPtr transformData);
        /// <summary>
        /// A bool parameter with no MarshalAs attribute crosses P/Invoke as a 4-byte Win32 BOOL by
        /// default. Every bool in this class follows that default, so the native signatures must
        /// use a 4-byte type to match.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetUserSpecifiedJointCenter")]
        internal static extern void DLLvgsTransformDataSetUserSpecifiedJointCenter(System.IntPtr transformData, bool user_specified_joint_center);
        /// <summary>
        /// A bool return value uses the same 4-byte BOOL default, so any nonzero native result
        /// reads as true.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetUserSpecifiedJointCenter")]
        internal static extern bool DLLvgsTransformDataGetUserSpecifiedJointCenter(System.IntPtr transformData);
        /// <summary>
        /// Affordance is a raw int here, the same form DLLvgsSetObjectAffordance takes for an
        /// already registered object.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetAffordance")]
        internal static extern void DLLvgsTransformDataSetAffordance(System.IntPtr transformData, int affordance);
        /// <summary>
        /// Reads back the int affordance stored by the setter above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetAffordance")]
        internal static extern int DLLvgsTransformDataGetAffordance(System.IntPtr transformData);
        /// <summary>
        /// The articulation type is passed as an int, with no enum type in the signature.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationType")]
        internal static extern void DLLvgsTransformDataSetArticulationType(System.IntPtr transformData, int articulation_type);
        /// <summary>
        /// Reads back the int articulation type stored by the setter above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationType")]
        internal static extern int DLLvgsTransformDataGetArticulationType(System.IntPtr transformData);
        /// <summary>
        /// The motion type is stored separately from the articulation type above, also as a raw
        /// int.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationMotionType")]
        internal static extern void DLLvgsTransformDataSetArticulationMotionType(System.IntPtr transformData, int motion_type);
        /// <summary>
        /// Reads back the int motion type stored by the setter above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationMotionType")]
        internal static extern int DLLvgsTransformDataGetArticulationMotionType(System.IntPtr transformData);
        /// <summary>
        /// The axis components go in by value as three floats, unlike the getter below, which
        /// writes through ref parameters.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationAxis")]
        internal static extern void DLLvgsTransformDataSetArticulationAxis(System.IntPtr transformData, float x, float y, float z);
        /// <summary>
        /// The axis is returned through three ref floats, so the caller must pass initialised
        /// variables. The same pattern holds for Axis2, Pivot and Range.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationAxis")]
        internal static extern void DLLvgsTransformDataGetArticulationAxis(System.IntPtr transformData, ref float x, ref float y, ref float z);
        /// <summary>
        /// Second axis, with the same three-float by-value form as the first axis setter.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationAxis2")]
        internal static extern void DLLvgsTransformDataSetArticulationAxis2(System.IntPtr transformData, float x, float y, float z);
        /// <summary>
        /// Writes the second axis through three ref floats, in the same pattern as
        /// DLLvgsTransformDataGetArticulationAxis.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationAxis2")]
        internal static extern void DLLvgsTransformDataGetArticulationAxis2(System.IntPtr transformData, ref float x, ref float y, ref float z);
        /// <summary>
        /// The pivot is passed as three floats by value, the same form as the axes.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationPivot")]
        internal static extern void DLLvgsTransformDataSetArticulationPivot(System.IntPtr transformData, float x, float y, float z);
        /// <summary>
        /// Writes the pivot through three ref floats, in the same pattern as the axis getters.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationPivot")]
        internal static extern void DLLvgsTransformDataGetArticulationPivot(System.IntPtr transformData, ref float x, ref float y, ref float z);
        /// <summary>
        /// The range is passed as a min and max pair. Any ordering rule between them is decided on
        /// the native side.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationRange")]
        internal static extern void DLLvgsTransformDataSetArticulationRange(System.IntPtr transformData, float min, float max);
        /// <summary>
        /// Writes min and max through two ref floats, in the same order the setter above takes
        /// them.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationRange")]
        internal static extern void DLLvgsTransformDataGetArticulationRange(System.IntPtr transformData, ref float min, ref float max);
        /// <summary>
        /// In this pair the getter comes before the setter. The velocity is returned directly as a
        /// float, not through a ref parameter.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationVelocity")]
        internal static extern float DLLvgsTransformDataGetArticulationVelocity(System.IntPtr transformData);
        /// <summary>
        /// Stores one float velocity on the record.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationVelocity")]
        internal static extern void DLLvgsTransformDataSetArticulationVelocity(System.IntPtr transformData, float v);
        /// <summary>
        /// Screw rate read directly as a float. An object that is already registered has its own
        /// setter, DLLvgsSetObjectScrewRate.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataGetArticulationScrewRate")]
        internal static extern float DLLvgsTransformDataGetArticulationScrewRate(System.IntPtr transformData);
        /// <summary>
        /// Stores the screw rate on the record before registration, as one float.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTransformDataSetArticulationScrewRate")]
        internal static extern void DLLvgsTransformDataSetArticulationScrewRate(System.IntPtr transformData, float rate);

        /// <summary>
        /// Initialize passes the pointer made from m_debugCallback. A function pointer from
        /// Marshal.GetFunctionPointerForDelegate is only valid while its delegate is alive, and the
        /// static readonly field keeps it alive.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetDebugFunction")]
        internal static extern void DLLvgsSetDebugFunction(System.IntPtr fp);
        /// <summary>
        /// Initialize calls this right after the callback is set, with a name produced by
        /// ConversionHelper.StringToByteArray.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetDebugFile")]
        internal static extern void DLLvgsSetDebugFile(System.IntPtr filename);
        /// <summary>
        /// Takes the directory as a pointer to text, the same way as the file-name setter.
        /// Initialize sets only the file name.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetDebugPath")]
        internal static extern void DLLvgsSetDebugPath(System.IntPtr path);

        /// <summary>
        /// The target file name crosses as a pointer. The result is a VG_IReturnCode, so callers
        /// test it against SUCCESS rather than against a bool.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSaveScene")]
        internal static extern VG_IReturnCode DLLvgsSaveScene(System.IntPtr scene_file);
        /// <summary>
        /// Takes a pointer to a contiguous block of transforms and an unsigned count. The count
        /// must not exceed the number of elements in the block.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsCheckTransformData")]
        internal static extern VG_IReturnCode DLLvgsCheckTransformData(System.IntPtr transforms, System.UInt32 numTransforms);
        /// <summary>
        /// The mesh arrays go in as raw pointers, each with an element count and a vertex_stride.
        /// The stride has to describe the real vertex layout, or the native reader walks the buffer
        /// at wrong offsets. The same layout rules apply to the export, fit, register and avatar
        /// calls below.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectHash")]
        internal static extern System.UInt32 DLLvgsGetObjectHash(System.IntPtr transform, System.IntPtr vertices, System.UInt32 num_vertices, System.IntPtr indices, System.UInt32 num_indices, System.UInt32 vertex_stride);
        /// <summary>
        /// Has the same mesh parameters as DLLvgsGetObjectHash, plus flipPoly and with_hash, both
        /// passed as 4-byte BOOLs.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsExportOBJ")]
        internal static extern VG_IReturnCode DLLvgsExportOBJ(System.IntPtr transform, System.IntPtr vertices, System.UInt32 num_vertices, System.IntPtr indices, System.UInt32 num_indices, System.UInt32 vertex_stride, bool flipPoly, bool with_hash);

        /// <summary>
        /// Has the same mesh and flipPoly arguments as the export call, but without with_hash. Its
        /// result is a return code, not a hash.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsFitRootBoxForUnbakedObject")]
        internal static extern VG_IReturnCode DLLvgsFitRootBoxForUnbakedObject(System.IntPtr transform, System.IntPtr vertices, System.UInt32 num_vertices, System.IntPtr indices, System.UInt32 num_indices, System.UInt32 vertex_stride, bool flipPoly);

        /// <summary>
        /// The engine is initialised with the size of one scene unit in meters. For example, a
        /// scene measured in centimeters would pass 0.01.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsInitialize")]
        internal static extern VG_IReturnCode DLLvgsInitialize(float unit_in_meters);
        /// <summary>
        /// Returns a pointer to native text, not a managed string. The dirty flag is passed
        /// straight through.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetVersion")]
        internal static extern System.IntPtr DLLvgsGetVersion(bool dirty);
        /// <summary>
        /// Registers a contiguous block of transform records with an unsigned count, in the same
        /// form DLLvgsCheckTransformData takes. The count must not exceed the records in the block.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRegisterObjects")]
        internal static extern VG_IReturnCode DLLvgsRegisterObjects(System.IntPtr transforms, System.UInt32 numTransforms);
        /// <summary>
        /// Has the same transforms-plus-count signature as DLLvgsRegisterObjects, so the same block
        /// can be passed to either call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRegisterObjectsOnline")]
        internal static extern VG_IReturnCode DLLvgsRegisterObjectsOnline(System.IntPtr transforms, System.UInt32 numTransforms);
        /// <summary>
        /// Registers one transform together with its mesh. createPhysical is the only extra flag
        /// compared with the fit call above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRegisterObjectMeshData")]
        internal static extern VG_IReturnCode DLLvgsRegisterObjectMeshData(System.IntPtr transform, System.IntPtr vertices, System.UInt32 num_vertices, System.IntPtr indices, System.UInt32 num_indices, System.UInt32 vertex_stride, bool flipPoly, bool createPhysical);
        /// <summary>
        /// Takes only the object id. No other data is passed with it.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsDeleteObjectAndDownstream")]
        internal static extern VG_IReturnCode DLLvgsDeleteObjectAndDownstream(int objectID);
        /// <summary>
        /// Avatar registration has several steps. First the joints and mesh go in under avatarID,
        /// then skin clusters are added per joint, and finally DLLvgsCompleteAvatarRegistration is
        /// called with the same avatarID.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRegisterAvatarFromData")]
        internal static extern VG_IReturnCode DLLvgsRegisterAvatarFromData(int avatarID, VG_UrdfType urdf_type, System.IntPtr joints, System.UInt32 num_joints, System.IntPtr transform, System.IntPtr vertices, System.UInt32 num_vertices, System.IntPtr indices, System.UInt32 num_indices, System.UInt32 vertex_stride, bool flipPoly);
        /// <summary>
        /// Indices and weights are two parallel arrays of numIndices entries each.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRegisterSkinClusterFromData")]
        internal static extern VG_IReturnCode DLLvgsRegisterSkinClusterFromData(int avatarID, int jointID, System.IntPtr indices, System.IntPtr weights, int numIndices);
        /// <summary>
        /// This call closes the sequence started by DLLvgsRegisterAvatarFromData. The isRemote, saveDebugFile and
        /// mirrorHands flags are fixed at this point.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsCompleteAvatarRegistration")]
        internal static extern VG_IReturnCode DLLvgsCompleteAvatarRegistration(int avatarID, VG_AvatarInputType avatarInputType, bool isRemote, bool saveDebugFile, System.IntPtr urdf_proto_bin, bool mirrorHands);
        /// <summary>
        /// Takes the same avatarID used during registration and a single mirror flag, and returns a
        /// code that callers test against SUCCESS.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetAvatarMirrorHandControl")]
        internal static extern VG_IReturnCode DLLvgsSetAvatarMirrorHandControl(int avatarID, bool mirrorHand);
        /// <summary>
        /// Takes the avatarID used in the registration sequence, the same id the sensor, filter and
        /// grasp calls below use.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsUnRegisterAvatar")]
        internal static extern VG_IReturnCode DLLvgsUnRegisterAvatar(int avatarID);
        /// <summary>
        /// Creates a sensor for one hand from two sensor types. Both go in as VG_SensorType enums,
        /// which marshal as their underlying integers.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsCreateSensor")]
        internal static extern VG_IReturnCode DLLvgsCreateSensor(int avatarID, VG_SensorType sensor_type1, VG_SensorType sensor_type2, VG_HandSide handSide);
        /// <summary>
        /// The answer comes back as an int, not a bool, and is keyed by the object hash. The
        /// on-hand variants below are keyed by object and avatar IDs instead.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsHasGrasps")]
        internal static extern int DLLvgsHasGrasps(System.UInt32 objectHash);
        /// <summary>
        /// Returns an int, the same as DLLvgsHasGrasps, and takes the same unsigned object hash.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsHasPrimaryGrasps")]
        internal static extern int DLLvgsHasPrimaryGrasps(System.UInt32 objectHash);
        /// <summary>
        /// Unlike its int-returning neighbours, this one returns bool, so the 4-byte BOOL rule
        /// applies to its result.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsHasShapes")]
        internal static extern bool DLLvgsHasShapes(System.UInt32 objectHash);
        /// <summary>
        /// Keyed by objectID, avatarID and hand side rather than by hash. It returns an int, like
        /// the hash-keyed form.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsHasGraspsOnHand")]
        internal static extern int DLLvgsHasGraspsOnHand(int objectID, int avatarID, VG_HandSide handSide);
        /// <summary>
        /// The on-hand form of the primary-grasp query. It returns an int and takes the same keys
        /// as DLLvgsHasGraspsOnHand.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsHasPrimaryGraspsOnHand")]
        internal static extern int DLLvgsHasPrimaryGraspsOnHand(int objectID, int avatarID, VG_HandSide handSide);
        /// <summary>
        /// Returns void, so unlike most calls here it gives no return code to check.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRelease")]
        internal static extern void DLLvgsRelease();
        /// <summary>
        /// Takes no arguments and returns a VG_IReturnCode, so it acts on engine-wide state rather
        /// than on one avatar.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsUpdateMotionControllers")]
        internal static extern VG_IReturnCode DLLvgsUpdateMotionControllers();
        /// <summary>
        /// Switches calibration for one avatar on or off. The flag goes in as a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetCalibrationMode")]
        internal static extern VG_IReturnCode DLLvgsSetCalibrationMode(int avatarID, bool enabled);
        /// <summary>
        /// The finger-only counterpart of DLLvgsSetCalibrationMode, with the same avatarID and flag
        /// signature.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetFingerCalibrationMode")]
        internal static extern VG_IReturnCode DLLvgsSetFingerCalibrationMode(int avatarID, bool enabled);
        /// <summary>
        /// The offset goes in as a pointer, so the caller marshals it into unmanaged memory and
        /// keeps that memory valid for the call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetSensorLocalOffset")]
        internal static extern VG_IReturnCode DLLvgsSetSensorLocalOffset(int avatarID, VG_SensorType sensorType, System.IntPtr offset);
        /// <summary>
        /// Has the same shape as the local offset call: an avatar, a sensor type and a pointer to
        /// caller-owned data.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetSensorOrigin")]
        internal static extern VG_IReturnCode DLLvgsSetSensorOrigin(int avatarID, VG_SensorType sensorType, System.IntPtr origin);
        /// <summary>
        /// Four independent 4-byte BOOL flags in a fixed order: position, rotation, finger, grasp.
        /// Swapping two arguments still compiles, so check the argument order at each call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetSensorControlProfile")]
        internal static extern VG_IReturnCode DLLvgsSetSensorControlProfile(int avatarID, VG_SensorType sensorType, bool controlPos, bool controlRot, bool controlFinger, bool controlGrasp);
        /// <summary>
        /// The filter constants are passed as doubles, unlike most other tuning values here, which
        /// are floats.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsCreateStrengthFilter")]
        internal static extern VG_IReturnCode DLLvgsCreateStrengthFilter(int avatarID, System.Double p_const, System.Double r_const, System.Double q_const);
        /// <summary>
        /// Takes the same three double constants as DLLvgsCreateStrengthFilter, so a float value
        /// passed in is widened to double by the compiler.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsCreatePositionFilter")]
        internal static extern VG_IReturnCode DLLvgsCreatePositionFilter(int avatarID, System.Double p_const, System.Double r_const, System.Double q_const);
        /// <summary>
        /// Takes no avatar or object id, so the threshold applies engine-wide.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetTranslateSpeedThreshold")]
        internal static extern VG_IReturnCode DLLvgsSetTranslateSpeedThreshold(float speed);
        /// <summary>
        /// Engine-wide flag passed as a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetUseGlobalVelocity")]
        internal static extern VG_IReturnCode DLLvgsSetUseGlobalVelocity(bool useGlobalVelocity);
        /// <summary>
        /// Per-avatar setting. VG_FingerControlType marshals as its underlying integer.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetFingerControlType")]
        internal static extern VG_IReturnCode DLLvgsSetFingerControlType(int avatarID, VG_FingerControlType fingerBy);
        /// <summary>
        /// A single engine-wide float duration, with no avatar or hand argument.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetGestureDuration")]
        internal static extern VG_IReturnCode DLLvgsSetGestureDuration(float duration);
        /// <summary>
        /// The mode is a raw int, not an enum, so the caller must pass the numeric value the native
        /// side uses.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetInterpolationDurationInMode")]
        internal static extern VG_IReturnCode DLLvgsSetInterpolationDurationInMode(int mode, float duration);
        /// <summary>
        /// Keyed by hand side and fingerId with no avatar id. The offset goes in as three floats by
        /// value.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetLimbPositionOffset")]
        internal static extern VG_IReturnCode DLLvgsSetLimbPositionOffset(VG_HandSide handSide, int fingerId, float xOff, float yOff, float zOff);
        /// <summary>
        /// Engine-wide flag with no avatar or hand argument.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetFormingPushGesture")]
        internal static extern VG_IReturnCode DLLvgsSetFormingPushGesture(bool formingPushGesture);
        /// <summary>
        /// A single engine-wide float, the grasp-side counterpart of DLLvgsSetReleaseDelay.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetGraspDelay")]
        internal static extern VG_IReturnCode DLLvgsSetGraspDelay(float delay);
        /// <summary>
        /// A single engine-wide float, set separately from the grasp delay above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetReleaseDelay")]
        internal static extern VG_IReturnCode DLLvgsSetReleaseDelay(float delay);
        /// <summary>
        /// Turns one hand's sensor on or off for one avatar. The flag is a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetSensorActive")]
        internal static extern VG_IReturnCode DLLvgsSetSensorActive(int avatarID, VG_HandSide handSide, bool active);
        /// <summary>
        /// Keyed by wristID alone, unlike the avatar-plus-hand form below. The strength comes back
        /// directly as a float with no return code, so failures cannot be told apart from real
        /// values here.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetGrabStrengthFromHand")]
        internal static extern float DLLvgsGetGrabStrengthFromHand(int wristID);
        /// <summary>
        /// Returns the strength as a float directly. This call has no return code to check.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetGrabStrength")]
        internal static extern float DLLvgsGetGrabStrength(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// Like the strength getter above, returns a bare float with no return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetGrabStrengthVelocity")]
        internal static extern float DLLvgsGetGrabStrengthVelocity(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// Result crosses as a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsIsMissingSensorData")]
        internal static extern bool DLLvgsIsMissingSensorData(int avatarID, VG_HandSide handSide);

        /// <summary>
        /// The position goes in as three separate floats, so a Vector3 is passed as v.x, v.y, v.z.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetExternalPosition")]
        internal static extern VG_IReturnCode DLLvgsSetExternalPosition(int avatarID, VG_HandSide handSide, float x, float y, float z);
        /// <summary>
        /// The rotation goes in as four floats in x, y, z, w order, which matches the field order
        /// of a Unity Quaternion. For example, the identity rotation is (0, 0, 0, 1).
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetExternalRotation")]
        internal static extern VG_IReturnCode DLLvgsSetExternalRotation(int avatarID, VG_HandSide handSide, float x, float y, float z, float w);
        /// <summary>
        /// Sets one float grab strength for one hand. The reading counterpart is
        /// DLLvgsGetGrabStrength.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetExternalGrabStrength")]
        internal static extern VG_IReturnCode DLLvgsSetExternalGrabStrength(int avatarID, VG_HandSide handSide, float v);
        /// <summary>
        /// Passes an array of transforms with an explicit length. len must not be larger than the
        /// number of elements the pointer covers.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetExternalAvatarPoses")]
        internal static extern VG_IReturnCode DLLvgsSetExternalAvatarPoses(int avatarID, System.IntPtr transforms, uint len, bool setFingerPosition);
        /// <summary>
        /// Takes the same array-and-length form as DLLvgsSetExternalAvatarPoses, without the finger
        /// flag. len must not exceed the records the pointer covers.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetPhysicalHandTransforms")]
        internal static extern VG_IReturnCode DLLvgsSetPhysicalHandTransforms(int avatarID, System.IntPtr transforms, uint len);

        /// <summary>
        /// The output direction of the same array form. The native side writes up to len records
        /// into the caller's buffer, so the buffer must hold at least len.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetSensorHandTransforms")]
        internal static extern VG_IReturnCode DLLvgsGetSensorHandTransforms(int avatarID, System.IntPtr transforms, uint len);
        /// <summary>
        /// Both avatar IDs come back through ref ints, so both arguments must be valid variables
        /// even if only one side is used.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetSensorControlledAvatarID")]
        internal static extern VG_IReturnCode DLLvgsGetSensorControlledAvatarID(ref int avatarIDLeft, ref int avatarIDRight);
        /// <summary>
        /// This is the count half of a count-then-fill pair. The caller should size a buffer from
        /// this result before calling DLLvgsGetHandActors.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetHandActorsCount")]
        internal static extern int DLLvgsGetHandActorsCount(int avatarID);
        /// <summary>
        /// Fills the caller's collider buffer, which is sized from DLLvgsGetHandActorsCount for the
        /// same avatar, and returns an int rather than a return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetHandActors")]
        internal static extern int DLLvgsGetHandActors(int avatarID, System.IntPtr colliders);
        /// <summary>
        /// Gives the count used to size both buffers passed to DLLvgsGetHandJointAnchors.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetHandJointAnchorsCount")]
        internal static extern int DLLvgsGetHandJointAnchorsCount(int avatarID);
        /// <summary>
        /// Fills two buffers at once, joint anchors and parent anchors. Both must be sized from
        /// DLLvgsGetHandJointAnchorsCount.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetHandJointAnchors")]
        internal static extern int DLLvgsGetHandJointAnchors(int avatarID, System.IntPtr jointAnchors, System.IntPtr parentAnchors);

        /// <summary>
        /// Has the same two ref-int shape as DLLvgsGetSensorControlledAvatarID, so both arguments
        /// must be valid variables.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetReplayAvatarID")]
        internal static extern VG_IReturnCode DLLvgsGetReplayAvatarID(ref int avatarIDLeft, ref int avatarIDRight);
        /// <summary>
        /// Takes no arguments and returns a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsIsSensorReplaySuccess")]
        internal static extern bool DLLvgsIsSensorReplaySuccess();
        /// <summary>
        /// The file name and the object pose both cross as pointers to caller-owned memory that
        /// must stay valid for the call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsReplaySensorData")]
        internal static extern VG_IReturnCode DLLvgsReplaySensorData(System.IntPtr sensor_data_file, int avatarID, System.IntPtr objectPose);
        /// <summary>
        /// Takes two 4-byte BOOL flags. recordingStates is also the one flag that
        /// DLLvgsSetRecordingStates takes.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetProcessByRecordedFrame")]
        internal static extern VG_IReturnCode DLLvgsSetProcessByRecordedFrame(int avatarID, bool byRecordedFrame, bool recordingStates);
        /// <summary>
        /// Sets only the recordingStates flag for one avatar.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetRecordingStates")]
        internal static extern VG_IReturnCode DLLvgsSetRecordingStates(int avatarID, bool recordingStates);
        /// <summary>
        /// Takes no arguments, so recording is not tied to one avatar here.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsStartRecording")]
        internal static extern VG_IReturnCode DLLvgsStartRecording();
        /// <summary>
        /// Counterpart of DLLvgsStartRecording, with the same engine-wide, argument-free form.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsStopRecording")]
        internal static extern VG_IReturnCode DLLvgsStopRecording();
        /// <summary>
        /// The file name crosses as a pointer to text, in the same form as the other file-name
        /// calls.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSaveRecording")]
        internal static extern VG_IReturnCode DLLvgsSaveRecording(System.IntPtr filename);
        /// <summary>
        /// The recording is read out in two steps. Query the size here, then pass a buffer of at
        /// least that many bytes to DLLvgsCollectRecording.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetRecordingSize")]
        internal static extern VG_IReturnCode DLLvgsGetRecordingSize(ref int size);
        /// <summary>
        /// A typical call allocates size bytes with Marshal.AllocHGlobal, passes that pointer and
        /// the same size here, then copies the data out with Marshal.Copy before freeing it.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsCollectRecording")]
        internal static extern VG_IReturnCode DLLvgsCollectRecording(System.IntPtr data, int size);
        /// <summary>
        /// The file-based counterpart of DLLvgsLoadRecording. The name crosses as a pointer to
        /// text.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsLoadRecordingFile")]
        internal static extern VG_IReturnCode DLLvgsLoadRecordingFile(System.IntPtr filename);
        /// <summary>
        /// Loads a recording from memory, the counterpart of DLLvgsLoadRecordingFile. size is the
        /// byte length of the buffer.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsLoadRecording")]
        internal static extern VG_IReturnCode DLLvgsLoadRecording(System.IntPtr recording, int size);
        /// <summary>
        /// The object pose goes in as a pointer to caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsStartReplay")]
        internal static extern VG_IReturnCode DLLvgsStartReplay(int avatarID, System.IntPtr objectPose);
        /// <summary>
        /// Takes only the avatarID. No pose or file is passed again.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsResumeReplay")]
        internal static extern VG_IReturnCode DLLvgsResumeReplay(int avatarID);
        /// <summary>
        /// Stops replay for one avatar, with the same avatarID-only form as resume.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsStopReplay")]
        internal static extern VG_IReturnCode DLLvgsStopReplay(int avatarID);
        /// <summary>
        /// interactionId is one of the ids filled in by DLLvgsGetReplayInteractionIDsOnObject for
        /// the same avatar, hand and object.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsStartReplayOnObject")]
        internal static extern VG_IReturnCode DLLvgsStartReplayOnObject(int avatarID, VG_HandSide handSide, int objectId, int interactionId);
        /// <summary>
        /// Takes one input pointer (objectPose) and two output pointers, one per wrist. All three
        /// must point to caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetReplayStartWristPose")]
        internal static extern VG_IReturnCode DLLvgsGetReplayStartWristPose(int avatarID, System.IntPtr objectPose, System.IntPtr leftWrist, System.IntPtr rightWrist);

        /// <summary>
        /// Count query for DLLvgsGetReplayInteractionIDsOnObject. The ID buffer passed there must
        /// hold at least this many ints.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetReplayInteractionIDsOnObjectCount")]
        internal static extern int DLLvgsGetReplayInteractionIDsOnObjectCount(int avatarID, VG_HandSide handSide, int objectId); 
        /// <summary>
        /// With the count from the call above, a buffer of count ints is needed. For example, a
        /// count of 5 needs 5 * sizeof(int) = 20 bytes.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetReplayInteractionIDsOnObject")]
        internal static extern int DLLvgsGetReplayInteractionIDsOnObject(int avatarID, VG_HandSide handSide, int objectId, System.IntPtr interactionIds); 
              
        /// <summary>
        /// Per-hand replay check that returns a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsIsSensorReplayingOnHand")]
        internal static extern bool DLLvgsIsSensorReplayingOnHand(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// Four float thresholds and an int lag, in a fixed order. Because the floats share one
        /// type, swapping two of them still compiles.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetReplayComparisonParameters")]
        internal static extern VG_IReturnCode DLLvgsSetReplayComparisonParameters(float objectPositionThreshold, float objectRotationThreshold, float statePositionThreshold, float stateAngleThreshold, int interactionModeLag);
        /// <summary>
        /// Takes a pose through a raw pointer, with two flags. One skips linked objects and the
        /// other limits the update to the global pose.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectPoseAndParent")]
        internal static extern VG_IReturnCode DLLvgsSetObjectPoseAndParent(System.IntPtr objectPose, bool skipLinkedObject, bool updateOnlyGlobalPose);
        /// <summary>
        /// Takes no arguments, so it acts on all registered objects rather than on one.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsUpdateObjectLocalPoses")]
        internal static extern VG_IReturnCode DLLvgsUpdateObjectLocalPoses();
        /// <summary>
        /// Per-object flag passed as a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetPhysicalObject")]
        internal static extern VG_IReturnCode DLLvgsSetPhysicalObject(int objectId, bool isphysical);
        /// <summary>
        /// An engine-wide update with no arguments, like DLLvgsUpdateObjectLocalPoses.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsUpdateLinkedObjects")]
        internal static extern VG_IReturnCode DLLvgsUpdateLinkedObjects();
        /// <summary>
        /// Takes a single object id.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsUpdateUpstreamRotatableObject")]
        internal static extern VG_IReturnCode DLLvgsUpdateUpstreamRotatableObject(int objectId);
        /// <summary>
        /// Sets affordance on an already registered object as a raw int, the same value space as
        /// DLLvgsTransformDataSetAffordance.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectAffordance")]
        internal static extern VG_IReturnCode DLLvgsSetObjectAffordance(int objectId, int affordance);
        /// <summary>
        /// Registers an array of numStates states. The secondary variant below uses the same
        /// layout.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRegisterDiscreteStatesForObject")]
        internal static extern VG_IReturnCode DLLvgsRegisterDiscreteStatesForObject(int objectId, System.IntPtr states, uint numStates);
        /// <summary>
        /// Registers secondary states with the same object id, pointer and count form as the
        /// primary call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRegisterSecondaryDiscreteStatesForObject")]
        internal static extern VG_IReturnCode DLLvgsRegisterSecondaryDiscreteStatesForObject(int objectId, System.IntPtr states, uint numStates);
        /// <summary>
        /// Two float limits in a fixed order: limit1, then limit2.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectJointLimits")]
        internal static extern VG_IReturnCode DLLvgsSetObjectJointLimits(int objectId, float limit1, float limit2);
        /// <summary>
        /// Sets the screw rate on an already registered object.
        /// DLLvgsTransformDataSetArticulationScrewRate sets it on a record before registration.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectScrewRate")]
        internal static extern VG_IReturnCode DLLvgsSetObjectScrewRate(int objectId, float screwRate);
        /// <summary>
        /// The push axis goes in as three floats. DLLvgsGetObjectPushAxis reads it back through ref
        /// floats.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectPushAxis")]
        internal static extern VG_IReturnCode DLLvgsSetObjectPushAxis(int objectId, float x, float y, float z);
        /// <summary>
        /// The threshold is given in radians. For example, 90 degrees is about 1.5708.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetPushAngleThresh")]
        internal static extern VG_IReturnCode DLLvgsSetPushAngleThresh(float angleInRad); 
        /// <summary>
        /// The constraint type crosses as its enum's underlying integer.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectGraspConstraintType")]
        internal static extern VG_IReturnCode DLLvgsSetObjectGraspConstraintType(int objectId, VG_GraspConstraintType graspConstraintType);
        /// <summary>
        /// The axis for the constraint goes in as three floats by value, like the other axis
        /// setters.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectGraspConstraintAxis")]
        internal static extern VG_IReturnCode DLLvgsSetObjectGraspConstraintAxis(int objectId, float x, float y, float z);
        /// <summary>
        /// Named as an add rather than a set, so it takes one VG_GraspType per call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsAddObjectGraspType")]
        internal static extern VG_IReturnCode DLLvgsAddObjectGraspType(int objectId, VG_GraspType graspType);
        /// <summary>
        /// Per-object flag passed as a 4-byte BOOL. DLLvgsIsDualHandsOnly reads it back.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetDualHandsOnly")]
        internal static extern VG_IReturnCode DLLvgsSetDualHandsOnly(int objectId, bool dualHandsOnly);
        /// <summary>
        /// Takes only the object id.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetOriginalObjectJointArticulation")]
        internal static extern VG_IReturnCode DLLvgsSetOriginalObjectJointArticulation(int objectId);
        /// <summary>
        /// The limited local pose crosses as a pointer to caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsLimitObjectJoint")]
        internal static extern VG_IReturnCode DLLvgsLimitObjectJoint(int objectId, System.IntPtr limitedLocalPose);
        /// <summary>
        /// The recursive flag and the result are both 4-byte BOOLs.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsIsObjectInteractable")]
        internal static extern bool DLLvgsIsObjectInteractable(int objectId, bool recursive);
        /// <summary>
        /// Per-object interactable flag. It is read back through DLLvgsIsObjectInteractable.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectInteractable")]
        internal static extern VG_IReturnCode DLLvgsSetObjectInteractable(int objectId, bool interactable);

        /// <summary>
        /// The selected object id comes back through a ref int, so the caller passes an initialised
        /// variable and reads it after checking the return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetSelectedObject")]
        internal static extern VG_IReturnCode DLLvgsGetSelectedObject(int avatarID, VG_HandSide handSide, ref int objectId);
        /// <summary>
        /// Keyed by wristID rather than by avatar and hand. It writes its result through a ref int,
        /// like the call above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetSelectedObjectOnHand")]
        internal static extern VG_IReturnCode DLLvgsGetSelectedObjectOnHand(int wristID, ref int objectId);
        /// <summary>
        /// Writes the object id through a ref int, with the same avatar-and-hand keys as
        /// DLLvgsGetSelectedObject.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetUpstreamMovableObject")]
        internal static extern VG_IReturnCode DLLvgsGetUpstreamMovableObject(int avatarID, VG_HandSide handSide, ref int objectId);
        /// <summary>
        /// Object-keyed counterpart of the call above. It writes the upstream id through a ref int.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetUpstreamMovableObjectOnObject")]
        internal static extern VG_IReturnCode DLLvgsGetUpstreamMovableObjectOnObject(int objectID, ref int upstreamObjectId);

        /// <summary>
        /// Count query for the linked-object buffer filled by DLLvgsGetLinkedObjects for the same
        /// avatar and hand.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetLinkedObjectsCount")]
        internal static extern int DLLvgsGetLinkedObjectsCount(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// Fills the caller's buffer sized from DLLvgsGetLinkedObjectsCount for the same avatar and
        /// hand. It returns an int rather than a return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetLinkedObjects")]
        internal static extern int DLLvgsGetLinkedObjects(int avatarID, VG_HandSide handSide, System.IntPtr objects);
        /// <summary>
        /// Same count-then-fill pattern as above, but keyed by object ID.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetLinkedObjectsOnObjectCount")]
        internal static extern int DLLvgsGetLinkedObjectsOnObjectCount(int objectID);
        /// <summary>
        /// Fills the caller's buffer sized from DLLvgsGetLinkedObjectsOnObjectCount for the same
        /// object.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetLinkedObjectsOnObject")]
        internal static extern int DLLvgsGetLinkedObjectsOnObject(int objectID, System.IntPtr objects);

        /// <summary>
        /// Returns the mode as a raw int rather than an enum or a return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetInteractionMode")]
        internal static extern int DLLvgsGetInteractionMode(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// The grasp pose is written through a pointer into caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetRelativeGraspPose")]
        internal static extern VG_IReturnCode DLLvgsGetRelativeGraspPose(int avatarID, VG_HandSide handSide, System.IntPtr graspPose);
        /// <summary>
        /// The transform is written through a pointer into caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetPushCircle")]
        internal static extern VG_IReturnCode DLLvgsGetPushCircle(int avatarID, VG_HandSide handSide, System.IntPtr pushCircleTransform);
        /// <summary>
        /// Takes avatar, hand and object id, the same shape as the jump, switch and toggle calls
        /// that follow.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSelectObject")]
        internal static extern VG_IReturnCode DLLvgsSelectObject(int avatarID, VG_HandSide handSide, int objectId);
        /// <summary>
        /// Same avatar, hand and object id signature as DLLvgsSelectObject.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsJumpGraspObject")]
        internal static extern VG_IReturnCode DLLvgsJumpGraspObject(int avatarID, VG_HandSide handSide, int objectId);
        /// <summary>
        /// Same avatar, hand and object id signature as DLLvgsSelectObject.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSwitchObject")]
        internal static extern VG_IReturnCode DLLvgsSwitchObject(int avatarID, VG_HandSide handSide, int objectId);
        /// <summary>
        /// Same avatar, hand and object id signature as DLLvgsSelectObject.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsTogglePrimaryGraspOnObject")]
        internal static extern VG_IReturnCode DLLvgsTogglePrimaryGraspOnObject(int avatarID, VG_HandSide handSide, int objectId);
        /// <summary>
        /// Takes an array with an unsigned count. numObjects must not exceed the entries behind the
        /// pointer.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetHiddenObjects")]
        internal static extern VG_IReturnCode DLLvgsSetHiddenObjects(System.IntPtr hiddenObjects, uint numObjects);
        /// <summary>
        /// Has the same array-and-count form as DLLvgsSetHiddenObjects.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectsInHandRange")]
        internal static extern VG_IReturnCode DLLvgsSetObjectsInHandRange(System.IntPtr objectInHandRange, uint numObjects);
        /// <summary>
        /// The weight is written through a ref float, so the caller passes an initialised variable.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectSelectionWeight")]
        internal static extern VG_IReturnCode DLLvgsGetObjectSelectionWeight(int objectId, ref float weight);
        /// <summary>
        /// The avatar-specific counterpart of DLLvgsGetObjectSelectionWeight. It also writes
        /// through a ref float.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetAvatarSpecificObjectSelectionWeight")]
        internal static extern VG_IReturnCode DLLvgsGetAvatarSpecificObjectSelectionWeight(int avatarId, int objectId, ref float weight);
        /// <summary>
        /// Sets a weight for an object, with no avatar argument.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectSelectionWeight")]
        internal static extern VG_IReturnCode DLLvgsSetObjectSelectionWeight(int objectId, float weight);
        /// <summary>
        /// Sets a weight keyed by both avatar and object. The weights can be cleared per avatar
        /// with DLLvgsClearAvatarSpecificObjectSelectionWeights.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetAvatarSpecificObjectSelectionWeight")]
        internal static extern VG_IReturnCode DLLvgsSetAvatarSpecificObjectSelectionWeight(int avatarId, int objectId, float weight);
        /// <summary>
        /// Takes only the avatarId, so it acts on every avatar-specific weight set for that avatar.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsClearAvatarSpecificObjectSelectionWeights")]
        internal static extern VG_IReturnCode DLLvgsClearAvatarSpecificObjectSelectionWeights(int avatarId);

        /// <summary>
        /// The center and axis go in as six separate floats, center first and then axis. A swapped
        /// pair still compiles.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsCreateExternalJoint")]
        internal static extern VG_IReturnCode DLLvgsCreateExternalJoint(int objectId, bool isRoot, VG_JointType jointType, float center_x, float center_y, float center_z, float axis_x, float axis_y, float axis_z);
        /// <summary>
        /// Takes only the object id, the same id passed to DLLvgsCreateExternalJoint.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsDeleteExternalJoint")]
        internal static extern VG_IReturnCode DLLvgsDeleteExternalJoint(int objectId);

        /// <summary>
        /// Count query for the just-released buffer. The count and fill calls should run with no
        /// engine update in between, so the two agree.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetJustReleasedObjectsCount")]
        internal static extern int DLLvgsGetJustReleasedObjectsCount();
        /// <summary>
        /// Fills the caller's buffer sized from DLLvgsGetJustReleasedObjectsCount and returns an
        /// int.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetJustReleasedObjects")]
        internal static extern int DLLvgsGetJustReleasedObjects(System.IntPtr objects);
        /// <summary>
        /// Same count-then-fill pattern, for objects released indirectly.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetJustIndirectlyReleasedObjectsCount")]
        internal static extern int DLLvgsGetJustIndirectlyReleasedObjectsCount();
        /// <summary>
        /// Fills the caller's buffer sized from DLLvgsGetJustIndirectlyReleasedObjectsCount.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetJustIndirectlyReleasedObjects")]
        internal static extern int DLLvgsGetJustIndirectlyReleasedObjects(System.IntPtr objects);
        /// <summary>
        /// The mode passed to the count call must match the mode passed to
        /// DLLvgsGetObjectTransforms, or the buffer may be sized for a different set.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectTransformsCount")]
        internal static extern int DLLvgsGetObjectTransformsCount(VG_QueryObjectTransformMode mode);
        /// <summary>
        /// The mode argument here is the same VG_QueryObjectTransformMode passed to the count call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectTransforms")]
        internal static extern int DLLvgsGetObjectTransforms(System.IntPtr objectPoses, VG_QueryObjectTransformMode mode);
        /// <summary>
        /// Count query for the physical target-pose buffer filled by the next call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetPhysicalObjectTargetPosesCount")]
        internal static extern int DLLvgsGetPhysicalObjectTargetPosesCount();
        /// <summary>
        /// Fills the caller's buffer sized from DLLvgsGetPhysicalObjectTargetPosesCount and returns
        /// an int.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetPhysicalObjectTargetPoses")]
        internal static extern int DLLvgsGetPhysicalObjectTargetPoses(System.IntPtr objectTargetPoses);
        /// <summary>
        /// Single-object form. It writes one pose through a pointer and returns a code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetPhysicalObjectTargetPose")]
        internal static extern VG_IReturnCode DLLvgsGetPhysicalObjectTargetPose(int objectID, System.IntPtr objectPose);

        /// <summary>
        /// isJointCenter is a 4-byte BOOL, and the zero pose is written into caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectZeroPose")]
        internal static extern VG_IReturnCode DLLvgsGetObjectZeroPose(int objectID, bool isJointCenter, System.IntPtr zeroPose);
        /// <summary>
        /// Takes only a pointer. Which object it applies to must therefore travel inside the
        /// pointed-to data.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectZeroLocalPose")]
        internal static extern VG_IReturnCode DLLvgsSetObjectZeroLocalPose(System.IntPtr zeroLocalPose);
        /// <summary>
        /// absolute is a 4-byte BOOL, and the pose is written into caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetSensorPose")]
        internal static extern VG_IReturnCode DLLvgsGetSensorPose(int avatarID, VG_HandSide handSide, bool absolute, System.IntPtr sensorPose);
        /// <summary>
        /// Returns the joint state directly as a float, with no return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectJointState")]
        internal static extern float DLLvgsGetObjectJointState(int objectID);
        /// <summary>
        /// Returns the secondary joint state as a float, with no return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectSecondaryJointState")]
        internal static extern float DLLvgsGetObjectSecondaryJointState(int objectID);
        /// <summary>
        /// Sets both the primary and secondary joint state in one call, while the getters above
        /// read them separately.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectJointState")]
        internal static extern VG_IReturnCode DLLvgsSetObjectJointState(int objectID, float jointState, float jointState2);
        /// <summary>
        /// The joint configuration is written through a pointer into caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectJointConfig")]
        internal static extern VG_IReturnCode DLLvgsGetObjectJointConfig(int objectID, System.IntPtr jointConfig);
        /// <summary>
        /// Writes the push axis set by DLLvgsSetObjectPushAxis through three ref floats.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectPushAxis")]
        internal static extern VG_IReturnCode DLLvgsGetObjectPushAxis(int objectID, ref float x, ref float y, ref float z);

        /// <summary>
        /// Getter paired with DLLvgsSetObjectZeroLocalPose. Unlike the setter, it takes the object
        /// id as a separate argument.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectZeroLocalPose")]
        internal static extern VG_IReturnCode DLLvgsGetObjectZeroLocalPose(int objectID, System.IntPtr zeroLocalPose);

        /// <summary>
        /// Per-object 4-byte BOOL flag.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetObjectPoseExternally")]
        internal static extern VG_IReturnCode DLLvgsSetObjectPoseExternally(int objectID, bool poseExternallySet);
        /// <summary>
        /// The original flag selects which joint is read: the joint as registered, or the current
        /// one set through DLLvgsChangeObjectJoint.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectJointType")]
        internal static extern VG_IReturnCode DLLvgsGetObjectJointType(int objectID, bool original, ref int jointType);
        /// <summary>
        /// Takes the same original flag as DLLvgsGetObjectJointType and returns a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsIsDualHandsOnly")]
        internal static extern bool DLLvgsIsDualHandsOnly(int objectID, bool original);
        /// <summary>
        /// Takes the same original flag and returns the weight directly as a float.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetSimulatedWeight")]
        internal static extern float DLLvgsGetSimulatedWeight(int objectID, bool original);
        /// <summary>
        /// Setter paired with the getter above. It takes no original flag.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetSimulatedWeight")]
        internal static extern VG_IReturnCode DLLvgsSetSimulatedWeight(int objectID, float weight);
        /// <summary>
        /// Per-object check that returns a 4-byte BOOL.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsIsLiftingObject")]
        internal static extern bool DLLvgsIsLiftingObject(int objectID);
        /// <summary>
        /// The original flag here must match the one passed to the fill call, since the two may
        /// report different sets.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectDiscreteStatesCount")]
        internal static extern int DLLvgsGetObjectDiscreteStatesCount(int objectID, bool original);
        /// <summary>
        /// Fills the caller's buffer sized from DLLvgsGetObjectDiscreteStatesCount called with the
        /// same objectID and original flag.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectDiscreteStates")]
        internal static extern int DLLvgsGetObjectDiscreteStates(int objectID, bool original, System.IntPtr discrete);
        /// <summary>
        /// Same pairing rule for the secondary discrete states.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectSecondaryDiscreteStatesCount")]
        internal static extern int DLLvgsGetObjectSecondaryDiscreteStatesCount(int objectID, bool original);
        /// <summary>
        /// Fills the caller's buffer sized from the secondary count call with the same arguments.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetObjectSecondaryDiscreteStates")]
        internal static extern int DLLvgsGetObjectSecondaryDiscreteStates(int objectID, bool original, System.IntPtr discrete);
        /// <summary>
        /// Takes a whole transform record pointer instead of an object id, so the record itself
        /// must carry the object's id.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsChangeObjectJoint")]
        internal static extern VG_IReturnCode DLLvgsChangeObjectJoint(System.IntPtr objectTransform);
        /// <summary>
        /// Takes the object id alone.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsRecoverObjectJoint")]
        internal static extern VG_IReturnCode DLLvgsRecoverObjectJoint(int objectID);
        /// <summary>
        /// Keyed by avatar and hand. The form below is keyed by object instead.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsForceReleaseObject")]
        internal static extern VG_IReturnCode DLLvgsForceReleaseObject(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// Keyed by objectID, with no avatar or hand argument.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsForceReleaseObjectFromAllHands")]
        internal static extern VG_IReturnCode DLLvgsForceReleaseObjectFromAllHands(int objectID);
        /// <summary>
        /// A gesture set here stays in place until DLLvgsReleaseGesture is called for the same
        /// avatar and hand.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsMakeGesture")]
        internal static extern VG_IReturnCode DLLvgsMakeGesture(int avatarID, VG_HandSide handSide, VG_GestureType gesture);
        /// <summary>
        /// Takes the same avatar and hand as the DLLvgsMakeGesture call it ends.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsReleaseGesture")]
        internal static extern VG_IReturnCode DLLvgsReleaseGesture(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// The gesture comes back through a ref enum, so the caller passes an initialised
        /// VG_GestureType variable.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetCurrentGesture")]
        internal static extern VG_IReturnCode DLLvgsGetCurrentGesture(int avatarID, VG_HandSide handSide, ref VG_GestureType gestureType);
        /// <summary>
        /// Per-hand 4-byte BOOL flag.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetBlockRelease")]
        internal static extern VG_IReturnCode DLLvgsSetBlockRelease(int avatarID, VG_HandSide handSide, bool block);
        /// <summary>
        /// Engine-wide setter, with no object id. It is the broader form of
        /// DLLvgsSetSynthesisMethodForObject.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetSynthesisMethod")]
        internal static extern VG_IReturnCode DLLvgsSetSynthesisMethod(VG_SynthesisMethod method);
        /// <summary>
        /// Engine-wide setter. The per-object form below takes the same enum.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetInteractionType")]
        internal static extern VG_IReturnCode DLLvgsSetInteractionType(VG_InteractionType interactionType);
        /// <summary>
        /// Per-object form of DLLvgsSetSynthesisMethod.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetSynthesisMethodForObject")]
        internal static extern VG_IReturnCode DLLvgsSetSynthesisMethodForObject(int objectID, VG_SynthesisMethod method);
        /// <summary>
        /// Per-object form that VG_Interactable's m_interactionType can be passed to directly, as
        /// VG_InteractionType.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetInteractionTypeForObject")]
        internal static extern VG_IReturnCode DLLvgsSetInteractionTypeForObject(int objectID, VG_InteractionType interactionType);
        /// <summary>
        /// Returns the enum directly rather than a return code, so failures cannot be told apart
        /// from real values here.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetInteractionTypeForObject")]
        internal static extern VG_InteractionType DLLvgsGetInteractionTypeForObject(int objectID);
        /// <summary>
        /// Returns the per-object scale as a bare float, with no return code.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetThrowVelocityScaleForObject")]
        internal static extern float DLLvgsGetThrowVelocityScaleForObject(int objectID);
        /// <summary>
        /// Returns the per-object angular scale as a bare float.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetThrowAngularVelocityScaleForObject")]
        internal static extern float DLLvgsGetThrowAngularVelocityScaleForObject(int objectID);
        /// <summary>
        /// Engine-wide scale that takes no object id. The ForObject form below sets one object.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetThrowVelocityScale")]
        internal static extern VG_IReturnCode DLLvgsSetThrowVelocityScale(float throwVelocityScale);
        /// <summary>
        /// Per-object form. VG_Interactable's m_throwVelocityScale is a float of the same type.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetThrowVelocityScaleForObject")]
        internal static extern VG_IReturnCode DLLvgsSetThrowVelocityScaleForObject(int objectID, float throwVelocityScale);
        /// <summary>
        /// Engine-wide angular counterpart of DLLvgsSetThrowVelocityScale.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetThrowAngularVelocityScale")]
        internal static extern VG_IReturnCode DLLvgsSetThrowAngularVelocityScale(float throwAngularVelocityScale);
        /// <summary>
        /// Per-object form that matches VG_Interactable's m_throwAngularVelocityScale.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetThrowAngularVelocityScaleForObject")]
        internal static extern VG_IReturnCode DLLvgsSetThrowAngularVelocityScaleForObject(int objectID, float throwAngularVelocityScale);
        /// <summary>
        /// The selection method crosses as its enum's underlying integer. It is set engine-wide.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetStaticGraspSelectionMethod")]
        internal static extern VG_IReturnCode DLLvgsSetStaticGraspSelectionMethod(VG_GraspSelectionMethod selectionMethod);
        /// <summary>
        /// One float rotation threshold, set engine-wide.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetStaticGraspRotationThreshold")]
        internal static extern VG_IReturnCode DLLvgsSetStaticGraspRotationThreshold(float rotThresh);
        /// <summary>
        /// One float position threshold, set engine-wide.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetStaticGraspPositionThreshold")]
        internal static extern VG_IReturnCode DLLvgsSetStaticGraspPositionThreshold(float posThresh);
        /// <summary>
        /// Two float weights in a fixed order: position, then rotation.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetStaticGraspPositionRotationWeights")]
        internal static extern VG_IReturnCode DLLvgsSetStaticGraspPositionRotationWeights(float posWeight, float rotWeight);
        /// <summary>
        /// The grasp queries take the object pose as input and write the result into handPose. Both
        /// must point to caller-owned memory of the expected layout.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetGraspByPose")]
        internal static extern VG_IReturnCode DLLvgsGetGraspByPose(System.IntPtr objectPose, int avatarID, VG_HandSide handSide, System.IntPtr handPose, VG_QueryGraspMode queryGraspMode);
        /// <summary>
        /// numTargets gives the number of entries in fingerIKTargets.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSynthesizeGraspByHandIK")]
        internal static extern VG_IReturnCode DLLvgsSynthesizeGraspByHandIK(System.IntPtr objectPose, int avatarID, VG_HandSide handSide, System.IntPtr handPose, System.IntPtr fingerIKTargets, int numTargets, VG_QueryGraspMode queryGraspMode);

        /// <summary>
        /// Looks a grasp up by id. The type and label come back through ref parameters.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetGraspById")]
        internal static extern VG_IReturnCode DLLvgsGetGraspById(System.IntPtr objectPose, int avatarID, VG_HandSide handSide, int id, System.IntPtr handPose, ref VG_GraspType graspType, ref VG_GraspLabel graspLabel, VG_QueryGraspMode queryGraspMode);
        /// <summary>
        /// Looks a grasp up by idx, a position in the list. The graspId at that position comes back
        /// through a ref parameter.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetGraspByIndex")]
        internal static extern VG_IReturnCode DLLvgsGetGraspByIndex(System.IntPtr objectPose, int avatarID, VG_HandSide handSide, int idx, System.IntPtr handPose, ref int graspId, ref VG_GraspType graspType, ref VG_GraspLabel graspLabel, VG_QueryGraspMode queryGraspMode);
        /// <summary>
        /// Takes a point as three floats after handPose. The same caller-owned pose pointers are
        /// used as in the other grasp queries.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetGraspByPoint")]
        internal static extern VG_IReturnCode DLLvgsGetGraspByPoint(System.IntPtr objectPose, int avatarID, VG_HandSide handSide, System.IntPtr handPose, float x, float y, float z, VG_QueryGraspMode queryGraspMode);
        /// <summary>
        /// Fills up to len transforms into the caller's buffer, in the same array form as
        /// DLLvgsGetSensorHandTransforms.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetTransforms")]
        internal static extern VG_IReturnCode DLLvgsGetTransforms(int avatarID, System.IntPtr transforms, uint len);
        /// <summary>
        /// Writes one bone's transform into caller-owned memory.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetBone")]
        internal static extern VG_IReturnCode DLLvgsGetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, System.IntPtr transform);
        /// <summary>
        /// Bones are addressed by int fingerID and boneID. VG_HandProfile uses the same shape:
        /// NUM_FINGERS fingers of NUM_FINGER_BONES slots each.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsGetFingerBone")]
        internal static extern VG_IReturnCode DLLvgsGetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, System.IntPtr transform);
        /// <summary>
        /// Maps a bone type to an int limbID. Here the ids are inputs, not outputs.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetBone")]
        internal static extern VG_IReturnCode DLLvgsSetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, int limbID);
        /// <summary>
        /// Maps a finger bone to a limbID, using the same finger and bone ids as
        /// DLLvgsGetFingerBone.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSetFingerBone")]
        internal static extern VG_IReturnCode DLLvgsSetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, int limbID);
        /// <summary>
        /// Takes only the avatarID, so it runs on that avatar after its bones have been set through
        /// the calls above.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsAnalyzeManualMappedHands")]
        internal static extern VG_IReturnCode DLLvgsAnalyzeManualMappedHands(int avatarID);

        /// <summary>
        /// Deletes one grasp, keyed by avatar, hand, object and graspId.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsDeleteGrasp")]
        internal static extern VG_IReturnCode DLLvgsDeleteGrasp(int avatarID, VG_HandSide handSide, int objectId, int graspId);
        /// <summary>
        /// Has the same graspId as the call above but no object id.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsDeleteCurrentGrasp")]
        internal static extern VG_IReturnCode DLLvgsDeleteCurrentGrasp(int avatarID, VG_HandSide handSide, int graspId);
        /// <summary>
        /// Keyed by avatar, hand and object, without a graspId.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsDeleteHandGrasp")]
        internal static extern VG_IReturnCode DLLvgsDeleteHandGrasp(int avatarID, VG_HandSide handSide, int objectId);
        /// <summary>
        /// Takes only avatar and hand.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsDeleteCurrentHandGrasp")]
        internal static extern VG_IReturnCode DLLvgsDeleteCurrentHandGrasp(int avatarID, VG_HandSide handSide);
        /// <summary>
        /// rank is a float passed with the label and the grasp keys.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsLabelGrasp")]
        internal static extern VG_IReturnCode DLLvgsLabelGrasp(int avatarID, VG_HandSide handSide, VG_GraspLabel label, int objectId, int graspId, float rank);
        /// <summary>
        /// The current-grasp form of DLLvgsLabelGrasp, without an object id.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsLabelCurrentGrasp")]
        internal static extern VG_IReturnCode DLLvgsLabelCurrentGrasp(int avatarID, VG_HandSide handSide, VG_GraspLabel label, int graspId, float rank);
        /// <summary>
        /// Takes a label, so it applies per avatar, hand and label rather than per grasp.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsClearLabels")]
        internal static extern VG_IReturnCode DLLvgsClearLabels(int avatarID, VG_HandSide handSide, VG_GraspLabel label);
        /// <summary>
        /// File name crosses as a pointer to text.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsLoadLabels")]
        internal static extern VG_IReturnCode DLLvgsLoadLabels(System.IntPtr fileName);
        /// <summary>
        /// Counterpart of DLLvgsLoadLabels, with the same pointer-to-text file name.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSaveLabels")]
        internal static extern VG_IReturnCode DLLvgsSaveLabels(System.IntPtr fileName);
        /// <summary>
        /// File name crosses as a pointer to text. A failure can be reported through the
        /// SAVE_GRASP_DB_FAILED code in vgsReturnCode.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSaveGraspDB")]
        internal static extern VG_IReturnCode DLLvgsSaveGraspDB(System.IntPtr fileName);
        /// <summary>
        /// Same pointer-to-text file name form as DLLvgsSaveGraspDB.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsSaveGraspsExternal")]
        internal static extern VG_IReturnCode DLLvgsSaveGraspsExternal(System.IntPtr fileName);
        /// <summary>
        /// The overwrite flag decides whether injected grasps replace existing ones. It applies to
        /// all three inject variants.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsInjectGraspDBFromFile")]
        internal static extern VG_IReturnCode DLLvgsInjectGraspDBFromFile(System.IntPtr fileName, bool overwrite);
        /// <summary>
        /// Reads bufferLength bytes from the buffer, which must stay valid for the whole call.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsInjectGraspDBFromBuffer")]
        internal static extern VG_IReturnCode DLLvgsInjectGraspDBFromBuffer(System.IntPtr buffer, uint bufferLength, bool overwrite);
        /// <summary>
        /// Reads only readLength bytes, starting at readOffset, from the named file.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsInjectGraspDBFromWithinFile")]
        internal static extern VG_IReturnCode DLLvgsInjectGraspDBFromWithinFile(System.IntPtr fileName, bool overwrite, int readOffset, int readLength); 

        /// <summary>
        /// Stores the grasp for a given object. The Current variant below stores the hand's present
        /// grasp without taking an object id.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsStoreGraspData")]
        internal static extern VG_IReturnCode DLLvgsStoreGraspData(int avatarID, VG_HandSide handSide, int objectId, bool isPrimary);
        /// <summary>
        /// isPrimary is a 4-byte BOOL, as in DLLvgsStoreGraspData.
        /// </summary>
        [DllImport("ellerel-selection", EntryPoint = "vgsStoreCurrentGraspData")]
        internal static extern VG_IReturnCode DLLvgsStoreCurrentGraspData(int avatarID, VG_HandSide handSide, bool isPrimary);

#endregion
        /// <summary>
        /// Keeps the delegate handed to the native side alive for as long as it may call back.
        /// </summary>
        private static readonly VG_Interface.DebugDelegate m_debugCallback = Interface.CallBackFunction;

        /// <summary>
        /// Overrides the base Initialize. It sets up the debug callback and then the log file, so
        /// messages raised while the file is being set are already routed.
        /// </summary>
        protected override void Initialize()
        {
            // Hands the native side a raw function pointer made from a delegate that wraps
            // Interface.CallBackFunction, so native diagnostic messages come back into managed
            // code.
            DLLvgsSetDebugFunction(Marshal.GetFunctionPointerForDelegate(m_debugCallback));
            // Names the log file that native diagnostics are written to. The name goes through
            // ConversionHelper.StringToByteArray because the DLLvgsSetDebugFile binding takes an IntPtr,
            // not a managed string.
            DLLvgsSetDebugFile(ConversionHelper.StringToByteArray("unity-vgselection.log", false));
        }
    }
}
