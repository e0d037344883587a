using System.Collections.Generic;
using System.IO;
using UnityEngine;
using UnityEngine.Events;
using ElleRel.Helpers;
using System.Linq;

namespace ElleRel
{
    /**
     * @brief Provides the API interface to VG.
     */
    public class VG_Controller
    {
        private static SelectionInterface m_selectionInterface = null;

        /** \cond INTERNAL */
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent OnInitialize = new UnityEvent();

        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectGrasped = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectReleased = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectFullyReleased = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectPushed = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectPushStopped = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectSelected = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectDeselected = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<VG_HandStatus> OnHandEmptied = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<VG_HandStatus> OnHandNonEmptied = new UnityEvent<VG_HandStatus>();
        
        
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<Transform> OnUpstreamMovableObjectFullyReleased = new UnityEvent<Transform>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<VG_HandStatus> OnUpstreamMovableObjectFullyReleasedByHand = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<VG_HandStatus> OnUpstreamMovableObjectChanged = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<VG_HandStatus> OnUpstreamMovableObjectRemoved = new UnityEvent<VG_HandStatus>();
        
        
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnGraspTriggered = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<VG_HandStatus> OnObjectEnter2HandMode = new UnityEvent<VG_HandStatus>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<VG_HandStatus> OnObjectExit2HandMode = new UnityEvent<VG_HandStatus>();

        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_HandStatus> OnObjectCollided = new UnityEvent<VG_HandStatus>();
        
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_ObjectJointConfig> OnObjectJointChangedOnJointConfig = new UnityEvent<VG_ObjectJointConfig>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<VG_Articulation> OnObjectJointChanged = new UnityEvent<VG_Articulation>();
        [LIBELLEREL_UNITY_EVENT]
        static internal UnityEvent<Transform> OnObjectInternalJointChanged = new UnityEvent<Transform>();
        
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<Transform, float> OnObjectSelectionWeightChanged = new UnityEvent<Transform, float>();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent<Transform, int , float> OnAvatarSpecificObjectSelectionWeightChanged = new UnityEvent<Transform, int, float>();
        
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent OnPreUpdate = new UnityEvent();
        [LIBELLEREL_UNITY_EVENT]
        static public UnityEvent OnPostUpdate = new UnityEvent();
        /** \endcond */

        /** \cond INTERNAL */
        [LIBELLEREL_UNITY_API]
        public static void Initialize()
        {
            // An unsupported platform is only logged and initialization carries on; the IsEnabled
            // check below decides whether it actually proceeds.
            if (SystemInfo.operatingSystem.Contains("Mac OS"))
            {
                VG_Debug.LogError("VG only supports Windows and Android (64-bit).\nYour current platform (" + SystemInfo.operatingSystem + ") is not supported!");
            }
            
            VG_TransformDataHelper.Init();

            var mainScript = VG_MainScript.Instance;
            
            // The interface must exist before IsEnabled is checked, because IsEnabled returns
            // false while m_selectionInterface is null.
            m_selectionInterface = new SelectionInterface(mainScript.m_debugSettings);
            
            if (!IsEnabled())
            {
                VG_Debug.LogError("Error initializing VG library.");
                return;
            }

            VG_Debug.Log("Initialized ElleRel SDK (version 1.7.0-free).");
            
            // Sensor configuration and selection settings are set up only once the library is
            // confirmed enabled. On failure they are skipped and OnInitialize never fires.
            m_selectionInterface.RegisterSensorConfiguration();

            mainScript.m_selectionSettings.Init();
            
            // The haptic listeners are attached only after the library reported itself enabled.
            // This way grasp, release and collision events drive controller vibration for the rest
            // of the session. Those an earlier Initialize added are removed first: one pulse per event.
            OnObjectCollided.RemoveListener(TriggerHaptics);
            OnObjectReleased.RemoveListener(TriggerHaptics);
            OnObjectGrasped.RemoveListener(TriggerHaptics);
            OnObjectCollided.AddListener(TriggerHaptics);
            OnObjectReleased.AddListener(TriggerHaptics);
            OnObjectGrasped.AddListener(TriggerHaptics);
            
            // Trigger custom event
            OnInitialize.Invoke();
        }
        /** \endcond */
        
        /** \cond INTERNAL */
        public static void InitializeForManualHandMapping()
        {
            if (SystemInfo.operatingSystem.Contains("Mac OS"))
            {
                VG_Debug.LogError("VG only supports Windows and Android (64-bit).\nYour current platform (" + SystemInfo.operatingSystem + ") is not supported!");
            }
            
            VG_TransformDataHelper.Init();

            // The manual-mapping path passes no debug settings and stops after the enable check.
            // It registers no sensor configuration, no haptic listeners, and does not invoke
            // OnInitialize.
            m_selectionInterface = new SelectionInterface(null);
            if (!IsEnabled())
            {
                VG_Debug.LogError("Error initializing VG library.");
                return;
            }
        }
        /** \endcond */
        
        /**
         * @brief      Check whether VG is enabled and functioning
         */
        [LIBELLEREL_UNITY_API]
        public static bool IsEnabled()
        {
            // The interface is null before Initialize and after Release. Every guarded API call
            // therefore returns its disabled default in those states.
            if (m_selectionInterface == null)
            {
                return false;
            }

            return m_selectionInterface.IsEnabled();
        }
        
        /** \cond INTERNAL */
        internal static void Disable()
        {
            if (m_selectionInterface == null)
            {
                return;
            }

            m_selectionInterface.Disable();
        }
        
        /// <summary>
        /// Enables ElleRel if it has been previously disabled (e.g., removing a prior call to VG_Controller.Disable())
        /// </summary>
        internal static void Enable()
        {
            if (m_selectionInterface == null)
            {
                return;
            }

            m_selectionInterface.Enable();
        }
        
        internal static void FixedUpdate()
        {
            if (!IsEnabled())
            {
                return;
            }

            // Physics-rate work runs only while the library is enabled.
            m_selectionInterface.InternalFixedUpdate();
        }
        /** \endcond */
        
        /**
         * \brief Updates input poses
         * Unless this function is called, VG8 will not be updated 
         */
        [LIBELLEREL_UNITY_API]
        public static void IsolatedUpdateDataIn()
        {
            if (!IsEnabled())
            {
                return;
            }
            
            // Input poses are pushed in here, so this step must run before IsolatedUpdate in each
            // frame.
            m_selectionInterface.IsolatedUpdateDataIn();
        }

        /**
         * \brief Updates VG algorithm
         * Unless this function is called, VG8 will not be updated 
         */
        [LIBELLEREL_UNITY_API]
        public static void IsolatedUpdate()
        {
            if (!IsEnabled())
            {
                return;
            }

            // This step calls the native update directly, between the data-in and data-out steps.
            VG_SelectionInterface.DLLvgsUpdateMotionControllers();
        }
        
        /**
         * \brief Updates object poses and joint states
         * Unless this function is called, VG8 will not be updated 
         */
        [LIBELLEREL_UNITY_API]
        public static void IsolatedUpdateDataOut()
        {
            if (!IsEnabled())
            {
                return;
            }
            
            // Object poses and joint states are read back here, after IsolatedUpdate.
            m_selectionInterface.IsolatedUpdateDataOut();
        }
        
        /**
         * @brief      Gets the `VG_HandStatus` objects of all VG avatars
         */
        [LIBELLEREL_UNITY_API]
        public static List<VG_HandStatus> GetHands()
        {
            if (!IsEnabled())
            {
                // A fresh empty list is returned on each disabled call, so callers can iterate
                // without a null check.
                return new List<VG_HandStatus>();
            }

            // This returns the interface's own list, not a copy. Callers see later changes to the
            // hands, and any change they make to the list affects the interface.
            return m_selectionInterface.m_hands;
        }
        
        /**
         * @brief      Gets the `VG_HandStatus` of the hand with specific identifier in the avatar
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  side       The hand side (1 for left and 2 for right)
         */
        [LIBELLEREL_UNITY_API]
        public static VG_HandStatus GetHand(int avatarID, VG_HandSide side)
        {
            if (!IsEnabled())
            {
                return null;
            }

            // The first hand matching both the avatar ID and the side is returned; null means
            // there is no such hand.
            foreach (var h in m_selectionInterface.m_hands)
            {
                if (h.m_avatarID == avatarID && h.m_side == side)
                {
                    return h;
                }
            }

            return null;
        }
        
        /**
         * @brief      Gets the `VG_HandStatus` of a wrist (defined by its unity Transform)
         *
         * @param[in]  wrist  The wrist unity Transform
         */
        [LIBELLEREL_UNITY_API]
        public static VG_HandStatus GetHand(Transform wrist)
        {
            if (!IsEnabled())
            {
                return null;
            }

            foreach (var h in m_selectionInterface.m_hands)
            {
                // Matching is by Transform reference, so only the exact wrist transform registered
                // for a hand is found.
                if (h.m_hand == wrist)
                {
                    return h;
                }
            }

            return null;
        }
        
        /**
         * @brief      Gets the identifier of a registered avatar
         *
         * Each registered avatar has a unique identifier that is used to specify it in other API calls
         *
         * @param[in]  avatar   Skinned mesh renderer of the avatar
         * @param[out] avatarID The identifier of the avatar (-1 if the avatar is not registered)
         * 
         * @return             The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetAvatarID(SkinnedMeshRenderer avatar, out int avatarID)
        {
            if (!IsEnabled())
            {
                avatarID = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetAvatarID(avatar, out avatarID);
        }


        /**
         * @brief      Gets the sensor controlled avatar identifiers for each hand side
         *
         * Scans all the registered avatars and determines the ids of the ones that are controlled by
         * sensors.
         *
         * @param[out]  avatarID    Identifier of the first sensor controlled avatar
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetSensorControlledAvatarID(out int avatarID)
        {
            if (!IsEnabled())
            {
                avatarID = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            // The native call fills two IDs, but this overload keeps only the first and discards
            // the second.
            avatarID = -1;
            var avatarID2 = -1;
            if (VG_SelectionInterface.DLLvgsGetSensorControlledAvatarID(ref avatarID, ref avatarID2) != VG_ReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            
            return VG_ReturnCode.SUCCESS;
        }
        
        /**
         * @brief      Gets the sensor controlled avatar identifiers for each hand side
         *
         * Scans all the registered avatars and determines the ids of the ones that are controlled by
         * sensors.
         *
         * @param[out]  avatarIDLeft    Identifier of the first sensor controlled avatar
         * @param[out]  avatarIDRight   Identifier of the second sensor controlled avatar
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetSensorControlledAvatarID(out int avatarIDLeft, out int avatarIDRight)
        {
            // The out values are set before the enable check so that every return path leaves them
            // at -1 unless the native call fills them.
            avatarIDLeft = -1;
            avatarIDRight = -1;

            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            if (VG_SelectionInterface.DLLvgsGetSensorControlledAvatarID(ref avatarIDLeft, ref avatarIDRight) != VG_ReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            
            return VG_ReturnCode.SUCCESS;
        }

        /**
         * @brief      Sets whether recording states during avatar's hand manipulations
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetRecordingStatesOnAvatar(int avatarID, bool recordingStates)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetRecordingStatesOnAvatar(avatarID, recordingStates);
        }
        
        /** \cond INTERNAL */
        /**
         * @brief      Registers an avatar for physical grasp validation
         *
         * This function registers an avatar to VG.
         *
         * @param[in]  avatar   Skinned mesh renderer of the avatar
         * @param[out] id       Id to access the avatar
         * 
         * @param[in]  handProfile        The hand profile.
         *
         * @return     The success state of the call
         */
        static public VG_ReturnCode RegisterValidationAvatar(SkinnedMeshRenderer avatar, out int id, VG_HandProfile handProfile = null)
        {
            if (!IsEnabled())
            {
                id = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.RegisterValidationAvatar(avatar, out id, handProfile);
        }
        /** \endcond */

        /**
         * @brief      Registers an avatar as ElleRel Studio (VGS) replay avatar
         *
         * This function registers an avatar to VG. The avatar will be controlled by previously recorded VGS replay file.
         *
         * @param[in]  avatar   Skinned mesh renderer of the avatar
         * @param[out] id       Id to access the avatar
         * 
         * @param[in]  handProfile        The hand profile.
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode RegisterReplayAvatar(SkinnedMeshRenderer avatar, out int id, VG_HandProfile handProfile = null)
        {
            if (!IsEnabled())
            {
                id = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.RegisterReplayAvatar(avatar, out id, handProfile);
        }

        /** \cond INTERNAL */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode RegisterRemoteAvatar(SkinnedMeshRenderer avatar, out int id, VG_HandProfile handProfile = null)
        {
            // The out ID is set to -1 because this call always returns UNSUPPORTED_FUNCTION.
            id = -1;
            
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        /** \endcond */

        /**
         * @brief      Registers an avatar such that its motions are controlled by motion sensors
         *
         * This function registers an avatar to VG. The avatar of this type will be controlled by VG server connected
         * sensors.
         *
         * @param[in]  avatar   Skinned mesh renderer of the avatar
         * @param[out] id       Id to access the avatar
         * 
         * @param[in]  primarySetup      The primary sensor setup for the avatar.
         * @param[in]  handProfile        The hand profile.
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode RegisterSensorAvatar(SkinnedMeshRenderer avatar, out int id, VG_SensorSetup primarySetup,
            VG_HandProfile handProfile = null)
        {
            if (!IsEnabled())
            {
                id = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.RegisterSensorAvatar(avatar, out id, primarySetup, null, handProfile);
        }

        /**
         * @brief      Registers an avatar such that its motions are controlled by motion sensors
         *
         * This function registers an avatar to VG. The avatar of this type will be controlled by VG server connected
         * sensors.
         *
         * @param[in]  avatar   Skinned mesh renderer of the avatar
         * @param[out] id       Id to access the avatar
         * 
         * @param[in]  primarySetup      The primary sensor setup for the avatar.
         * @param[in]  secondarySetup    The secondary sensor setup for the avatar.
         * @param[in]  handProfile        The hand profile.
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode RegisterSensorAvatar(SkinnedMeshRenderer avatar, out int id, VG_SensorSetup primarySetup, 
            VG_SensorSetup secondarySetup, VG_HandProfile handProfile = null)
        {
            if (!IsEnabled())
            {
                id = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.RegisterSensorAvatar(avatar, out id, primarySetup, secondarySetup, handProfile);
        }
        
        /**
         * @brief      Sets the avatar mirror hand control.
         *
         * @param[in]  avatarID    The avatar id.
         * @param[in]  mirrorHand  The mirror hand setting.
         *
         * @return     The success state of the call.
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetAvatarMirrorHandControl(int avatarID, bool mirrorHand)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetAvatarMirrorHandControl(avatarID, mirrorHand);
        }
        
        /**
         * @brief      Unregisters an registered avatar inside VG
         *
         * @param[in]  avatarID  The identifier of the avatar to unregister
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode UnRegisterAvatar(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.UnRegisterAvatar(avatarID);
        }
        
        /** \cond INTERNAL */
        /**
         * @brief      Registers an interactable object inside VG
         *
         * Any object that is enabled to interact with the environment has to be registered into VG.
         *
         * @param      obj   The unity object to register
         */
        static internal VG_ReturnCode RegisterObject(Transform obj)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // A single object goes through the batch path, so it gets the same validation and
            // skipping as a list.
            return RegisterObjects(new List<Transform>{obj});
        }
        
        /**
         * @brief      Registers batched interactable objects inside VG
         *
         * Any object that is enabled to interact with the environment has to be registered into VG.
         *
         * @param      objects   A list of Unity objects to register
         */
        static internal VG_ReturnCode RegisterObjects(List<Transform> objects)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
                
            // Validate objects first
            var objTransforms = new List<Transform>();
            // Transforms that are not interactable objects are logged and skipped, and the rest
            // are still registered.
            foreach (var obj in objects)
            {
                if (!UnityHelper.IsObject(obj))
                {
                    VG_Debug.LogError("Trying to RegisterObject() " + obj.name + " which is not an interactable object. Ignoring the call.", obj);
                    continue;
                }
                objTransforms.Add(obj);
            }
            
            // An empty input, or one where every entry was rejected, returns SUCCESS without
            // calling the object handler.
            if (objTransforms.Count == 0)
            {
                return VG_ReturnCode.SUCCESS;
            }

            // Register objects
            if (SelectionInterface.m_objectHandler.RegisterObjectRig(objTransforms, true) != VG_ReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            
            return VG_ReturnCode.SUCCESS;
        }
        
        static internal VG_ReturnCode DeleteDistalObject(Transform obj)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // The interface identifies objects by Unity instance ID rather than by Transform
            // reference.
            return m_selectionInterface.DeleteDistalObject(obj.GetInstanceID());
        }
        /** \endcond */

        /**
         * @brief      Clears ElleRel data
         */
        [LIBELLEREL_UNITY_API]
        public static void Clear()
        {
            // Clear keeps the interface alive, so unlike Release the library can still be used
            // afterwards.
            if (m_selectionInterface != null)
            {
                m_selectionInterface.Clear();
            }
        }

        /**
         * @brief      Releases resources used by the ElleRel library
         */
        [LIBELLEREL_UNITY_API]
        public static void Release()
        {
            // Setting the field to null after Release makes IsEnabled false, and makes a second
            // Release call do nothing.
            if (m_selectionInterface != null)
            {
                m_selectionInterface.Release();
                m_selectionInterface = null;
            }
        }
        
        /**
         * @brief      Saves the currently registered objects and grasping database in to a file on disk
         */
        [LIBELLEREL_UNITY_API]
        public static void SaveState(string graspDBPath)
        {
            if (!IsEnabled())
            {
                return;
            }

            m_selectionInterface.SaveState(graspDBPath);
        }

        /** \cond INTERNAL */
        /**
         * @brief      Sets some properties of  the proxy hand model
         *             Useful to update the state of proxy hand when they are changed or the proxy hand mode is recovered from a mode change.
         *
         * @param[in]  wrist               Unity Object of the hand
         * @param[in]  selectedObject      Unity Object of the selected object
         * @param[in]  isFirstGrabber      Whether the hand is first grabber
         * @param[in]  mode                Interaction mode of the object
         * @param[in]  graspPos            Grasp position
         * @param[in]  graspRot            Grasp rotation
         * @param[in]  fingerDOFs          The finger DOFs
         * @param[in]  sensorPos           Sensor position
         * @param[in]  sensorRot           Sensor rotation
         * @param[in]  UseGravity          Whether the object has gravity
         * @param[in]  jointState1         Primary joint state of the articulated object
         * @param[in]  jointState2         Secondary joint state of the articulated object
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetProxyHandStatusAtModeChange(
            Transform wrist, 
            Transform selectedObject, 
            bool isFirstGrabber, 
            VG_InteractionMode mode, 
            Vector3 graspPos, 
            Quaternion graspRot, 
            float[] fingerDofs, 
            Vector3 sensorPos, 
            Quaternion sensorRot, 
            bool useGravity, 
            float jointState1,
            float jointState2)
        {
            // This always returns UNSUPPORTED_FUNCTION and changes nothing.
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }

        /**
         * @brief      Sets whether the object is affected by gravity
         *
         * @param[in]  selectedObject  Unity Object of the object
         * @param[in]  useGravity      Whether the object has gravity
         *
         * @return     The success state of the call
         *             
         * @note        For a physical object, VG adds/removes the kinematic Rigidbody from it (which changes UseGravity) 
         *              when its interaction mode is changed (e.g., from GRASPABLE to TRIGGERABLE). 
         *              This means that changing object.GetComponent<Rigidbody>().useGravity from your script 
         *              may not persist if the physical object's interaction mode is changed without setting object.GetComponent<Rigidbody>().isKinematic = false if object.GetComponent<Rigidbody>().useGravity = true.
         *
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetPhysicalObjectUseGravity(Transform selectedObject, bool useGravity)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }

        /**
         * @brief      Sets some properties of the proxy hand model
         *             Useful to update hand models after triggering grasps or setting sensors to new positions.
         *
         * @param[in]  wrist               Unity Object of the hand
         * @param[in]  selectedObject      Unity Object of the selected object
         * @param[in]  isFirstGrabber      Whether the hand is first grabber
         * @param[in]  mode                Interaction mode of the object
         * @param[in]  graspPos            Grasp position
         * @param[in]  graspRot            Grasp rotation
         * @param[in]  sensorPos           Sensor position
         * @param[in]  sensorRot           Sensor rotation
         * @param[in]  UseGravity          Whether the object has gravity
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetProxyTriggerGraspSignal(
            Transform wrist, 
            Transform selectedObject, 
            bool isFirstGrabber, 
            VG_InteractionMode mode, 
            Vector3 graspPos, 
            Quaternion graspRot, 
            Vector3 sensorPos, 
            Quaternion sensorRot,
            bool useGravity = false)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        /** \endcond */
        
        /**
         * @brief      Sets some properties of  the proxy hand model
         *             Useful to update hand models after triggering releases.
         *
         * @param[in]  wrist               Unity Object of the hand
         * @param[in]  selectedObject      Unity Object of the selected object
         * @param[in]  jointState1         Primary joint state of the articulated object
         * @param[in]  jointState2         Secondary joint state of the articulated object
         * @param[in]  isFirstGrabber      The transform of first grabber after release
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetProxyTriggerReleaseSignal(
            Transform wrist, 
            Transform selectedObject, 
            float jointState1, 
            float jointState2,
            Transform newFirstGrabber = null)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Sets some properties of  the proxy hand model
         *             Useful to update hand models when the connected sensors are moved by user.
         *
         * @param[in]  wrist               Unity Object of the hand
         * @param[in]  sensorPos           Sensor position
         * @param[in]  sensorRot           Sensor rotation
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetProxySensorSignal(
            Transform wrist, 
            Vector3 sensorPos, 
            Quaternion sensorRot)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Sets the first grabber on the object
         *
         * @param[in]  selectedObject     Unity Object of the object
         * @param[in]  firstGrabberWrist  Unity Object of the hand
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetFirstGrabber(
            Transform selectedObject, 
            Transform firstGrabberWrist)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Gets the first grabber on the object
         *
         * @param[in]  selectedObject      Unity Object of the object
         * @param[out] firstGrabberWrist   Unity Object of the first-grabber hand
         * @param[in]  direct              Whether the call is to search an instance in the scene
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetFirstGrabber(
            Transform selectedObject, 
            out Transform firstGrabberWrist,
            bool direct = false)
        {
            // The out value is null because the call always returns UNSUPPORTED_FUNCTION.
            firstGrabberWrist = null;

            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Gets the finger DOFs of the wrist
         *
         * @param[in]  wrist          Unity transform
         * @param[out] fingerDofs     The finger DOFs
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetFingerDofs(Transform wrist, out float[] fingerDofs)
        {
            fingerDofs = null;

            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Sets the finger DOFs of the wrist
         *             Finger DOFs include 12 floats:
         *               - FingerDofs[0] = thumb-left-right
         *               - FingerDofs[1] = thumb-pitch
         *               - FingerDofs[2] = thumb-roll
         *               - FingerDofs[3] = index-left-right
         *               - FingerDofs[4] = index-pitch
         *               - FingerDofs[5] = index-roll
         *               - FingerDofs[6] = middle-left-right
         *               - FingerDofs[7] = middle-pitch
         *               - FingerDofs[8] = middle-roll
         *               - FingerDofs[9] = ring-left-right
         *               - FingerDofs[10] = ring-pitch
         *               - FingerDofs[11] = ring-roll
         *               The 5 pitch DOFs (i.e., FingerDofs[3x + 1]) are corrisponded to posture level
         *               The left-right DOFs (from FingerDofs[3x] to FingerDofs[3x + 2]) are ignored at the moment
         * @param[in]  wrist          Unity transform
         * @param[in]  fingerDofs     The finger DOFs (ranging between 0.0 and 1.0, otherwise out of range)
         *
         * @return     The success state of the call
         */
        public static VG_ReturnCode SetFingerDofs(Transform wrist, float[] fingerDofs)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Gets both hands on the object
         *
         * @param[in]  selectedObject     Unity Object of the object
         * @param[out] hands              The array of VG_HandStatus of the hands on the object
         *
         * @return     The success state of the call
         */
        public static VG_ReturnCode GetHandsOnObject(
            Transform selectedObject, 
            out VG_HandStatus[] hands)
        {
            hands = null;

            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Gets active hands on the object
         *             Active hands are the hands that are triggering grasp and forming 1hand/2hands mode
         *
         * @param[in]  selectedObject     Unity Object of the object
         * @param[out] activeHands        The array of VG_HandStatus of the hands on the object
         *
         * @return     The success state of the call
         */
        public static VG_ReturnCode GetActiveHandsOnObject(
            Transform selectedObject, 
            out VG_HandStatus[] activeHands)
        {
            activeHands = null;
            
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Given a selected object, gets the relative pose of its root parent
         *
         * @param[in]  rootObject         Unity Object of the selected object's root
         * @param[in]  selectedObject     Unity Object of the object
         * @param[out] relPos             Relative position
         * @param[out] relRot             Relative orientation
         *
         * @return     The success state of the call
         */
        public static VG_ReturnCode GetRelativeObjectPose(
            Transform rootObject, 
            Transform selectedObject, 
            out Vector3 relPos, 
            out Quaternion relRot)
        {
            relPos = Vector3.zero;
            relRot = Quaternion.identity;

            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Gets the linked objects in the same assembly of a selected object
         *             The linked objects do not include the selected object.
         *             The linked object array is empty by default if the selected object is not part of the assembly
         *
         * @param[in]  selectedObject     Unity Object of the selected object
         * @param[out] linkedObjects      The linked objects
         *
         * @return     The success state of the call
         */
        public static VG_ReturnCode GetLinkedObjects(
            Transform selectedObject, 
            out Transform[] linkedObjects)
        {
            linkedObjects = null;
            
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Triggers a jump grasp
         *             In jump grasping, the current grasp is switched to be the most similar one as the new grasp
         * @param[in]  avatarID           Id of the avatar
         * @param[in]  handSide           Hand side
         * @param[in]  obj                Unity Object to be grasped 
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode JumpGraspObject(int avatarID, VG_HandSide handSide, Transform obj)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.JumpGraspObject(avatarID, handSide, obj);
        }

        /**
         * @brief      Triggers a switch grasp
         *             In switch grasping (not supported in VG Free), the hand is modified with an animated transition from current grasp to the new grasp
         * @param[in]  avatarID           Id of the avatar
         * @param[in]  handSide           Hand side
         * @param[in]  obj                Unity Object to be grasped 
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SwitchGraspObject(int avatarID, VG_HandSide handSide, Transform obj)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SwitchGraspObject(avatarID, handSide, obj);
        }
        
        /**
         * @brief      Toggles the primary grasp on an object
         *             If toggled on, hand will switch to the first (most similar) grasp and set it as primary grasp
         * @remark     Primary grasp is stored in VG performance in user account profile user data and can be extracted in VG performance reports
         *
         * @param[in]  avatarID           Id of the avatar
         * @param[in]  handSide           Hand side
         * @param[in]  obj                Unity Object to be toggle primary grasp on
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode TogglePrimaryGraspOnObject(int avatarID, VG_HandSide handSide, Transform obj)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.TogglePrimaryGraspOnObject(avatarID, handSide, obj);
        }
        
        /**
         * @brief      Gets the object selection weight
         *
         * This function returns the selection weight of the object. The minimum is -100 with a default at zero.
         * Below this value (any objects within -100m), objects become non-selectable.
         * Anything above this value (any objects within m) are increasingly mode likely to be chosen as the selected object
         * even if they are not the minimum distance to the hand.
         *
         * @param[in]  obj         The object
         * @param[out] weight      The object selection weight value above or below 0
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetObjectSelectionWeight(Transform obj, out float weight)
        {
            if (!IsEnabled())
            {
                // When disabled, the weight is 0, the neutral value described for selection
                // weights.
                weight = 0f;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetObjectSelectionWeight(obj, out weight);
        }
        
        /**
         * @brief      Gets the avatar-specific object selection weight
         *
         * This function returns the selection weight of the object. The minimum is -10 with a default at zero.
         * Below this value (any objects within -10cm), objects become non-selectable.
         * Anything above this value (any objects within 10cm) are increasingly more likely to be chosen as the selected object
         * even if they are not the minimum distance to the hand.
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  obj         The object
         * @param[out] weight      The object selection weight value above or below 0
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetAvatarSpecificObjectSelectionWeight(int avatarID, Transform obj, out float weight)
        {
            if (!IsEnabled())
            {
                // When disabled, 0 is also reported for the avatar-specific weight.
                weight = 0f;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetAvatarSpecificObjectSelectionWeight(avatarID, obj, out weight);
        }

        /**
         * @brief      Sets the object selection weight
         *
         * This function sets the object selection weight for an object. This weight influences which object is chosen
         * as the selected object even if this object is not the minimum distance to the hand. A positive weight will
         * increase the likelihood that the object is chosen while a negative weight will decrease the likelihood.
         *
         * @param[in]  obj         The object
         * @param[in]  weight      The selection weight value
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetObjectSelectionWeight(Transform obj, float weight)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            var r = m_selectionInterface.SetObjectSelectionWeight(obj, weight);
            if (r == VG_ReturnCode.SUCCESS)
            {
                // The event fires only when the interface reports SUCCESS, and it carries the
                // weight as the caller passed it.
                OnObjectSelectionWeightChanged.Invoke(obj, weight);
            }

            return r;
        }

        /**
         * @brief     Sets the avatar-specific object selection weight
         *
         * This function sets the object selection weight for an object. This weight influences which object is chosen as the selected object
         * even if this object is not the minimum distance to the hand.
         * A positive weight will increase the likelihood that the object is chosen while a negative weight will decrease the likelihood.
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  obj         The object
         * @param[in]  weight      The weight
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetAvatarSpecificObjectSelectionWeight(int avatarID, Transform obj, float weight)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            var r = m_selectionInterface.SetAvatarSpecificObjectSelectionWeight(avatarID, obj, weight);
            if (r == VG_ReturnCode.SUCCESS)
            {
                // The weight is read back from the interface rather than forwarded from the
                // argument, so listeners receive the value as it is stored.
                m_selectionInterface.GetAvatarSpecificObjectSelectionWeight(avatarID, obj, out var w);
                OnAvatarSpecificObjectSelectionWeightChanged.Invoke(obj, avatarID, w);
            }

            return r;
        }
        
        /**
         * @brief      Clears the avatar-specific object selection weights.
         *
         * @param[in]  avatarID  The avatar identifier
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ClearAvatarSpecificObjectSelectionWeights(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // The weights are read before clearing because the clear below wipes them. Without
            // this snapshot there would be nothing to compare against when deciding which objects
            // should get a change event. A failed read returns before anything is cleared.
            var r = m_selectionInterface.GetAvatarSpecificObjectSelectionWeights(avatarID, out var oldWeights);
            var dictOldWeights = new Dictionary<Transform, float>(oldWeights);

            if (r != VG_ReturnCode.SUCCESS)
            {
                return r;
            }

            r = m_selectionInterface.ClearAvatarSpecificObjectSelectionWeights(avatarID);
            if (r == VG_ReturnCode.SUCCESS)
            {
                // For each object that had an avatar-specific weight, the event fires only if the
                // object's general selection weight now differs from the stored avatar-specific
                // value. For example, an object held at 5 for this avatar with a general weight of
                // 0 raises one event carrying 0. An object held at 0 with a general weight of 0
                // raises nothing.
                foreach (var p in dictOldWeights)
                {
                    // Listeners receive the general object weight from GetObjectSelectionWeight,
                    // not an avatar-specific value.
                    GetObjectSelectionWeight(p.Key, out var w);
                    if (w != p.Value)
                    {
                        OnAvatarSpecificObjectSelectionWeightChanged.Invoke(p.Key, avatarID, w);
                    }
                }
            }

            return r;
        }

        /**
         * @brief      Gets the grasp button type settings
         *
         * @return     The grasp button
         */
        [LIBELLEREL_UNITY_API]
        public static VG_VrButton GetGraspButton()
        {
            if (!IsEnabled())
            {
                // When disabled, TRIGGER is reported as the button.
                return VG_VrButton.TRIGGER;
            }

            return VG_MainScript.Instance.m_globalGraspInteractionSettings.m_graspButton;
        }
        
        /**
         * @brief      Sets the grasp button that is different from the button type in the settings
         *             
         * Button type in settings is automatically overridden when controllers are attached. This function allows user to set button type regardless of controllers' states in using free-hand tracking.
         * If required to set to a button type in settings, user can call VG_Controller.SetGraspButton(_VG_MainScript.m_globalGraspInteractionSettings.buttonType) where _VG_MainScript is an instance of VG_MainScript
         * @param[in]  button  

         */
        [LIBELLEREL_UNITY_API]
        public static void SetGraspButton(VG_VrButton button)
        {
            if (!IsEnabled())
            {
                return;
            }

            // This writes into the shared settings of the main script, so the button change
            // applies to every hand and lasts until it is set again.
            VG_MainScript.Instance.m_globalGraspInteractionSettings.m_graspButton = button;
        }
        
        /**
         * @brief      Gets the pose of an object in its Zero state
         *
         * @param[in]      objectID      The object identifier
         * @param[out]     p             The position of the Unity object's zero state
         * @param[out]     q             The orientation of the Unity object's zero state
         * @param[in]      isJointAnchor Whether to get the position relative to joint anchor or object model origin.
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetObjectZeroPose(int objectID, out Vector3 p, out Quaternion q, bool isJointAnchor = true)
        {
            
            if (!IsEnabled())
            {
                p = Vector3.zero;
                q = Quaternion.identity;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetObjectZeroPose(objectID, out p, out q, isJointAnchor);
            
        }
        
        /**
         * @brief      Gets the pose of sensor with respect to VR origin
         *
         * @param[in]      avatarID      The avatar identifier
         * @param[in]      handSide      The hand side (1 for left and 2 for right)
         * @param[out]     p             The position relative to the Unity object's coordinate system
         * @param[out]     q             The orientation relative to the Unity object's coordinate system
         * @param[in]      absolute      Whether the coordinates are outputted in an absolute sense
         *                               Defaul 'true' for absolute mode:
         *                               Absolute pose includes the init pose offset of the sensor
         *                               Defaul 'false' to return relative pose which excludes the init pose offset:
         *                               when a sensor is too close to the VR tracking origin, its init pose may be offset
         *                               so that the finger model does not intersect with VR origin
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetSensorPose(
            int avatarID, 
            VG_HandSide handSide, 
            out Vector3 p, 
            out Quaternion q,
            bool absolute = true)
        {
            if (!IsEnabled())
            {
                p = Vector3.zero;
                q = Quaternion.identity;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetSensorPose(avatarID, handSide, out p, out q, absolute);
        }
        
        /**
         * @brief      Gets the joint state of an articulated object
         *
         * @param[in]      selectedObject    Unity Object of the object
         * @param[out]     jointState        The state of articulated object. For door-like, object-specific, and screw objects, 0.0 is at closed and 1.0 is at open state
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetObjectJointState(
            Transform selectedObject,
            out float jointState)
        {
            if (!IsEnabled())
            {
                jointState = 0f;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetObjectJointState(selectedObject, out jointState);
        }
        
        /**
         * @brief      Gets the secondary joint state of an articulated object
         *
         * @param[in]      selectedObject        Unity Object of the object
         * @param[out]     secondaryJointState   The secondary joint state of articulated object. Almost all articulated objects have no less than 2 degrees of freedoms.
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetObjectSecondaryJointState(
            Transform selectedObject,
            out float secondaryJointState)
        {
            if (!IsEnabled())
            {
                secondaryJointState = 0f;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetObjectSecondaryJointState(selectedObject, out secondaryJointState);
        }
        
        /**
         * @brief      Sets the joint state of an articulated object
         *
         * @param[in]  selectedObject    The selected articulated object
         * @param[in]   jointState        The joint state to be set for the articulated object
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetObjectJointState(
            Transform selectedObject, 
            float jointState, float jointState2 = 0.0f)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetObjectJointState(selectedObject, jointState, jointState2);
        }

        /**
         * @brief      Stop setting the joint state of an articulated object
         *
         * @param[in]  selectedObject    The selected articulated object
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode StopSettingObjectJointState(Transform selectedObject)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.StopSettingObjectJointState(selectedObject);
        }
        
        /**
         * @brief      Changes the joint of an object procedurally
         *
         * @param[in]  selectedObject    The object
         * @param[in]  parentID          The parent identifier
         * @param[in]  jointType         Type of the joint
         * @param[in]  motionType        Type of the motion
         * @param[in]  anchorPosition    The anchor position
         * @param[in]  anchorRotation    The anchor rotation
         * @param[in]  limit             The limit
         * @param[in]  screwRate         The screw rate
         * @param[in]  limit2            The limit 2
         * @param[in]  affordance        The affordance
         * @param[in]  pushAxis          The push axis
         * @param[in]  isDualHandsOnly   Whether it requires both hands feedback
         * @param[in]  simulatedWeight   The simulated weight
         * @param[in]  discreteStates    The discrete states
         * @param[in]  discreteStates2   The discrete states 2
         * @param[in]  zeroLocalPos      The zero local position
         * @param[in]  zeroLocalRot      The zero local rotation
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ChangeObjectJoint(
            Transform selectedObject,
            int parentID,
            VG_JointType jointType, 
            VG_MotionType motionType,
            Vector3 anchorPosition, 
            Quaternion anchorRotation, 
            Vector2 limit, 
            float screwRate, 
            Vector2 limit2,
            int affordance, 
            Vector3 pushAxis, 
            bool isDualHandsOnly,
            float simulatedWeight, 
            List<float> discreteStates, 
            List<float> discreteStates2, 
            Vector3 zeroLocalPos, 
            Quaternion zeroLocalRot)
        {
            // This full-parameter overload always returns UNSUPPORTED_FUNCTION. Only the simpler
            // overloads reach the interface.
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        // This is the simpler version of ChangeObjectJoint that can set many joint-related propertities at the same time
        /**
         * @brief      Changes the joint of an object procedurally
         *
         * @param[in]  selectedObject    The object
         * @param[in]  jointType         Type of the joint
         * @param[in]  motionType        Only useful when jointType is VG_JointType.REVOLUTE or VG_JointType.PRISMATIC
         *                               Change the motionType param to VG_MotionType.Continuous,
         *                               making an ill-defined object to a defined rotational/prismatic joint
         *                               with continuous motion range (i.e., unlimited motion along the rotational/prismatic axis)
         *                               (default,  VG_MotionType.Limited)
         * @param[in]  anchorTransform   The unity Transform to place joint anchor
         * @param[in]  limit             The limit
         * @param[in]  screwRate         The screw rate
         * @param[in]  limit2            The limit 2
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ChangeObjectJoint(
            Transform selectedObject, 
            VG_JointType jointType,
            VG_MotionType motionType = VG_MotionType.Limited,
            Transform anchorTransform = null,
            Vector2 limit = new Vector2(), 
            float screwRate = 0,
            Vector2 limit2 = new Vector2())
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            Vector3 anchorPosition;
            Quaternion jointRotation;
            
            // Convert world position and orientation to relative pose to the object
            if (anchorTransform == null)
            {
                // This transform is not available if sample scene is converted into a prefab
                // Fallback to manual mode
                anchorPosition = Vector3.zero;
                jointRotation = Quaternion.identity;
            }
            else
            {
                // This converts the anchor's world pose into the object's local frame, which is
                // the frame ChangeObjectJoint expects. For example, an unrotated object at (1,0,0)
                // with the anchor at (1,2,0) gives (0,2,0). If the object is rotated 90° about Y,
                // the same world offset is rotated back by the inverse.
                var objRotInv = Quaternion.Inverse(selectedObject.rotation);
                anchorPosition = objRotInv * (anchorTransform.position - selectedObject.position);
                // The joint rotation becomes relative to the object, so that later rotations of
                // the object carry the joint with it.
                jointRotation = objRotInv * anchorTransform.rotation;
            }

            // The anchor offset and rotation computed above are passed on in object space.
            return m_selectionInterface.ChangeObjectJoint(selectedObject, jointType, motionType, anchorPosition, 
                jointRotation, limit, screwRate, limit2, -1, true);
        }
        /**
         * @brief      Changes the joint of an object procedurally
         *
         * Before the call to this function, this library performs intermediate steps as to minimize
         * disruption to grasps -- first it figures out which hands are grasping the object through
         * a recursive traversal of all of the links until it reaches links which are movable.
         * Once it has found the set of movable objects to attach to, it ends its grasps. Then, it
         * deletes the object from the object registry and creates the new joint. It recalculates the
         * grasps and restores the movable objects it had attached to. We are still in the middle of completing
         * our unit tests, but the functionality is: tested with our example scene in Unity, though our example
         * scene is an ideal case. If you intend to use this function, please see the unit tests in gtest which
         * call this function directly and test it for robustness. We still do not guarantee stability in unconventional
         * situations.
         * Modifies a physical object's attributes to those of an articulated object
         *
         * Notes: 
         * 1. This function is useful only when physical objects and articulated objects are available in the scene 
         * 2. Converting in a direction (physical to articulated or vice versa) only applies to active objects 
         * (i.e., objects with Rigidbody.enabled = True) Do enable an object and then call this function if an object is initialized inactive
         * 3. This function does not directly use FPS on Ubuntu as the rendering speed 
         * i.e., every new object instance creates its new sets of grasps and when a rendering speed of wild jump is applied, 
         * the number of available grasps becomes 0
         * It does however, create and test good grasps. For this reason, before applying a conversion, 
         * users can PAUSE the FPS mode (clicking the Pause button) in order to provide VG with enough time to 
         * explore N-best predicted grasps
         *
         * VG_ReturnCode.UNSUPPORTED_FUNCTION  -- operation failed because the object is absent or if provided a bad parameter
         * VG_ReturnCode.SUCCESS   -- for a successful conversion
         * @param[in]  selectedObject    The object
         * @param[in]  articulation      The articulation.
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ChangeObjectJoint(
            Transform selectedObject,
            VG_Articulation articulation)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.ChangeObjectJoint(selectedObject, articulation);
        }
        
        /**
         * @brief      Gets the joint type of an object
         *
         * @param[in]      selectedObject    The object
         * @param[in]      original          Whether query for original joint type
         * @param[in]      jointType         Type of the joint
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetObjectJointType(
            Transform selectedObject,
            bool original,
            out VG_JointType jointType)
        {
            // The joint type is preset to FLOATING so the out value is defined even when the
            // library is disabled.
            jointType = VG_JointType.FLOATING;
            
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetObjectJointType(selectedObject, original, out jointType);
        }

        /**
         * @brief      Recovers the last joint of an object
         *
         * @param[in]  selectedObject    The object
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode RecoverObjectJoint(
            Transform selectedObject)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.RecoverObjectJoint(selectedObject);
        }

        /**
         * @brief      Sets whether an object can only be moved by two hands
         *
         * @param[in]  selectedObject    The object
         * @param[in]  dualHandsOnly     Whether it requires both hands feedback
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetDualHandsOnly(
            Transform selectedObject, 
            bool dualHandsOnly)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetDualHandsOnly(selectedObject, dualHandsOnly);
        }

        /**
         * @brief      Sets the grasp weight threshold to decide when the hand should
         *             be transitioned from trigger grasping to it's higher level 
         *             primary grasping, the primary grasping will not occur until 
         *             the weight has been reached
         *
         * @param[in]  selectedObject    The object
         * @param[in]  simulatedWeight           Simulated object weight. Should be in the range [0, 1]
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetSimulatedWeight(
            Transform selectedObject, 
            float simulatedWeight)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetSimulatedWeight(selectedObject, simulatedWeight);
        }
        
        /**
         * @brief      Gets whether the hand is lifting the object
         *
         * @param[in]  selectedObject    The object
         *
         * @return     True if lifting, False otherwise.
         */
        [LIBELLEREL_UNITY_API]
        public static bool IsLiftingObject(Transform selectedObject)
        {
            if (!IsEnabled())
            {
                return false;
            }
            
            return m_selectionInterface.IsLiftingObject(selectedObject);
        }

        /** \cond INTERNAL */
        static internal Transform GetObject(int id)
        {
            if (!IsEnabled())
            {
                return null;
            }
            return m_selectionInterface.GetObject(id);
        }
        
        static internal VG_Object GetVGObject(int id)
        {
            if (!IsEnabled())
            {
                return null;
            }
            return m_selectionInterface.GetVGObject(id);
        }
        /** \endcond */
        
        /**
         * @brief      Gets ellerel object (`VG_Object`) of the current grasping/selected object
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  handSide   The hand side
         *
         */
        static internal VG_Object GetSelectedVgObject(int avatarID, VG_HandSide handSide)
        {
            if (!IsEnabled())
            {
                return null;
            }

            return m_selectionInterface.GetSelectedVgObject(avatarID, handSide);
        }
        
        /** \cond INTERNAL */
        static internal VG_Object GetSelectedVgObject(int wristID)
        {
            if (!IsEnabled())
            {
                return null;
            }

            return m_selectionInterface.GetSelectedVgObject(wristID);
        }
        /** \endcond */

        static internal VG_Object GetUpstreamMovableVgObject(int avatarID, VG_HandSide handSide)
        {
            // The null-conditional operator yields null when the interface does not exist yet,
            // instead of going through IsEnabled.
            return m_selectionInterface?.GetUpstreamMovableVgObject(avatarID, handSide);
        }
        
        /**
         * @brief      Gets list of registered selectable objects
         *
         * @param[in]  includeHidden   Whether to include the hidden objects
         * @param[in]  includeUntagged Whether to include the untagged objects
         *
         */
        [LIBELLEREL_UNITY_API]
        public static IEnumerable<Transform> GetSelectableObjects(bool excludeHidden = true, bool excludeUntagged = true)
        {
            if (!IsEnabled())
            {
                return new List<Transform>();
            }

            // The object handler is reached statically through SelectionInterface rather than
            // through the instance field.
            return SelectionInterface.m_objectHandler.GetSelectableObjects(excludeHidden, excludeUntagged);
        }
        
        /**
         * @brief      Gets all the objects in the scene that are valid for VG interaction
         *
         * @param[in]  excludeHidden   Whether to exclude objects that are enabled in Unity hierarchy
         * @param[in]  excludeUntagged Whether to exclude objects that are untagged
         */
        [LIBELLEREL_UNITY_API]
        public static List<Transform> GetSelectableObjectsFromScene(bool excludeHidden = true, bool excludeUntagged = true)
        {
            // This query goes to the static object handler without an enable check, so it does not
            // depend on m_selectionInterface.
            return SelectionInterface.m_objectHandler.GetSelectableObjectsFromScene(excludeHidden, excludeUntagged);
        }

        /**
         * @brief      Gets the hand sides grasping the object
         *
         * @param[in]  objectToCheck  The object
         * @param[out] hands          The list of hands sides in a pair including their avatar Ids and sides
         *
         * @return     The number of grasping hands
         */
        [LIBELLEREL_UNITY_API]
        public static int GetGraspingAvatars(Transform objectToCheck, out List<KeyValuePair<int, VG_HandSide>> hands)
        {
            hands = new List<KeyValuePair<int, VG_HandSide>>();

            // A null object is answered with zero and an empty list, not an error.
            if (!IsEnabled() || objectToCheck == null)
            {
                return 0;
            }

            foreach (var hand in m_selectionInterface.m_hands)
            {
                // A hand counts only if the object is its selected object and it is actually
                // holding it; selection alone is not enough.
                if (hand.m_selectedObject == objectToCheck && hand.IsHolding())
                {
                    hands.Add(new KeyValuePair<int, VG_HandSide>(hand.m_avatarID, hand.m_side));
                }
            }

            // The return value always equals the number of entries added to hands.
            return hands.Count;
        }
        
        /** \cond INTERNAL */
        //get a list of object with no bakes
        [LIBELLEREL_UNITY_API]
        public static List<Transform> GetUnbakedObjects(VG_ReturnCode filter = VG_ReturnCode.SUCCESS)
        {
            if (!IsEnabled())
            {
                return new List<Transform>();
            }
            
            return SelectionInterface.m_objectHandler.GetUnbakedObjects(filter);
        }
        /** \endcond */

        /**
         * @brief      Sets the external grab strength of the hand
         *             Useful when the grabstrength is provided by external sensors (such as Leap Motion)
         *             If external grab strength is set to -1, the inner motion data (i.e., clenching)
         *             will be used to trigger grasps
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  handSide            The hand side
         * @param[in]  strength    The strength ranging from 0 to 1
         */
        [LIBELLEREL_UNITY_API]
        public static void SetExternalGrabStrength(int avatarID, VG_HandSide handSide, float strength)
        {
            if (!IsEnabled())
            {
                return;
            }
            
            m_selectionInterface.SetExternalGrabStrength(avatarID, handSide, strength);
        }
        
        /** \cond INTERNAL */
        public static int GetExternalControllers(VG_ControllerProfile profile, out Dictionary<Transform, List<VG_ExternalController>> wristControllers)
        {
            if (!IsEnabled())
            {
                wristControllers = new Dictionary<Transform, List<VG_ExternalController>>();
                return 0;
            }

            return m_selectionInterface.GetExternalControllers(profile, out wristControllers);
        }
        
        public static void RegisterExternalControllers(Dictionary<int, List<VG_ExternalController>> controllers)
        {
            if (!IsEnabled())
            {
                return;
            }
            
            m_selectionInterface.RegisterExternalControllers(controllers);
        }
        /** \endcond */

        /**
         * @brief      Returns whether or not sensors are attached to the wrist of the avatar
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  handSide            The hand side
         */
        [LIBELLEREL_UNITY_API]
        public static bool IsMissingSensorData(int avatarID, VG_HandSide handSide)
        {
            if (!IsEnabled())
            {
                // A disabled library reports sensor data as missing, so callers treat the hand as
                // untracked.
                return true;
            }
            
            return m_selectionInterface.IsMissingSensorData(avatarID, handSide);
        }
        
        /**
         * @brief      Sets the wrist to active mode and interacting with objects
         *             
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  handSide    The hand side
         * @param[in]  active      Whether the avatar will be set to active
         * @param[in]  resetPos    Reset wrist initial position
         */
        [LIBELLEREL_UNITY_API]
        public static void SetSensorActive(int avatarID, VG_HandSide handSide, bool active, Vector3 resetPos = default (Vector3))
        {
            if (!IsEnabled())
            {
                return;
            }
            
            m_selectionInterface.SetSensorActive(avatarID, handSide, active, resetPos);
        }
        
        /**
         * @brief      Sets the avatar active or inactive
         *             Avatar meshes are not hidden upon inactivation
         *             
         * @param[in]  avatarID     The avatar identifier
         * @param[in]  enableSensors Whether the avatar sensors will be set to active
         * @param[in]  enableMesh   Whether the avatar mesh will be set to active
         * @param[in]  resetPos     Reset wrist initial position
         */
        [LIBELLEREL_UNITY_API]
        public static void SetAvatarActive(int avatarID, bool enableSensors, bool enableMesh, Vector3 resetPos = default (Vector3))
        {
            if (!IsEnabled())
            {
                return;
            }
            
            m_selectionInterface.SetAvatarActive(avatarID, enableSensors, enableMesh, resetPos);
        }

        /**
         * @brief      Sets the finger calibration mode.
         *
         * @param[in]  avatarID     The avatar identifier
         * @param[in]  enabled      Whether the calibration mode is enabled
         */
        [LIBELLEREL_UNITY_API]
        public static void SetFingerCalibrationMode(int avatarID, bool enabled)
        {
            if (!IsEnabled())
            {
                return;
            }

            m_selectionInterface.SetFingerCalibrationMode(avatarID, enabled);
        }

        /**
         * @brief      Sets the calibration mode.
         *
         * @param[in]  avatarID     The avatar identifier
         * @param[in]  enabled      Whether the calibration mode is enabled
         */
        [LIBELLEREL_UNITY_API]
        public static void SetCalibrationMode(int avatarID, bool enabled)
        {
            if (!IsEnabled())
            {
                return;
            }

            m_selectionInterface.SetCalibrationMode(avatarID, enabled);
        }
        
        /**
         * @brief      Gets the grab strength of the hand
         *
         * @param[in]  avatarID         The avatar identifier
         * @param[in]  side             The hand side
         *
         * @return     The grab strength.
         */
        [LIBELLEREL_UNITY_API]
        public static float GetGrabStrength(int avatarID, VG_HandSide handSide)
        {
            if (!IsEnabled())
            {
                // -1 is the disabled value, outside the 0 to 1 range of a grab strength.
                return -1.0f;
            }

            return m_selectionInterface.GetGrabStrength(avatarID, handSide);
        }
        
        /**
         * @brief      Gets the grab strength of the hand
         *
         * @param[in]  wristID          The wrist identifier
         *
         * @return     The grab strength.
         */
        [LIBELLEREL_UNITY_API]
        public static float GetGrabStrength(int wristID)
        {
            if (!IsEnabled())
            {
                // This returns the same -1 disabled value as the avatar and side overload.
                return -1.0f;
            }

            return m_selectionInterface.GetGrabStrength(wristID);
        }
        
        /**
         * @brief      Gets the grab velocity.
         *
         * @param[in]  avatarID  The avatar identifier
         * @param[in]  side      The hand side
         *
         * @return     The grab velocity.
         */
        [LIBELLEREL_UNITY_API]
        public static float GetGrabVelocity(int avatarID, VG_HandSide handSide)
        {
            if (!IsEnabled())
            {
                // -1 is also the disabled value for grab velocity.
                return -1.0f;
            }

            return m_selectionInterface.GetGrabVelocity(avatarID, handSide);
        }

        /**
         * @brief      Sets an offset to a sensor
         *             This function offsets a sensor relative to its attached bone
         *
         * @param[in]  avatarID           The avatar identifier
         * @param[in]  sensor             The sensor type
         * @param[in]  position           The position
         * @param[in]  rotation           The rotation
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetSensorOffset(int avatarID, VG_SensorType sensor, Vector3? position = null, Vector3? rotation = null)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.SetSensorOffset(avatarID, sensor, position, rotation);
        }
        
        /**
         * @brief      Gets the push circle parameters.
         *             The circle changes its color to green in contact and red in free-space.
         *
         * @param[in]      avatarID               The avatar identifier
         * @param[in]      handSide               The hand side
         * @param[out]     p                      The position
         * @param[out]     r                      The rotation
         * @param[out]     radius                 The radius
         * @param[out]     inContact              Whether in contact with the object or free-space.
         *
         * @return     Unity GameObject of the push circle indicator.
         */
        [LIBELLEREL_UNITY_API]
        public static Transform GetPushCircle(
            int avatarID,
            VG_HandSide handSide,
            out Vector3 p,
            out Quaternion r,
            out float radius,
            out bool inContact)
        {
            if (!IsEnabled())
            {
                p = Vector3.zero;
                r = Quaternion.identity;
                radius = 0f;
                inContact = false;
                return null;
            }
            
            return m_selectionInterface.GetPushCircle(avatarID, handSide, out p, out r, out radius, out inContact);
        }

        /**
         * @brief      Triggers haptics on the first tracking controller of the hand
         *
         * @param[in]  hand   The hand
         */
        internal static void TriggerHaptics(VG_HandStatus hand)
        {
            if (!IsEnabled())
            {
                return;
            }

            // Controllers are looked up by the wrist transform's instance ID, so the hand must
            // have external controllers registered under that same wrist.
            if (m_selectionInterface.GetExternalController(hand.m_hand.GetInstanceID(), out var controllers))
            {
                foreach (var controller in controllers)
                {
                    // Only the first controller that is currently tracking gets a pulse. The
                    // return stops any further controllers from vibrating for the same event.
                    if (controller.m_isTracking)
                    {
                        // The intensity, duration and count values are fixed for every haptic
                        // trigger.
                        controller.HapticPulse(hand, 0.5f, 0.015f, 5);
                        return;     
                    }
                }  
            }
        }
        
        /** \cond INTERNAL */
        /// <summary>
        /// Gets the replay avatar identifier.
        /// Each avatar has a unique identifier that is used to specify it in other API calls
        /// </summary>
        /// <param name="avatarID">The identifier of the avatar</param>
        /// <returns> The result of the call. SUCCESS if there is no error. </returns>
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetReplayAvatarID(out int avatarID)
        {
            // Both IDs start at -1, and only the first is handed back to the caller.
            avatarID = -1;
            var avatarID2 = -1;
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            if (VG_SelectionInterface.DLLvgsGetReplayAvatarID(ref avatarID, ref avatarID2) != VG_ReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            
            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Gets the replay avatar identifier.
        /// Each avatar has a unique identifier that is used to specify it in other API calls
        /// </summary>
        /// <param name="avatarIDLeft">The identifier of the avatar</param>
        /// <param name="avatarIDRight">The identifier of the avatar</param>
        /// <returns> The result of the call. SUCCESS if there is no error. </returns>
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetReplayAvatarID(out int avatarIDLeft, out int avatarIDRight)
        {
            // The outs are preset to -1, so a disabled library or a failed native call both leave
            // -1 in them.
            avatarIDLeft = -1;
            avatarIDRight = -1;

            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            if (VG_SelectionInterface.DLLvgsGetReplayAvatarID(ref avatarIDLeft, ref avatarIDRight) != VG_ReturnCode.SUCCESS)
            {
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }
            
            return VG_ReturnCode.SUCCESS;
        }
        /** \endcond */

        /**
         * @brief      Starts a VG studio recording
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode StartRecording()
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.StartRecording();
        }

        /**
         * @brief      Stops recording
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode StopRecording()
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // Recording is stopped with a null argument to the interface.
            return m_selectionInterface.StopRecording(null);
        }

        /**
         * @brief      Saves the recording to file
         *
         * @param      fullPath  The full path of the file to be written to disk
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SaveRecording(string fullPath)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // A missing target directory is created first, so SaveRecording accepts paths into
            // folders that do not exist yet.
            var fileInfo = new FileInfo(fullPath);
            if (!Directory.Exists(fileInfo.DirectoryName))
            {
                Directory.CreateDirectory(fileInfo.DirectoryName);
            }
            else if (fileInfo.Exists)
            {
                VG_Debug.LogWarning("Replacing file: " + fullPath);
            }

            return m_selectionInterface.SaveRecording(fullPath);
        }

        /**
         * @brief      Collects a VG studio recording into a VG_Recording object.
         *             The API to call recording object to save to disk is XML_Recording.SaveRecording(string fullPath)
         *
         * @param[out]      recording  The reference to the memory copy of VG recording
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode CollectRecording(out VG_Recording recording)
        {
            if (!IsEnabled())
            {
                recording = null;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            var r = m_selectionInterface.CollectRecording(out var data);
            if (r == VG_ReturnCode.SUCCESS)
            {
                // The bytes are copied into a new array owned by the recording asset, so it does
                // not share the buffer returned by CollectRecording.
                recording = ScriptableObject.CreateInstance<VG_Recording>();
                recording.m_content = new byte[data.Data.Length];
                data.Data.CopyTo(recording.m_content, 0);

                return r;
            }

            // On any failure the out value is null, so callers must check the return code before
            // using it.
            recording = null;

            return r;
        }

        /**
         * @brief      Collects a VG studio recording.
         *
         * @param[out]      recording  The reference to the memory copy of VG recording (binary bytes)
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode CollectRecording(out byte[] recording)
        {
            if (!IsEnabled())
            {
                recording = null;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            var r = m_selectionInterface.CollectRecording(out var data);
            if (r == VG_ReturnCode.SUCCESS)
            {
                // The caller receives its own copy of the bytes, not the interface's buffer.
                recording = new byte[data.Data.Length];
                data.Data.CopyTo(recording, 0);

                return r;
            }

            recording = null;

            return r;
        }

        /**
         * @brief      Loads a VG studio recording from disk to memory
         *
         * @param      fullPath  The full path of the recording file to load
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode LoadRecording(string fullPath)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.LoadRecording(fullPath);
        }

        /**
         * @brief      Loads a VG studio recording into memory from a VG_Recording object
         *
         * @param[in]  recording  The recording
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode LoadRecording(VG_Recording recording)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.LoadRecording(recording);
        }

        /**
         * @brief      Gets the replay start wrist pose recorded in the replay file.
         *
         * @param[in]  avatarID                 Where the replay file is loaded and replay avatar is assigned
         * @param[in]  selectedObject           Where the replay is going to trigger grasp. if left null, Unity Object of off-replay interaction is used
         * @param[out] p_left                   Replay start position for the left hand
         * @param[out] q_left                   Replay start orientation for the left hand
         * @param[out] p_right                  Replay start position for the right hand
         * @param[out] q_right                  Replay start orientation for the right hand
         * 
         * @return     The replay start wrist pose success state of the call.
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetReplayStartWristPose(int avatarID, Transform selectedObject, out Vector3 p_left,
            out Quaternion q_left, out Vector3 p_right, out Quaternion q_right)
        {
            // All four poses are preset to zero position and identity rotation, so they are
            // defined on the disabled path.
            p_left = Vector3.zero;
            q_left = Quaternion.identity;
            p_right = Vector3.zero;
            q_right = Quaternion.identity;
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetReplayStartWristPose(avatarID, selectedObject, out p_left, out q_left,
                out p_right, out q_right);
        }
        
        /**
         * @brief      Starts the replay associated to the current avatar
         *
         * @param[in]  avatarID       The avatar identifier
         * @param[in]  selectedObject   Where the replay is going to trigger grasp. if left null, Unity Object of off-replay interaction is used
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode StartReplay(int avatarID, Transform selectedObject = null)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // A replay start is logged only on success; failures are reported through the return
            // code alone.
            var r = m_selectionInterface.StartReplay(avatarID, selectedObject);
            
            if (r == VG_ReturnCode.SUCCESS)
            {
                VG_Debug.Log($"Started replay on avatar {avatarID}");
            }
            
            return r;
        }

        /**
         * @brief      Resumes the replay associated to the current avatar
         *
         * @param[in]  avatarID  The avatar identifier
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ResumeReplay(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            // A resume is logged only when it succeeds.
            var r = m_selectionInterface.ResumeReplay(avatarID);
            
            if (r == VG_ReturnCode.SUCCESS)
            {
                VG_Debug.Log($"Resumed replay on avatar {avatarID}");
            }

            return r;
        }

        /**
         * @brief      Stops the replay associated to the current avatar
         *
         * @param[in]  avatarID  The avatar identifier
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode StopReplay(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            // A stop is logged only when it succeeds.
            var r = m_selectionInterface.StopReplay(avatarID);

            if (r == VG_ReturnCode.SUCCESS)
            {
                VG_Debug.Log($"Stopped replay on avatar {avatarID}");
            }
            
            return r;
        }
        /** \endcond */

        /** \cond INTERNAL */
        /**
         * @brief      Starts the replay associated to the current avatar
         *
         * @param[in]  obj       The Unity Object
         * @param[in]  avatarID       The avatar identifier
         * @param[in]  side       The hand side
         * @param[in]  interactionId       The index of the replay file in the registered replay avatar
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode StartReplayOnObject(Transform obj, int avatarID, VG_HandSide handSide, int interactionId)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            // The replay is addressed by the object's Unity instance ID.
            return m_selectionInterface.StartReplayOnObject(avatarID, handSide, obj.GetInstanceID(), interactionId);
        }
        /** \endcond */
        
        /**
         * @brief      Gets whether the avatar's replay is replaying
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  side       The hand side
         *
         * @return     True if there is a replay, False otherwise.
         */
        [LIBELLEREL_UNITY_API]
        public static bool IsReplaying(int avatarID, VG_HandSide handSide)
        {
            if (!IsEnabled())
            {
                return false;
            }
            return m_selectionInterface.IsReplaying(avatarID, handSide);
        }

        /**
         * @brief      Gets whether the avatar's replay is replaying
         *
         * @param[in]  avatarID   The avatar identifier

         *
         * @return     True if there is a replay, False otherwise.
         */
        [LIBELLEREL_UNITY_API]
        public static bool IsReplaying(int avatarID)
        {
            if (!IsEnabled())
            {
                return false;
            }
            // The avatar counts as replaying if either hand is replaying.
            return m_selectionInterface.IsReplaying(avatarID, VG_HandSide.LEFT) || 
                   m_selectionInterface.IsReplaying(avatarID, VG_HandSide.RIGHT);
        }

        /**
         * @brief      Gets whether the last replay was successful
         *
         * @return     True if the last replay was successful, False otherwise.
         */
        [LIBELLEREL_UNITY_API]
        public static bool IsReplaySuccess()
        {
            if (!IsEnabled())
            {
                return false;
            }
            return m_selectionInterface.IsReplaySuccess();
        }
        
        /**
         * @brief      Forces both hands manipulating the selected object to release the object
         *
         * @param[in]  avatarID       The avatar identifier
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ForceReleaseObject(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // Both sides are always attempted, even if the first one fails, so one hand still lets
            // go when the other has nothing to release.
            var r1 = m_selectionInterface.ForceReleaseObject(avatarID, VG_HandSide.LEFT);
            var r2 = m_selectionInterface.ForceReleaseObject(avatarID, VG_HandSide.RIGHT);
            // The call counts as a success if either hand succeeded. Only when both fail is an
            // error returned, and that error is always the right hand's code.
            if (r1 != VG_ReturnCode.SUCCESS && r2 != VG_ReturnCode.SUCCESS)
            {
                return r2;
            }

            return VG_ReturnCode.SUCCESS;
        }
        
        /**
         * @brief      Forces the selected hand manipulating the object to release the object
         *
         * @param[in]  avatarID       The avatar identifier
         * @param[in]  side       The hand side
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ForceReleaseObject(int avatarID, VG_HandSide side)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.ForceReleaseObject(avatarID, side);
        }
        
        /**
         * @brief      Forces both hands manipulating the object to release the object
         *
         * @param[in]  selectedObject       The object
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ForceReleaseObject(Transform selectedObject)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.ForceReleaseObject(selectedObject);
        }
        
        /**
         * @brief      Makes the hand form a gesture
         *
         * @param[in]  avatarID       The avatar identifier
         * @param[in]  side       The hand side
         * @param[in]  gesture    The gesture to be formed
         *
         * @return     The success state of the call
         * 
         * @warning    Gestures are accessible for VG8 and VGS300 hardware
         *             For VGS100 hardware, gestures are supported for avatars that use VGS replay for motion source (interactionId == 1)
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode MakeGesture(int avatarID, VG_HandSide side, VG_GestureType gesture)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.MakeGesture(avatarID, side, gesture);
        }

        /**
         * @brief      Releases a gesture
         *
         * @param[in]  avatarID       The avatar identifier
         * @param[in]  side       The hand side
         *
         * @return     The success state of the call
         * 
         * @warning    Gestures are accessible for VG8 and VGS300 hardware
         *             For VGS100 hardware, gestures are supported for avatars that use VGS replay for motion source (interactionId == 1)
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode ReleaseGesture(int avatarID, VG_HandSide side)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.ReleaseGesture(avatarID, side);
        }

        /**
         * @brief      Gets the current gesture
         *
         * @param[in]  avatarID       The avatar identifier
         * @param[in]  side       The hand side
         *
         * @return     The success state of the call
         * 
         * @warning    Gestures are accessible for VG8 and VGS300 hardware
         *             For VGS100 hardware, gestures are supported for avatars that use VGS replay for motion source (interactionId == 1)
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetCurrentGesture(int avatarID, VG_HandSide side, out VG_GestureType gesture)
        {
            // The gesture is preset to unknown before the interface is asked.
            gesture = VG_GestureType.UNKNOWN_GESTURETYPE;
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetCurrentGesture(avatarID, side, out gesture);
        }
        
        /**
         * @brief      Blocks releasing objects by pausing the thread of grab strength processing
         *             This is done by setting grab strength at a constant. When starting block, in the current frame hand grab strength stops updating
         *             When stopping block, in the current frame hand grab strength is first calculated then refreshes thread 
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  block      Whether to block
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetBlockReleaseObject(int avatarID, bool block)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // Both hands are always set, and as in ForceReleaseObject, one successful side is
            // enough for SUCCESS. When both fail, the right hand's code is returned.
            var r1 = m_selectionInterface.SetBlockReleaseObject(avatarID, VG_HandSide.LEFT, block);
            var r2 = m_selectionInterface.SetBlockReleaseObject(avatarID, VG_HandSide.RIGHT, block);
            if (r1 != VG_ReturnCode.SUCCESS && r2 != VG_ReturnCode.SUCCESS)
            {
                return r2;
            }

            return VG_ReturnCode.SUCCESS;
        }
        
        /**
         * @brief      Blocks releasing objects by pausing the thread of grab strength processing
         *             This is done by setting grab strength at a constant. When starting block, in the current frame hand grab strength stops updating
         *             When stopping block, in the current frame hand grab strength is first calculated then refreshes thread 
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  side       The hand side
         * @param[in]  block      Whether to block
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetBlockReleaseObject(int avatarID, VG_HandSide side, bool block)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            
            return m_selectionInterface.SetBlockReleaseObject(avatarID, side, block);
        }

        /**
         * @brief      Sets the global interaction type for all objects regardless 
         *             of whether they are set by artists
         *
         * @param[in]  interactionType  Interaction type. Use VG_InteractionType.
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetGlobalInteractionType(VG_InteractionType interactionType)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetGlobalInteractionType(interactionType);
        }
        
        /**
         * @brief      Sets the interaction type of the selected object of hand of a avatar.
         *             If the interaction type is set to manipulate, the object is set to physical.
         *             If the interaction type is set to push, the object is set to articulated with push mode.
         *             
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  side       The hand side
         * @param[in]  interactionType  Interaction type. Please refer VG_Types.h for a list of types available.
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetInteractionTypeForSelectedObject(int avatarID, VG_HandSide side, VG_InteractionType interactionType)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetInteractionTypeForSelectedObject(avatarID, side, interactionType);
        }
        
        /**
         * @brief      Sets the interaction type for an object. 
         * Object interaction types can only set on VG_InteractionType.PUSH, VG_InteractionType.GRASP_DYN, and VG_InteractionType.GRASP_DYN_FP
         *             Other interaction types (e.g., TRIGGER_GRASP, MANIPULATE) are reserved for future use
         *             If the interaction type is set to manipulate, the object is set to physical.
         *             If the interaction type is set to push, the object is set to articulated with push mode.
         *             
         * @param[in]  selectedObject   Unity Object of the object
         * @param[in]  interactionType  See VG_InteractionType for options
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetInteractionTypeForObject(Transform selectedObject, VG_InteractionType interactionType)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetInteractionTypeForObject(selectedObject, interactionType);
        }

        /**
         * @brief      Sets the global multiplier of the throwing velocities of all hands for all objects
         *
         * The throw velocity scale can range from [0.0, 1000.0] and by default is 1.0.
         * Values less than zero will be changed to zero. Our velocity calculation
         * is based on the averaged wrist velocity so if set too large or too small, there may
         * be unexpected throw behaviors.
         *
         * @param[in]  throwVelocityScale   Greater than or equal to 0 and less than 1,000
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetGlobalThrowVelocityScale(float throwVelocityScale)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetGlobalThrowVelocityScale(throwVelocityScale);
        }
        
        /**
         * @brief      Sets the multiplier of the selected object dependent throwing velocities of a hand to a avatar
         *
         * The throw velocity scale can range from [0.0, 1000.0] and by default is 1.0.
         * Values less than zero will be changed to zero. Our velocity calculation
         * is based on the averaged wrist velocity so if set too large or too small, there may
         * be unexpected throw behaviors.
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  side       The hand side
         * @param[in]  throwVelocityScale   Greater than or equal to 0 and less than 1,000
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetThrowVelocityScaleForSelectedObject(int avatarID, VG_HandSide side, float throwVelocityScale)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetThrowVelocityScaleForSelectedObject(avatarID, side, throwVelocityScale);
        }
        
        /**
         * @brief      Sets the multiplier of the throwing velocities of a hand on an object regardless
         *             of the current selected object
         *
         * The throw velocity scale can range from [0.0, 1000.0] and by default is 1.0.
         * Values less than zero will be changed to zero. Our velocity calculation
         * is based on the averaged wrist velocity so if set too large or too small, there may
         * be unexpected throw behaviors.
         *
         * @param[in]  selectedObject   The selected object
         * @param[in]  throwVelocityScale   Greater than or equal to 0 and less than 1,000
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetThrowVelocityScaleForObject(Transform selectedObject, float throwVelocityScale)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetThrowVelocityScaleForObject(selectedObject, throwVelocityScale);
        }
        
        /**
         * @brief      Sets the global multiplier of the throwing angular velocities of all hands for all objects
         *
         * The throw angular velocity scale can range from [0.0, 1000.0] and by default is 1.0.
         * Values less than zero will be changed to zero. Our velocity calculation
         * is based on the averaged wrist angular velocity so if set too large or too small, there may
         * be unexpected throw behaviors.
         *
         * @param[in]  throwAngularVelocityScale   Greater than or equal to 0 and less than 1,000
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetGlobalThrowAngularVelocityScale(float throwAngularVelocityScale)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetGlobalThrowAngularVelocityScale(throwAngularVelocityScale);
        }
        
        /**
         * @brief      Sets the multiplier of the selected object dependent throwing angular velocities of a hand to a avatar
         *
         * The throw angular velocity scale can range from [0.0, 1000.0] and by default is 1.0.
         * Values less than zero will be changed to zero. Our velocity calculation
         * is based on the averaged wrist angular velocity so if set too large or too small, there may
         * be unexpected throw behaviors.
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  side       The hand side
         * @param[in]  throwAngularVelocityScale   Greater than or equal to 0 and less than 1,000
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetThrowAngularVelocityScaleForSelectedObject(int avatarID, VG_HandSide side, float throwAngularVelocityScale)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetThrowAngularVelocityScaleForSelectedObject(avatarID, side, throwAngularVelocityScale);
        }
        
        /**
         * @brief      Sets the multiplier of the throwing angular velocities of a hand on an object regardless
         *             of the current selected object
         *
         * The throw angular velocity scale can range from [0.0, 1000.0] and by default is 1.0.
         * Values less than zero will be changed to zero. Our velocity calculation
         * is based on the averaged wrist angular velocity so if set too large or too small, there may
         * be unexpected throw behaviors.
         *
         * @param[in]  selectedObject   The selected object
         * @param[in]  throwAngularVelocityScale   Greater than or equal to 0 and less than 1,000
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode SetThrowAngularVelocityScaleForObject(Transform selectedObject, float throwAngularVelocityScale)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetThrowAngularVelocityScaleForObject(selectedObject, throwAngularVelocityScale);
        }
        
        /**
         * @brief      Sets the affordances of an object to be discovered using a simulated haptic effect
         *
         * @param[in]  selectedObject   The selected object
         * @param[in]  affordances      All affordances that are desired on this object
         */
        public static VG_ReturnCode SetObjectAffordances(Transform selectedObject, VG_Affordances affordances)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.SetObjectAffordances(selectedObject, affordances);
        }

        /**
         * @brief      Gets the given Unity Object to avatar's Unity hierarchy bone type
         *             This is useful when adding new, or changing existing, Unity Transforms to their correct bone types
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  handSide   The hand side
         * @param[in]  boneType  Type of the bone
         * @param[out] t          The transform
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, out Transform t)
        {
            if (!IsEnabled())
            {
                t = null;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetBone(avatarID, handSide, boneType, out t);
        }

        /**
         * @brief      Gets the Unity transform with instance identifier
         *
         * @param[in]  transformID  The transform identifier
         */
        [LIBELLEREL_UNITY_API]
        public static Transform GetBone(int transformID)
        {
            if (!IsEnabled())
            {
                return null;
            }

            return m_selectionInterface.GetBone(transformID);
        }

        /**
         * @brief      Gets the Unity Object instance identifier (UID) and transform of the bone associated
         * with the parameters 
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  handSide    The hand side
         * @param[in]  boneType    Type of the bone
         * @param[out] instanceID  The unique instance identifier of the selected bone
         * @param[out] p           The position of bone
         * @param[out] q           The orientation of bone
         *
         * @return     The success state of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, out int instanceID, out Vector3 p, out Quaternion q)
        {
            if (!IsEnabled())
            {
                instanceID = -1;
                p = Vector3.zero;
                q = Quaternion.identity;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetBone(avatarID, handSide, boneType, out instanceID, out p, out q);
        }

        /**
         * @brief      Gets the Unity Object instance identifier (UID) and transform of the bone (in matrix)
         * associated with the parameters 
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  handSide    The hand side
         * @param[in]  boneType    Type of the bone
         * @param[out] instanceID  The unique instance identifier of the selected bone
         * @param[out] m           The homogeneous transform of bone
         */
            [LIBELLEREL_UNITY_API]
        public static Transform GetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, out int instanceID, out Matrix4x4 m)
        {
            if (!IsEnabled())
            {
                instanceID = -1;
                m = Matrix4x4.identity;
                return null;
            }

            return m_selectionInterface.GetBone(avatarID, handSide, boneType, out instanceID, out m);
        }

        /** \cond INTERNAL */
        static internal bool GetBone(int avatarID, int id, out Transform bone)
        {
            if (!IsEnabled())
            {
                bone = null;
                return false;
            }
            return m_selectionInterface.GetBone(avatarID, id, out bone);
        }
        /** \endcond */

        /**
         * @brief      Gets the Unity Object instance identifier and transform of a finger bone
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  handSide    The hand side
         * @param[in]  fingerID    The requested finger ID (0, 1, 2, 3, 4)
         * @param[in]  boneID      The requested bone ID (0, 1, 2)
         * @param[out] instanceID  The unique instance identifier of the selected bone
         * @param[out] m           The homogeneous transform of bone
         *
         * @return     The result of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, out int instanceID, out Matrix4x4 m)
        {
            if (!IsEnabled())
            {
                instanceID = -1;
                m = Matrix4x4.identity;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetFingerBone(avatarID, handSide, fingerID, boneID, out instanceID, out m);
        }
        
        /**
         * @brief      Gets the Unity Object instance identifier and transform of a finger bone
         *
         * @param[in]  wrist       The wrist transform
         * @param[in]  fingerID    The requested finger ID (0, 1, 2, 3, 4)
         * @param[in]  boneID      The requested bone ID (0, 1, 2)
         * @param[out] instanceID  The unique instance identifier of the selected bone
         * @param[out] m           The homogeneous transform of bone
         *
         * @return     The result of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetFingerBone(Transform wrist, int fingerID, int boneID, out int instanceID, out Matrix4x4 m)
        {
            if (!IsEnabled())
            {
                instanceID = -1;
                m = Matrix4x4.identity;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetFingerBone(wrist, fingerID, boneID, out instanceID, out m);
        }

        /**
         * @brief      Gets the Unity Object instance identifier and transform of a finger bone
         *
         * @param[in]  avatarID    The avatar identifier
         * @param[in]  handSide    The hand side
         * @param[in]  fingerID    The requested finger ID (0, 1, 2, 3, 4)
         * @param[in]  boneID      The requested bone ID (0, 1, 2)
         * @param[out] instanceID  The unique instance identifier of the selected bone
         * @param[out] p           The position of bone
         * @param[out] q           The orientation of bone
         *
         * @return     The result of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, out int instanceID, out Vector3 p, out Quaternion q)
        {
            if (!IsEnabled())
            {
                instanceID = -1;
                p = Vector3.zero;
                q = Quaternion.identity;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetFingerBone(avatarID, handSide, fingerID, boneID, out instanceID, out p, out q);
        }
        
        /**
         * @brief      Gets the Unity Object instance identifier and transform of a finger bone
         *
         * @param[in]  wrist       The wrist transform
         * @param[in]  fingerID    The requested finger ID (0, 1, 2, 3, 4)
         * @param[in]  boneID      The requested bone ID (0, 1, 2)
         * @param[out] instanceID  The unique instance identifier of the selected bone
         * @param[out] p           The position of bone
         * @param[out] q           The orientation of bone
         *
         * @return     The result of the call
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetFingerBone(Transform wrist, int fingerID, int boneID, out int instanceID, out Vector3 p, out Quaternion q)
        {
            if (!IsEnabled())
            {
                instanceID = -1;
                p = Vector3.zero;
                q = Quaternion.identity;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetFingerBone(wrist, fingerID, boneID, out instanceID, out p, out q);
        }

        /**
         * @brief      Gets the finger bone associated to the parameters.
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  handSide   The hand side
         * @param[in]  fingerID   The finger identifier
         * @param[in]  boneID     The bone identifier
         * @param[out] t          The bone Unity transform
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, out Transform t)
        {
            if (!IsEnabled())
            {
                t = null;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetFingerBone(avatarID, handSide, fingerID, boneID, out t);
        }

        /** \cond INTERNAL */
        static internal VG_ReturnCode SetFingerBone(int avatarID, VG_HandSide handSide, int fingerID, int boneID, Transform t, string boneName)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetFingerBone(avatarID, handSide, fingerID, boneID, t, boneName);
        }

        static internal VG_ReturnCode SetBone(int avatarID, VG_HandSide handSide, VG_BoneType boneType, Transform t)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetBone(avatarID, handSide, boneType, t);
        }

        static internal VG_ReturnCode ClearBoneTags(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.ClearBoneTags(avatarID);
        }

        static internal VG_ReturnCode VerifyBoneTags(int avatarID, VG_HandSide handSide)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.VerifyBoneTags(avatarID, handSide);
        }

        static internal VG_ReturnCode SetHandBones(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.SetHandBones(avatarID);
        }

        static internal VG_ReturnCode AnalyzeManualMappedHands(int avatarID)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.AnalyzeManualMappedHands(avatarID);
        }
        /** \endcond */

        /**
         * @brief      Gets the index of a bone
         *
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  t          The Unity transform
         * @param[out] boneIdx    Bone index
         */
        public static VG_ReturnCode GetBoneIndex(int avatarID, Transform t, out int boneIdx)
        {
            if (!IsEnabled())
            {
                boneIdx = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetBoneIndex(avatarID, t, out boneIdx);
        }

        /**
         * @brief      Gets a grasp based on the object identifier key
         *
         * @param[in]  objectHash    The unique object identifier
         * @param[out] grasp         The grasp
         *
         * @return     Operation success state
         *
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetGrasp(uint objectHash, out VG_GraspDB grasp)
        {
            // The out grasp is null on the only path, which returns UNSUPPORTED_FUNCTION.
            grasp = null;
            
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Gets a grasp based on the object identifier key
         *
         * @param[in]  objectHash    The object hash key identifier
         * @param[out] graspContent  The grasp content
         *
         * @return     Operation success state
         *
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetGrasp(uint objectHash, out byte[] graspContent)
        {
            graspContent = null;

            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Loads a grasp database to VG memory
         * 
         * Once a grasp database is loaded in memory, grasp prediction for objects which
         * have grasps stored will be loaded from this DB no matter object is new to scene or not.
         * If a call to EditGrasp() comes afterwards, the loaded grasps will be updated with this DB
         * Make sure this call is made before or together with registering all related objects to VG
         * @param[in]  graspDB    The grasp database
         *
         * @return     The success state of the call
         *             
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode LoadGraspDB(VG_GraspDB graspDB)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            // SUCCESS is returned once the content is handed to the interface; this method
            // receives no result from the load.
            m_selectionInterface.LoadGraspDB(graspDB.m_content);
            return VG_ReturnCode.SUCCESS;
        }
        
        /**
         * @brief      Loads a grasp to VG memory
         *
         * Once a grasp is loaded in memory, grasp prediction for an object which
         * has grasps stored will be loaded no matter the object is new to scene or not.
         * If a call to EditGrasp() comes afterwards, the loaded grasps will be updated with this stored grasp
         * Make sure this call is made before or together with registering the objects to VG
         * @param[in]  grasp    The grasp
         *
         * @return     The success state of the call
         *             
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode LoadGrasp(byte[] grasp)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Deletes the grasp related to the object
         *
         * If there is currently an object registered with the same hash as the objectHash
         * it will also unload that grasp from memory.
         * 
         * @param[in]  objectHash    The hash identifier of the file
         *
         * @return     The success state of the call
         *             
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode DeleteGrasp(uint objectHash)
        {
            return VG_ReturnCode.UNSUPPORTED_FUNCTION;
        }
        
        /**
         * @brief      Edits grasps in memory currently held on a hand.
         *
         *  
         * Action definition VG_EditorAction:
         * 
         * Save: Saves a grasp to VG database.
         * 
         * Remove: Removes the grasp from VG database.
         *
         * AddToTraining: Adds a grasp to the training set.
         *
         * RemoveFromTraining: Removes a grasp from the training set. 
         *
         * MakePrimary: Changes the evaluation state of a grasp to "Primary grasp".
         *
         * UnmakePrimary: Changes the evaluation state of a grasp from "Primary grasp" to "Continuously enabled grasp".
         *
         * BeginTransform: Begins a transform grasp evaluation cycle. This allows for updating of a grasp, position, and orientation on the object.
         *
         * ApplyTransform: Ends a transform grasp evaluation cycle. This applies any changes that were made to a grasps position and orientation on an object.
         *
         * CancelTransform: Ends a transform grasp evaluation but revers any changes that have been made since BeginTransform. Returns the grasp back to its original position and orientation.
         *
         * ExecuteGrasp: Executes a particular grasp a hand is recommended to perform. 
         *
         * ExecuteNextGrasp: Executes the next most recommended grasp. 
         *
         * ExecutePrevGrasp: Executes the previous grasp from the currently executing grasp. Can be used to iterate through and see all possible grasps for an object.
         *  
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  handSide   The hand side
         * @param[in]  action     The action
         * @param[in]  grasp      The grasp identifier (required for BeginTransform and ExecuteGrasp)
         *
         * @return     The success state of the call
         *             
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode EditGrasp(int avatarID, VG_HandSide handSide, VG_EditorAction action, Transform obj = null, int grasp = -1)
        {
            if (!IsEnabled())
            {
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }
            return m_selectionInterface.EditGrasp(avatarID, handSide, action, obj, grasp);
        }

        /**
         * @brief      Gets the interaction type of an object
         *
         * @param[in]  selectedObject  Unity Object of the object
         *
         */
        [LIBELLEREL_UNITY_API]
        public static VG_InteractionType GetInteractionTypeForObject(Transform selectedObject)
        {
            if (!IsEnabled())
            {
                // When disabled, TRIGGER_GRASP is reported as the interaction type.
                return VG_InteractionType.TRIGGER_GRASP;
            }

            return m_selectionInterface.GetInteractionTypeForObject(selectedObject);
        }
        
        /**
         * @brief      Gets the grasp object parameter based on the index
         *
         * @param[in]  selectedObject     Unity Object of the object
         * @param[in]  avatarID   The avatar identifier
         * @param[in]  handSide   The hand side
         * @param[in]  graspIndex    The int identifier of the loaded grasps
         * @param[out] p             The grasp position
         * @param[out] q             The grasp orientation
         * @param[out] graspId       Order number of the grasp sorted by the confidence of grasp predictor
         * @param[out] t             Type of the grasp
         * @param[out] label         Whether if the grasp successfully created
         * @param[in]  queryGraspMode   Whether to reset and move the hand to the selected grasps
         *
         * @return     The success state of the call
         *             
         * @remark     NO_MOVE option of queryGraspMode is compatible with manu-mapping mode (queryGraspMethod == BY_KINEMATICS)
         */
        [LIBELLEREL_UNITY_API]
        public static VG_ReturnCode GetGrasp(Transform selectedObject, int avatarID, VG_HandSide handSide, int graspIndex, out int graspId, out Vector3 p, out Quaternion q, out VG_GraspType type, out VG_GraspLabel label, VG_QueryGraspMode queryGraspMode = VG_QueryGraspMode.NO_MOVE, VG_QueryGraspMethod queryGraspMethod = VG_QueryGraspMethod.BY_INDEX)
        {
            if (!IsEnabled())
            {
                // When disabled, every out value gets a neutral default before returning.
                p = Vector3.zero;
                q = Quaternion.identity;
                type = VG_GraspType.UNKNOWN_GRASPTYPE;
                label = VG_GraspLabel.SUCCEEDED;
                graspId = -1;
                return VG_ReturnCode.DLL_NOT_INITIALIZED;
            }

            return m_selectionInterface.GetGrasp(selectedObject, avatarID, handSide, graspIndex, out p, out q, out graspId, out type, out label, queryGraspMode, queryGraspMethod);
        }
        
        /**
         * @brief      Call to find out the number of total grasps currently
         *             contained in the grasp database
         * 
         * @param[in]  selectedObject     Unity Object of the object
         * @param[in]  avatarID           Integer corresponding to the sum of all possible grasps
         *                                related to the object in question
         *
         * @return     Number of total grasps contained in the database
         *             
         */
        [LIBELLEREL_UNITY_API]
        public static int GetNumGraspsInDB(
            Transform selectedObject, 
            int avatarID = -1, 
            VG_HandSide handSide = VG_HandSide.UNKNOWN_HANDSIDE)
        {
            if (!IsEnabled())
            {
                // When disabled, zero grasps are reported.
                return 0;
            }

            return m_selectionInterface.GetNumGraspsInDB(selectedObject, avatarID, handSide);
        }
        
        /**
         * @brief      Call to find out the number of primary grasps currently
         *             contained in the grasp database
         * 
         * @param[in]  selectedObject     Unity Object of the object
         * @param[in]  avatarID           Integer corresponding to the sum of all possible primary grasps
         *                                related to the object in question
         *
         * @return     Number of total primary grasps contained in the database
         *             
         */
        [LIBELLEREL_UNITY_API]
        public static int GetNumPrimaryGraspsInDB(
            Transform selectedObject, 
            int avatarID = -1, 
            VG_HandSide handSide = VG_HandSide.UNKNOWN_HANDSIDE)
        {
            if (!IsEnabled())
            {
                // When disabled, zero primary grasps are reported.
                return 0;
            }

            return m_selectionInterface.GetNumPrimaryGraspsInDB(selectedObject, avatarID, handSide);
        }
    }
}
