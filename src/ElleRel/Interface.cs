/*
 * Loads a native library at runtime through a Linux or Windows loader, resolves entry points from
 * the most recently loaded handle, and registers avatars, skinned meshes and sensors through
 * native selection calls. Initialize(string) loads the library only while the handle list is
 * empty, then calls the virtual Initialize() that subclasses supply. RegisterRig picks a path by
 * rig type. For humanoid hands it bakes the mesh, sends vertices, triangles and per-bone skin
 * weights, and completes registration; only after that succeeds does it fill bone tags and
 * register sensors, which create external controllers per hand. Handles are freed in reverse load
 * order, and the controller maps can be emptied with Clear.
 */
using AOT;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using ElleRel.Helpers;

namespace ElleRel
{
    internal class Interface : VG_Interface
    {
        /// <summary>
        /// NotInitialized is an alias of Disconnected, so both names have the value 0, which is
        /// also the default of m_state before anything sets it.
        /// </summary>
        internal enum InitState
        {
            Disconnected,
            NotInitialized = Disconnected,
            Initialized,
            Paused
        }
        // Supplementary dlls
        protected List<System.IntPtr> hSupplementaryDLLs = new List<System.IntPtr>();
        // Session context info
        protected InitState m_state;
        internal InitState State => m_state;

        /// <summary>
        /// Keyed by hand ID. Clear empties it, but RegisterExternalControllers builds its own local
        /// dictionary and does not fill this field.
        /// </summary>
        protected Dictionary<int, List<VG_ExternalController>> m_controllers = new Dictionary<int, List<VG_ExternalController>>();
        /// <summary>
        /// Static and keyed by avatar ID, so every instance shares these sensor setups, and calling
        /// Clear on any instance empties them for all instances.
        /// </summary>
        protected static Dictionary<int, List<VG_SensorSetup>> m_registeredControllers = new Dictionary<int, List<VG_SensorSetup>>();

        protected void Clear()
        {
            m_registeredControllers.Clear();
            m_controllers.Clear();
        }
        /// <summary>
        /// Looks up name in the last loaded handle and wraps it as a delegate of type T. Every
        /// failure becomes an ApplicationException naming the function, including an empty handle
        /// list, where Last throws, and a missing entry point, where a zero pointer cannot be
        /// wrapped.
        /// </summary>
        protected System.Delegate check_delegate<T>(string name)
        {
            try
            {
                System.Delegate ret = Marshal.GetDelegateForFunctionPointer(getDLLFunction(hSupplementaryDLLs.Last(), name), typeof(T));
                if (ret == null)
                {
                    throw new System.ApplicationException("Failed to address library function: " + name);
                }
                return ret;
            }
            catch
            {
                throw new System.ApplicationException("Failed to address library function: " + name);
            }
        }
        /// <summary>
        /// Joins path and name with no separator, so lib_path must already end with one. The handle
        /// is added to the list even when it is zero, so LoadLibraries can report failed entries
        /// and UnloadLibraries can skip them.
        /// </summary>
        private System.IntPtr LoadLibraryWrapper(string lib_path, string lib_name)
        {
            IDllLoadUtils dllLoadUtils = MachineHelper.IsLinux() ? new DllLoadUtilsLinux() : new DllLoadUtilsWindows();
            System.IntPtr pluginHandle = dllLoadUtils.LoadLibrary(lib_path + lib_name);
            if (pluginHandle == System.IntPtr.Zero)
            {
                VG_Debug.LogError("Library '" + lib_name + "' not found at " + lib_path + ".\n Notice: this usually means that libraries on which " + lib_name + " is dependent on are not correctly attached or attached in the wrong order.");
            }

            hSupplementaryDLLs.Add(pluginHandle);
            return pluginHandle;
        }
        protected void UnloadLibraries()
        {
            // Only nonzero handles are collected; zero entries from failed loads are never passed
            // to FreeLibrary.
            var reversedDLLList = new List<System.IntPtr>();
            foreach (var dllRef in hSupplementaryDLLs)
            {
                if (dllRef != System.IntPtr.Zero)
                {
                    reversedDLLList.Add(dllRef);
                }
            }

            // The list is reversed so the last loaded library is freed first, ahead of the
            // libraries loaded before it.
            reversedDLLList.Reverse();

            IDllLoadUtils dllLoadUtils = MachineHelper.IsLinux() ? new DllLoadUtilsLinux() : new DllLoadUtilsWindows();

            foreach (var dll in reversedDLLList)
            {
                // Starting at 1 makes FreeLibrary run at least once; it is then repeated until the
                // last Win32 error reads 0.
                int errorCode = 1;
                while (errorCode != 0)
                {
                    dllLoadUtils.FreeLibrary(dll);
                    errorCode = Marshal.GetLastWin32Error();
                }
            }
            // The list is emptied, failed handles too, so a later Initialize loads again.
            hSupplementaryDLLs.Clear();
        }
        /// <summary>
        /// With UseDllImport set, nothing is loaded and the handle list stays empty. Otherwise one
        /// library is loaded, and on any failure all handles are unloaded and DLL_NOT_INITIALIZED
        /// is returned.
        /// </summary>
        private VG_ReturnCode LoadLibraries(string dllHint)
        {
            if (UseDllImport)
            {
                return VG_ReturnCode.SUCCESS;
            }
            string path = MachineHelper.GetDllPath(dllHint);
            string name = MachineHelper.GetDllName(dllHint);

            if (LoadLibraryWrapper(path, name) == System.IntPtr.Zero)
            {
                VG_Debug.LogError("Could not create native library handle to " + name + ".");
                UnloadLibraries();
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            bool dllNotAvailable = false;
            string dllInfo = "";
            // Checks every handle in the list, not just the new one, and builds one log line per
            // handle, such as "(0) failed", for the error log.
            foreach (System.IntPtr dll in hSupplementaryDLLs)
            {
                dllInfo += "(" + dll.ToString() + ") " + (dll == System.IntPtr.Zero ? "failed" : "ready") + "\n";
                if (dll == System.IntPtr.Zero) dllNotAvailable = true;
            }
            if (dllNotAvailable)
            {
                VG_Debug.LogError(dllInfo);
                UnloadLibraries();
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// Returns IntPtr.Zero after logging when the entry point is missing; check_delegate turns
        /// that into its exception.
        /// </summary>
        static private System.IntPtr getDLLFunction(System.IntPtr dll, string name)
        {
            IDllLoadUtils dllLoadUtils = MachineHelper.IsLinux() ? new DllLoadUtilsLinux() : new DllLoadUtilsWindows();
            System.IntPtr handle = dllLoadUtils.GetProcAddress(dll, name);
            if (handle == System.IntPtr.Zero)
            {
                VG_Debug.LogError(name + " entry point could not be found. Could not fully initialize ElleRel library.");
            }
            return handle;
        }
        protected virtual void Initialize()
        {
            VG_Debug.Log("Initialize Base ElleRelInterface. Should not happen.");
        }
        protected VG_ReturnCode Initialize(string dllHint)
        {
            // Any entry in the handle list counts as already loaded, so a second call returns
            // success without loading again; unloading empties the list.
            if (hSupplementaryDLLs.Count() > 0)
            {
                return VG_ReturnCode.SUCCESS;
            }

            // The virtual Initialize() runs only after the libraries load successfully.
            if (LoadLibraries(dllHint) != VG_ReturnCode.SUCCESS)
            {
                VG_Debug.LogError("Could not load all DLL dependencies for " + dllHint + " library.");
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            Initialize();
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Marked for AOT so native code can call it as a DebugDelegate. Matching is
        /// case-insensitive: any text containing "error" is logged as an error. Otherwise, text
        /// containing "warning", or any text at all on Linux, is logged as a warning, so "Frame
        /// done" becomes a warning on Linux and a plain log elsewhere.
        /// </summary>
        [MonoPInvokeCallback(typeof(DebugDelegate))]
        protected static void CallBackFunction(string str)
        {
            if (str.ToLower().Contains("error"))
            {
                VG_Debug.LogError("[VG] " + str);
            }
            else if (str.ToLower().Contains("warning") || MachineHelper.IsLinux())
            {
                VG_Debug.LogWarning("[VG] " + str);
            }
            else
            {
                VG_Debug.Log("[VG] " + str);
            }
        }

        /// <summary>
        /// Tries each controller name for the left and right hand if the avatar has that hand. Only
        /// controllers that were created are grouped under the hand ID, so a hand with none gets no
        /// key. The whole map goes to VG_Controller in one call.
        /// </summary>
        internal void RegisterExternalControllers(
            VG_AvatarHandle avatar,
            string[] controllerNames, UnityEngine.Transform origin = null)
        {
            Dictionary<int, List<VG_ExternalController>> controllers = new Dictionary<int, List<VG_ExternalController>>();
            List<VG_HandSide> hands = new List<VG_HandSide>();
            hands.Add(VG_HandSide.LEFT);
            hands.Add(VG_HandSide.RIGHT);
            foreach (var hand in hands)
            {
                if (avatar.HasHand(hand, out int handID))
                {
                    foreach (var name in controllerNames)
                    {
                        if (UnityHelper.CreateExternalController(
                            name, avatar.m_avatarID, hand, origin,
                            out VG_ExternalController controller))
                        {
                            if (!controllers.ContainsKey(handID))
                            {
                                controllers.Add(handID, new List<VG_ExternalController>());
                            }
                            controllers[handID].Add(controller);
                        }
                    }
                }
            }
            VG_Controller.RegisterExternalControllers(controllers);
        }
        /// <summary>
        /// A setup that is null or has a null profile is skipped and keeps its sensor type at
        /// NO_CONTROLLER.
        /// </summary>
        ReturnCodeInternal RegisterSensors(
            VG_AvatarHandle avatarHandle,
            VG_SensorSetup primarySensor = null, VG_SensorSetup secondarySensor = null)
        {
            var sensorProfilesToCalibrate = new List<VG_SensorSetup>();
            VG_SensorType primaryType = VG_SensorType.NO_CONTROLLER;
            if (primarySensor != null && primarySensor.m_profile != null)
            {
                sensorProfilesToCalibrate.Add(primarySensor);
                primaryType = primarySensor.m_profile.m_sensor;
            }
            VG_SensorType secondaryType = VG_SensorType.NO_CONTROLLER;
            if (secondarySensor != null && secondarySensor.m_profile != null)
            {
                sensorProfilesToCalibrate.Add(secondarySensor);
                secondaryType = secondarySensor.m_profile.m_sensor;
            }

            // Remote and replay avatars are always driven as one external controller with no
            // secondary. Their profiles still load controllers in the loop below.
            if (avatarHandle.m_avatar.m_isRemote || avatarHandle.m_avatar.m_isReplay)
            {
                primaryType = VG_SensorType.EXTERNAL_CONTROLLER;
                secondaryType = VG_SensorType.NO_CONTROLLER;
            }
            // load external controllers
            foreach (VG_SensorSetup sensorProfile in sensorProfilesToCalibrate)
            {
                // Controller class names are separated by semicolons, so "A;B" yields two names
                // and an empty string yields one empty name.
                string[] controllerNames = sensorProfile.m_profile.m_controllerClasses.Split(';');
                RegisterExternalControllers(avatarHandle, controllerNames);
            }

            if (VG_SelectionInterface.DLLvgsCreateSensor(
                avatarHandle.m_avatarID,
                primaryType, secondaryType, VG_HandSide.UNKNOWN_HANDSIDE) != ReturnCodeInternal.SUCCESS)
            {
                VG_Debug.LogError("[ElleRel] Initializing sensors failed.");
                return ReturnCodeInternal.SENSOR_REGISTRATION_FAILED;
            }

            // Setups are stored only after native sensor creation succeeds, replacing any earlier
            // entry for this avatar. Each profile is then applied with its origin passed by
            // reference.
            m_registeredControllers[avatarHandle.m_avatarID] = sensorProfilesToCalibrate;
            foreach (VG_SensorSetup sensor in sensorProfilesToCalibrate)
            {
                sensor.m_profile.Apply(avatarHandle.m_avatarID, ref sensor.m_origin);
            }

            // Replay avatars process recorded frames, local avatars do not, and remote avatars get
            // no call here.
            if(avatarHandle.m_avatar.m_isReplay)
                VG_SelectionInterface.DLLvgsSetProcessByRecordedFrame(avatarHandle.m_avatarID, true, false);
            else if(!avatarHandle.m_avatar.m_isRemote)
                VG_SelectionInterface.DLLvgsSetProcessByRecordedFrame(avatarHandle.m_avatarID, false, false);

            return ReturnCodeInternal.SUCCESS;
        }

        /// <summary>
        /// Rejects rigs other than humanoid hands and requires a skinned mesh. The current pose is
        /// baked into a temporary mesh, and its vertices (stride 1) and triangle indices (stride 3)
        /// are sent to native code.
        /// </summary>
        internal ReturnCodeInternal RegisterHumanoidRigAndMesh(VG_AvatarHandle avatarHandle)
        {
            if (avatarHandle.m_avatar.m_urdf != VG_UrdfType.HUMANOID_HAND)
            {
                return ReturnCodeInternal.INVALID_RIG;
            }
            ReturnCodeInternal result = ReturnCodeInternal.SUCCESS;

            var mesh = avatarHandle.m_avatar.m_skeletalMesh;
            if (mesh == null)
            {
                VG_Debug.LogError("No skeletal mesh assigned to avatar.");
                return ReturnCodeInternal.AVATAR_REGISTRATION_FAILED;
            }
            var colliderMesh = new Mesh();
            mesh.BakeMesh(colliderMesh);
            var vertices = new HandleHelper<Vector3>(colliderMesh.vertices, 1);
            var indices = new HandleHelper<int>(colliderMesh.triangles, 3);
            if (!vertices.valid || !indices.valid) return ReturnCodeInternal.INVALID_RIG;

            var transformDataHandle = VG_TransformDataHelper.CreateDefaultTransformData();
            VG_TransformDataHelper.FillTransformDataFromObject(transformDataHandle, mesh.transform, false);

            // Native avatar registration counts as failed only when it returns a code below
            // SUCCESS.
            if (VG_SelectionInterface.DLLvgsRegisterAvatarFromData(
                avatarHandle.m_avatarID,
                VG_UrdfType.HUMANOID_HAND,
                avatarHandle.m_transformsHandle.ptr, (uint)avatarHandle.m_transformsHandle.count,
                transformDataHandle,
                vertices.ptr, (uint)vertices.count, indices.ptr, (uint)indices.count, 3, false) < ReturnCodeInternal.SUCCESS)
            {
                result = ReturnCodeInternal.AVATAR_REGISTRATION_FAILED;
            }
            else
            {
                // Unity stores bone weights flat: bonesPerVertex[i] gives how many consecutive
                // entries belong to vertex i, and j walks that flat array. For counts [2,1],
                // entries 0 and 1 belong to vertex 0 and entry 2 belongs to vertex 1. Each bone is
                // keyed by its transform's instance ID and collects vertex indices and weights in
                // matching order.
                var boneToVertices = new Dictionary<int, List<int>>();
                var boneToWeights = new Dictionary<int, List<float>>();
                var boneWeights1 = mesh.sharedMesh.GetAllBoneWeights();
                var bonesPerVertex = mesh.sharedMesh.GetBonesPerVertex();
                var bones = mesh.bones; //bones in skinnedMeshRenderer
                int j = 0;
                for (int i = 0; i < colliderMesh.vertexCount; i++)
                {
                    byte numBonesInfluencingVertice = bonesPerVertex[i];
                    for (byte h = 0; h < numBonesInfluencingVertice; h++)
                    {
                        BoneWeight1 bw = boneWeights1[j];
                        int boneInstanceID = bones[bw.boneIndex].GetInstanceID();
                        if (!boneToVertices.ContainsKey(boneInstanceID))
                        {
                            boneToVertices[boneInstanceID] = new List<int>();
                            boneToWeights[boneInstanceID] = new List<float>();
                        }
                        boneToVertices[boneInstanceID].Add(i);
                        boneToWeights[boneInstanceID].Add(bw.weight);
                        j++;
                    }
                }

                // Registers one skin cluster per bone, passing the number of vertices it
                // influences. The loop stops at the first return code above SUCCESS.
                foreach (var item in boneToVertices)
                {
                    var indice = new HandleHelper<int>(item.Value.ToArray(), 1);
                    var weights = new HandleHelper<float>(boneToWeights[item.Key].ToArray(), 1);
                    var res = VG_SelectionInterface.DLLvgsRegisterSkinClusterFromData(
                        avatarHandle.m_avatarID, item.Key, indice.ptr, weights.ptr, item.Value.Count());
                    if (res > ReturnCodeInternal.SUCCESS)
                    {
                        result = ReturnCodeInternal.AVATAR_REGISTRATION_FAILED;
                        break;
                    }
                }
            }

            // The native transform data and the baked mesh are deleted on success and on failure;
            // the only early exits return before the transform data is created.
            VG_SelectionInterface.DLLvgsTransformDataDelete(transformDataHandle);
            Object.DestroyImmediate(colliderMesh);
            return result;
        }
        /// <summary>
        /// Gripper rigs always fail. Rig types not listed in the switch keep SUCCESS and skip mesh
        /// registration, going straight to bone tags and sensors.
        /// </summary>
        internal ReturnCodeInternal RegisterRig(
            VG_AvatarHandle avatarHandle,
            VG_SensorSetup primarySensor = null, VG_SensorSetup secondarySensor = null)
        {
            ReturnCodeInternal result = ReturnCodeInternal.SUCCESS;
            switch (avatarHandle.m_avatar.m_urdf)
            {
                case VG_UrdfType.HUMANOID_HAND:
                    result = RegisterHumanoidRigAndMesh(avatarHandle);
                    if (result == ReturnCodeInternal.SUCCESS)
                    {
                        // SetHandBones runs only when bone tags could be filled from the hand
                        // profile.
                        if (avatarHandle.FillBoneTagsFromHandProfile())
                            avatarHandle.SetHandBones();
                        // Physical avatars register as ANALOG input and all others as GLOVE. Debug
                        // files are saved only when debug settings exist and enable saving.
                        var type = VG_AvatarInputType.GLOVE;
                        if (avatarHandle.m_avatar.m_isPhysical)
                            type = VG_AvatarInputType.ANALOG;
                        if (VG_SelectionInterface.DLLvgsCompleteAvatarRegistration(
                            avatarHandle.m_avatarID, type, avatarHandle.m_avatar.m_isRemote,
                            SelectionInterface.m_debugSettings != null && SelectionInterface.m_debugSettings.m_saveDebugFiles,
                            System.IntPtr.Zero,
                            avatarHandle.m_avatar.m_isMirror) != ReturnCodeInternal.SUCCESS)
                        {
                            result = ReturnCodeInternal.AVATAR_REGISTRATION_FAILED;
                        }
                    }
                    break;
                case VG_UrdfType.SUCTION_PIN_GRIPPER:
                case VG_UrdfType.PARALLEL_GRIPPER:
                    result = ReturnCodeInternal.AVATAR_REGISTRATION_FAILED;
                    break;
            }
            // Bone tags and sensors are set up only for a successful registration. RegisterRig
            // returns the rig result, which does not include the value from RegisterSensors.
            if (result == ReturnCodeInternal.SUCCESS)
            {
                avatarHandle.FillBoneTags();
                RegisterSensors(avatarHandle, primarySensor, secondarySensor);
            }
            return result;
        }
    }
}
