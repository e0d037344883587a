using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;

namespace ElleRel.Helpers
{
    /// <summary>
    /// Conversions between the native library's records and Unity types, and the scene queries
    /// the SDK shares. Most members are extensions and are also called statically.
    /// </summary>
    public static class UnityHelper
    {
        /// <summary>
        /// Directory for debug files (logs, scene dumps, the DB copy for baking).
        /// </summary>
        public static readonly string VG_TMP_PATH = Path.Combine(Path.GetTempPath(), "VG_tmp");

        /// <summary>
        /// Components whose magnitude is below this are sent as exactly 0.
        /// </summary>
        private const float EPSILON = 1e-6f;

        #region Matrices

        /// <summary>
        /// Reads the 16 floats a native record holds. Every record carries
        /// MATRIX_LHS | MATRIX_COLMAJ, so the floats are Unity's own left-handed values in
        /// Matrix4x4 index order (column-major, [12..14] the translation), the same order
        /// VG_TransformDataHelper writes with aMatrix[i] = matrix[i]; no conversion is needed.
        /// A null pointer gives the identity.
        /// </summary>
        public static Matrix4x4 ToMatrix(this IntPtr ptr)
        {
            Matrix4x4 m = Matrix4x4.identity;
            if (ptr == IntPtr.Zero)
            {
                return m;
            }
            float[] values = new float[16];
            Marshal.Copy(ptr, values, 0, 16);
            for (int i = 0; i < 16; ++i)
            {
                m[i] = values[i];
            }
            return m;
        }

        /// <summary>
        /// The translation, column 3. Row 3 may carry a scale instead of (0,0,0,1) and is ignored.
        /// </summary>
        public static Vector3 ToPosition(this Matrix4x4 m)
        {
            return new Vector3(m.m03, m.m13, m.m23);
        }

        /// <summary>
        /// The rotation of the upper 3x3 part with its scale removed, so a scaled matrix gives the
        /// same rotation as an unscaled one.
        /// </summary>
        public static Quaternion ToQuaternion(this Matrix4x4 m)
        {
            return m.rotation;
        }

        public static void ToPQ(this Matrix4x4 m, out Vector3 p, out Quaternion q)
        {
            p = m.ToPosition();
            q = m.ToQuaternion();
        }

        /// <summary>
        /// The scale a matrix carries. Records written with a scale (useTScale, sensor origins)
        /// hold it in row 3 with w = 0 (SetRow(3, Vector3)); a homogeneous row 3 (w != 0) means
        /// the scale is in the lengths of the first three columns.
        /// </summary>
        public static Vector3 ToScale(this Matrix4x4 m)
        {
            if (m.m33 == 0f)
            {
                return new Vector3(m.m30, m.m31, m.m32);
            }
            return new Vector3(
                new Vector3(m.m00, m.m10, m.m20).magnitude,
                new Vector3(m.m01, m.m11, m.m21).magnitude,
                new Vector3(m.m02, m.m12, m.m22).magnitude);
        }

        public static string ToPositionString(this Matrix4x4 m)
        {
            Vector3 p = m.ToPosition();
            return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3})", p.x, p.y, p.z);
        }

        public static string ToQuaternionString(this Matrix4x4 m)
        {
            Quaternion q = m.ToQuaternion();
            return string.Format(CultureInfo.InvariantCulture, "({0:F3}, {1:F3}, {2:F3}, {3:F3})", q.x, q.y, q.z, q.w);
        }

        /// <summary>
        /// Components within EPSILON of zero become exactly 0, so float noise such as 1e-8 is not
        /// sent to the native side.
        /// </summary>
        public static Vector3 TrimEpsilon(this Vector3 v)
        {
            return new Vector3(Mathf.Abs(v.x) < EPSILON ? 0f : v.x,
                               Mathf.Abs(v.y) < EPSILON ? 0f : v.y,
                               Mathf.Abs(v.z) < EPSILON ? 0f : v.z);
        }

        #endregion

        #region Names

        /// <summary>
        /// A cleaned object name: "(Clone)" is dropped, brackets are removed and whitespace
        /// becomes '_', so "Cup (1)" gives "Cup_1". Other characters are kept, so the caller's
        /// alphanumeric check can still reject the result.
        /// </summary>
        public static string GetDisplayName(this string name)
        {
            if (string.IsNullOrEmpty(name))
            {
                return "";
            }
            string s = name.Replace("(Clone)", "").Trim();
            StringBuilder builder = new StringBuilder(s.Length);
            foreach (char c in s)
            {
                if (char.IsWhiteSpace(c))
                {
                    builder.Append('_');
                }
                else if (c != '(' && c != ')' && c != '[' && c != ']')
                {
                    builder.Append(c);
                }
            }
            return builder.ToString().Trim('_');
        }

        /// <summary>
        /// The hierarchy path, e.g. "Room/Table/Cup".
        /// </summary>
        public static string GetFullPath(this Transform t)
        {
            if (t == null)
            {
                return "";
            }
            string path = t.name;
            for (Transform p = t.parent; p != null; p = p.parent)
            {
                path = p.name + "/" + path;
            }
            return path;
        }

        /// <summary>
        /// The full name of an object is its hierarchy path, which tells equally named objects
        /// apart in messages.
        /// </summary>
        public static string FullName(this Transform t)
        {
            return t.GetFullPath();
        }

        #endregion

        #region Components and scene objects

        /// <summary>
        /// The active component of type T is its enabled one (a switched-off alternative
        /// articulation is skipped). Null if none is enabled.
        /// </summary>
        public static T GetActiveComponent<T>(this Transform t, bool drawError = false) where T : Behaviour
        {
            return GetEnabledComponent<T>(t, drawError);
        }

        /// <summary>
        /// The first enabled component of type T on the object, or null. With drawError, more
        /// than one enabled component is reported, as only one may drive the object.
        /// </summary>
        public static T GetEnabledComponent<T>(this Transform t, bool drawError) where T : Behaviour
        {
            if (t == null)
            {
                return null;
            }
            T found = null;
            foreach (T c in t.GetComponents<T>())
            {
                if (c == null || !c.enabled)
                {
                    continue;
                }
                if (found == null)
                {
                    found = c;
                }
                else if (drawError)
                {
                    VG_Debug.LogError("Object " + t.GetFullPath() + " has more than one enabled " + typeof(T).Name + ". Using the first one.", t);
                    break;
                }
            }
            return found;
        }

        /// <summary>
        /// An interactable object carries a VG_ArticulationBase (enabled or not) or a
        /// VG_Interactable; bare parents and rig bones are not objects.
        /// </summary>
        public static bool IsObject(this Transform t)
        {
            if (t == null)
            {
                return false;
            }
            return t.TryGetComponent<VG_ArticulationBase>(out _) || t.TryGetComponent<VG_Interactable>(out _);
        }

        /// <summary>
        /// False for destroyed or hidden objects and for "untagged" ones, which have no enabled
        /// articulation (e.g. after the user switched it off).
        /// </summary>
        public static bool IsActiveObject(Transform t)
        {
            if (t == null || !t.gameObject.activeInHierarchy)
            {
                return false;
            }
            return GetEnabledComponent<VG_ArticulationBase>(t, false) != null;
        }

        /// <summary>
        /// Every GameObject in the scene, inactive ones included (they are registered hidden).
        /// </summary>
        public static IEnumerable<GameObject> GetObjects()
        {
            return UnityEngine.Object.FindObjectsByType<GameObject>(FindObjectsInactive.Include, FindObjectsSortMode.None);
        }

        /// <summary>
        /// Leaves keep as the only enabled component of its type on the object; the others are
        /// switched off (not destroyed), so they stay available as alternatives.
        /// </summary>
        public static void EnforceUniqueComponent<T>(Transform t, T keep) where T : Behaviour
        {
            foreach (T c in t.GetComponents<T>())
            {
                if (c == keep || !c.enabled)
                {
                    continue;
                }
                VG_Debug.LogWarning("Object " + t.GetFullPath() + " has more than one enabled " + typeof(T).Name + ". Disabling " + c.GetType().Name + ".", t);
                VG_ArticulationBase articulation = c as VG_ArticulationBase;
                if (articulation != null)
                {
                    articulation.SetTransientDisable(true);
                }
                c.enabled = false;
                if (articulation != null)
                {
                    articulation.SetTransientDisable(false);
                }
            }
        }

        #endregion

        #region External controllers

        /// <summary>
        /// Creates the VG_ExternalController subclass with the short class name className
        /// (searched in every loaded assembly). Its constructor (int avatarID, VG_HandSide side,
        /// Transform origin) sets up its mapping and calls Initialize(); afterwards avatar and
        /// side are set, and the origin when one is given.
        /// False, with an error logged, if no such class exists or its constructor fails.
        /// </summary>
        public static bool CreateExternalController(string className, int avatarID, VG_HandSide side, Transform origin, out VG_ExternalController controller)
        {
            controller = null;
            string name = className == null ? "" : className.Trim();
            if (name.Length == 0)
            {
                return false;
            }
            Type type = FindControllerType(name);
            if (type == null)
            {
                VG_Debug.LogError("Could not find external controller class " + name + ".");
                return false;
            }
            try
            {
                ConstructorInfo ctor = type.GetConstructor(new[] { typeof(int), typeof(VG_HandSide), typeof(Transform) });
                if (ctor == null)
                {
                    VG_Debug.LogError("External controller class " + name + " has no constructor (int avatarID, VG_HandSide side, Transform origin).");
                    return false;
                }
                controller = (VG_ExternalController)ctor.Invoke(new object[] { avatarID, side, origin });
            }
            catch (TargetInvocationException e)
            {
                VG_Debug.LogError("Could not create external controller " + name + ": " + e.InnerException?.Message);
                controller = null;
                return false;
            }
            controller.m_avatarID = avatarID;
            controller.m_handType = side;
            if (origin != null)
            {
                controller.m_origin = origin;
            }
            return true;
        }

        private static Type FindControllerType(string name)
        {
            foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException e)
                {
                    types = e.Types.Where(t => t != null).ToArray();
                }
                foreach (Type t in types)
                {
                    if (t.Name == name && !t.IsAbstract && typeof(VG_ExternalController).IsAssignableFrom(t))
                    {
                        return t;
                    }
                }
            }
            return null;
        }

        #endregion
    }
}
