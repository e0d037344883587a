using System;

namespace ElleRel
{
    /// <summary>
    /// Hand side; 1 for left and 2 for right, 0 when the side is not known or not given.
    /// </summary>
    public enum VG_HandSide
    {
        UNKNOWN_HANDSIDE = 0,
        LEFT = 1,
        RIGHT = 2
    }

    /// <summary>
    /// Interaction mode of a hand, as the native library reports it.
    /// </summary>
    public enum VG_InteractionMode
    {
        EMPTY = 0,
        PREVIEW = 1,
        GRASP = 2,
        GRASP_TO_PREVIEW = 3,
        HOLD = 4,
        HOLD_MULTIHAND = 5,
        MANIPULATE = 6,
        MANIPULATE_MULTIHAND = 7,
        PUSHING = 8,
        PUSHING_MULTIHAND = 9,
        RELEASE = 10
    }

    /// <summary>
    /// How a hand interacts with an object; TRIGGER_GRASP is the default.
    /// </summary>
    public enum VG_InteractionType
    {
        TRIGGER_GRASP = 0,
        JUMP_PRIMARY_GRASP = 1,
        STICKY_HAND = 2,
        PUSH_GRASP = 3
    }

    /// <summary>
    /// Joint type of an object; ROTATION is another name of REVOLUTE.
    /// </summary>
    public enum VG_JointType
    {
        FLOATING = 0,
        REVOLUTE = 1,
        ROTATION = REVOLUTE,
        PRISMATIC = 2,
        CONE = 3,
        PLANAR = 4,
        FIXED = 5,
        ROOT = 6
    }

    /// <summary>
    /// Motion of a joint between its limits; Limited is the default.
    /// </summary>
    public enum VG_MotionType
    {
        Limited = 0,
        Continuous = 1
    }

    /// <summary>
    /// Bone of a hand rig that can be tagged: the wrist.
    /// </summary>
    public enum VG_BoneType
    {
        WRIST = 0
    }

    /// <summary>
    /// Whether querying a grasp also moves the hand onto it.
    /// </summary>
    public enum VG_QueryGraspMode
    {
        NO_MOVE = 0,
        MOVE_HAND_DIRECTLY = 1
    }

    /// <summary>
    /// How a grasp is looked up in the grasp DB.
    /// </summary>
    public enum VG_QueryGraspMethod
    {
        BY_INDEX = 0,
        BY_ID = 1,
        BY_TCP = 2
    }

    /// <summary>
    /// Which objects an object-transform query returns.
    /// </summary>
    public enum VG_QueryObjectTransformMode
    {
        ALL = 0,
        ACTIVE_NON_PHYSICAL = 1
    }

    /// <summary>
    /// Sensor that drives an avatar.
    /// </summary>
    public enum VG_SensorType
    {
        NO_CONTROLLER = 0,
        EXTERNAL_CONTROLLER = 1
    }

    /// <summary>
    /// What a sensor controls (see DLLvgsSetSensorControlProfile) and whether it gets haptics.
    /// </summary>
    [Flags]
    public enum VG_SensorControlFlags
    {
        POSITION = 1,
        ROTATION = 2,
        FINGER = 4,
        GRASP = 8,
        HAPTICS = 16
    }

    /// <summary>
    /// Label of a grasp in the grasp DB; SUCCEEDED is a plain stored grasp.
    /// </summary>
    public enum VG_GraspLabel
    {
        SUCCEEDED = 0,
        PRIMARY = 1,
        DISABLED = 2
    }

    /// <summary>
    /// Type of a grasp.
    /// </summary>
    public enum VG_GraspType
    {
        UNKNOWN_GRASPTYPE = 0
    }

    /// <summary>
    /// Gesture a hand can be made to form.
    /// </summary>
    public enum VG_GestureType
    {
        UNKNOWN_GESTURETYPE = 0,
        PUSH_GESTURE = 1
    }

    /// <summary>
    /// How grasps are synthesized: on the fly, or taken from the stored (static) grasps.
    /// </summary>
    public enum VG_SynthesisMethod
    {
        DYNAMIC_GRASP = 0,
        STATIC_GRASP = 1
    }

    /// <summary>
    /// VR controller button that triggers an interaction.
    /// </summary>
    public enum VG_VrButton
    {
        TRIGGER = 0
    }

    /// <summary>
    /// Hand model type of an avatar; every avatar is a humanoid hand unless set otherwise.
    /// </summary>
    public enum VG_UrdfType
    {
        HUMANOID_HAND = 0,
        SUCTION_PIN_GRIPPER = 1,
        PARALLEL_GRIPPER = 2
    }

    /// <summary>
    /// Which Unity component makes an object physical.
    /// </summary>
    public enum VG_PhysicalBy
    {
        NotPhysical = 0,
        RigidBody = 1,
        ArticulationBody = 2
    }

    /// <summary>
    /// Method that picks a static grasp; the SDK only sends the default.
    /// </summary>
    public enum VG_GraspSelectionMethod
    {
    }

    /// <summary>
    /// Grasp editing action (see SelectionInterface.EditGrasp).
    /// </summary>
    public enum VG_EditorAction
    {
        PRIMARY_CURRENT = 0,
        DISABLE_CURRENT = 1,
        ADD_CURRENT = 2,
        DELETE_CURRENT = 3,
        DELETE_ALL_HAND_GRASPS = 4,
        CLEAR_PRIMARY = 5,
        CLEAR_DISABLED = 6
    }

    /// <summary>
    /// Constraint on the grasps of an object; the SDK passes it through unchanged.
    /// </summary>
    public enum VG_GraspConstraintType
    {
    }

    /// <summary>
    /// What drives the fingers of an avatar; the SDK passes it through unchanged.
    /// </summary>
    public enum VG_FingerControlType
    {
    }

    /// <summary>
    /// How an object's articulation was last changed; NoChange for an object never changed.
    /// </summary>
    public enum VG_ChangeArticulationBy
    {
        NoChange = 0,
        ArticulationComponent = 1,
        ArticulationProperty = 2
    }

    /// <summary>
    /// How an avatar's hand input reaches the native library.
    /// </summary>
    public enum VG_AvatarInputType
    {
        GLOVE = 0,
        ANALOG = 1,
        PHYSICS = 2,
        TRANSFORM = 3
    }

    /// <summary>
    /// Hand sensor modes that have their own interpolation duration (native mode codes).
    /// </summary>
    public static class VG_SensorState
    {
        public const int CLOSING = 0;
        public const int OPENING = 1;
    }
}
