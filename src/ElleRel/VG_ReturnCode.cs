// The SDK's return codes: one enum, reached under the four names the code uses, since the codes
// the native library returns are compared and assigned across all of them.
global using VG_ReturnCode = ElleRel.VG_Core.vgsReturnCode;
global using VG_IReturnCode = ElleRel.VG_Core.vgsReturnCode;
global using ReturnCodeInternal = ElleRel.VG_Core.vgsReturnCode;

namespace ElleRel
{
    /// <summary>
    /// Core definitions shared by the managed SDK and the native selection library.
    /// </summary>
    public static class VG_Core
    {
        /// <summary>
        /// Return code of every SDK call and native entry point (also named VG_ReturnCode,
        /// VG_IReturnCode and ReturnCodeInternal). SUCCESS is 0, failures are negative and
        /// positive codes are accepted results that are not failures.
        /// </summary>
        public enum vgsReturnCode
        {
            SUCCESS = 0,
            vgsSUCCESS = SUCCESS,
            VGS_SUCCESS = SUCCESS,
            /// <summary>Accepted: the articulation was left as it was.</summary>
            ARTICULATION_NO_CHANGE = 1,
            ARGUMENT_ERROR = -1,
            UNKNOWN_AVATAR = -2,
            AVATAR_BLOCKED = -3,
            AVATAR_ALREADY_REGISTERED = -4,
            INVALID_AVATAR = -5,
            INVALID_LIMB = -6,
            INVALID_OBJECT = -7,
            INVALID_TARGET = -8,
            DLL_FUNCTION_FAILED = -9,
            DLL_NOT_INITIALIZED = -10,
            DLLEXCEPTION_RUNTIME = -11,
            NULLPTR_ARGUMENT = -12,
            /// <summary>Refused by this tier of the SDK.</summary>
            UNSUPPORTED_FUNCTION = -13,
            LOAD_GRASP_DB_FAILED = -14,
            SAVE_GRASP_DB_FAILED = -15,
            NO_HASH_AVAILABLE = -16,
            NO_SENSOR_DB = -17,
            OBJECT_NO_BAKE = -18,
            OBJECT_NO_GRASPS = -19,
            ARTICULATION_SETUP_FAILED = -20,
            AVATAR_REGISTRATION_FAILED = -21,
            INVALID_RIG = -22,
            SENSOR_REGISTRATION_FAILED = -23,
            OBJECT_REGISTRATION_FAILED = -24
        }
    }
}
