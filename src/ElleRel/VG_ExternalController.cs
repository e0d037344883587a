using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using ElleRel.ClientInterface;

namespace ElleRel
{
    /// <summary>
    /// Base class for the support of external input devices.
    /// To implement a specific device, subclass from <code>VG_ExternalController</code>.
    /// Register your class with code <code>VG_ExternalController.LoadExternalController<MyController>(()
    /// </code>. Use <code>VG_Controller.RegisterExternalController(VG_ExternalController)</code> for manual instantiation.
    /// </summary>
    public abstract class VG_ExternalController
    {
        /// <summary>
        /// The ID of the avatar, the controller should attach to. </summary>
        public int m_avatarID;

        /// <summary>
        /// Which hand (left/right) of the avatar the controller drives. </summary>
        public VG_HandSide m_handType;

        /// <summary>
        /// The name of the preprocessor define required to use this controller, e.g.
        /// <code>USE_BEBOP_GLOVE</code>. </summary>
        public string m_enablingDefine = "";

        /// <summary>
        /// The bone mapping can be provided by the controller implementation. When calling
        /// <code>Initialize()</code> the current m_avatarID and m_handType are used to resolve
        /// the transforms from the avatar. This means the mapping has to be passed to the controller
        /// before the call. </summary>
        public VG_BoneMapping m_mapping;

        /// <summary>
        /// If the input should be used when computing the grasp. </summary>
        public bool m_enabled;

        /// <summary>
        /// If the device has been initialized and the mapping has been transferred. </summary>
        public bool m_initialized;

        /// <summary>
        /// If the device needs to be tracked. *Deprecated* </summary>
        public bool m_isTracking;
        
        /// <summary>
        /// Whether to zero the bone rotations for debugging. </summary>
        public bool m_zeroOffsets;

        /// <summary>
        /// The origin where all pose values are relative to. Values are added for the
        /// world pose of the bones. Usually, this will be <code>null</code> with both origin
        /// being invariant. But, e.g., for <code>VG_BebopGlove</code> the values are added
        /// to the virtual origin matching the virtual wrist position at the calibration start. </summary>
        public Transform m_origin;

        internal VG_ControllerProfile m_controllerProfile;

        /// <summary>
        /// Cached from the mapping in Initialize(); stays 0 until then, so DebugDraw() draws
        /// nothing before initialization.
        /// </summary>
        private int m_numBones;

        /// <summary>
        /// Trigger the computation of the bone positions in world space. For each bone in
        /// runtime you may query the pose as a <code>Matrix4x4</code>. The values returned
        /// should be relative to the point of rotation of the wrist and given in left-handed
        /// SI unit meters.
        /// </summary>
        /// <returns>bool - if the computation was successful.</returns>
        public abstract bool Compute();

        /// <summary>
        /// Provide the scalar value of grasping (1.0) and open hand (0.0).
        /// Values can be calibrated.
        /// </summary>
        /// <returns>float - the grasp value.</returns>
        public abstract float GetGrabStrength();

        /// <summary>
        /// Provide a color representing the status of the tracking of this device.
        /// This value is used to show the status in an avatar debug visualization.
        /// e.g. lost tracking of the optical markers on a glove.
        /// </summary>
        /// <returns>Color - the current tracking status.</returns>
        public abstract Color GetConfidence();

        /// <summary>
        /// Request vibration feedback for the current hand.
        /// </summary>
        /// <param name="hand">The current hand.</param>
        /// <param name="amplitude">Intensity of vibration [0.0, 1.0].</param>
        /// <param name="duration">Time of vibration [s].</param>
        public abstract void HapticPulse(VG_HandStatus hand, float amplitude = 0.5f, float duration = 0.015f, int finger = 5);

        /// <summary>
        /// To be called by controller implementation after <code>m_mapping</code> has
        /// been configured.
        /// </summary>
        protected void Initialize()
        {
            // The mapping resolves its transforms from m_avatarID and m_handType, so both must be
            // set before this call.
            m_mapping.Initialize(m_avatarID, m_handType);
            // Read after the mapping is initialized so the count reflects the resolved bones;
            // GetNumBones() returns the largest ID plus 1.
            m_numBones = m_mapping.GetNumBones();
        }

        /// <summary>
        /// To be called by controller implementation to provide the Matrix that
        /// represents the pose for the bone with the given ID.
        /// The matrix needs to describe the position relative to
        /// the origin (assuming left-handed system). The origin relative to which
        /// the positions need to be stated is defined by the wrist.
        /// </summary>
        /// <param name="id">Bone ID. The mapping between ID and name is defined in the mapping.</param>
        /// <param name="pose">The new pose of the indicated bone.</param>
        protected void SetPose(int id, Matrix4x4 pose)
        {
            // The indexer adds or overwrites, so IDs may arrive in any order and a repeated ID
            // keeps the last pose.
            m_poses[id] = pose;
        }

        /// <summary>
        /// Get the maximum numeric value for a bone ID (largest ID + 1).
        /// This is basically the largest explicitely specified ID in the
        /// mapping. This value is only valid after the initialization finished.
        /// </summary>
        /// <returns>Number of bones.</returns>
        protected int GetNumBones()
        {
            return m_numBones;
        }

        /// <summary>
        /// A standard log message to be called when the define for the controller has not been set.
        /// </summary>
        protected void PrintNotEnabledError()
        {
            VG_Debug.LogError($"You have selected to use a {GetType().Name} controller, but have not added " +
                              $"{m_enablingDefine} in Project Settings -> Player -> Scripting Define Symbols.\n" +
                              $"Also assure that you have installed all dependencies before you add this define " +
                              $"(see {GetType().Name}.cs or <a href=\"https://docs.handsdk.example/" +
                              $"unity_{GetType().Name.ToLower()}.1.7.0.html#setup\">https://docs.handsdk.example/" +
                              $"unity_{GetType().Name.ToLower()}.1.7.0.html</a>).");
        }

        /// <summary>
        /// Returns the first profile whose m_controllerClasses starts with this type's name; on no
        /// match the out value is null and the result is false.
        /// </summary>
        internal bool LoadProfileForController(out VG_ControllerProfile profile)
        {
            
            VG_ControllerProfile[] profiles =
                Resources.LoadAll<VG_ControllerProfile>("VG_ControllerProfiles");
            foreach (VG_ControllerProfile prof in profiles)
            {
                // Profiles with "Remote" or "Replay" in their name are skipped, so they are never
                // chosen for a local device.
                if (prof.name.Contains("Remote") || prof.name.Contains("Replay"))
                    continue;
                // StartsWith is a prefix match, so a profile listing a longer class name that
                // begins with this name also matches.
                if (prof.m_controllerClasses.StartsWith(GetType().Name))
                {
                    profile = prof;
                    return true;
                }
            }

            profile = null;

            return false;
        }

        /// <summary>
        /// Keyed by bone ID; a bone without an entry is not moved by DebugDraw() and its line is
        /// left unchanged.
        /// </summary>
        public Dictionary<int, Matrix4x4> m_poses = new Dictionary<int, Matrix4x4>();
        /// <summary>
        /// m_limbs and m_lines are filled together on the first DebugDraw() pass for each bone ID.
        /// </summary>
        private Dictionary<int, GameObject> m_limbs = new Dictionary<int, GameObject>();
        private Dictionary<int, LineRenderer> m_lines = new Dictionary<int, LineRenderer>();

        private LineRenderer CreateLine(GameObject gameObject, string name)
        {
            LineRenderer line = gameObject.AddComponent<LineRenderer>();
            // Each line gets its own Material instance so its colors can be set per line.
            line.material = new Material(Shader.Find("Sprites/Default"));
            // 0.002f is 2 mm at meter scale, thin next to the 1 cm spheres.
            line.widthMultiplier = 0.002f;
            line.positionCount = 2;
            line.name = name;
            return line;
        }

        private void CreateFrameVec(GameObject gameObject, string name, Vector3 dir, Color color)
        {
            GameObject l = new GameObject(name);
            l.transform.SetParent(gameObject.transform);
            LineRenderer line = CreateLine(l, name);
            line.SetPosition(0, Vector3.zero);
            line.SetPosition(1, dir);
            line.startColor = color;
            line.endColor = color;
            // Local space keeps each axis fixed to its limb as the limb moves.
            line.useWorldSpace = false;
        }

        private void CreateFrame(GameObject gameObject, float size)
        {
            CreateFrameVec(gameObject, "x", size * Vector3.right, Color.red);
            CreateFrameVec(gameObject, "y", size * Vector3.up, Color.green);
            CreateFrameVec(gameObject, "z", size * Vector3.forward, Color.blue);
        }

        /// <summary>
        /// Draw a representation of the skeleton.
        /// </summary>
        public void DebugDraw()
        {
            // With no origin, poses are drawn directly as world coordinates.
            Vector3 originPos = (m_origin == null) ? Vector3.zero : m_origin.position;
            Quaternion originRot = (m_origin == null) ? Quaternion.identity : m_origin.rotation;
            Color c = GetConfidence();

            // On a bone's first frame only its objects are created; poses are applied from the
            // second call on.
            for (int i = 0; i < m_numBones; i++)
            {
                if (!m_lines.ContainsKey(i))
                {
                    m_limbs.Add(i, GameObject.CreatePrimitive(PrimitiveType.Sphere));
                    GameObject limb = m_limbs[i];
                    limb.transform.localScale = Vector3.zero;
                    // 0.01 per axis gives a sphere about 1 cm across.
                    limb.transform.localScale = new Vector3(0.01f, 0.01f, 0.01f);
                    m_mapping.GetTransform(i, out Transform t);
                    if (limb.TryGetComponent(out Renderer r))
                    {
                        // Green marks a bone mapped to a Transform, red an unmapped one.
                        r.material.color = t ? Color.green : Color.red;
                    }

                    if (limb.TryGetComponent(out Collider co))
                    {
                        // The collider is removed so the debug spheres cannot collide with scene
                        // objects.
                        UnityEngine.Object.DestroyImmediate(co);
                    }

                    // FRAME
                    CreateFrame(limb, 0.01f);
                    // The line is named "ID_boneName", for example "3_Hand_Index1", or
                    // "3_Unmapped" when there is no transform.
                    m_lines.Add(i, CreateLine(limb, i + "_" + (m_mapping.GetTransform(i, out t) ? t.name : "Unmapped")));

                    int parentID = m_mapping.GetParent(i);
                    // The parent must already be in m_limbs; IDs are visited in ascending order,
                    // so this holds when a parent's ID is lower than its child's.
                    if (parentID >= 0 && m_limbs.ContainsKey(parentID))
                    {
                        limb.transform.SetParent(m_limbs[parentID].transform, true);
                    }
                }
                else if (m_poses.ContainsKey(i))
                {
                    Matrix4x4 m = m_poses[i];
                    // Column 3 of the pose matrix is its translation, rotated and offset by the
                    // origin into world space.
                    m_limbs[i].transform.position = originPos + originRot * (Vector3) m.GetColumn(3);
                    m_limbs[i].transform.rotation = originRot * m.rotation;

                    int parentID = m_mapping.GetParent(i);
                    LineRenderer line = m_lines[i];
                    // A bone with no parent pose, such as the root with parent -1, draws no line.
                    if (!m_poses.ContainsKey(parentID))
                    {
                        line.enabled = false;
                    }
                    else
                    {
                        line.enabled = true;
                        Matrix4x4 m1 = m_poses[parentID];
                        line.SetPosition(0, originPos + originRot * (Vector3)m1.GetColumn(3));
                        line.SetPosition(1, originPos + originRot * (Vector3)m.GetColumn(3));
                        line.startColor = c;
                        line.endColor = c;
                    }
                }
            }
        }
    }
}
