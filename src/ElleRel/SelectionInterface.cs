/*
 * Connects a native grasp-selection library to a Unity scene. It registers avatars with their
 * hands and sensor setups, and passes per-object settings, joint changes, grasp edits, recordings
 * and replays to the library as native calls whose results come back as return codes. Each physics
 * step, InternalFixedUpdate pushes external-controller poses and sensor origins and offsets into
 * the library, lets it update, then reads back object transforms, hand status and collisions, with
 * the pre- and post-update events raised around that work. Avatars are kept in m_avatars by avatar
 * ID, and base-class tables hold controllers by wrist ID and sensor setups by avatar ID;
 * registration, unregistration and the update loop all read these tables. Connect must succeed
 * before the update loop does anything, and native transform data created for a query is deleted
 * before that query returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using ElleRel.Helpers;
using UnityEngine;
using UnityEngine.SceneManagement;


namespace ElleRel
{
    internal class SelectionInterface : VG_SelectionInterface
    {
        /// <summary>
        /// Static, so every instance shares one object registry; objects are looked up in it by
        /// their Transform's Unity instance ID, and Clear empties it.
        /// </summary>
        static internal VG_ObjectHandler m_objectHandler = new VG_ObjectHandler();
        /// <summary>
        /// Static default settings that the constructor replaces with the caller's object, so the
        /// most recently constructed instance decides debug behaviour for all code that reads this
        /// field.
        /// </summary>
        static internal VG_DebugSettings m_debugSettings = new VG_DebugSettings();
        /// <summary>
        /// Static collider manager shared by all instances; Clear empties it and DeleteDistalObject
        /// removes an object's grab joint through it.
        /// </summary>
        static internal VG_ColliderManager m_colliderManager = new VG_ColliderManager();

        /// <summary>
        /// True when LoadState returned SUCCESS during RegisterSensorConfiguration, which includes
        /// the case where no grasp DB was set; SaveState writes the DB back only while this is
        /// true.
        /// </summary>
        internal bool m_dbLoadState;
        /// <summary>
        /// One entry per hand whose wrist bone resolved in InitializeHands. UnRegisterAvatar drops
        /// an avatar's entries, and the Transform-based GetFingerBone searches this list by wrist.
        /// </summary>
        public List<VG_HandStatus> m_hands = new List<VG_HandStatus>();
        /// <summary>
        /// Avatar handles keyed by the ID that ExtractIDFromSkeletalMesh sets on the avatar;
        /// entries are added before native rig registration and removed again when it fails.
        /// </summary>
        private Dictionary<int, VG_AvatarHandle> m_avatars = new Dictionary<int, VG_AvatarHandle>();
        /// <summary>
        /// Avatars driven by at least one external controller. RegisterExternalControllers fills it
        /// only for avatars that are neither replay nor remote, and ProcessExternalControllers
        /// walks it every step.
        /// </summary>
        private List<VG_AvatarHandle> m_controlledAvatars = new List<VG_AvatarHandle>();

        /// <summary>
        /// Set by Disable and cleared by Enable. While it is true, InternalFixedUpdate returns at
        /// once, but the other methods still reach the native library.
        /// </summary>
        internal bool m_paused;
        /// <summary>
        /// A null debugSettings keeps the static default object. Connect runs last, so a failed
        /// connection still yields a constructed instance, with the error logged and m_state left
        /// as it was.
        /// </summary>
        internal SelectionInterface(VG_DebugSettings debugSettings)
        {
            if (debugSettings != null)
            {
                m_debugSettings = debugSettings;
                // Debug file saving is forced off on Linux even when requested, and this happens
                // before Connect reads the flag.
                if (MachineHelper.IsLinux())
                {
                    m_debugSettings.m_saveDebugFiles = false;
                    VG_Debug.LogWarning("Deactivating debug file save since not on Windows platform.");
                }
            }
            // The constructor ignores the boolean result; callers can check IsEnabled or Get
            // afterwards.
            Connect();
        }

        /// <summary>
        /// Resets managed bookkeeping after the base state is cleared: the hand list, both avatar
        /// tables, and the shared object and collider registries. It also switches debug file
        /// saving off on the shared settings object, so it stays off for later calls until someone
        /// sets it again.
        /// </summary>
        internal void Clear()
        {
            base.Clear();
            m_hands.Clear();
            m_avatars.Clear();
            m_controlledAvatars.Clear();
            m_objectHandler.Clear();
            m_colliderManager.Clear();
            VG_ColliderTest.ClearColliders();
            m_debugSettings.m_saveDebugFiles = false;
        }

        /// <summary>
        /// Returns null only while the state is NotInitialized; after Release the state is
        /// Disconnected, and this instance is still returned.
        /// </summary>
        internal SelectionInterface Get()
        {
            return m_state == InitState.NotInitialized ? null : this;
        }

        /// <summary>
        /// Returns true at once in any state other than NotInitialized. A failure in either native
        /// step is thrown as ApplicationException, logged in the catch block and reported as false,
        /// leaving m_state untouched so that Connect can be tried again.
        /// </summary>
        internal bool Connect()
        {
            if (m_state != InitState.NotInitialized)
            {
                VG_Debug.Log("SelectionInterface already Initialized");
                return true;
            }
            try
            {
                // Base-class initialization must succeed before any DLLvgs call here; the error
                // text names the library file that MachineHelper reports for "selection".
                if (Initialize("selection") != VG_IReturnCode.SUCCESS)
                {
                    throw new ApplicationException(
                        $"Could not attach to SelectionInterface {MachineHelper.GetDllName("selection")}.");
                }
                // Debug output is configured before DLLvgsInitialize. The temp folder is created,
                // the managed log goes to a file named after the active scene (scene "Lab" gives
                // VG_TMP_PATH/Lab.log), and the native side gets the same folder as its debug
                // path.
                if (m_debugSettings.m_saveDebugFiles)
                {
                    Directory.CreateDirectory(UnityHelper.VG_TMP_PATH);
                    VG_Debug.EnableLog(UnityHelper.VG_TMP_PATH + '/' + SceneManager.GetActiveScene().name + ".log");
                    DLLvgsSetDebugPath(ConversionHelper.StringToByteArray(UnityHelper.VG_TMP_PATH));
                }
                if (DLLvgsInitialize(1f) != VG_IReturnCode.SUCCESS)
                {
                    throw new ApplicationException("SelectionInterface could not be initialized.");
                }
            }
            catch (Exception e)
            {
                VG_Debug.LogError(e.ToString());
                return false;
            }
            // Reached only when both the base initialization and the native initialization
            // returned SUCCESS.
            m_state = InitState.Initialized;
            return true;
        }

        /// <summary>
        /// Only the Initialized state counts; NotInitialized and Disconnected both give false. The
        /// paused flag is not taken into account.
        /// </summary>
        internal bool IsEnabled()
        {
            return m_state == InitState.Initialized;
        }

        /// <summary>
        /// Resumes the per-step work in InternalFixedUpdate starting with the next physics step;
        /// nothing is re-sent immediately.
        /// </summary>
        internal void Enable()
        {
            m_paused = false;
        }

        /// <summary>
        /// Pauses only the per-step work. Avatars, controllers and native state stay registered,
        /// and direct calls keep working.
        /// </summary>
        internal void Disable()
        {
            m_paused = true;
        }

        /// <summary>
        /// First half of a step, run before the native update. OnPreUpdate is raised first so its
        /// handlers run before this step's input is gathered; then external-controller poses are
        /// written, hidden and nearby objects are refreshed, and every registered sensor setup's
        /// origin and local offset are sent for its avatar.
        /// </summary>
        internal void IsolatedUpdateDataIn()
        {
            VG_Controller.OnPreUpdate.Invoke();
            ProcessExternalControllers();
            m_objectHandler.SetHiddenAndCloseObjects();
            // m_registeredControllers maps an avatar ID to its sensor setups. Offsets are re-sent
            // every step, so edits to a profile's offset fields take effect on the next step even
            // without a call to SetSensorOffset.
            foreach (KeyValuePair<int, List<VG_SensorSetup>> kv in m_registeredControllers)
            {
                foreach (VG_SensorSetup sSetup in kv.Value)
                {
                    SetSensorOrigin(kv.Key, sSetup);
                    SetSensorOffset(kv.Key, sSetup.m_profile);
                }
            }
        }

        /// <summary>
        /// Runs one step in a fixed order: input goes into the native library, the library updates
        /// its motion controllers, and results come back out. Nothing runs unless Connect succeeded
        /// and the interface is not paused.
        /// </summary>
        public void InternalFixedUpdate()
        {
            if (m_state != InitState.Initialized || m_paused)
            {
                return;
            }

            IsolatedUpdateDataIn();
            DLLvgsUpdateMotionControllers();
            IsolatedUpdateDataOut();
        }

        /// <summary>
        /// Second half of a step: grab joints first, then the transforms of active non-physical
        /// objects, hand status, collision checks, and an Update on every avatar handle.
        /// OnPostUpdate comes last so its handlers see this step's results.
        /// </summary>
        internal void IsolatedUpdateDataOut()
        {
            VG_ColliderManager.SetGrabJoints();
            m_objectHandler.GetObjectTransforms(VG_QueryObjectTransformMode.ACTIVE_NON_PHYSICAL);
            UpdateHandStatus();
            VG_ColliderManager.CheckCollisions();
            foreach (VG_AvatarHandle avatar in m_avatars.Values)
            {
                avatar.Update();
            }
            VG_Controller.OnPostUpdate.Invoke();
        }

        internal bool TryGetObject(int id, out VG_Object obj)
        {
            return m_objectHandler.TryGetObject(id, out obj);
        }

        /// <summary>
        /// Registers each avatar listed on the main script, then applies the global grasp settings,
        /// loads the grasp DB and registers the scene objects. An avatar that fails a check is
        /// logged and skipped without stopping the others. The method returns ARGUMENT_ERROR only
        /// when there is no main script, and SUCCESS otherwise.
        /// </summary>
        internal VG_ReturnCode RegisterSensorConfiguration()
        {
            VG_MainScript vgMainScript = VG_MainScript.Instance;
            if (vgMainScript == null)
            {
                VG_Debug.LogWarning("No VG_MainScript registered. Should have happened on Initialize().");
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            // register all avatars

            List<VG_AvatarHandle> avatarHandles = new List<VG_AvatarHandle>();
            foreach (VG_Avatar avatar in vgMainScript.m_avatars)
            {
                // A missing skeletal mesh surfaces as a NullReferenceException from ID extraction,
                // and that avatar is skipped.
                try
                {
                    avatar.ExtractIDFromSkeletalMesh();
                }
                catch (NullReferenceException)
                {
                    VG_Debug.LogError("Error initializing avatar. Skeletal mesh not set.");
                    continue;
                }
                // Duplicates are checked only against handles created in this call, including
                // handles whose rig registration later failed, so a second avatar with the same
                // mesh is rejected in both cases.
                if (avatarHandles.Any(ah => ah.m_avatarID == avatar.m_avatarID))
                {
                    VG_Debug.LogError("Error initializing avatar. Attempt to register identical avatar mesh twice.");
                    continue;
                }
                // Replay avatars get the replay controller profile from Resources as their primary
                // setup and lose any secondary profile, whatever was set on them before. A missing
                // resource only produces a warning, and registration continues with a null
                // profile.
                if (avatar.m_isReplay)
                {
                    VG_SensorSetup replaySetup = new VG_SensorSetup();
                    replaySetup.m_profile = Resources.Load("VG_ControllerProfiles/VG_CP_Telmevik.Replay") as VG_ControllerProfile;
                    if (replaySetup.m_profile == null)
                    {
                        VG_Debug.LogWarning("Error loading profile resource VG_CP_Telmevik.Replay.");
                    }
                    avatar.m_primarySensorSetup = replaySetup;
                    avatar.m_secondarySensorSetup.m_profile = null;
                }
                else if (!avatar.m_isRemote && avatar.m_primarySensorSetup.m_profile == null)
                {
                    // Remote avatars may register without a primary profile; every other
                    // non-replay avatar needs one.
                    VG_Debug.LogError("Error initializing avatar. Primary sensor setup cannot be null.");
                    continue;
                }

                // The handle enters m_avatars before RegisterRig and is taken out again if that
                // call fails, so an avatar stays registered only together with a working rig.
                // Hands are set up only on success.
                VG_AvatarHandle vgAvatarHandle = new VG_AvatarHandle(avatar);
                avatarHandles.Add(vgAvatarHandle);
                m_avatars.Add(avatar.m_avatarID, vgAvatarHandle);
                if (RegisterRig(vgAvatarHandle, avatar.m_primarySensorSetup, avatar.m_secondarySensorSetup) == VG_ReturnCode.SUCCESS)
                {
                    VG_Debug.Log($"[ElleRel] Registered avatar (#{m_avatars.Count}) with id: {avatar.m_avatarID}.");
                    InitializeHands(vgAvatarHandle);
                }
                else
                {
                    VG_Debug.Log($"[ElleRel] Registering avatar with ID: {avatar.m_avatarID} failed.");
                    m_avatars.Remove(vgAvatarHandle.m_avatarID);
                }
            }

            // Global timing settings go to the native side once, after all avatars are registered;
            // the static defaults on VG_TransformDataHelper are then set to match.
            ConfigureSensorSettings(vgMainScript.m_globalGraspInteractionSettings);
            VG_TransformDataHelper.DEFAULT_INTERACTION_TYPE = vgMainScript.m_globalGraspInteractionSettings.m_interactionType;
            // The synthesis method follows the interaction type: JUMP_PRIMARY_GRASP selects
            // STATIC_GRASP, and every other type selects DYNAMIC_GRASP.
            VG_TransformDataHelper.DEFAULT_SYNTHESIS_METHOD = (VG_TransformDataHelper.DEFAULT_INTERACTION_TYPE == VG_InteractionType.JUMP_PRIMARY_GRASP ? VG_SynthesisMethod.STATIC_GRASP : VG_SynthesisMethod.DYNAMIC_GRASP);
            VG_TransformDataHelper.DEFAULT_THROW_VELOCITY_SCALE = vgMainScript.m_globalGraspInteractionSettings.m_throwVelocityScale;
            VG_TransformDataHelper.DEFAULT_THROW_ANGULAR_VELOCITY_SCALE = vgMainScript.m_globalGraspInteractionSettings.m_throwAngularVelocityScale;

            // A null DB counts as success here, because LoadState returns SUCCESS with a warning.
            // m_dbLoadState is therefore false only when DB content was present but failed to
            // load.
            m_dbLoadState = LoadState(vgMainScript.m_graspDB) == VG_ReturnCode.SUCCESS;
            m_objectHandler.SetDebugFiles(m_debugSettings.m_saveDebugFiles);
            // Objects are registered last, after the object handler has received the debug flag.
            m_objectHandler.RegisterObjects();
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The ID is the renderer's Unity instance ID; avatarID stays -1 for a null renderer, which
        /// is reported as INVALID_AVATAR.
        /// </summary>
        internal VG_ReturnCode GetAvatarID(SkinnedMeshRenderer avatar, out int avatarID)
        {
            avatarID = -1;
            if (avatar == null)
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }
            avatarID = avatar.GetInstanceID();
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Adds a hand status for each side whose wrist bone resolves, so a one-handed rig gets one
        /// entry and a rig without wrists gets none. Physical avatars also get their colliders
        /// here.
        /// </summary>
        internal void InitializeHands(VG_AvatarHandle avatarHandle)
        {
            int avatarID = avatarHandle.m_avatarID;
            // Becomes true when either sensor profile has the HAPTICS control flag; the secondary
            // profile is checked only when the primary did not set it. Both hand status entries
            // receive the same value.
            bool defaultFingersCloseOnTrigger = false;
            if (avatarHandle.m_avatar.m_primarySensorSetup != null && avatarHandle.m_avatar.m_primarySensorSetup.m_profile != null)
            {
                defaultFingersCloseOnTrigger |= avatarHandle.m_avatar.m_primarySensorSetup.m_profile.m_control.HasFlag(VG_SensorControlFlags.HAPTICS);
            }
            if (!defaultFingersCloseOnTrigger && avatarHandle.m_avatar.m_secondarySensorSetup != null && avatarHandle.m_avatar.m_secondarySensorSetup.m_profile != null)
            {
                defaultFingersCloseOnTrigger |= avatarHandle.m_avatar.m_secondarySensorSetup.m_profile.m_control.HasFlag(VG_SensorControlFlags.HAPTICS);
            }
            // GetBone fails for unknown avatars and for wrists that do not resolve to a Transform
            // of this avatar; such a side gets no hand status.
            if (GetBone(avatarID, VG_HandSide.LEFT, VG_BoneType.WRIST, out Transform wristLeft) == VG_ReturnCode.SUCCESS)
            {
                m_hands.Add(new VG_HandStatus(avatarID, VG_HandSide.LEFT, wristLeft, avatarHandle.m_avatar.m_isRemote, defaultFingersCloseOnTrigger));
            }

            if (GetBone(avatarID, VG_HandSide.RIGHT, VG_BoneType.WRIST, out Transform wristRight) == VG_ReturnCode.SUCCESS)
            {
                m_hands.Add(new VG_HandStatus(avatarID, VG_HandSide.RIGHT, wristRight, avatarHandle.m_avatar.m_isRemote, defaultFingersCloseOnTrigger));
            }
            if (avatarHandle.m_avatar.m_isPhysical)
            {
                avatarHandle.CreateColliders();
            }
        }

        /// <summary>
        /// A missing DB is not an error: a warning is logged and SUCCESS returned. Only an
        /// IOException from LoadGraspDB becomes LOAD_GRASP_DB_FAILED; any other exception reaches
        /// the caller.
        /// </summary>
        internal VG_ReturnCode LoadState(VG_GraspDB graspDB)
        {
            if (graspDB == null)
            {
                VG_Debug.LogWarning("No baked grasps found. Set your grasp db in MyElleRel");
                return VG_ReturnCode.SUCCESS;
            }
            try
            {
                LoadGraspDB(graspDB.m_content);
                return VG_ReturnCode.SUCCESS;
            }
            catch (IOException )
            {
                VG_Debug.LogError("Could not load main grasp db");
                return VG_ReturnCode.LOAD_GRASP_DB_FAILED;
            }
        }

        /// <summary>
        /// Writes the grasp DB to assetPath only if an earlier load succeeded and a path is given.
        /// With debug saving on, it also saves the native scene as the active scene's name plus
        /// ".scn" and copies the asset into the temp folder, overwriting an older copy. For
        /// example, Assets/DB/main.db becomes VG_TMP_PATH/main_for_baking.db. The result is SUCCESS
        /// in every case.
        /// </summary>
        internal VG_ReturnCode SaveState(string assetPath)
        {
            if (m_dbLoadState && assetPath != null)
            {
                SaveGraspDB(assetPath);
            }
            if (m_debugSettings.m_saveDebugFiles)
            {
                DLLvgsSaveScene(ConversionHelper.StringToByteArray(SceneManager.GetActiveScene().name + ".scn"));
                if (assetPath != null && File.Exists(assetPath))
                {
                    File.Copy(assetPath, $"{UnityHelper.VG_TMP_PATH}/{Path.GetFileNameWithoutExtension(assetPath)}_for_baking.db", true);
                }
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Passes the raw bytes and their length to the native injector. Only ARGUMENT_ERROR is
        /// turned into an IOException, which LoadState maps to LOAD_GRASP_DB_FAILED; any other
        /// result returns normally.
        /// </summary>
        internal void LoadGraspDB(byte[] grasp)
        {
            VG_IReturnCode result = DLLvgsInjectGraspDBFromBuffer(new HandleHelper<byte>(grasp).ptr, (uint)grasp.Length, true);
            if (result == VG_IReturnCode.SUCCESS)
            {
                return;
            }
            if (result == VG_IReturnCode.ARGUMENT_ERROR)
            {
                throw new IOException("Could not load grasp");
            }
        }

        /// <summary>
        /// The file name goes to the native side as a byte array; a failed save is logged and
        /// reported as SAVE_GRASP_DB_FAILED.
        /// </summary>
        internal VG_ReturnCode SaveGraspDB(string file)
        {
            if (DLLvgsSaveGraspDB(ConversionHelper.StringToByteArray(file)) != VG_IReturnCode.SUCCESS)
            {
                VG_Debug.Log("Could not save internal grasp db to " + file);
                return VG_ReturnCode.SAVE_GRASP_DB_FAILED;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Creates only the managed handle and adds it to m_avatars; no native registration happens
        /// here. For an ID that is already present, the existing handle is returned with
        /// AVATAR_ALREADY_REGISTERED, so callers can still read its ID.
        /// </summary>
        internal VG_ReturnCode CreateAvatar(SkinnedMeshRenderer skinnedMesh, out VG_AvatarHandle avatarHandle)
        {
            VG_Avatar avatar = new VG_Avatar();
            avatar.m_skeletalMesh = skinnedMesh;
            avatar.ExtractIDFromSkeletalMesh();
            if (m_avatars.ContainsKey(avatar.m_avatarID))
            {
                VG_Debug.LogWarning($"Avatar {avatar.m_avatarID} already registered");
                avatarHandle = m_avatars[avatar.m_avatarID];
                return VG_ReturnCode.AVATAR_ALREADY_REGISTERED;
            }
            avatarHandle = new(avatar);
            m_avatars.Add(avatar.m_avatarID, avatarHandle);
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Registers rig and mesh without any sensor setup. Unlike the sensor and replay paths, it
        /// adds no hand status entries.
        /// </summary>
        internal VG_ReturnCode RegisterValidationAvatar(SkinnedMeshRenderer skinnedMesh, out int id, VG_HandProfile handProfile = null)
        {
            VG_ReturnCode status = CreateAvatar(skinnedMesh, out VG_AvatarHandle avatarHandle);
            // id is read before the status check, so on AVATAR_ALREADY_REGISTERED the caller still
            // receives the existing avatar's ID.
            id = avatarHandle.m_avatarID;
            if (status != VG_ReturnCode.SUCCESS)
            {
                return status;
            }
            VG_Avatar avatar = avatarHandle.m_avatar;
            avatar.m_handProfile = handProfile;

            if (RegisterHumanoidRigAndMesh(avatarHandle) != VG_ReturnCode.SUCCESS)
            {
                VG_Debug.Log("[ElleRel] Registering Replay avatar with ID: " + id + " failed.");
                return VG_ReturnCode.INVALID_AVATAR;
            }
            // With a hand profile, bone tags are filled from it, and hand bones are set only if
            // that worked. Native registration is then completed with PHYSICS input for physical
            // avatars and TRANSFORM input otherwise, and the bone tags are read back afterwards.
            if (avatar.m_handProfile != null)
            {
                if (avatarHandle.FillBoneTagsFromHandProfile())
                {
                    avatarHandle.SetHandBones();
                }
                VG_AvatarInputType inputType = avatarHandle.m_avatar.m_isPhysical ? VG_AvatarInputType.PHYSICS : VG_AvatarInputType.TRANSFORM;
                if (DLLvgsCompleteAvatarRegistration(avatarHandle.m_avatarID, inputType, avatarHandle.m_avatar.m_isRemote,
                    m_debugSettings != null && m_debugSettings.m_saveDebugFiles, IntPtr.Zero, avatarHandle.m_avatar.m_isMirror) != VG_IReturnCode.SUCCESS)
                {
                    return VG_ReturnCode.INVALID_AVATAR;
                }
                avatarHandle.FillBoneTags();
            }
            VG_Debug.Log($"[ElleRel] Registered Validation avatar (#{m_avatars.Count}) with id: {avatarHandle.m_avatarID}.");
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Sets the avatar to local replay mode, gives it the replay controller profile as its only
        /// sensor setup and registers the rig. A missing profile resource produces a warning but
        /// does not stop registration. If rig registration fails, the handle is removed from
        /// m_avatars again.
        /// </summary>
        internal VG_ReturnCode RegisterReplayAvatar(SkinnedMeshRenderer skinnedMesh, out int id, VG_HandProfile handProfile = null)
        {
            VG_ReturnCode status = CreateAvatar(skinnedMesh, out VG_AvatarHandle avatarHandle);
            id = avatarHandle.m_avatarID;
            if (status != VG_ReturnCode.SUCCESS)
            {
                return status;
            }
            VG_Avatar avatar = avatarHandle.m_avatar;
            avatar.m_handProfile = handProfile;
            avatar.m_isReplay = true;
            avatar.m_isRemote = false;
            VG_SensorSetup replaySetup = new VG_SensorSetup();
            replaySetup.m_profile = Resources.Load("VG_ControllerProfiles/VG_CP_Telmevik.Replay") as VG_ControllerProfile;
            if (replaySetup.m_profile == null)
            {
                VG_Debug.LogWarning("Error loading profile resource VG_CP_Telmevik.Replay.");
            }
            // No secondary setup is passed, so a replay avatar is driven by a single sensor setup.
            if (RegisterRig(avatarHandle, replaySetup, null) != VG_ReturnCode.SUCCESS)
            {
                VG_Debug.Log("[ElleRel] Registering Replay avatar with ID: " + avatarHandle.m_avatarID + " failed.");
                m_avatars.Remove(avatarHandle.m_avatarID);
                return VG_ReturnCode.INVALID_AVATAR;
            }
            VG_Debug.Log($"[ElleRel] Registered Replay avatar (#{m_avatars.Count}) with id: {avatarHandle.m_avatarID}.");
            InitializeHands(avatarHandle);
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Checks the primary setup before creating anything, so bad input leaves m_avatars
        /// untouched and id at -1. The avatar is then set to local, non-replay and non-mirrored and
        /// registered with both setups; a null secondary setup is passed on as it is.
        /// </summary>
        internal VG_ReturnCode RegisterSensorAvatar(SkinnedMeshRenderer skinnedMesh, out int id, VG_SensorSetup primarySetup, VG_SensorSetup secondarySetup, VG_HandProfile handProfile = null)
        {
            if (primarySetup == null || primarySetup.m_profile == null)
            {
                VG_Debug.LogError("Primary setup must be set, including a controller profiler");
                id = -1;
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            VG_ReturnCode status = CreateAvatar(skinnedMesh, out VG_AvatarHandle avatarHandle);
            id = avatarHandle.m_avatarID;
            if (status != VG_ReturnCode.SUCCESS)
            {
                return status;
            }
            VG_Avatar avatar = avatarHandle.m_avatar;
            avatar.m_handProfile = handProfile;
            avatar.m_isReplay = false;
            avatar.m_isRemote = false;
            avatar.m_isMirror = false;
            // The same failure handling as the replay path applies: the handle leaves m_avatars
            // again and the result is INVALID_AVATAR.
            if (RegisterRig(avatarHandle, primarySetup, secondarySetup) != VG_ReturnCode.SUCCESS)
            {
                VG_Debug.Log("[ElleRel] Registering Sensor avatar with ID: " + avatarHandle.m_avatarID + " failed.");
                m_avatars.Remove(avatarHandle.m_avatarID);
                return VG_ReturnCode.INVALID_AVATAR;
            }
            VG_Debug.Log($"[ElleRel] Registered Sensor avatar (#{m_avatars.Count}) with id: {avatarHandle.m_avatarID}.");
            InitializeHands(avatarHandle);
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// A native failure becomes DLL_FUNCTION_FAILED; the managed handle's mirror flag is not
        /// touched here.
        /// </summary>
        internal VG_ReturnCode SetAvatarMirrorHandControl(int avatarID, bool mirrorHand)
        {
            if (DLLvgsSetAvatarMirrorHandControl(avatarID, mirrorHand) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Unregisters on the native side first and clears managed state only after that call.
        /// UNKNOWN_AVATAR and AVATAR_BLOCKED (avatar not idle) stop the removal; other native
        /// results do not.
        /// </summary>
        internal VG_ReturnCode UnRegisterAvatar(int avatarID)
        {
            if (!m_avatars.ContainsKey(avatarID))
            {
                VG_Debug.LogError($"Could not unregister avatar {avatarID}. Avatar not registered");
                return VG_ReturnCode.UNKNOWN_AVATAR;
            }

            VG_IReturnCode status = DLLvgsUnRegisterAvatar(avatarID);
            if (status == VG_IReturnCode.UNKNOWN_AVATAR)
            {
                VG_Debug.LogError($"Could not unregister avatar {avatarID}. Avatar not registered");
                return VG_ReturnCode.UNKNOWN_AVATAR;
            }
            if (status == VG_IReturnCode.AVATAR_BLOCKED)
            {
                VG_Debug.LogError($"Could not unregister avatar {avatarID}. Avatar not in idle state");
                return VG_ReturnCode.AVATAR_BLOCKED;
            }
            // Managed cleanup removes the hand entries, the controlled-avatar entry, the handle,
            // each wrist entry holding a controller of this avatar, and the avatar's sensor
            // setups.
            m_hands.RemoveAll(s => s.m_avatarID == avatarID);
            m_controlledAvatars.Remove(m_avatars[avatarID]);
            m_avatars.Remove(avatarID);
            // Wrist keys are collected first and removed after the loop, because a dictionary
            // cannot be changed while it is being enumerated. A whole wrist entry is dropped,
            // including any other controllers listed under the same wrist.
            List<int> unregisteredControllers = new List<int>();
            foreach (KeyValuePair<int, List<VG_ExternalController>> kv in m_controllers)
            {
                foreach (VG_ExternalController vec in kv.Value)
                {
                    if (vec.m_avatarID == avatarID)
                    {
                        unregisteredControllers.Add(kv.Key);
                    }
                }
            }
            foreach (int unregisteredController in unregisteredControllers)
            {
                m_controllers.Remove(unregisteredController);
            }
            m_registeredControllers.Remove(avatarID);
            VG_Debug.Log($"Unregistered avatar {avatarID}. {m_avatars.Count} avatars left.");
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Logs that the visualizer is unsupported and still returns SUCCESS, so callers continue
        /// normally.
        /// </summary>
        internal VG_ReturnCode StartDebugVisualizer()
        {
            VG_Debug.LogWarning("ElleRel DebugVisualizer not supported.");
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// wristID is the key used in m_controllers, the wrist ID that GetBone reports for the
        /// avatar's wrist in ProcessExternalControllers.
        /// </summary>
        internal bool GetExternalController(int wristID, out List<VG_ExternalController> wristControllers)
        {
            return m_controllers.TryGetValue(wristID, out wristControllers);
        }

        /// <summary>
        /// Groups the controllers whose class name is listed in the profile by their wrist
        /// Transform, and returns the number of distinct wrists found. The class name is the last
        /// dot-separated part of the full type name, so A.B.MyHandController matches the entry
        /// MyHandController. Controllers whose wrist bone cannot be resolved on their avatar are
        /// left out.
        /// </summary>
        internal int GetExternalControllers(VG_ControllerProfile profile, out Dictionary<Transform, List<VG_ExternalController>> wristControllers)
        {
            wristControllers = new Dictionary<Transform, List<VG_ExternalController>>();
            foreach (KeyValuePair<int, List<VG_ExternalController>> kv in m_controllers)
            {
                foreach (VG_ExternalController controller in kv.Value)
                {
                    string className = controller.GetType().ToString().Split('.').Last();
                    if (!profile.m_controllerClasses.Contains(className))
                    {
                        continue;
                    }
                    Transform wrist = m_avatars[controller.m_avatarID].GetBone(kv.Key);
                    if (wrist == null)
                    {
                        continue;
                    }
                    // Several controllers on the same wrist end up in one list, in the order
                    // m_controllers holds them.
                    if (!wristControllers.ContainsKey(wrist))
                    {
                        wristControllers[wrist] = new List<VG_ExternalController>();
                    }
                    wristControllers[wrist].Add(controller);
                }
            }
            return wristControllers.Count;
        }

        /// <summary>
        /// The input is keyed by wrist ID, like m_controllers. Controllers for unknown avatars, or
        /// for a hand the avatar lacks, are skipped. Only local, non-replay avatars get their
        /// controllers stored and become controlled. Entries are appended without a duplicate
        /// check, so registering the same controller twice lists it twice.
        /// </summary>
        internal void RegisterExternalControllers(Dictionary<int, List<VG_ExternalController>> controllers)
        {
            foreach (KeyValuePair<int, List<VG_ExternalController>> kv in controllers)
            {
                foreach (VG_ExternalController controller in kv.Value)
                {
                    if (!m_avatars.ContainsKey(controller.m_avatarID))
                    {
                        continue;
                    }
                    VG_AvatarHandle avatarHandle = m_avatars[controller.m_avatarID];
                    if (!avatarHandle.HasHand(controller.m_handType, out _))
                    {
                        continue;
                    }
                    if (!avatarHandle.m_avatar.m_isReplay && !avatarHandle.m_avatar.m_isRemote)
                    {
                        // The avatar is added once even when it has several controllers, so
                        // ProcessExternalControllers visits it once per step.
                        if (!m_controlledAvatars.Contains(avatarHandle))
                        {
                            m_controlledAvatars.Add(avatarHandle);
                        }
                        if (!m_controllers.ContainsKey(kv.Key))
                        {
                            m_controllers.Add(kv.Key, new List<VG_ExternalController>());
                        }
                        m_controllers[kv.Key].Add(controller);
                    }
                    // m_zeroOffsets applies to any known avatar, replay and remote ones included.
                    // All of the avatar's sensor setups lose their origin and get zero position
                    // and rotation offsets, which IsolatedUpdateDataIn sends on the next step;
                    // with no origin, SetSensorOrigin skips those setups.
                    if (controller.m_zeroOffsets && m_registeredControllers.ContainsKey(controller.m_avatarID))
                    {
                        foreach (VG_SensorSetup sensorSetup in m_registeredControllers[controller.m_avatarID])
                        {
                            sensorSetup.m_origin = null;
                            sensorSetup.m_profile.m_offsetPosition = Vector3.zero;
                            sensorSetup.m_profile.m_offsetRotation = Vector3.zero;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Runs each step for every controlled avatar and both hands. It finds the wrist's
        /// controllers, lets the first one that reports tracking drive the hand, writes that
        /// controller's poses into the avatar's transform buffer, and finally sends the whole
        /// buffer to the native library once per avatar.
        /// </summary>
        internal void ProcessExternalControllers()
        {
            foreach (VG_AvatarHandle avatarHandle in m_controlledAvatars)
            {
                foreach (VG_HandSide hand in new List<VG_HandSide> { VG_HandSide.LEFT, VG_HandSide.RIGHT })
                {
                    // A hand without a resolvable wrist, or a wrist without registered
                    // controllers, is skipped; the avatar's buffer is still sent at the end.
                    if (VG_Controller.GetBone(avatarHandle.m_avatarID, hand, VG_BoneType.WRIST, out int wristID, out Matrix4x4 _) == null)
                    {
                        continue;
                    }
                    if (!m_controllers.TryGetValue(wristID, out List<VG_ExternalController> wristControllers))
                    {
                        continue;
                    }
                    // wasTracked holds a controller's tracking flag from before its Compute;
                    // isTracked says whether one tracks this step, and is passed to
                    // SetSensorActive for the hand.
                    bool wasTracked = false;
                    bool isTracked = false;
                    // Compute runs in list order only until one controller tracks. Controllers
                    // after it are not computed this step and keep their previous m_isTracking.
                    foreach (VG_ExternalController wristController in wristControllers)
                    {
                        wasTracked = wristController.m_isTracking;
                        wristController.m_isTracking = wristController.Compute();
                        if (wristController.m_isTracking)
                        {
                            isTracked = true;
                            // On the step a controller starts tracking, the hand's sensor is
                            // switched on and each sensor setup of the avatar receives that
                            // controller's profile, applied to the setup's origin. The profile is
                            // also stored on the controller for pose modification. If the
                            // controller has no profile, the setups stay as they were.
                            if (!wasTracked)
                            {
                                SetSensorActive(avatarHandle.m_avatarID, wristController.m_handType, true);
                                foreach (VG_SensorSetup sensor in m_registeredControllers[wristController.m_avatarID])
                                {
                                    if (!wristController.LoadProfileForController(out VG_ControllerProfile profile))
                                    {
                                        Debug.LogError("No controller for " + wristController.GetType().Name);
                                        continue;
                                    }
                                    sensor.m_profile = profile;
                                    sensor.m_profile.Apply(wristController.m_avatarID, ref sensor.m_origin);
                                    wristController.m_controllerProfile = sensor.m_profile;
                                }
                            }
                            // Grab strength is forwarded every step while the controller tracks,
                            // not only on the first tracked step.
                            SetExternalGrabStrength(wristController.m_avatarID, wristController.m_handType, wristController.GetGrabStrength());
                            // Each pose is keyed by a limb ID that the controller's mapping turns
                            // into a Transform; unmapped IDs are skipped. The controller profile
                            // modifies the pose first and the avatar's hand profile second, and
                            // the result is written at that bone's index in the avatar's transform
                            // buffer.
                            foreach (KeyValuePair<int, Matrix4x4> kv in wristController.m_poses)
                            {
                                if (!wristController.m_mapping.GetTransform(kv.Key, out Transform limb))
                                {
                                    continue;
                                }
                                Matrix4x4 dataPose = kv.Value;
                                bool isWrist = wristController.m_mapping.IsWrist(limb);
                                if (wristController.m_controllerProfile != null)
                                {
                                    dataPose = wristController.m_controllerProfile.ModifyPose(dataPose, wristController.m_handType, isWrist);
                                }
                                if (avatarHandle.m_avatar.m_handProfile != null)
                                {
                                    // Thumb limbs are flagged separately so the hand profile can
                                    // treat them differently from the other fingers.
                                    dataPose = avatarHandle.m_avatar.m_handProfile.ModifyPose(dataPose, wristController.m_handType, isWrist, wristController.m_mapping.IsThumb(limb));
                                }
                                VG_TransformDataHelper.FillTransformDataPose(avatarHandle.m_transforms[avatarHandle.GetBoneIndex(limb.GetInstanceID())], dataPose, false);
                            }
                            if (m_debugSettings.m_externalControllerDebugDraw)
                            {
                                wristController.DebugDraw();
                            }
                            // Stops at the first tracking controller, so one controller per wrist
                            // drives the hand in a given step.
                            break;
                        }
                    }
                    // Called every step with this hand's result, so a hand whose controllers all
                    // stop tracking has its sensor switched off here.
                    SetSensorActive(avatarHandle.m_avatarID, hand, isTracked);
                }
                // One native call per avatar carries the full transform buffer, including entries
                // that were not written this step.
                DLLvgsSetExternalAvatarPoses(avatarHandle.m_avatarID, avatarHandle.m_transformsHandle.ptr, (uint)avatarHandle.m_transformsHandle.count, false);
            }
        }

        internal bool IsMissingSensorData(int avatarID, VG_HandSide handSide)
        {
            return DLLvgsIsMissingSensorData(avatarID, handSide);
        }

        /// <summary>
        /// Ignores UNKNOWN_HANDSIDE and hands the avatar does not have; an unregistered avatar is
        /// logged. For a mirrored avatar the side is swapped and only the handle's state changes,
        /// with no native call. Otherwise the native sensor is switched first and then the handle.
        /// </summary>
        internal void SetSensorActive(int avatarID, VG_HandSide handSide, bool active, Vector3 resetPos = default)
        {
            if (handSide == VG_HandSide.UNKNOWN_HANDSIDE)
            {
                return;
            }
            if (!m_avatars.ContainsKey(avatarID))
            {
                VG_Debug.LogError("Avatar with id " + avatarID + " is not registered, can not SetSensorActive!");
                return;
            }
            if (!m_avatars[avatarID].HasHand(handSide, out _))
            {
                return;
            }
            if (m_avatars[avatarID].m_avatar.m_isMirror)
            {
                handSide = (handSide == VG_HandSide.LEFT) ? VG_HandSide.RIGHT : VG_HandSide.LEFT;
            }
            else
            {
                DLLvgsSetSensorActive(avatarID, handSide, active);
            }
            m_avatars[avatarID].SetActive(handSide, active, resetPos);
        }

        /// <summary>
        /// Switches both hands' sensors and shows or hides the skeletal mesh independently of each
        /// other; the avatar must already be in m_avatars.
        /// </summary>
        internal void SetAvatarActive(int avatarID, bool enableSensors, bool enableMesh, Vector3 resetPos = default)
        {
            SetSensorActive(avatarID, VG_HandSide.LEFT, enableSensors, resetPos);
            SetSensorActive(avatarID, VG_HandSide.RIGHT, enableSensors, resetPos);
            m_avatars[avatarID].m_avatar.m_skeletalMesh.enabled = enableMesh;
        }

        internal void SetExternalGrabStrength(int avatarID, VG_HandSide handSide, float strength)
        {
            DLLvgsSetExternalGrabStrength(avatarID, handSide, strength);
        }

        /// <summary>
        /// Does nothing unless the setup has both a profile and an origin. The origin's pose is
        /// copied into new native transform data, sent for the profile's sensor, and the data is
        /// deleted right after the call.
        /// </summary>
        static internal void SetSensorOrigin(int avatarID, VG_SensorSetup sensor)
        {
            if (sensor.m_profile == null || sensor.m_origin == null)
            {
                return;
            }
            IntPtr originXform = VG_TransformDataHelper.CreateDefaultTransformData();
            VG_TransformDataHelper.FillTransformDataFromOrigin(originXform, sensor.m_origin);
            DLLvgsSetSensorOrigin(avatarID, sensor.m_profile.m_sensor, originXform);
            DLLvgsTransformDataDelete(originXform);
        }

        /// <summary>
        /// Builds the local offset from the profile's position and its Euler rotation in degrees,
        /// with unit scale. Position (0,0,0.1) and rotation (0,90,0) give a shift of 0.1 units
        /// along Z combined with a 90° turn about Y. The offset is sent for the profile's sensor,
        /// and the result is always SUCCESS.
        /// </summary>
        static internal VG_ReturnCode SetSensorOffset(int avatarID, VG_ControllerProfile sensor)
        {
            IntPtr offsetXform = VG_TransformDataHelper.CreateDefaultTransformData();
            VG_TransformDataHelper.FillTransformDataPose(offsetXform,
                Matrix4x4.TRS(sensor.m_offsetPosition, Quaternion.Euler(sensor.m_offsetRotation), Vector3.one), false);
            DLLvgsSetSensorLocalOffset(avatarID, sensor.m_sensor, offsetXform);
            DLLvgsTransformDataDelete(offsetXform);
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Sends the global grasp timing to the native library: the closing interpolation uses the
        /// grasp animation speed and the opening one uses the release speed, followed by the grasp
        /// and release delays and the translation speed threshold. The forming push gesture is
        /// always switched on.
        /// </summary>
        static public void ConfigureSensorSettings(VG_GraspInteractionSettings interactionSettings)
        {
            DLLvgsSetInterpolationDurationInMode(VG_SensorState.CLOSING, interactionSettings.m_graspAnimationSpeed);
            DLLvgsSetInterpolationDurationInMode(VG_SensorState.OPENING, interactionSettings.m_releaseAnimationSpeed);
            DLLvgsSetGraspDelay(interactionSettings.m_graspDelay);
            DLLvgsSetReleaseDelay(interactionSettings.m_releaseDelay);
            DLLvgsSetTranslateSpeedThreshold(interactionSettings.m_translationThreshold);
            DLLvgsSetFormingPushGesture(true);
        }

        internal void SetFingerCalibrationMode(int avatarID, bool enabled)
        {
            DLLvgsSetFingerCalibrationMode(avatarID, enabled);
        }

        internal void SetCalibrationMode(int avatarID, bool enabled)
        {
            DLLvgsSetCalibrationMode(avatarID, enabled);
        }

        internal float GetGrabStrength(int avatarID, VG_HandSide handSide)
        {
            return DLLvgsGetGrabStrength(avatarID, handSide);
        }

        /// <summary>
        /// Variant keyed by wrist ID instead of avatar and hand side.
        /// </summary>
        internal float GetGrabStrength(int wristID)
        {
            return DLLvgsGetGrabStrengthFromHand(wristID);
        }

        /// <summary>
        /// Returns the rate of change of grab strength for the hand, read directly from the native
        /// side.
        /// </summary>
        internal float GetGrabVelocity(int avatarID, VG_HandSide handSide)
        {
            return DLLvgsGetGrabStrengthVelocity(avatarID, handSide);
        }

        internal VG_ReturnCode StartRecording()
        {
            if (DLLvgsStartRecording() == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }

            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// Stops recording and, when a filename is given, saves the recording right away; a failure
        /// of either step gives DLL_FUNCTION_FAILED. Without a filename nothing is saved here, and
        /// SaveRecording or CollectRecording can be used afterwards.
        /// </summary>
        internal VG_ReturnCode StopRecording(string filename = null)
        {
            VG_IReturnCode result = DLLvgsStopRecording();
            if (result == VG_IReturnCode.SUCCESS)
            {
                if (filename != null)
                {
                    result = DLLvgsSaveRecording(ConversionHelper.StringToByteArray(filename));
                }

                if (result == VG_IReturnCode.SUCCESS)
                {
                    return VG_ReturnCode.SUCCESS;
                }

                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        internal VG_ReturnCode SaveRecording(string filename)
        {
            if (DLLvgsSaveRecording(ConversionHelper.StringToByteArray(filename)) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }

            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// Asks for the size first, allocates a raw buffer of that many bytes and lets the native
        /// side fill it. A size of zero or less means nothing is stored and gives NO_SENSOR_DB. A
        /// failed size query or copy gives DLL_FUNCTION_FAILED with a null handle, so any buffer
        /// already allocated is not handed out.
        /// </summary>
        internal VG_ReturnCode CollectRecording(out VG_RawDataHandle handle)
        {
            int length = 0;
            if (DLLvgsGetRecordingSize(ref length) == VG_IReturnCode.SUCCESS)
            {
                if (length > 0)
                {
                    handle = new VG_RawDataHandle();
                    handle.Alloc(length);

                    if (DLLvgsCollectRecording(handle.Ptr, length) == VG_IReturnCode.SUCCESS)
                    {
                        return VG_ReturnCode.SUCCESS;
                    }
                }
                else
                {
                    VG_Debug.LogWarning("Could not collect recording. No recording stored");
                    handle = null;
                    return VG_ReturnCode.NO_SENSOR_DB;
                }
            }

            handle = null;
            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// Checks that the file exists before the native load; a missing file gives ARGUMENT_ERROR
        /// with a warning.
        /// </summary>
        internal VG_ReturnCode LoadRecording(string filename)
        {
            if (!File.Exists(filename))
            {
                VG_Debug.LogWarning($"Cannot find recording file. {filename}");
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (DLLvgsLoadRecordingFile(ConversionHelper.StringToByteArray(filename)) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }
            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// Copies the recording bytes into a newly allocated raw buffer, then passes that buffer
        /// and its length to the native loader.
        /// </summary>
        internal VG_ReturnCode LoadRecording(VG_Recording recording)
        {
            VG_RawDataHandle handle = new VG_RawDataHandle();
            handle.Alloc(recording.m_content.Length);
            recording.m_content.CopyTo(handle.Data, 0);
            if (DLLvgsLoadRecording(handle.Ptr, handle.Data.Length) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }
            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// The outputs default to origin and identity and keep those values on failure. Both native
        /// transform buffers are deleted on every path.
        /// </summary>
        internal VG_ReturnCode GetReplayStartWristPose(int avatarID, Transform selectedObject,
            out Vector3 p_left, out Quaternion q_left, out Vector3 p_right, out Quaternion q_right)
        {
            p_left = Vector3.zero;
            q_left = Quaternion.identity;
            p_right = Vector3.zero;
            q_right = Quaternion.identity;

            IntPtr transformLeft = VG_TransformDataHelper.CreateDefaultTransformData();
            IntPtr transformRight = VG_TransformDataHelper.CreateDefaultTransformData();
            // Without a selected or registered object, IntPtr.Zero is passed in place of object transform
            // data.
            if (selectedObject != null && m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object obj))
            {
                if (DLLvgsGetReplayStartWristPose(avatarID, obj.m_transformData, transformLeft, transformRight) != VG_IReturnCode.SUCCESS)
                {
                    DLLvgsTransformDataDelete(transformLeft);
                    DLLvgsTransformDataDelete(transformRight);
                    return VG_ReturnCode.DLL_FUNCTION_FAILED;
                }
            }
            else
            {
                if (DLLvgsGetReplayStartWristPose(avatarID, IntPtr.Zero, transformLeft, transformRight) != VG_IReturnCode.SUCCESS)
                {
                    DLLvgsTransformDataDelete(transformLeft);
                    DLLvgsTransformDataDelete(transformRight);
                    return VG_ReturnCode.DLL_FUNCTION_FAILED;
                }
            }
            // Both matrices are read before the buffers are deleted, and then split into position
            // and rotation with ToPQ.
            Matrix4x4 m_left = DLLvgsTransformDataGetMatrix(transformLeft).ToMatrix();
            Matrix4x4 m_right = DLLvgsTransformDataGetMatrix(transformRight).ToMatrix();
            m_left.ToPQ(out p_left, out q_left);
            m_right.ToPQ(out p_right, out q_right);
            DLLvgsTransformDataDelete(transformLeft);
            DLLvgsTransformDataDelete(transformRight);
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode StartReplay(int avatarID, Transform selectedObject)
        {
            // Falls back to IntPtr.Zero when the object is null or not registered, so replay still starts
            // without an object.
            if (selectedObject != null && m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object obj))
            {
                if (DLLvgsStartReplay(avatarID, obj.m_transformData) == VG_IReturnCode.SUCCESS)
                {
                    return VG_ReturnCode.SUCCESS;
                }
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            if (DLLvgsStartReplay(avatarID, IntPtr.Zero) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }
            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        internal VG_ReturnCode ResumeReplay(int avatarID)
        {
            if (DLLvgsResumeReplay(avatarID) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }
            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        internal VG_ReturnCode StopReplay(int avatarID)
        {
            if (DLLvgsStopReplay(avatarID) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }

            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// The object and interaction IDs are passed as given, without checking them against the
        /// object handler.
        /// </summary>
        internal VG_ReturnCode StartReplayOnObject(int avatarID, VG_HandSide handSide, int objectId, int interactionId)
        {
            if (DLLvgsStartReplayOnObject(avatarID, handSide, objectId, interactionId) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }
            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        internal bool IsReplaying(int avatarID, VG_HandSide handSide)
        {
            return DLLvgsIsSensorReplayingOnHand(avatarID, handSide);
        }

        /// <summary>
        /// Rejects unregistered avatars before the native call; the native result itself is not
        /// checked.
        /// </summary>
        internal VG_ReturnCode SetRecordingStatesOnAvatar(int avatarID, bool recordingStates)
        {
            if (!m_avatars.ContainsKey(avatarID))
            {
                VG_Debug.LogError($"Can not set recording states on avatar {avatarID} that has not been registered!");
                return VG_ReturnCode.INVALID_AVATAR;
            }
            DLLvgsSetRecordingStates(avatarID, recordingStates);
            return VG_ReturnCode.SUCCESS;
        }

        internal bool IsReplaySuccess()
        {
            return DLLvgsIsSensorReplaySuccess();
        }

        /// <summary>
        /// Updates the offsets of the avatar's sensor setups whose profile matches the given sensor
        /// type, changing only the parts that are passed (null keeps the stored value) and sending
        /// the result at once. An avatar without registered setups gives INVALID_AVATAR; when no
        /// setup matches, the result is still SUCCESS.
        /// </summary>
        internal VG_ReturnCode SetSensorOffset(int avatarID, VG_SensorType sensor, Vector3? position = null, Vector3? rotation = null)
        {
            if (!m_registeredControllers.ContainsKey(avatarID))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }

            foreach (VG_SensorSetup sensorSetup in m_registeredControllers[avatarID])
            {
                if (sensorSetup.m_profile == null || sensor != sensorSetup.m_profile.m_sensor)
                {
                    continue;
                }

                if (position != null)
                {
                    sensorSetup.m_profile.m_offsetPosition = (Vector3)position;
                }

                if (rotation != null)
                {
                    sensorSetup.m_profile.m_offsetRotation = (Vector3)rotation;
                }

                SetSensorOffset(avatarID, sensorSetup.m_profile);
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Sends the finger's 2D offset for the given hand side; a native failure becomes
        /// DLL_FUNCTION_FAILED.
        /// </summary>
        internal VG_ReturnCode SetLimbPositionOffset(VG_HandSide handSide, int fingerId, Vector2 offset)
        {
            if (DLLvgsSetLimbPositionOffset(handSide, fingerId, 0, offset.x, offset.y) == VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.SUCCESS;
            }

            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// isJointAnchor selects which zero pose the native side reports. On failure the outputs
        /// are origin and identity, and the buffer is freed on both paths.
        /// </summary>
        internal VG_ReturnCode GetObjectZeroPose(int objectID, out Vector3 p, out Quaternion q, bool isJointAnchor = true)
        {
            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();

            if (DLLvgsGetObjectZeroPose(objectID, isJointAnchor, transform) != VG_IReturnCode.SUCCESS)
            {
                p = Vector3.zero;
                q = Quaternion.identity;
                DLLvgsTransformDataDelete(transform);
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            Matrix4x4 m = DLLvgsTransformDataGetMatrix(transform).ToMatrix();
            m.ToPQ(out p, out q);
            DLLvgsTransformDataDelete(transform);
            return VG_ReturnCode.SUCCESS;
        }

        private enum GraspRequest
        {
            GraspByPoint,
            GraspByPose,
            GraspByArmIKCamera,
        }

        /// <summary>
        /// Returns position and orientation of the sensor of an avatar's hand.
        /// </summary>
        /// <param name="avatarID">Id of avatar</param>
        /// <param name="handSide">Left or right hand</param>
        /// <param name="p">Output parameter. Set to zero if unsuccessful.</param>
        /// <param name="q">Output parameter. Set to identity if unsuccessful.</param>
        /// <param name="absolute">Give out absolute position (transform to origin coordinate frame)</param>
        /// <returns>Success or failed</returns>
        internal VG_ReturnCode GetSensorPose(int avatarID, VG_HandSide handSide, out Vector3 p, out Quaternion q, bool absolute = true)
        {
            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();

            // On failure the outputs are origin and identity, matching the summary above; the
            // buffer is deleted before every return.
            if (DLLvgsGetSensorPose(avatarID, handSide, absolute, transform) != VG_IReturnCode.SUCCESS)
            {
                p = Vector3.zero;
                q = Quaternion.identity;
                DLLvgsTransformDataDelete(transform);
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            Matrix4x4 m = DLLvgsTransformDataGetMatrix(transform).ToMatrix();
            m.ToPQ(out p, out q);
            DLLvgsTransformDataDelete(transform);
            return VG_ReturnCode.SUCCESS;
        }
        /// <summary>
        /// Same query pattern as GetSensorPose, here for the target pose of a physical object;
        /// static, so it needs no instance state.
        /// </summary>
        static internal VG_ReturnCode GetPhysicalObjectTargetPose(int objectID, out Vector3 p, out Quaternion q)
        {
            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();

            if (DLLvgsGetPhysicalObjectTargetPose(objectID, transform) != VG_IReturnCode.SUCCESS)
            {
                p = Vector3.zero;
                q = Quaternion.identity;
                DLLvgsTransformDataDelete(transform);
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            Matrix4x4 m = DLLvgsTransformDataGetMatrix(transform).ToMatrix();
            m.ToPQ(out p, out q);
            DLLvgsTransformDataDelete(transform);
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The native side packs everything into one transform: position and rotation give the
        /// circle's pose, the X scale gives its radius (scale (0.03, …) means radius 0.03), a
        /// parent ID of 1 means contact, and the ID field names the object. The object's Transform
        /// is returned only when that ID is registered; on native failure all outputs are zeroed
        /// and null is returned.
        /// </summary>
        internal Transform GetPushCircle(int avatarID, VG_HandSide handSide,
            out Vector3 p, out Quaternion r, out float radius, out bool inContact)
        {
            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();

            if (DLLvgsGetPushCircle(avatarID, handSide, transform) != VG_IReturnCode.SUCCESS)
            {
                p = Vector3.zero;
                r = Quaternion.identity;
                radius = 0f;
                inContact = false;
                DLLvgsTransformDataDelete(transform);
                return null;
            }
            Matrix4x4 m = DLLvgsTransformDataGetMatrix(transform).ToMatrix();
            p = m.ToPosition();
            r = m.ToQuaternion();
            radius = m.ToScale().x;
            inContact = DLLvgsTransformDataGetParentId(transform) == 1;
            int objectInstanceID = DLLvgsTransformDataGetId(transform);
            DLLvgsTransformDataDelete(transform);
            return m_objectHandler.TryGetObject(objectInstanceID, out VG_Object obj) ? obj.m_transform : null;
        }

        /// <summary>
        /// Managed cleanup runs first, removing the grab joint through the collider manager and
        /// then the handler entry. It happens even when the native deletion of the object and its
        /// downstream objects fails.
        /// </summary>
        internal VG_ReturnCode DeleteDistalObject(int id)
        {
            Transform t = m_objectHandler.GetObject(id);
            if (t != null)
            {
                m_colliderManager.RemoveObjectGrabJoint(t.gameObject);
            }
            m_objectHandler.RemoveObject(id);

            if (DLLvgsDeleteObjectAndDownstream(id) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The object must be registered with the object handler; a null or unknown object gives
        /// ARGUMENT_ERROR before any native call.
        /// </summary>
        internal VG_ReturnCode JumpGraspObject(int avatarID, VG_HandSide handSide, Transform obj)
        {
            if (obj == null || !m_objectHandler.TryGetObject(obj.GetInstanceID(), out VG_Object grabObj))
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (DLLvgsJumpGraspObject(avatarID, handSide, obj.GetInstanceID()) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Uses the same registration check as JumpGraspObject before switching the hand to the
        /// given object.
        /// </summary>
        internal VG_ReturnCode SwitchGraspObject(int avatarID, VG_HandSide handSide, Transform obj)
        {
            if (obj == null || !m_objectHandler.TryGetObject(obj.GetInstanceID(), out VG_Object grabObj))
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (DLLvgsSwitchObject(avatarID, handSide, obj.GetInstanceID()) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Uses the same registration check, then toggles the primary grasp for this hand on the
        /// object.
        /// </summary>
        internal VG_ReturnCode TogglePrimaryGraspOnObject(int avatarID, VG_HandSide handSide, Transform obj)
        {
            if (obj == null || !m_objectHandler.TryGetObject(obj.GetInstanceID(), out VG_Object grabObj))
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (DLLvgsTogglePrimaryGraspOnObject(avatarID, handSide, obj.GetInstanceID()) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// weight starts at 0 and is passed by reference for the native side to fill; the object is
        /// identified by its instance ID without a null check.
        /// </summary>
        internal VG_ReturnCode GetObjectSelectionWeight(Transform obj, out float weight)
        {
            weight = 0;
            if (DLLvgsGetObjectSelectionWeight(obj.GetInstanceID(), ref weight) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Unknown avatars give ARGUMENT_ERROR and weight 0; known ones are answered by the avatar
        /// handle.
        /// </summary>
        internal VG_ReturnCode GetAvatarSpecificObjectSelectionWeight(int avatarID, Transform obj, out float weight)
        {
            if (!m_avatars.ContainsKey(avatarID))
            {
                VG_Debug.LogWarning($"Unknown avatar {avatarID}.");
                weight = 0;
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            return m_avatars[avatarID].GetAvatarSpecificObjectSelectionWeight(obj, out weight);
        }

        /// <summary>
        /// weights is an empty dictionary for an unknown avatar, so callers can iterate it without
        /// a null check.
        /// </summary>
        internal VG_ReturnCode GetAvatarSpecificObjectSelectionWeights(int avatarID, out Dictionary<Transform, float> weights)
        {
            if (!m_avatars.ContainsKey(avatarID))
            {
                VG_Debug.LogWarning($"Unknown avatar {avatarID}.");
                weights = new Dictionary<Transform, float>();
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            weights = m_avatars[avatarID].GetAvatarSpecificObjectSelectionWeights();
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Negative weights are clamped to 0 with a warning, so -0.5 becomes 0, which the warning
        /// describes as making the object non-interactable.
        /// </summary>
        internal VG_ReturnCode SetObjectSelectionWeight(Transform obj, float weight)
        {
            if (weight < 0)
            {
                VG_Debug.LogWarning("Selection weight should be non-negative. Clamping to zero and hence, marking object as non-interactable.");
                weight = 0;
            }

            if (DLLvgsSetObjectSelectionWeight(obj.GetInstanceID(), weight) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The avatar handle applies the per-avatar weight and decides the return code.
        /// </summary>
        internal VG_ReturnCode SetAvatarSpecificObjectSelectionWeight(int avatarID, Transform obj, float weight)
        {
            if (!m_avatars.ContainsKey(avatarID))
            {
                VG_Debug.LogWarning($"Unknown avatar {avatarID}.");
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            return m_avatars[avatarID].SetAvatarSpecificObjectSelectionWeight(obj, weight);
        }

        /// <summary>
        /// The native weights are cleared first, and the handle's copy is cleared only if that
        /// succeeded, so the two stay consistent when the native call fails.
        /// </summary>
        internal VG_ReturnCode ClearAvatarSpecificObjectSelectionWeights(int avatarID)
        {
            if (!m_avatars.ContainsKey(avatarID))
            {
                VG_Debug.LogWarning($"Unknown avatar {avatarID}.");
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (DLLvgsClearAvatarSpecificObjectSelectionWeights(avatarID) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            m_avatars[avatarID].ClearAvatarSpecificObjectSelectionWeights();
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Refreshes the object handler's just-released lists before each hand status from
        /// VG_Controller.GetHands is updated, all within the same step.
        /// </summary>
        internal void UpdateHandStatus()
        {
            m_objectHandler.GetJustReleasedObjects();
            m_objectHandler.GetJustIndirectlyReleasedObjects();
            foreach (VG_HandStatus status in VG_Controller.GetHands())
            {
                status.Update();
            }
        }

        internal VG_ReturnCode ForceReleaseObject(int avatarID, VG_HandSide side)
        {
            if (DLLvgsForceReleaseObject(avatarID, side) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Releases the object from every hand that holds it, addressed by the object's instance
        /// ID.
        /// </summary>
        internal VG_ReturnCode ForceReleaseObject(Transform selectedObject)
        {
            if (DLLvgsForceReleaseObjectFromAllHands(selectedObject.GetInstanceID()) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode MakeGesture(int avatarID, VG_HandSide side, VG_GestureType gesture)
        {
            if (DLLvgsMakeGesture(avatarID, side, gesture) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode ReleaseGesture(int avatarID, VG_HandSide side)
        {
            if (DLLvgsReleaseGesture(avatarID, side) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// gesture stays UNKNOWN_GESTURETYPE unless the native call writes a value into it.
        /// </summary>
        internal VG_ReturnCode GetCurrentGesture(int avatarID, VG_HandSide side, out VG_GestureType gesture)
        {
            gesture = VG_GestureType.UNKNOWN_GESTURETYPE;
            if (DLLvgsGetCurrentGesture(avatarID, side, ref gesture) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode SetBlockReleaseObject(int avatarID, VG_HandSide side, bool block)
        {
            if (DLLvgsSetBlockRelease(avatarID, side, block) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode SetGestureDuration(float duration)
        {
            if (DLLvgsSetGestureDuration(duration) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Takes degrees and sends radians, so 30 becomes about 0.5236.
        /// </summary>
        internal VG_ReturnCode SetPushAngleThreshold(float angle)
        {
            float angleInRadians = angle * Mathf.Deg2Rad;

            if (DLLvgsSetPushAngleThresh(angleInRadians) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The static default changes before the native call, so it holds the new method even when
        /// DLL_FUNCTION_FAILED is returned.
        /// </summary>
        internal VG_ReturnCode SetGlobalSynthesisMethod(VG_SynthesisMethod synthesisMethod)
        {
            VG_TransformDataHelper.DEFAULT_SYNTHESIS_METHOD = synthesisMethod;

            if (DLLvgsSetSynthesisMethod(synthesisMethod) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode SetSynthesisMethodForSelectedObject(int avatarID, VG_HandSide side, VG_SynthesisMethod synthesisMethod)
        {
            VG_Object obj = m_objectHandler.GetSelectedVgObject(avatarID, side);
            if (obj == null)
                return VG_ReturnCode.ARGUMENT_ERROR;
            if (DLLvgsSetSynthesisMethodForObject(obj.m_transform.GetInstanceID(), synthesisMethod) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode SetSynthesisMethodForObject(Transform selectedObject, VG_SynthesisMethod synthesisMethod)
        {
            if (DLLvgsSetSynthesisMethodForObject(selectedObject.GetInstanceID(), synthesisMethod) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Updates the static default and the main script's settings, then the native library;
        /// VG_MainScript.Instance must exist.
        /// </summary>
        internal VG_ReturnCode SetGlobalInteractionType(VG_InteractionType interactionType)
        {
            VG_TransformDataHelper.DEFAULT_INTERACTION_TYPE = interactionType;
            VG_MainScript.Instance.m_globalGraspInteractionSettings.m_interactionType = interactionType;

            if (DLLvgsSetInteractionType(interactionType) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;

            // Each interactable in the scene reads back its effective type from the native side.
            // Any type other than JUMP_PRIMARY_GRASP or STICKY_HAND gets DYNAMIC_GRASP synthesis,
            // while those two keep their current method.
            VG_Interactable[] vgInteractables = MonoBehaviour.FindObjectsByType<VG_Interactable>(FindObjectsSortMode.None);
            foreach (VG_Interactable vgInteractable in vgInteractables)
            {
                vgInteractable.m_interactionType = DLLvgsGetInteractionTypeForObject(vgInteractable.transform.GetInstanceID());
                if (!(vgInteractable.m_interactionType == VG_InteractionType.JUMP_PRIMARY_GRASP || vgInteractable.m_interactionType == VG_InteractionType.STICKY_HAND))
                {
                    SetSynthesisMethodForObject(vgInteractable.transform, VG_SynthesisMethod.DYNAMIC_GRASP);
                }
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Acts on the object currently selected by that hand; no selection gives ARGUMENT_ERROR.
        /// </summary>
        internal VG_ReturnCode SetInteractionTypeForSelectedObject(int avatarID, VG_HandSide side, VG_InteractionType interactionType)
        {
            VG_Object obj = m_objectHandler.GetSelectedVgObject(avatarID, side);
            if (obj == null)
                return VG_ReturnCode.ARGUMENT_ERROR;
            if (DLLvgsSetInteractionTypeForObject(obj.m_transform.GetInstanceID(), interactionType) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;

            // The type is read back instead of reusing the argument, and the value read back
            // drives both the synthesis change and the component field.
            VG_InteractionType modifiedType = DLLvgsGetInteractionTypeForObject(obj.m_transform.GetInstanceID());
            if (!(modifiedType == VG_InteractionType.JUMP_PRIMARY_GRASP || modifiedType == VG_InteractionType.STICKY_HAND))
            {
                SetSynthesisMethodForSelectedObject(avatarID, side, VG_SynthesisMethod.DYNAMIC_GRASP);
            }
            if (obj.m_transform.TryGetComponent<VG_Interactable>(out VG_Interactable vgInteractable))
            {
                vgInteractable.m_interactionType = modifiedType;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Same steps for a given object, which must be registered with the object handler.
        /// </summary>
        internal VG_ReturnCode SetInteractionTypeForObject(Transform selectedObject, VG_InteractionType interactionType)
        {
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (!m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object obj))
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (DLLvgsSetInteractionTypeForObject(selectedObject.GetInstanceID(), interactionType) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;

            VG_InteractionType modifiedType = DLLvgsGetInteractionTypeForObject(selectedObject.GetInstanceID());
            if (!(modifiedType == VG_InteractionType.JUMP_PRIMARY_GRASP || modifiedType == VG_InteractionType.STICKY_HAND))
            {
                SetSynthesisMethodForObject(selectedObject, VG_SynthesisMethod.DYNAMIC_GRASP);
            }
            if (selectedObject.TryGetComponent<VG_Interactable>(out VG_Interactable vgInteractable))
            {
                vgInteractable.m_interactionType = modifiedType;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Sets the static default and the native global value, then overwrites the scale on every
        /// interactable found in the scene, replacing any per-object value set earlier.
        /// </summary>
        internal VG_ReturnCode SetGlobalThrowVelocityScale(float throwVelocityScale)
        {
            VG_TransformDataHelper.DEFAULT_THROW_VELOCITY_SCALE = throwVelocityScale;
            if (DLLvgsSetThrowVelocityScale(throwVelocityScale) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            VG_Interactable[] vgInteractables = MonoBehaviour.FindObjectsByType<VG_Interactable>(FindObjectsSortMode.None);
            foreach (VG_Interactable vgInteractable in vgInteractables)
            {
                vgInteractable.m_throwVelocityScale = throwVelocityScale;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Only the selected object's native value and its interactable component, if it has one,
        /// change.
        /// </summary>
        internal VG_ReturnCode SetThrowVelocityScaleForSelectedObject(int avatarID, VG_HandSide side, float throwVelocityScale)
        {
            VG_Object obj = m_objectHandler.GetSelectedVgObject(avatarID, side);
            if (obj == null)
                return VG_ReturnCode.ARGUMENT_ERROR;
            if (DLLvgsSetThrowVelocityScaleForObject(obj.m_transform.GetInstanceID(), throwVelocityScale) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;

            if (obj.m_transform.TryGetComponent<VG_Interactable>(out VG_Interactable vgInteractable))
            {
                vgInteractable.m_throwVelocityScale = throwVelocityScale;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The component copy is updated only after the native call succeeds.
        /// </summary>
        internal VG_ReturnCode SetThrowVelocityScaleForObject(Transform selectedObject, float throwVelocityScale)
        {
            if (DLLvgsSetThrowVelocityScaleForObject(selectedObject.GetInstanceID(), throwVelocityScale) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;

            if (selectedObject.TryGetComponent<VG_Interactable>(out VG_Interactable vgInteractable))
            {
                vgInteractable.m_throwVelocityScale = throwVelocityScale;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Works like SetGlobalThrowVelocityScale for angular velocity, overwriting each
        /// interactable's angular scale.
        /// </summary>
        internal VG_ReturnCode SetGlobalThrowAngularVelocityScale(float throwAngularVelocityScale)
        {
            VG_TransformDataHelper.DEFAULT_THROW_ANGULAR_VELOCITY_SCALE = throwAngularVelocityScale;
            if (DLLvgsSetThrowAngularVelocityScale(throwAngularVelocityScale) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            VG_Interactable[] vgInteractables = MonoBehaviour.FindObjectsByType<VG_Interactable>(FindObjectsSortMode.None);
            foreach (VG_Interactable vgInteractable in vgInteractables)
            {
                vgInteractable.m_throwAngularVelocityScale = throwAngularVelocityScale;
            }
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode SetThrowAngularVelocityScaleForSelectedObject(int avatarID, VG_HandSide side, float throwAngularVelocityScale)
        {
            VG_Object obj = m_objectHandler.GetSelectedVgObject(avatarID, side);
            if (obj == null)
                return VG_ReturnCode.ARGUMENT_ERROR;
            if (DLLvgsSetThrowAngularVelocityScaleForObject(obj.m_transform.GetInstanceID(), throwAngularVelocityScale) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;

            if (obj.m_transform.TryGetComponent<VG_Interactable>(out VG_Interactable vgInteractable))
            {
                vgInteractable.m_throwAngularVelocityScale = throwAngularVelocityScale;
            }

            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode SetThrowAngularVelocityScaleForObject(Transform selectedObject, float throwAngularVelocityScale)
        {
            if (DLLvgsSetThrowAngularVelocityScaleForObject(selectedObject.GetInstanceID(), throwAngularVelocityScale) != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;

            if (selectedObject.TryGetComponent<VG_Interactable>(out VG_Interactable vgInteractable))
            {
                vgInteractable.m_throwAngularVelocityScale = throwAngularVelocityScale;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The native affordance is set first; the active articulation component, if any, receives
        /// the same value only on success.
        /// </summary>
        internal VG_ReturnCode SetObjectAffordances(Transform selectedObject, VG_Affordances affordances)
        {
            if (DLLvgsSetObjectAffordance(selectedObject.GetInstanceID(), affordances.GetAffordances()) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            VG_ArticulationBase script = selectedObject.GetActiveComponent<VG_ArticulationBase>();
            if (script != null)
            {
                script.m_affordances = affordances;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Converts the native state to the component's units: REVOLUTE and CONE go from radians to
        /// degrees (1.5708 becomes 90), PLANAR has its sign flipped, and other types pass through
        /// unchanged. When the native side reports no joint type, the result is DLL_FUNCTION_FAILED
        /// and 0.
        /// </summary>
        internal VG_ReturnCode GetObjectJointState(Transform selectedObject, out float jointState)
        {
            if (selectedObject == null)
            {
                jointState = 0f;
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            int type = 0;
            if (DLLvgsGetObjectJointType(selectedObject.GetInstanceID(), false, ref type) != VG_IReturnCode.SUCCESS)
            {
                VG_Debug.LogError("Calling GetObjectJointState for object " + selectedObject.name + " but it has no VG_Articulation.", selectedObject);
                jointState = 0f;
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            VG_JointType jointType = (VG_JointType)type;

            float state = DLLvgsGetObjectJointState(selectedObject.GetInstanceID());

            if (jointType == VG_JointType.REVOLUTE || jointType == VG_JointType.CONE)
            {
                // RADIANS TO DEGREES
                state *= Mathf.Rad2Deg;
            }
            else if (jointType == VG_JointType.PLANAR)
            {
                state *= -1;
            }

            jointState = state;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Only PLANAR joints have a secondary state, and any other type gives ARGUMENT_ERROR and
        /// 0. The value is returned without unit or sign conversion.
        /// </summary>
        internal VG_ReturnCode GetObjectSecondaryJointState(Transform selectedObject, out float secondaryJointState)
        {
            if (selectedObject == null)
            {
                secondaryJointState = 0f;
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            int type = 0;
            if (DLLvgsGetObjectJointType(selectedObject.GetInstanceID(), false, ref type) != VG_IReturnCode.SUCCESS)
            {
                VG_Debug.LogError("Calling GetObjectJointState for object " + selectedObject.name + " but it has no VG_Articulation.", selectedObject);
                secondaryJointState = 0f;
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            if (type != (int)VG_JointType.PLANAR)
            {
                secondaryJointState = 0f;
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            secondaryJointState = DLLvgsGetObjectSecondaryJointState(selectedObject.GetInstanceID());
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Converts an incoming primary state to native units: REVOLUTE goes from degrees to
        /// radians (90 becomes about 1.5708), PLANAR has its sign flipped, and all other types are
        /// left as they are.
        /// </summary>
        internal VG_ReturnCode ConvertJointState1(Transform selectedObject, ref float jointState1)
        {
            int type = 0;
            if (DLLvgsGetObjectJointType(selectedObject.GetInstanceID(), false, ref type) != VG_IReturnCode.SUCCESS)
            {
                VG_Debug.LogError("Calling ConvertJointStates for object " + selectedObject.name + " but it has no VG_Articulation.", selectedObject);
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            VG_JointType jointType = (VG_JointType)type;

            if (jointType == VG_JointType.REVOLUTE)
            {
                // DEGREES TO RADIANS
                jointState1 *= Mathf.Deg2Rad;
            }
            else if (jointType == VG_JointType.PLANAR)
            {
                jointState1 *= -1;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The primary state is converted before sending, while jointState2 reaches the native side
        /// unchanged.
        /// </summary>
        internal VG_ReturnCode SetObjectJointState(Transform selectedObject, float jointState, float jointState2 = 0f)
        {
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            
            if (ConvertJointState1(selectedObject, ref jointState) != VG_ReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            if (DLLvgsSetObjectJointState(selectedObject.GetInstanceID(), jointState, jointState2) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Switches off external pose setting for the object on the native side.
        /// </summary>
        internal VG_ReturnCode StopSettingObjectJointState(Transform selectedObject)
        {
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (DLLvgsSetObjectPoseExternally(selectedObject.GetInstanceID(), false) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// The native value is set first and copied to the active VG_Articulation only on success.
        /// </summary>
        internal VG_ReturnCode SetDualHandsOnly(Transform selectedObject, bool dualHandsOnly)
        {
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (DLLvgsSetDualHandsOnly(selectedObject.GetInstanceID(), dualHandsOnly) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            VG_Articulation script = selectedObject.GetActiveComponent<VG_Articulation>();
            if (script != null)
            {
                script.m_dualHandsOnly = dualHandsOnly;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Same order as SetDualHandsOnly: the native side first, then the active component's
        /// field.
        /// </summary>
        internal VG_ReturnCode SetSimulatedWeight(Transform selectedObject, float simulatedWeight)
        {
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (DLLvgsSetSimulatedWeight(selectedObject.GetInstanceID(), simulatedWeight) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            VG_Articulation script = selectedObject.GetActiveComponent<VG_Articulation>();
            if (script != null)
            {
                script.m_simulatedWeight = simulatedWeight;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// A null object gives false without a native call.
        /// </summary>
        internal bool IsLiftingObject(Transform selectedObject)
        {
            if (selectedObject == null)
            {
                return false;
            }

            return DLLvgsIsLiftingObject(selectedObject.GetInstanceID());
        }

        internal Transform GetObject(int id)
        {
            return m_objectHandler.GetObject(id);
        }

        internal VG_Object GetVGObject(int id)
        {
            return m_objectHandler.GetVGObject(id);
        }

        internal VG_Object GetSelectedVgObject(int avatarID, VG_HandSide handSide)
        {
            return m_objectHandler.GetSelectedVgObject(avatarID, handSide);
        }

        internal VG_Object GetSelectedVgObject(int wristID)
        {
            return m_objectHandler.GetSelectedVgObject(wristID);
        }

        internal VG_Object GetUpstreamMovableVgObject(int avatarID, VG_HandSide handSide)
        {
            return m_objectHandler.GetUpstreamMovableVgObject(avatarID, handSide);
        }

        /// <summary>
        /// Returns the first VG_Articulation on the object whose settings match jointConfig,
        /// enabled or not, or null when none match.
        /// </summary>
        internal VG_Articulation GetSameArticulation(Transform obj, VG_ObjectJointConfig jointConfig)
        {
            VG_Articulation[] vgArticulations = obj.GetComponents<VG_Articulation>();
            foreach (VG_Articulation vgArticulation in vgArticulations)
            {
                if (vgArticulation.IsSameArticulation(jointConfig))
                {
                    return vgArticulation;
                }
            }
            return null;
        }

        /// <summary>
        /// Applies a joint described by plain values, then sets the extra native parameters, the
        /// discrete states and the zero local pose, and finally aligns the articulation components
        /// with the new configuration.
        /// </summary>
        internal VG_ReturnCode ChangeObjectJoint(Transform selectedObject, int parentID, VG_JointType jointType, VG_MotionType motionType,
            Vector3 anchorPosition, Quaternion anchorRotation, Vector2 limit, float screwRate, Vector2 limit2, int affordance,
            Vector3 pushAxis, bool isDualHandsOnly, float simulatedWeight, List<float> discreteStates, List<float> discreteStates2,
            Vector3 zeroLocalPos, Quaternion zeroLocalRot)
        {
            Transform parent = GetObject(parentID);
            // A FLOATING joint takes the resolved parent even when it is null, which moves the
            // object to the scene root; other types keep the current parent when parentID resolves
            // to nothing.
            selectedObject.parent = (jointType == VG_JointType.FLOATING ? parent : parent == null ? selectedObject.parent : parent);

            // invokeJointChange is false so that events are raised further down, after the zero
            // pose and joint config are complete. This call succeeds only for registered objects,
            // so the lookup below can rely on finding the object.
            VG_ReturnCode returnCode = ChangeObjectJoint(selectedObject, jointType, motionType, anchorPosition, anchorRotation, limit, screwRate, limit2, affordance, false);
            if (returnCode != VG_ReturnCode.SUCCESS)
            {
                return returnCode;
            }

            DLLvgsSetDualHandsOnly(selectedObject.GetInstanceID(), isDualHandsOnly);
            DLLvgsSetSimulatedWeight(selectedObject.GetInstanceID(), simulatedWeight);
            // The push axis's X component is negated before sending, so (1,0,0) goes out as
            // (-1,0,0).
            DLLvgsSetObjectPushAxis(selectedObject.GetInstanceID(), -pushAxis.x, pushAxis.y, pushAxis.z);


            m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object VG_SelectedObject);

            // Discrete states are set only when there are at least two and the joint is REVOLUTE,
            // PRISMATIC or PLANAR; secondary states are set only for PLANAR.
            if (discreteStates.Count > 1 && (jointType == VG_JointType.REVOLUTE || jointType == VG_JointType.PRISMATIC || jointType == VG_JointType.PLANAR))
            {
                VG_SelectedObject.SetObjectDiscreteStates(jointType, discreteStates);
            }

            if (discreteStates2.Count > 1 && jointType == VG_JointType.PLANAR)
            {
                VG_SelectedObject.SetObjectSecondaryDiscreteStates(jointType, discreteStates2);
            }

            // Here we are completing setting the zero-pose transform for the ChangeObjectJoint function that is called in the non 
            // script version of this function

            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();
            // The rotation is normalized before the unit-scale pose is built. The data is tagged
            // with the object's instance ID, which tells the native side which object the pose
            // belongs to, and is freed after sending.
            zeroLocalRot.Normalize();
            VG_TransformDataHelper.FillTransformDataPose(transform, Matrix4x4.TRS(zeroLocalPos, zeroLocalRot, Vector3.one), false);
            DLLvgsTransformDataSetId(transform, selectedObject.GetInstanceID());
            DLLvgsSetObjectZeroLocalPose(transform);
            DLLvgsTransformDataDelete(transform);

            // With the config refreshed there are three cases. If no component matches, the active
            // one takes the new settings, or the internal-joint event fires when there is none. If
            // another component matches, it replaces the active one and the change is recorded as
            // made by component. If the active component already matches, no event is raised.
            VG_SelectedObject.FillJointConfig();
            VG_Articulation matchingArticulation = GetSameArticulation(selectedObject, VG_SelectedObject.m_jointConfig);
            VG_Articulation vgArticulation = selectedObject.GetActiveComponent<VG_Articulation>();
            if (matchingArticulation == null)
            {
                VG_Controller.OnObjectJointChangedOnJointConfig.Invoke(VG_SelectedObject.m_jointConfig);
                if (vgArticulation != null)
                {
                    vgArticulation.SetArticulationProperty(VG_SelectedObject.m_jointConfig);
                    VG_Controller.OnObjectJointChanged.Invoke(vgArticulation);
                }
                else
                {
                    VG_Controller.OnObjectInternalJointChanged.Invoke(selectedObject);
                }
            }
            else if (matchingArticulation != vgArticulation)
            {
                VG_Controller.OnObjectJointChangedOnJointConfig.Invoke(VG_SelectedObject.m_jointConfig);
                if (vgArticulation != null)
                {
                    vgArticulation.SetTransientDisable(true);
                    vgArticulation.enabled = false;
                    vgArticulation.SetTransientDisable(false);
                }
                matchingArticulation.enabled = true;
                VG_Controller.OnObjectJointChanged.Invoke(matchingArticulation);
                VG_SelectedObject.m_changeArticulationBy = VG_ChangeArticulationBy.ArticulationComponent;
            }
            return returnCode;
        }

        /// <summary>
        /// Writes the new joint into the object's transform data and asks the native side to apply
        /// it. Every type except FLOATING first removes the object's physical properties (a failure
        /// gives ARGUMENT_ERROR), and FLOATING restores them after the change. The change is
        /// recorded as made by property.
        /// </summary>
        internal VG_ReturnCode ChangeObjectJoint(Transform selectedObject, VG_JointType new_jointType, VG_MotionType new_motionType,
            Vector3 new_anchor_position, Quaternion new_anchor_rotation, Vector2 new_limit, float new_screwRate, Vector2 new_limit2, int affordance, bool invokeJointChange)
        {

            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            int id = selectedObject.GetInstanceID();

            if (!m_objectHandler.TryGetObject(id, out VG_Object VG_SelectedObject))
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (new_jointType != VG_JointType.FLOATING && VG_SelectedObject.DestroyObjectPhysicalProperty() != VG_ReturnCode.SUCCESS)
            {
                VG_Debug.LogError("ChangeObjectJoint to " + new_jointType.ToString() + " failed on " + selectedObject.name);
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            // Parent ID -1 marks a root object; the pose is taken from the object's current
            // transform.
            int parentID = selectedObject.parent == null ? -1 : selectedObject.parent.GetInstanceID();
            DLLvgsTransformDataSetParentId(VG_SelectedObject.m_transformData, parentID);
            VG_TransformDataHelper.FillTransformDataPoseFromObject(VG_SelectedObject.m_transformData, selectedObject, false);
            DLLvgsTransformDataSetArticulationType(VG_SelectedObject.m_transformData, (int)new_jointType);
            DLLvgsTransformDataSetArticulationMotionType(VG_SelectedObject.m_transformData, (int)new_motionType);

            // The pivot is written only for joints other than FIXED and FLOATING, the screw rate
            // only for REVOLUTE, and the affordance only when it is non-negative, so -1 leaves the
            // stored value. Limits are always written.
            if (new_jointType != VG_JointType.FIXED && new_jointType != VG_JointType.FLOATING)
            {
                VG_TransformDataHelper.FillTransformDataPivotParams(VG_SelectedObject.m_transformData, new_anchor_position, new_anchor_rotation);
            }

            VG_TransformDataHelper.FillTransformDataLimitParams(VG_SelectedObject.m_transformData, new_jointType, new_limit, new_limit2);

            if (new_jointType == VG_JointType.REVOLUTE)
            {
                DLLvgsTransformDataSetArticulationScrewRate(VG_SelectedObject.m_transformData, new_screwRate);
            }

            if (affordance >= 0)
            {
                DLLvgsTransformDataSetAffordance(VG_SelectedObject.m_transformData, affordance);
            }

            if (DLLvgsChangeObjectJoint(VG_SelectedObject.m_transformData) != VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            // Callers that raise the events themselves pass false, as the overload taking a parent
            // ID does.
            if (invokeJointChange)
            {
                VG_SelectedObject.FillJointConfig();
                VG_Controller.OnObjectJointChangedOnJointConfig.Invoke(VG_SelectedObject.m_jointConfig);

                VG_Articulation vgArticulation = selectedObject.GetActiveComponent<VG_Articulation>();
                if (vgArticulation != null)
                {
                    vgArticulation.SetArticulationProperty(VG_SelectedObject.m_jointConfig);
                    VG_Controller.OnObjectJointChanged.Invoke(vgArticulation);
                }
                else
                {
                    VG_Controller.OnObjectInternalJointChanged.Invoke(selectedObject);
                }
            }

            if (new_jointType == VG_JointType.FLOATING)
            {
                VG_SelectedObject.RecoverObjectPhysicalProperty();
            }
            VG_SelectedObject.m_changeArticulationBy = VG_ChangeArticulationBy.ArticulationProperty;

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Sends the settings a component holds besides the joint itself: dual-hands-only,
        /// simulated weight, the push axis (only when the component provides one) and the discrete
        /// states.
        /// </summary>
        internal void SetOtherJointParamsFromArticulation(VG_Object obj, VG_Articulation articulation)
        {
            DLLvgsSetDualHandsOnly(obj.m_transform.GetInstanceID(), articulation.m_dualHandsOnly);
            DLLvgsSetSimulatedWeight(obj.m_transform.GetInstanceID(), articulation.m_simulatedWeight);
            if (articulation.GetPushAxis() != null)
            {
                Vector3 axis = (Vector3)articulation.GetPushAxis();
                DLLvgsSetObjectPushAxis(obj.m_transform.GetInstanceID(), axis.x, axis.y, axis.z);
            }
            obj.SetObjectDiscreteStates(articulation);
        }

        /// <summary>
        /// Switches the object to the joint described by a component. The transform data is filled
        /// from the component, the native change is made, the remaining parameters are sent, and
        /// the component replaces whichever articulation base is active. A null component gives
        /// INVALID_TARGET.
        /// </summary>
        internal VG_ReturnCode ChangeObjectJoint(Transform selectedObject, VG_Articulation articulation)
        {
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (articulation == null)
            {
                return VG_ReturnCode.INVALID_TARGET;
            }

            int id = selectedObject.GetInstanceID();

            if (!m_objectHandler.TryGetObject(id, out VG_Object VG_SelectedObject))
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (articulation.m_type != VG_JointType.FLOATING && VG_SelectedObject.DestroyObjectPhysicalProperty() != VG_ReturnCode.SUCCESS)
            {
                VG_Debug.LogError("ChangeObjectJoint to " + articulation.m_type.ToString() + " failed on " + selectedObject.name);
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            DLLvgsTransformDataSetParentId(VG_SelectedObject.m_transformData, selectedObject.parent == null ? -1 : selectedObject.parent.GetInstanceID());
            VG_TransformDataHelper.FillTransformDataPoseFromObject(VG_SelectedObject.m_transformData, selectedObject, false);
            VG_TransformDataHelper.FillTransformDataFromArticulation(VG_SelectedObject.m_transformData, articulation);

            // Only results ordered below SUCCESS count as failure here.
            if (DLLvgsChangeObjectJoint(VG_SelectedObject.m_transformData) < VG_IReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            SetOtherJointParamsFromArticulation(VG_SelectedObject, articulation);

            // The active component is disabled before the given one is enabled; if they are the
            // same component, it is disabled and then enabled again.
            VG_ArticulationBase vgArticulationOld = selectedObject.GetActiveComponent<VG_ArticulationBase>();
            if (vgArticulationOld != null)
            {
                vgArticulationOld.SetTransientDisable(true);
                vgArticulationOld.enabled = false;
                vgArticulationOld.SetTransientDisable(false);
            }
            articulation.enabled = true;

            VG_SelectedObject.FillJointConfig();
            VG_Controller.OnObjectJointChangedOnJointConfig.Invoke(VG_SelectedObject.m_jointConfig);
            VG_Controller.OnObjectJointChanged.Invoke(articulation);

            if (articulation.m_type == VG_JointType.FLOATING)
            {
                VG_SelectedObject.RecoverObjectPhysicalProperty();
            }
            VG_SelectedObject.m_changeArticulationBy = VG_ChangeArticulationBy.ArticulationComponent;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// original chooses between the object's original joint type and its current one; jointType
        /// stays FLOATING whenever the result is not SUCCESS.
        /// </summary>
        internal VG_ReturnCode GetObjectJointType(Transform selectedObject, bool original, out VG_JointType jointType)
        {
            jointType = VG_JointType.FLOATING;
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            int type = 0;
            if (DLLvgsGetObjectJointType(selectedObject.GetInstanceID(), original, ref type) == VG_IReturnCode.SUCCESS)
            {
                jointType = (VG_JointType)type;
                return VG_ReturnCode.SUCCESS;
            }

            return VG_ReturnCode.DLL_FUNCTION_FAILED;
        }

        /// <summary>
        /// Restores the object's original joint and undoes the last change, whether it was made by
        /// component or by property. Unregistered objects give ARGUMENT_ERROR, and unchanged ones
        /// give ARTICULATION_NO_CHANGE.
        /// </summary>
        internal VG_ReturnCode RecoverObjectJoint(Transform selectedObject)
        {
            if (selectedObject == null)
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (!m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object VG_SelectedObject))
            {
                return VG_ReturnCode.ARGUMENT_ERROR;
            }

            if (VG_SelectedObject.m_changeArticulationBy == VG_ChangeArticulationBy.NoChange)
            {
                return VG_ReturnCode.ARTICULATION_NO_CHANGE;
            }

            // Physical properties follow the original type: they are restored for FLOATING and
            // removed otherwise. If the type query fails they are left alone, and jointType stays
            // FLOATING for the error message.
            if (GetObjectJointType(selectedObject, true, out VG_JointType jointType) == VG_ReturnCode.SUCCESS)
            {
                if (jointType == VG_JointType.FLOATING)
                {
                    VG_SelectedObject.RecoverObjectPhysicalProperty();
                }
                else if (VG_SelectedObject.DestroyObjectPhysicalProperty() != VG_ReturnCode.SUCCESS)
                {
                    VG_Debug.LogError("RecoverObjectJoint to " + jointType.ToString() + " failed on " + selectedObject.name);
                    return VG_ReturnCode.ARGUMENT_ERROR;
                }
            }



            if (DLLvgsRecoverObjectJoint(selectedObject.GetInstanceID()) != VG_IReturnCode.SUCCESS)
            {
                VG_Debug.LogError("RecoverObjectJoint to " + jointType.ToString() + " failed on " + selectedObject.name);
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            // A change by component is undone by re-sending the cached component's parameters and
            // re-enabling it in place of the active one. A change by property is undone by writing
            // the cached property back onto the active component.
            if (VG_SelectedObject.m_changeArticulationBy == VG_ChangeArticulationBy.ArticulationComponent)
            {
                SetOtherJointParamsFromArticulation(VG_SelectedObject, VG_SelectedObject.m_VGArticulationCache);
                VG_SelectedObject.FillJointConfig();

                VG_ArticulationBase vgArticulationOld = selectedObject.GetActiveComponent<VG_ArticulationBase>();
                if (vgArticulationOld != null)
                {
                    vgArticulationOld.SetTransientDisable(true);
                    vgArticulationOld.enabled = false;
                    vgArticulationOld.SetTransientDisable(false);
                }
                VG_SelectedObject.m_VGArticulationCache.enabled = true;
                VG_Controller.OnObjectJointChanged.Invoke(VG_SelectedObject.m_VGArticulationCache);
            }
            else if (VG_SelectedObject.m_changeArticulationBy == VG_ChangeArticulationBy.ArticulationProperty)
            {
                VG_Articulation vgArticulation = selectedObject.GetActiveComponent<VG_Articulation>();
                if (vgArticulation != null)
                {
                    vgArticulation.SetArticulationProperty(VG_SelectedObject.m_VGArticulationPropertyCache);
                    SetOtherJointParamsFromArticulation(VG_SelectedObject, vgArticulation);
                    VG_Controller.OnObjectJointChanged.Invoke(vgArticulation);
                }
                else
                {
                    VG_Controller.OnObjectInternalJointChanged.Invoke(selectedObject);
                }
                VG_SelectedObject.FillJointConfig();
            }
            VG_Controller.OnObjectJointChangedOnJointConfig.Invoke(VG_SelectedObject.m_jointConfig);
            // Recovered: the object is at its original joint again.
            VG_SelectedObject.m_changeArticulationBy = VG_ChangeArticulationBy.NoChange;

            return VG_ReturnCode.SUCCESS;
        }


        /// <summary>
        /// Returns a skeletal bone.
        /// Access to mesh skeleton bones, for defined bone types.
        /// Note that the position and quaternion are given in Unity Convention.
        /// The instanceID is a unique identifier of the bone, and can be matched with the GetInstanceID() function of any Unity Transform.
        /// </summary>
        /// <param name="avatarID">Avatar id</param>
        /// <param name="handSide">Hand side</param>
        /// <param name="boneType">Wrist or elbow</param>
        /// <param name="instanceID">Gives out instance id of bone</param>
        /// <param name="p">Gives out position of bone</param>
        /// <param name="q">Gives out orientation of bone</param>
        /// <returns>Returns the result as VG_ReturnCode</returns>
        internal VG_ReturnCode GetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, out int instanceID, out Vector3 p, out Quaternion q)
        {
            // SUCCESS requires a matching Transform among the avatar's bones, not just a
            // successful native result. On native failure m is identity, so p and q come out as
            // origin and identity.
            VG_ReturnCode ret = GetBone(avatarID, handSide, boneType, out instanceID, out Matrix4x4 m) != null ? VG_ReturnCode.SUCCESS : VG_ReturnCode.INVALID_AVATAR;
            m.ToPQ(out p, out q);
            return ret;
        }

        /// <summary>
        /// Returns a skeletal bone.
        /// Access to mesh skeleton bones, for defined bone types.
        /// The instanceID is a unique identifier of the bone, and can be matched with the GetInstanceID() function of any Unity Transform.
        /// </summary>
        /// <param name="avatarID">Avatar id</param>
        /// <param name="handSide">Hand side</param>
        /// <param name="boneType">Wrist or elbow</param>
        /// <param name="instanceID">Gives out instance id of bone</param>
        /// <param name="m">Gives out pose of bone</param>
        /// <returns>Returns the transform of the bone, or null if not found</returns>
        internal Transform GetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, out int instanceID, out Matrix4x4 m)
        {
            // instanceID and the returned Transform come from the same ID field; the Transform is
            // looked up among this avatar's bones and is null if the ID is not found there.
            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();

            if (DLLvgsGetBone(avatarID, handSide, boneType, transform) != VG_IReturnCode.SUCCESS)
            {
                instanceID = -1;
                m = Matrix4x4.identity;
                DLLvgsTransformDataDelete(transform);
                return null;
            }
            instanceID = DLLvgsTransformDataGetId(transform);
            m = DLLvgsTransformDataGetMatrix(transform).ToMatrix();
            int transformID = DLLvgsTransformDataGetId(transform);
            DLLvgsTransformDataDelete(transform);
            GetBone(avatarID, transformID, out Transform t);
            return t;
        }

        /// <summary>
        /// Only the handle's bone mapping changes; no native call is made.
        /// </summary>
        internal VG_ReturnCode SetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, Transform t)
        {
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }

            avatarHandle.SetBone(handSide, boneType, t);
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Returns the Transform without a pose. Avatars with a non-zero m_urdf answer only for the
        /// left wrist, and any other request gives INVALID_LIMB. Other avatars go through the
        /// native bone query followed by a local ID lookup.
        /// </summary>
        internal VG_ReturnCode GetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, out Transform t)
        {
            t = null;
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }

            if (avatarHandle.m_avatar.m_urdf != 0)
            {
                // for URDFs we just return the TCP. which is the only thing we know as of now
                if (boneType != VG_BoneType.WRIST)
                {
                    return VG_ReturnCode.INVALID_LIMB;
                }
                if (handSide != VG_HandSide.LEFT)
                {
                    return VG_ReturnCode.INVALID_LIMB;
                }
                t = avatarHandle.m_avatar.m_robotTCP;
                return VG_ReturnCode.SUCCESS;
            }

            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();
            if (DLLvgsGetBone(avatarID, handSide, boneType, transform) != VG_IReturnCode.SUCCESS)
            {
                DLLvgsTransformDataDelete(transform);
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            GetBone(avatarID, DLLvgsTransformDataGetId(transform), out t);
            DLLvgsTransformDataDelete(transform);
            if (t == null)
            {
                return VG_ReturnCode.INVALID_LIMB;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Returns false when the avatar is unknown or the ID is not one of its bones.
        /// </summary>
        internal bool GetBone(int avatarID, int id, out Transform bone)
        {
            if (!m_avatars.ContainsKey(avatarID))
            {
                bone = null;
                return false;
            }
            bone = m_avatars[avatarID].GetBone(id);
            return bone != null;
        }

        /// <summary>
        /// Searches all avatars in dictionary order and returns the first bone with this ID, or
        /// null.
        /// </summary>
        internal Transform GetBone(int transformID)
        {
            Transform t;

            foreach (var avatarHandle in m_avatars.Values)
            {
                t = avatarHandle.GetBone(transformID);
                if (t != null)
                {
                    return t;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns a skeletal finger bone.
        /// Access to mesh skeleton bones of the hand. Use for querying the transform of a finger joint.
        /// Note that the position and quaternion are given in Unity Convention.
        /// The instanceID is a unique identifier of the bone, and can be matched with the GetInstanceID() function of any Unity Transform.
        /// </summary>
        /// <param name="avatarID">Avatar id</param>
        /// <param name="handSide">Hand side</param>
        /// <param name="fingerID">The finger id</param>
        /// <param name="boneID">The id of the segment of the finger starting at the root</param>
        /// <param name="instanceID">Gives out instance id of bone</param>
        /// <param name="p">Gives out position of bone</param>
        /// <param name="q">Gives out orientation of bone</param>
        /// <returns>Returns the result as VG_ReturnCode</returns>
        internal VG_ReturnCode GetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, out int instanceID, out Vector3 p, out Quaternion q)
        {
            // On failure m is identity, so p and q come out as origin and identity.
            VG_ReturnCode ret = GetFingerBone(avatarID, handSide, fingerID, boneID, out instanceID, out Matrix4x4 m);
            p = m.ToPosition();
            q = m.ToQuaternion();
            return ret;
        }

        /// <summary>
        /// Returns a skeletal finger bone.
        /// Access to mesh skeleton bones of the hand. Use for querying the transform of a finger joint.
        /// The instanceID is a unique identifier of the bone, and can be matched with the GetInstanceID() function of any Unity Transform.
        /// </summary>
        /// <param name="avatarID">Avatar id</param>
        /// <param name="handSide">Hand side</param>
        /// <param name="fingerID">The finger id</param>
        /// <param name="boneID">The id of the segment of the finger starting at the root</param>
        /// <param name="instanceID">Gives out instance id of bone</param>
        /// <param name="m">Gives out pose of bone</param>
        /// <returns>Returns the result as VG_ReturnCode</returns>
        internal VG_ReturnCode GetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, out int instanceID, out Matrix4x4 m)
        {
            // Only results ordered below SUCCESS count as failure, so any code ordered at or above
            // it is accepted.
            IntPtr id = VG_TransformDataHelper.CreateDefaultTransformData();
            if (DLLvgsGetFingerBone(avatarID, handSide, fingerID, boneID, id) < VG_IReturnCode.SUCCESS)
            {
                instanceID = -1;
                m = Matrix4x4.identity;
                DLLvgsTransformDataDelete(id);
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            instanceID = DLLvgsTransformDataGetId(id);
            m = DLLvgsTransformDataGetMatrix(id).ToMatrix();
            DLLvgsTransformDataDelete(id);
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode GetFingerBone(Transform wrist, int fingerID, int boneID, out int instanceID, out Vector3 p, out Quaternion q)
        {
            VG_ReturnCode ret = GetFingerBone(wrist, fingerID, boneID, out instanceID, out Matrix4x4 m);
            p = m.ToPosition();
            q = m.ToQuaternion();
            return ret;
        }

        /// <summary>
        /// Finds the hand whose wrist Transform equals the argument; when several match, the last
        /// one in m_hands is used. No match gives UNKNOWN_AVATAR.
        /// </summary>
        internal VG_ReturnCode GetFingerBone(Transform wrist, int fingerID, int boneID, out int instanceID, out Matrix4x4 m)
        {
            instanceID = -1;
            m = Matrix4x4.identity;
            VG_HandStatus handStatus = null;
            foreach (VG_HandStatus handSt in m_hands)
            {
                if (handSt.m_hand == wrist)
                {
                    handStatus = handSt;
                }
            }

            if (handStatus == null)
            {
                return VG_ReturnCode.UNKNOWN_AVATAR;
            }
            return GetFingerBone(handStatus.m_avatarID, handStatus.m_side, fingerID, boneID, out instanceID, out m);
        }

        /// <summary>
        /// Returns a skeletal finger bone.
        /// Access to mesh skeleton bones of the hand. Use for querying the transform of a finger joint.
        /// </summary>
        /// <param name="avatarID">Avatar id</param>
        /// <param name="handSide">Hand side</param>
        /// <param name="fingerID">The finger id</param>
        /// <param name="boneID">The id of the bone segment of the finger starting at the root</param>
        /// <param name="t">Gives out transform of bone</param>
        /// <returns>Returns the result as VG_ReturnCode</returns>
        internal VG_ReturnCode GetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, out Transform t)
        {
            // Answered from the handle's bone mapping alone, without a native call.
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                t = null;
                return VG_ReturnCode.INVALID_AVATAR;
            }

            if (!avatarHandle.GetFingerBone(handSide, fingerID, boneID, out t))
            {
                return VG_ReturnCode.INVALID_LIMB;
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Updates the handle's finger mapping; a false result from the handle is reported as
        /// INVALID_LIMB.
        /// </summary>
        internal VG_ReturnCode SetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, Transform t, string boneName)
        {
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }

            if (!avatarHandle.SetFingerBone(handSide, fingerID, boneID, t, boneName))
            {
                return VG_ReturnCode.INVALID_LIMB;
            }

            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode ClearBoneTags(int avatarID)
        {
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }
            avatarHandle.ClearBoneTags();
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// An unknown avatar gives INVALID_AVATAR, while a failed verification is reported as
        /// UNKNOWN_AVATAR.
        /// </summary>
        internal VG_ReturnCode VerifyBoneTags(int avatarID, VG_HandSide handSide)
        {
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }
            if (!avatarHandle.VerifyBoneTags(handSide))
            {
                return VG_ReturnCode.UNKNOWN_AVATAR;
            }
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode SetHandBones(int avatarID)
        {
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }
            avatarHandle.SetHandBones();
            return VG_ReturnCode.SUCCESS;
        }

        internal VG_ReturnCode AnalyzeManualMappedHands(int avatarID)
        {
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }
            if (!avatarHandle.AnalyzeManualMappedHands())
            {
                return VG_ReturnCode.INVALID_AVATAR;
            }
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Index -1 from the handle means the Transform is not one of its bones.
        /// </summary>
        internal VG_ReturnCode GetBoneIndex(int avatarID, Transform t, out int boneIdx)
        {
            if (!m_avatars.TryGetValue(avatarID, out VG_AvatarHandle avatarHandle))
            {
                boneIdx = -1;
                return VG_ReturnCode.INVALID_AVATAR;
            }
            boneIdx = avatarHandle.GetBoneIndex(t.GetInstanceID());
            if (boneIdx != -1)
            {
                return VG_ReturnCode.SUCCESS;
            }
            return VG_ReturnCode.INVALID_LIMB;
        }

        /// <summary>
        /// Null or unregistered objects report TRIGGER_GRASP without asking the native side.
        /// </summary>
        internal VG_InteractionType GetInteractionTypeForObject(Transform selectedObject)
        {
            if (selectedObject == null || !m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object grabObj))
            {
                return VG_InteractionType.TRIGGER_GRASP;
            }

            return DLLvgsGetInteractionTypeForObject(grabObj.m_transform.GetInstanceID());
        }

        /// <summary>
        /// Most actions come in two forms: with an object, the grasp is addressed by that object's
        /// instance ID; without one, id is -1 and the Current variants are called instead. Any
        /// native result other than SUCCESS becomes DLL_FUNCTION_FAILED, and an unhandled action
        /// gives ARGUMENT_ERROR.
        /// </summary>
        internal VG_ReturnCode EditGrasp(int avatarID, VG_HandSide handSide, VG_EditorAction action, Transform obj, int grasp)
        {
            VG_IReturnCode ret;

            int id = (obj == null ? -1 : obj.GetInstanceID());
            switch (action)
            {
                case VG_EditorAction.PRIMARY_CURRENT:
                    ret = obj != null ? DLLvgsLabelGrasp(avatarID, handSide, VG_GraspLabel.PRIMARY, id, grasp, 0.0f)
                        : DLLvgsLabelCurrentGrasp(avatarID, handSide, VG_GraspLabel.PRIMARY, grasp, 0.0f);
                    break;
                case VG_EditorAction.DISABLE_CURRENT:
                    ret = obj != null ? DLLvgsLabelGrasp(avatarID, handSide, VG_GraspLabel.DISABLED, id, grasp, 0.0f)
                        : DLLvgsLabelCurrentGrasp(avatarID, handSide, VG_GraspLabel.DISABLED, grasp, 0.0f);
                    break;
                case VG_EditorAction.ADD_CURRENT:
                    // For storing, any code not ordered below SUCCESS counts as success, so the
                    // result is mapped to SUCCESS or DLLEXCEPTION_RUNTIME before the common check.
                    ret = obj != null ? DLLvgsStoreGraspData(avatarID, handSide, id, true) < VG_IReturnCode.SUCCESS ? VG_IReturnCode.DLLEXCEPTION_RUNTIME : VG_IReturnCode.SUCCESS
                        : DLLvgsStoreCurrentGraspData(avatarID, handSide, true) < VG_IReturnCode.SUCCESS ? VG_IReturnCode.DLLEXCEPTION_RUNTIME : VG_IReturnCode.SUCCESS;
                    break;
                case VG_EditorAction.DELETE_CURRENT:
                    ret = obj != null ? DLLvgsDeleteGrasp(avatarID, handSide, id, grasp) : DLLvgsDeleteCurrentGrasp(avatarID, handSide, grasp);
                    break;
                case VG_EditorAction.DELETE_ALL_HAND_GRASPS:
                    ret = obj != null ? DLLvgsDeleteHandGrasp(avatarID, handSide, id) : DLLvgsDeleteCurrentHandGrasp(avatarID, handSide);
                    break;
                // Clearing labels acts on the whole hand and ignores obj and grasp.
                case VG_EditorAction.CLEAR_PRIMARY:
                    ret = DLLvgsClearLabels(avatarID, handSide, VG_GraspLabel.PRIMARY);
                    break;
                case VG_EditorAction.CLEAR_DISABLED:
                    ret = DLLvgsClearLabels(avatarID, handSide, VG_GraspLabel.DISABLED);
                    break;
                default:
                    return VG_ReturnCode.ARGUMENT_ERROR;
            }
            if (ret != VG_IReturnCode.SUCCESS)
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// With both avatar and side given, counts that hand's grasps on the object by instance ID;
        /// otherwise the count is looked up by the object hash stored in its transform data. A null
        /// object gives 0.
        /// </summary>
        internal int GetNumGraspsInDB(Transform selectedObject, int avatarID = -1, VG_HandSide handSide = VG_HandSide.UNKNOWN_HANDSIDE)
        {
            if (selectedObject == null)
            {
                return 0;
            }

            if (avatarID != -1 && handSide != VG_HandSide.UNKNOWN_HANDSIDE)
            {
                return DLLvgsHasGraspsOnHand(selectedObject.GetInstanceID(), avatarID, handSide);
            }

            m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object vgObject);
            return DLLvgsHasGrasps(DLLvgsTransformDataGetObjectHash(vgObject.m_transformData));
        }

        /// <summary>
        /// Same split as GetNumGraspsInDB, counting primary-labelled grasps.
        /// </summary>
        internal int GetNumPrimaryGraspsInDB(Transform selectedObject, int avatarID = -1, VG_HandSide handSide = VG_HandSide.UNKNOWN_HANDSIDE)
        {
            if (selectedObject == null)
            {
                return 0;
            }

            if (avatarID != -1 && handSide != VG_HandSide.UNKNOWN_HANDSIDE)
            {
                return DLLvgsHasPrimaryGraspsOnHand(selectedObject.GetInstanceID(), avatarID, handSide);
            }

            m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object vgObject);
            return DLLvgsHasPrimaryGrasps(DLLvgsTransformDataGetObjectHash(vgObject.m_transformData));
        }

        /// <summary>
        /// Looks up one stored grasp on the object by index or by ID and returns its pose, ID, type
        /// and label; the outputs keep their defaults on failure. BY_TCP makes no native call, so
        /// its result is the initial NULLPTR_ARGUMENT.
        /// </summary>
        internal VG_ReturnCode GetGrasp(Transform selectedObject, int avatarID, VG_HandSide handSide, int graspIndex,
            out Vector3 p, out Quaternion q, out int graspId, out VG_GraspType type, out VG_GraspLabel label,
            VG_QueryGraspMode queryGraspMode = VG_QueryGraspMode.NO_MOVE,
            VG_QueryGraspMethod queryGraspMethod = VG_QueryGraspMethod.BY_INDEX)
        {
            p = Vector3.zero;
            q = Quaternion.identity;
            type = VG_GraspType.UNKNOWN_GRASPTYPE;
            label = VG_GraspLabel.SUCCEEDED;
            graspId = -1;
            if (selectedObject == null || !m_objectHandler.TryGetObject(selectedObject.GetInstanceID(), out VG_Object vgObject))
            {
                return VG_ReturnCode.INVALID_TARGET;
            }

            IntPtr transform = VG_TransformDataHelper.CreateDefaultTransformData();
            VG_IReturnCode result = VG_IReturnCode.NULLPTR_ARGUMENT;
            switch (queryGraspMethod)
            {
                // By index the grasp ID is an output; by ID, graspIndex carries the ID and graspId
                // stays -1.
                case VG_QueryGraspMethod.BY_INDEX:
                    result = DLLvgsGetGraspByIndex(vgObject.m_transformData, avatarID, handSide, graspIndex, transform, ref graspId, ref type, ref label, queryGraspMode);
                    break;
                case VG_QueryGraspMethod.BY_ID:
                    result = DLLvgsGetGraspById(vgObject.m_transformData, avatarID, handSide, graspIndex, transform, ref type, ref label, queryGraspMode);
                    break;
                case VG_QueryGraspMethod.BY_TCP:
                    break;
            }
            if (result == VG_IReturnCode.SUCCESS)
            {
                Matrix4x4 m = DLLvgsTransformDataGetMatrix(transform).ToMatrix();
                m.ToPQ(out p, out q);
            }
            DLLvgsTransformDataDelete(transform);
            // With MOVE_HAND_DIRECTLY, the avatar handle is updated right after the query instead
            // of on the next step.
            if (queryGraspMode == VG_QueryGraspMode.MOVE_HAND_DIRECTLY)
            {
                m_avatars[avatarID].Update();
            }
            return result;
        }

        /// <summary>
        /// Does nothing unless VG_Controller reports enabled. The state becomes Disconnected first,
        /// so IsEnabled turns false and InternalFixedUpdate stops. Managed tables are then cleared
        /// before the native library is released and unloaded.
        /// </summary>
        public void Release()
        {
            if (!VG_Controller.IsEnabled())
                return;
            m_state = InitState.Disconnected;
            Clear();
            DLLvgsRelease();
            UnloadLibraries();
        }
    }
}
