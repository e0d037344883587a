/*
 * Keeps the managed registry of scene objects shared with the native selection library, keyed by
 * Unity instance ID, and moves object data in both directions. RegisterObjects and
 * RegisterObjectRig add objects together with their ancestors, hash each mesh, hand all new
 * transform data to the library in one batch, and then configure joints, hidden state and physics;
 * Clear deletes the native transform data again. SetHiddenAndCloseObjects pushes objects that are
 * near a hand or have moved, along with their registered ancestors, to the library.
 * GetObjectTransforms pulls poses back through a fixed 1024-slot buffer. The release methods read
 * ID lists from the library and raise controller events for the matching hands.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System.Runtime.InteropServices;
using ElleRel.Helpers;

namespace ElleRel
{
    internal class VG_ObjectHandler
    {
        /// <summary>
        /// These handles are stored in fields so that the most recently sent ID arrays stay pinned
        /// after the call that passed their pointers; each new send replaces the previous handle.
        /// </summary>
        private HandleHelper<int> m_inHandRangeObjectIdsHandle;
        private HandleHelper<int> m_hiddenObjectIdsHandle;
        /// <summary>
        /// When true, RegisterObjectMesh also exports each registered mesh as an OBJ file through
        /// the library.
        /// </summary>
        private bool m_saveDebugFiles;

        public void SetDebugFiles(bool saveDebugFiles) { m_saveDebugFiles = saveDebugFiles; }

        /// <summary>
        /// Result of RegisterObjectMesh: a return code, the object concerned and a message, with
        /// SUCCESS and "success" when every step ran.
        /// </summary>
        internal class ObjectProcessError
        {
            public VG_ReturnCode m_error;
            public Transform m_object;
            public string m_message;
            public ObjectProcessError(VG_ReturnCode error, Transform obj, string msg)
            {
                m_error = error;
                m_object = obj;
                m_message = msg;
            }
        };

        /// <summary>
        /// Owns a pinned buffer of MAX_NUM_OBJECTS native pointers that the library uses as its
        /// transform data list; GetObjectTransforms reads poses back from the first slots of data.
        /// </summary>
        internal class VG_TransformDataListContainer
        {
            internal const int MAX_NUM_OBJECTS = 1024;
            internal nint[] data;
            internal HandleHelper<nint> vgTransformDataList;

            internal VG_TransformDataListContainer()
            {
                data = new nint[MAX_NUM_OBJECTS];
                vgTransformDataList = new HandleHelper<nint>(data);

                // Must run before the loop, which treats every slot of data as a transform data
                // pointer and sets it to the Unity matrix layout.
                VG_SelectionInterface.DLLvgsTransformDataListCreate(vgTransformDataList.ptr, vgTransformDataList.count);

                for (int i = 0; i < MAX_NUM_OBJECTS; ++i)
                    VG_SelectionInterface.DLLvgsTransformDataSetMatrixType(data[i], VG_TransformDataHelper.UNITY_MATRIX);
            }
        };

        internal const bool m_updateLocalPosesInSecondStep = false;
        /// <summary>
        /// m_objects and m_objectIDs hold the same IDs. The list keeps registration order, in which
        /// ancestors come before their children, and it is the collection SetHiddenAndCloseObjects
        /// iterates.
        /// </summary>
        private Dictionary<int, VG_Object> m_objects = new Dictionary<int, VG_Object>();
        private List<int> m_objectIDs = new List<int>();
        /// <summary>
        /// Rebuilt by each RegisterObjectRig with exactly the two keys OBJECT_NO_GRASPS and
        /// OBJECT_NO_BAKE, so it lists only objects from the latest registration; Clear removes
        /// both keys.
        /// </summary>
        private Dictionary<VG_ReturnCode, List<Transform>> m_unbakedObjects = new Dictionary<VG_ReturnCode, List<Transform>>();
        internal VG_TransformDataListContainer m_objectContainer = new VG_TransformDataListContainer();

        /// <summary>
        /// Scratch collections, cleared and refilled by SetHiddenAndCloseObjects on each call.
        /// </summary>
        private List<int> m_inHandRangeObjectIds = new List<int>();
        /// <summary>
        /// The whole set is resent by SetHiddenObjects whenever it changes.
        /// </summary>
        private HashSet<int> m_hiddenObjectIds = new HashSet<int>();

        private List<int> m_movingObjectIds = new List<int>();
        private HashSet<int> m_sentObjectIds = new HashSet<int>();
        private List<int> m_curObjectAncestors = new List<int>();

        internal bool TryGetObject(int id, out VG_Object obj) => m_objects.TryGetValue(id, out obj);

        /// <summary>
        /// Lazily yields registered transforms. A destroyed Transform compares equal to null in
        /// Unity, so removed scene objects are skipped rather than returned.
        /// </summary>
        internal IEnumerable<Transform> GetSelectableObjects(bool excludeHidden = true, bool excludeUntagged = true)
        {
            foreach (VG_Object item in m_objects.Values)
            {
                if (item.m_transform == null)
                    continue;

                if (excludeHidden && !item.m_transform.gameObject.activeInHierarchy)
                    continue;

                if (excludeUntagged && !UnityHelper.IsActiveObject(item.m_transform))
                    continue;

                yield return item.m_transform;
            }
        }

        /// <summary>
        /// Scans the scene instead of the registry, so it can return objects that were never
        /// registered.
        /// </summary>
        internal List<Transform> GetSelectableObjectsFromScene(bool excludeHidden = true, bool excludeUntagged = true)
        {
            List<Transform> objsInScene = new List<Transform>();
            foreach (GameObject obj in UnityHelper.GetObjects())
            {
                if (excludeHidden && !obj.activeInHierarchy)
                    continue;

                if (excludeUntagged && !UnityHelper.IsActiveObject(obj.transform))
                    continue;

                objsInScene.Add(obj.transform);
            }

            return objsInScene;
        }

        /// <summary>
        /// The complement of GetSelectableObjects over the registry. With both flags false, only
        /// entries whose transform is null are returned, and they come back as null elements.
        /// </summary>
        internal List<Transform> GetNonSelectableObjects(bool includeHidden = true, bool includeUntagged = true)
        {
            List<Transform> nonSelectableObjects = new List<Transform>();

            foreach (VG_Object item in m_objects.Values)
            {
                if (item.m_transform == null || 
                    (includeHidden && !item.m_transform.gameObject.activeInHierarchy) || 
                    (includeUntagged && !UnityHelper.IsActiveObject(item.m_transform)))
                    nonSelectableObjects.Add(item.m_transform);
            }
            return nonSelectableObjects;
        }

        /// <summary>
        /// A filter of OBJECT_NO_GRASPS or OBJECT_NO_BAKE returns the stored list itself, so
        /// changes made by the caller affect the registry. Any other filter, including the default
        /// SUCCESS, returns a new list with both categories concatenated, which is empty after
        /// Clear.
        /// </summary>
        internal List<Transform> GetUnbakedObjects(VG_ReturnCode filter = VG_ReturnCode.SUCCESS)
        {
            List<VG_ReturnCode> bakeRelatedCodes = new List<VG_ReturnCode>() { VG_ReturnCode.OBJECT_NO_GRASPS, VG_ReturnCode.OBJECT_NO_BAKE };
            if (bakeRelatedCodes.Contains(filter) && m_unbakedObjects.ContainsKey(filter))
                return m_unbakedObjects[filter];

            List<Transform> transforms = new List<Transform>();
            if (m_unbakedObjects.ContainsKey(VG_ReturnCode.OBJECT_NO_GRASPS))
                transforms.AddRange(m_unbakedObjects[VG_ReturnCode.OBJECT_NO_GRASPS]);
            if (m_unbakedObjects.ContainsKey(VG_ReturnCode.OBJECT_NO_BAKE))
                transforms.AddRange(m_unbakedObjects[VG_ReturnCode.OBJECT_NO_BAKE]);

            return transforms;
        }

        /// <summary>
        /// Asks the library how many transforms changed for the mode, has it write them into the
        /// container buffer, and applies them to the Unity transforms. A zero count returns SUCCESS
        /// without touching the buffer. A count that differs between the two library calls returns
        /// DLL_FUNCTION_FAILED before any pose is applied.
        /// </summary>
        internal VG_ReturnCode GetObjectTransforms(VG_QueryObjectTransformMode mode)
        {
            int transformCountFromLibrary = VG_SelectionInterface.DLLvgsGetObjectTransformsCount(mode);
            if (transformCountFromLibrary < 1)
                return VG_ReturnCode.SUCCESS; // no new objects or objects with updated transforms

            if (m_objectContainer == null)
            {
                VG_Debug.LogError("GetObjectTransforms failed since object container is not initialized.");
                return VG_ReturnCode.INVALID_LIMB;
            }
            else
            {
                if (m_objectContainer.vgTransformDataList == null)
                {
                    VG_Debug.LogError("GetObjectTransforms failed since object container (transforms) is not initialized.");
                    return VG_ReturnCode.INVALID_LIMB;
                }
                else
                {
                    if (m_objectContainer.data == null)
                    {
                        VG_Debug.LogError("GetObjectTransforms failed since object container (data) is not initialized.");
                        return VG_ReturnCode.INVALID_LIMB;
                    }
                }
            }
            int objectTransformCount = VG_SelectionInterface.DLLvgsGetObjectTransforms(m_objectContainer.vgTransformDataList.ptr, mode);

            if (transformCountFromLibrary != objectTransformCount)
            {
                VG_Debug.LogError("GetObjectTransformCount and GetObjectTransform are out of sync.");
                return VG_ReturnCode.DLL_FUNCTION_FAILED;
            }

            // Only the first transformCountFromLibrary slots hold this call's data. Capping at the
            // buffer length keeps the loop inside data; for example, a reported count of 1500
            // reads 1024 slots.
            transformCountFromLibrary = Math.Min(transformCountFromLibrary, m_objectContainer.data.Length);

            VG_Object currentObject;
            int currentObjectIndex = 0;
            int currentObjectId = 0;
            foreach (nint objectTransformPtr in m_objectContainer.data)
            {
                if (currentObjectIndex >= transformCountFromLibrary)
                    break;

                currentObjectIndex++;

                currentObjectId = VG_SelectionInterface.DLLvgsTransformDataGetId(objectTransformPtr);
                currentObject = m_objects[currentObjectId];

                if (currentObject == null || currentObject.m_transform == null)
                    continue;

                int parentId = VG_SelectionInterface.DLLvgsTransformDataGetParentId(objectTransformPtr);
                // Only a parent registered here triggers reparenting, and only when the Unity
                // parent is missing or has a different instance ID, so the Unity hierarchy follows
                // the one the library reports.
                if(TryGetObject(parentId, out VG_Object parentObject))
                {
                    if(currentObject.m_transform.parent == null || parentId != currentObject.m_transform.parent.GetInstanceID())
                    {
                        currentObject.m_transform.SetParent(parentObject.m_transform);
                    }
                }

                // The second argument is true only for mode ALL.
                currentObject.SetPose(objectTransformPtr,  mode == VG_QueryObjectTransformMode.ALL);
            }

            return VG_ReturnCode.SUCCESS;
        }

        internal Transform GetObject(int id)
        {
            if (!m_objects.ContainsKey(id))
                return null;

            return m_objects[id].m_transform;
        }

        internal VG_Object GetVGObject(int id)
        {
            if (!m_objects.ContainsKey(id))
                return null;
            return m_objects[id];
        }

        /// <summary>
        /// Each lookup below asks the library for an ID by reference. It returns null both when the
        /// library reports a failure and when the ID is not in the registry.
        /// </summary>
        internal VG_Object GetSelectedVgObject(int avatarID, VG_HandSide handSide)
        {
            int checkedObjectId = 0;
            VG_ReturnCode code = VG_SelectionInterface.DLLvgsGetSelectedObject(avatarID, handSide, ref checkedObjectId);
            if (code != VG_ReturnCode.SUCCESS)
                return null;

            if (!m_objects.ContainsKey(checkedObjectId))
                return null;

            return m_objects[checkedObjectId];
        }

        internal VG_Object GetSelectedVgObject(int wristID)
        {
            int checkedObjectId = 0;
            VG_ReturnCode code = VG_SelectionInterface.DLLvgsGetSelectedObjectOnHand(wristID, ref checkedObjectId);
            if (code != VG_ReturnCode.SUCCESS)
                return null;

            if (!m_objects.ContainsKey(checkedObjectId))
                return null;

            return m_objects[checkedObjectId];
        }

        internal VG_Object GetUpstreamMovableVgObject(int avatarID, VG_HandSide handSide)
        {
            int checkedObjectId = 0;
            VG_ReturnCode code = VG_SelectionInterface.DLLvgsGetUpstreamMovableObject(avatarID, handSide, ref checkedObjectId);
            if (code != VG_ReturnCode.SUCCESS)
                return null;

            if (!m_objects.ContainsKey(checkedObjectId))
                return null;

            return m_objects[checkedObjectId];
        }

        internal VG_Object GetUpstreamMovableVgObject(int objectID)
        {
            int checkedObjectId = 0;
            VG_ReturnCode code = VG_SelectionInterface.DLLvgsGetUpstreamMovableObjectOnObject(objectID, ref checkedObjectId);
            if (code != VG_ReturnCode.SUCCESS)
                return null;

            if (!m_objects.ContainsKey(checkedObjectId))
                return null;

            return m_objects[checkedObjectId];
        }

        /// <summary>
        /// The library first reports how many objects were released, then writes their IDs into the
        /// pinned array. For each known ID, only the first hand that has it selected and is still
        /// holding it gets the object's velocity added and OnObjectFullyReleased raised; unknown
        /// IDs are logged.
        /// </summary>
        internal void GetJustReleasedObjects()
        {
            int releasedCount = VG_SelectionInterface.DLLvgsGetJustReleasedObjectsCount();
            if (releasedCount == 0)
                return;

            int[] justReleasedObjectIdsAsArray = new int[releasedCount];
            HandleHelper<int> justReleasedObjectIds = new HandleHelper<int>(justReleasedObjectIdsAsArray);
            VG_SelectionInterface.DLLvgsGetJustReleasedObjects(justReleasedObjectIds.ptr);

            foreach (int objectID in justReleasedObjectIdsAsArray)
            {
                if (m_objects.ContainsKey(objectID))
                {
                    foreach (VG_HandStatus hand in VG_Controller.GetHands())
                    {
                        if (hand.m_selectedObject == m_objects[objectID].m_transform && hand.IsHolding())
                        {
                            hand.m_velocityTracker.AddObjectVelocity(hand.m_selectedObject);
                            VG_Controller.OnObjectFullyReleased.Invoke(hand);
                            break;

                        }
                    }
                }
                else
                {
                    VG_Debug.LogError("Released unknown object with ID: " + objectID);
                }
            }
        }

        /// <summary>
        /// Unlike GetJustReleasedObjects, OnUpstreamMovableObjectFullyReleased is raised for every
        /// known ID, whether or not a hand matches. The per-hand event then goes to the first hand
        /// whose upstream movable object it is, with no holding check.
        /// </summary>
        internal void GetJustIndirectlyReleasedObjects()
        {
            int releasedCount = VG_SelectionInterface.DLLvgsGetJustIndirectlyReleasedObjectsCount();
            if (releasedCount == 0)
                return;

            int[] justReleasedObjectIdsAsArray = new int[releasedCount];
            HandleHelper<int> justReleasedObjectIds = new HandleHelper<int>(justReleasedObjectIdsAsArray);
            VG_SelectionInterface.DLLvgsGetJustIndirectlyReleasedObjects(justReleasedObjectIds.ptr);

            foreach (int objectID in justReleasedObjectIdsAsArray)
            {
                if (m_objects.ContainsKey(objectID))
                {
                    VG_Controller.OnUpstreamMovableObjectFullyReleased.Invoke(m_objects[objectID].m_transform);

                    foreach (VG_HandStatus hand in VG_Controller.GetHands())
                    {
                        if (hand.m_upstreamMovableObject == m_objects[objectID].m_transform)
                        {
                            hand.m_velocityTracker.AddObjectVelocity(hand.m_upstreamMovableObject);
                            VG_Controller.OnUpstreamMovableObjectFullyReleasedByHand.Invoke(hand);
                            break;
                        }
                    }
                }
                else
                {
                    VG_Debug.LogError("Released unknown object with ID: " + objectID);
                }
            }
        }


        /// <summary>
        /// Collects scene objects that pass IsObject and have both a MeshRenderer and an enabled
        /// VG_ArticulationBase; objects failing either of the last two checks are logged and
        /// skipped. All collected objects are then registered as a non-runtime batch.
        /// </summary>
        internal void RegisterObjects()
        {
            List<Transform> objects = new List<Transform>();
            foreach (GameObject obj in UnityHelper.GetObjects())
            {
                if (UnityHelper.IsObject(obj.transform))
                {
                    if (!obj.TryGetComponent(out MeshRenderer _))
                    {
                        VG_Debug.LogWarning("Object " + obj.name + " marked as valid object has no MeshRenderer. Objects are only allowed on GameObjects with MeshRenderer.", obj);
                        continue;
                    }

                    VG_ArticulationBase articulation = UnityHelper.GetEnabledComponent<VG_ArticulationBase>(obj.transform, true);
                    if (articulation == null)
                    {
                        VG_Debug.LogWarning("Object " + obj.name + " with MeshRenderer has no active VG_Articulation.", obj);
                        continue;
                    }

                    UnityHelper.EnforceUniqueComponent(obj.transform, articulation);
                    objects.Add(obj.transform);
                }
            }
            RegisterObjectRig(objects, false);
        }

        /// <summary>
        /// With runtime true, an already registered object gets its old native transform data
        /// deleted and a fresh VG_Object in the same slot, without its ancestors; every other
        /// object goes through RegisterObjectRecursively. Meshes are hashed, the new transform data
        /// is registered with the library in one call, and the objects are configured only on
        /// success. A library failure returns OBJECT_REGISTRATION_FAILED while the new entries stay
        /// in m_objects.
        /// </summary>
        internal ReturnCodeInternal RegisterObjectRig(List<Transform> objects, bool runtime)
        {
            List<int> new_objects = new List<int>();

            foreach (Transform obj in objects)
            {
                // The Static flag only produces an error message; the object is still registered.
                if (obj.gameObject.isStatic)
                {
                    Debug.LogError(string.Format("Attempt to register object {0} with Static flag turned on. VG Interaction will likely not work.", obj.name), obj.gameObject);
                }
                if (runtime && m_objects.ContainsKey(obj.GetInstanceID()))
                {
                    VG_SelectionInterface.DLLvgsTransformDataDelete(m_objects[obj.GetInstanceID()].m_transformData);
                    m_objects[obj.GetInstanceID()] = new VG_Object(obj);
                    new_objects.Add(obj.GetInstanceID());
                }
                else
                {
                    RegisterObjectRecursively(obj, ref new_objects);
                }
            }

            m_unbakedObjects.Clear();
            m_unbakedObjects.Add(VG_ReturnCode.OBJECT_NO_GRASPS, new List<Transform>());
            m_unbakedObjects.Add(VG_ReturnCode.OBJECT_NO_BAKE, new List<Transform>());
            foreach (int newObjectId in new_objects)
            {
                // Hashing runs before the batch registration, so each transform data already
                // carries its hash when the library receives it.
                RegisterObjectMesh(m_objects[newObjectId].m_transform);
            }

            if (new_objects.Count > 0)
            {
                // The array follows the order of new_objects, so recursively added ancestors come
                // before their children.
                nint[] vgTransformDataArray = new nint[new_objects.Count];

                for (int i = 0; i < new_objects.Count; i++)
                {
                    vgTransformDataArray[i] = m_objects[new_objects[i]].m_transformData;
                }

                HandleHelper<nint> vgTransformDataList = new HandleHelper<nint>(vgTransformDataArray);
                VG_IReturnCode err = runtime ? VG_SelectionInterface.DLLvgsRegisterObjectsOnline(vgTransformDataList.ptr, (uint)vgTransformDataList.count) : VG_SelectionInterface.DLLvgsRegisterObjects(vgTransformDataList.ptr, (uint)vgTransformDataList.count);
                if (err != VG_IReturnCode.SUCCESS)
                {
                    VG_Debug.LogError("Could not register objects (err: " + err + ").");
                    return ReturnCodeInternal.OBJECT_REGISTRATION_FAILED;
                }

                List<Transform> registrationList = new List<Transform>();
                foreach (int objectId in new_objects)
                {
                    registrationList.Add(m_objects[objectId].m_transform);
                }
                ConfigureObjects(registrationList);
            }

            return ReturnCodeInternal.SUCCESS;
        }

        /// <summary>
        /// Ancestors are registered before the object itself, and recursion stops at the first one
        /// already registered. For A/B/C with nothing registered, a call on C adds A, B and C in
        /// that order; with A already registered, it adds B and C.
        /// </summary>
        private void RegisterObjectRecursively(Transform obj, ref List<int> new_objects)
        {
            int id = obj.GetInstanceID();
            if (m_objects.ContainsKey(id) == true)
            {
                return;
            }

            if (obj.parent != null)
                RegisterObjectRecursively(obj.parent, ref new_objects);
            m_objects.Add(id, new VG_Object(obj));
            m_objectIDs.Add(id);
            new_objects.Add(id);
        }

        /// <summary>
        /// Hashes the mesh, optionally exports it, stores the hash on the VG_Object and its
        /// transform data, and then sorts the object by what the library holds for that hash. An
        /// invalid mesh returns an error before the VG_Object is touched.
        /// </summary>
        private ObjectProcessError RegisterObjectMesh(Transform selectedObject)
        {
            ObjectProcessorForHashing hashProcessor = new ObjectProcessorForHashing(selectedObject.gameObject);
            if (hashProcessor.isValid)
            {
                hashProcessor.Run();
            }
            else
            {
                return new ObjectProcessError(hashProcessor.m_returnCode, selectedObject, "Could not generate hash for object " + selectedObject.GetFullPath() + ".");
            }

            if (m_saveDebugFiles)
            {
                ObjectProcessorForExporting processor = new ObjectProcessorForExporting(selectedObject.gameObject);
                if (processor.isValid)
                {
                    processor.Run();
                }
                else
                {
                    return new ObjectProcessError(processor.m_returnCode, selectedObject, "Could not generate OBJ export for object " + selectedObject.GetFullPath() + ".");
                }
            }

            // The caller has already added the object to m_objects, so this lookup finds its
            // entry.
            TryGetObject(selectedObject.GetInstanceID(), out VG_Object vgObject);
            vgObject.m_hash = hashProcessor.m_hash;
            VG_SelectionInterface.DLLvgsTransformDataSetObjectHash(vgObject.m_transformData, hashProcessor.m_hash);

            // A positive grasp count keeps the object out of both unbaked lists; zero grasps with
            // shapes lists it under OBJECT_NO_GRASPS.
            int graspCount = VG_SelectionInterface.DLLvgsHasGrasps(hashProcessor.m_hash);
            bool hasShapes = VG_SelectionInterface.DLLvgsHasShapes(hashProcessor.m_hash);

            // With neither grasps nor shapes a root box is fitted as a fallback; hasShapes is
            // false in this branch, so the object is listed as OBJECT_NO_BAKE.
            if (graspCount <= 0 && !hasShapes)
            {
                ObjectProcessorForFallback processor = new ObjectProcessorForFallback(selectedObject.gameObject);
                if (processor.isValid)
                {
                    processor.Run();
                }

                m_unbakedObjects[hasShapes ? VG_ReturnCode.OBJECT_NO_GRASPS : VG_ReturnCode.OBJECT_NO_BAKE].Add(selectedObject);
            }
            else if (graspCount == 0)
            {
                m_unbakedObjects[VG_ReturnCode.OBJECT_NO_GRASPS].Add(selectedObject);
            }

            return new ObjectProcessError(VG_ReturnCode.SUCCESS, selectedObject, "success");
        }

        /// <summary>
        /// For each object, sends the articulation settings keyed by instance ID and adds the
        /// object to the hidden set when IsActiveObject fails. It then records the original joint
        /// articulation, snaps the local pose to the library's joint limits, fills the joint config
        /// and its cache, and sets up physics. The hidden set is sent once after the loop.
        /// </summary>
        private ReturnCodeInternal ConfigureObjects(List<Transform> objects)
        {
            foreach (Transform obj in objects)
            {
                int id = obj.GetInstanceID();
                VG_Object vg_obj = m_objects[id];

                VG_ArticulationBase articulationBase = UnityHelper.GetEnabledComponent<VG_ArticulationBase>(obj, true);
                // Objects without an enabled articulation skip these settings, including the
                // hidden check.
                if (articulationBase != null)
                {
                    VG_SelectionInterface.DLLvgsSetDualHandsOnly(id, articulationBase.m_dualHandsOnly);

                    VG_SelectionInterface.DLLvgsSetSimulatedWeight(id, articulationBase.m_simulatedWeight);

                    // The push axis is sent only when the articulation defines one.
                    if(articulationBase.GetPushAxis() != null)
                    {
                        Vector3 pushAxis = articulationBase.GetPushAxis().Value;
                        VG_SelectionInterface.DLLvgsSetObjectPushAxis(id, pushAxis.x, pushAxis.y, pushAxis.z);
                    }

                    vg_obj.SetObjectDiscreteStates(articulationBase);
                    if (!UnityHelper.IsActiveObject(obj))
                    {
                        m_hiddenObjectIds.Add(obj.GetInstanceID());
                    }
                }

                VG_SelectionInterface.DLLvgsSetOriginalObjectJointArticulation(id);

                nint defaultTransformData = VG_TransformDataHelper.CreateDefaultTransformData();
                // A temporary transform data receives the limited pose; it is deleted whether or
                // not limiting succeeded.
                if (VG_SelectionInterface.DLLvgsLimitObjectJoint(id, defaultTransformData) == VG_ReturnCode.SUCCESS)
                {
                    Matrix4x4 limitedMatrix = UnityHelper.ToMatrix(VG_SelectionInterface.DLLvgsTransformDataGetMatrix(defaultTransformData));

                    // SetLocalPositionAndRotation applies the limited pose relative to the parent
                    // transform.
                    vg_obj.m_transform.SetLocalPositionAndRotation(limitedMatrix.ToPosition(), limitedMatrix.ToQuaternion());
                }
                VG_SelectionInterface.DLLvgsTransformDataDelete(defaultTransformData);

                vg_obj.FillJointConfig();
                // The cache copy is taken after FillJointConfig so it matches the configuration
                // just read.
                vg_obj.m_VGArticulationPropertyCache.CopyFrom(vg_obj.m_jointConfig);
                vg_obj.SetObjectPhysical();
            }

            SetHiddenObjects();

            return ReturnCodeInternal.SUCCESS;
        }

        /// <summary>
        /// Sends the full hidden set each time. An empty set goes as a null pointer with count 0;
        /// otherwise the IDs are copied into an array kept pinned in m_hiddenObjectIdsHandle. The
        /// library's return code is passed back.
        /// </summary>
        internal VG_IReturnCode SetHiddenObjects()
        {
            if (m_hiddenObjectIds.Count == 0)
            {
                return VG_SelectionInterface.DLLvgsSetHiddenObjects(System.IntPtr.Zero, 0);// hidden object ids
            }

            List<int> hiddenArray = new List<int>();
            foreach (int hiddenObject in m_hiddenObjectIds)
            {
                hiddenArray.Add(hiddenObject);
            }
            m_hiddenObjectIdsHandle = new HandleHelper<int>(hiddenArray.ToArray());

            return VG_SelectionInterface.DLLvgsSetHiddenObjects(m_hiddenObjectIdsHandle.ptr, (uint)m_hiddenObjectIdsHandle.count);// hidden object ids
        }

        /// <summary>
        /// The selection-weight event fires only when the library accepted the new hidden set.
        /// </summary>
        internal void AddHiddenObject(Transform obj)
        {
            m_hiddenObjectIds.Add(obj.GetInstanceID());
            if (SetHiddenObjects() == VG_IReturnCode.SUCCESS)
            {
                VG_Controller.GetObjectSelectionWeight(obj, out float weight);
                VG_Controller.OnObjectSelectionWeightChanged.Invoke(obj, weight);
            }
        }

        /// <summary>
        /// With invokeWeightChange false, the set is still updated and resent, but no event is
        /// raised.
        /// </summary>
        internal void RemoveHiddenObject(Transform obj, bool invokeWeightChange)
        {
            m_hiddenObjectIds.Remove(obj.GetInstanceID());
            if (SetHiddenObjects() == VG_IReturnCode.SUCCESS)
            {
                if(invokeWeightChange)
                {
                    //invalidates references, send update
                    VG_Controller.GetObjectSelectionWeight(obj, out float weight);
                    VG_Controller.OnObjectSelectionWeightChanged.Invoke(obj, weight);
                }
            }
        }

        /// <summary>
        /// Splits active registered objects into those within range 0.1 of a hand and, failing
        /// that, those whose transform hasChanged, so an object near a hand never appears in the
        /// moving list. The in-range IDs go to the library only when there are any. Each object in
        /// both lists is then sent together with its registered ancestors, and m_sentObjectIds
        /// ensures every ID goes out at most once per call.
        /// </summary>
        internal VG_ReturnCode SetHiddenAndCloseObjects()
        {
            m_inHandRangeObjectIds.Clear();
            m_movingObjectIds.Clear();

            VG_Object vg_obj;
            foreach(int objectID in m_objectIDs) // O(n)
            {
                vg_obj = m_objects[objectID];
                if(!UnityHelper.IsActiveObject(vg_obj.m_transform)) // active object
                {
                    continue;
                }
                if(vg_obj.InRangeOfHand(0.1f)) // objects close to hand
                {
                    m_inHandRangeObjectIds.Add(objectID);
                }else if(vg_obj.m_transform.hasChanged) // objects that changed position
                {
                    m_movingObjectIds.Add(objectID);
                }
            }
            if(m_inHandRangeObjectIds.Count > 0)
            {
                m_inHandRangeObjectIdsHandle = new HandleHelper<int>(m_inHandRangeObjectIds.ToArray());
                VG_SelectionInterface.DLLvgsSetObjectsInHandRange(m_inHandRangeObjectIdsHandle.ptr, (uint)m_inHandRangeObjectIdsHandle.count);
            }

            m_sentObjectIds.Clear();
            // Union yields each ID once, with in-range IDs first.
            foreach (int currentObjectId in m_inHandRangeObjectIds.Union(m_movingObjectIds)) // O(n) and O(m) and O(n+m)
            {
                // only send ancestral transformdata if any child is in range -> avoids sending the tree of the avatar to the library
                CheckAndRegisterAncestors(currentObjectId);
                m_curObjectAncestors.Clear();
                // The list runs root first, so a parent's transform data is sent before its
                // children's.
                RetrieveAncestorsRecursively(m_objects[currentObjectId].m_transform, ref m_curObjectAncestors);
                foreach(int objectID in m_curObjectAncestors)
                {
                    if(!m_sentObjectIds.Contains(objectID))
                    {
                        m_sentObjectIds.Add(objectID);
                        m_objects[objectID].SendToLibrary(false);
                    }
                }
            }

            return VG_ReturnCode.SUCCESS;
        }

        /// <summary>
        /// Builds the chain root first by recursing before adding. It stops at the first
        /// unregistered transform, so for A/B/C with B unregistered, a call on C yields only C.
        /// </summary>
        private void RetrieveAncestorsRecursively(Transform obj, ref List<int> ancestors)
        {
            int id = obj.GetInstanceID();

            if (m_objects.ContainsKey(id) == false)
            {
                return;
            }

            if (obj.parent != null)
                RetrieveAncestorsRecursively(obj.parent, ref ancestors);

            ancestors.Add(id);
        }

        /// <summary>
        /// Checks only the direct parent. If that parent is unregistered, it and any unregistered
        /// ancestors above it are added and sent through online registration; they are not hashed
        /// or configured like objects from RegisterObjectRig.
        /// </summary>
        internal void CheckAndRegisterAncestors(int objectID)
        {
            Transform parent = m_objects[objectID].m_transform.parent;
            if (parent != null)
            {
                if (!TryGetObject(parent.GetInstanceID(), out VG_Object _))
                {
                    // new parent
                    List<int> new_objects = new List<int>();
                    RegisterObjectRecursively(parent, ref new_objects);

                    // register parents
                    nint[] vgTransformDataArray = new nint[new_objects.Count];
                    // Every ID in new_objects was just added, so each lookup succeeds and ix ends
                    // at the array length.
                    int ix = 0;

                    foreach (int newObjectId in new_objects)
                    {
                        if (TryGetObject(newObjectId, out VG_Object newObject))
                        {
                            vgTransformDataArray[ix] = newObject.m_transformData;
                            ix++;
                        }
                    }
                    HandleHelper<nint> vgTransformDataList = new HandleHelper<nint>(vgTransformDataArray);
                    VG_SelectionInterface.DLLvgsRegisterObjectsOnline(vgTransformDataList.ptr, (uint)vgTransformDataList.count);
                }
            }
        }

        /// <summary>
        /// Removes the ID from both the list and the dictionary so that iteration in
        /// SetHiddenAndCloseObjects and lookups stay in step.
        /// </summary>
        internal void RemoveObject(int id)
        {
            m_objectIDs.Remove(id);
            m_objects.Remove(id);
        }

        /// <summary>
        /// Deletes the native transform data of every registered object before dropping the
        /// entries; the hidden set and the transform container are kept.
        /// </summary>
        public void Clear()
        {
            foreach(VG_Object vg_object in m_objects.Values)
            {
                VG_SelectionInterface.DLLvgsTransformDataDelete(vg_object.m_transformData);
            }
            m_objects.Clear();
            m_objectIDs.Clear();
            m_unbakedObjects.Clear();
        }
    }
}
