using System.Collections.Generic;
using ElleRel;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// The hand-grasping part of the scene, away from the room (x = 10): the ElleRel main script
    /// with a two-handed placeholder rig driven by the XR hand devices, a replay rig, two
    /// grabbable objects (Ball has a Rigidbody) and a Drawer on a prismatic joint.
    /// </summary>
    public static class ElleRelScene
    {
        public const string Profile = "VG_ControllerProfiles/VG_CP_XRHand";

        static readonly string[] Fingers = { "Thumb", "Index", "Middle", "Ring", "Pinky" };

        /// <summary>
        /// The session the layer's events are printed to; the events are static, so the host
        /// listens once.
        /// </summary>
        static Session current;

        public static void Build(Session s)
        {
            if (current == null) Listen();
            current = s;
            // Serialized fields are never null in a scene file: each avatar has both sensor setups.
            var main = s.Add("ElleRel", new Vector3(10f, 0f, 0f)).AddComponent<MyElleRel>();
            main.m_avatars.Add(new VG_Avatar
            {
                m_skeletalMesh = Rig(s, "Rig", "", new Vector3(10f, 1f, -0.5f)),
                m_primarySensorSetup = new VG_SensorSetup { m_profile = Resources.Load<VG_ControllerProfile>(Profile) },
                m_secondarySensorSetup = new VG_SensorSetup()
            });
            main.m_avatars.Add(new VG_Avatar
            {
                m_skeletalMesh = Rig(s, "ReplayRig", "Replay", new Vector3(10f, 1f, -1.5f)),
                // The layer gives a replay avatar its own profile.
                m_primarySensorSetup = new VG_SensorSetup(),
                m_secondarySensorSetup = new VG_SensorSetup(),
                m_isReplay = true
            });

            Grabbable(s, "Cube", PrimitiveType.Cube, new Vector3(10f, 1f, 0f));
            Grabbable(s, "Ball", PrimitiveType.Sphere, new Vector3(10.5f, 1f, 0f)).AddComponent<Rigidbody>().useGravity = false;
            var drawer = Grabbable(s, "Drawer", PrimitiveType.Cube, new Vector3(11f, 1f, 0f)).GetComponent<VG_Articulation>();
            drawer.transform.localScale = new Vector3(0.4f, 0.1f, 0.3f);
            // Slides out along its z axis, up to 0.3 m.
            drawer.m_type = VG_JointType.PRISMATIC;
            drawer.m_min = 0f;
            drawer.m_max = 0.3f;
            // A hinge the Ball can be switched to (ChangeObjectJoint Ball Ball#1), off until then.
            var hinge = s.Find("Ball").AddComponent<VG_Articulation>();
            hinge.m_type = VG_JointType.REVOLUTE;
            hinge.m_max = 90f;
            hinge.enabled = false;
        }

        /// <summary>
        /// Prints the layer's events as the room's are printed: "Event: VG_Controller.&lt;event&gt; ...".
        /// </summary>
        static void Listen()
        {
            void Print(string text) => current.Output.WriteLine("Event: VG_Controller." + text);
            string Hand(VG_HandStatus h) => (h.m_selectedObject ? h.m_selectedObject.name : "nothing") + " by " + h.m_avatarID + " " + h.m_side;
            VG_Controller.OnInitialize.AddListener(() => Print("OnInitialize"));
            VG_Controller.OnObjectGrasped.AddListener(h => Print("OnObjectGrasped " + Hand(h)));
            VG_Controller.OnObjectReleased.AddListener(h => Print("OnObjectReleased " + Hand(h)));
            VG_Controller.OnObjectFullyReleased.AddListener(h => Print("OnObjectFullyReleased " + Hand(h)));
            VG_Controller.OnObjectJointChanged.AddListener(a => Print("OnObjectJointChanged " + a.name + " " + a.m_type));
            VG_Controller.OnObjectSelectionWeightChanged.AddListener((t, w) => Print("OnObjectSelectionWeightChanged " + t.name + " " + w));
            VG_Controller.OnAvatarSpecificObjectSelectionWeightChanged.AddListener((t, id, w) =>
                Print("OnAvatarSpecificObjectSelectionWeightChanged " + t.name + " " + id + " " + w));
        }

        /// <summary>
        /// A 10 cm object with a readable primitive mesh and an enabled floating articulation.
        /// </summary>
        static GameObject Grabbable(Session s, string name, PrimitiveType shape, Vector3 position)
        {
            var go = s.Add(name, position);
            var primitive = GameObject.CreatePrimitive(shape);
            go.AddComponent<MeshFilter>().sharedMesh = primitive.GetComponent<MeshFilter>().sharedMesh;
            Object.DestroyImmediate(primitive);
            go.AddComponent<MeshRenderer>();
            go.AddComponent<BoxCollider>();
            go.transform.localScale = new Vector3(0.1f, 0.1f, 0.1f);
            go.AddComponent<VG_Articulation>();
            return go;
        }

        /// <summary>
        /// A hand rig: wrists Wrist_L / Wrist_R (prefixed), each with five fingers of three bones
        /// (Thumb0_L..Thumb2_L, Index0_L.., as the manual hand mapping names its slots) pointing
        /// along z, skinned by one small triangle per bone.
        /// </summary>
        static SkinnedMeshRenderer Rig(Session s, string name, string prefix, Vector3 position)
        {
            var rig = s.Add(name, position);
            var bones = new List<Transform>();
            foreach (var (side, x) in new[] { ("L", -0.2f), ("R", 0.2f) })
            {
                var wrist = s.Add(prefix + "Wrist_" + side, position + new Vector3(x, 0f, 0f), rig);
                bones.Add(wrist.transform);
                for (int f = 0; f < Fingers.Length; f++)
                {
                    var parent = wrist;
                    for (int b = 1; b <= 3; b++)
                    {
                        parent = s.Add(prefix + Fingers[f] + (b - 1) + "_" + side,
                            wrist.transform.position + new Vector3((f - 2) * 0.02f, 0f, 0.03f * b + 0.05f), parent);
                        bones.Add(parent.transform);
                    }
                }
            }
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            var weights = new List<BoneWeight>();
            var bindposes = new List<Matrix4x4>();
            for (int i = 0; i < bones.Count; i++)
            {
                Vector3 p = bones[i].position - position;
                foreach (var corner in new[] { Vector3.zero, new Vector3(0.01f, 0f, 0f), new Vector3(0f, 0f, 0.01f) })
                {
                    triangles.Add(vertices.Count);
                    vertices.Add(p + corner);
                    weights.Add(new BoneWeight { boneIndex0 = i, weight0 = 1f });
                }
                bindposes.Add(bones[i].worldToLocalMatrix * rig.transform.localToWorldMatrix);
            }
            var mesh = new Mesh { name = name, vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.boneWeights = weights.ToArray();
            mesh.bindposes = bindposes.ToArray();
            var skin = rig.AddComponent<SkinnedMeshRenderer>();
            skin.sharedMesh = mesh;
            skin.bones = bones.ToArray();
            return skin;
        }
    }
}
