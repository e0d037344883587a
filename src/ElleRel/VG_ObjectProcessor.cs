/*
 * Prepares the mesh data of one GameObject for the native library and runs a single library
 * operation on it. The base constructor leaves isValid false for objects that fail IsObject, have
 * zero lossy scale, or lack a readable, non-empty shared mesh. Otherwise it pins triangles and
 * vertices, creates transform data from the object's transform and computes the mesh hash.
 * Subclasses only override Run: the hashing one checks that the hash is nonzero, while the others
 * pass the same mesh to an OBJ export or a root box fit and map any library failure to
 * DLL_FUNCTION_FAILED. RegisterObjectMesh checks isValid before calling Run.
 */
using UnityEngine;
using ElleRel.Helpers;

namespace ElleRel
{
    internal abstract class ObjectProcessor
    {
        public bool isValid = false;
        public uint m_hash = 0;
        public VG_ReturnCode m_returnCode;
        /// <summary>
        /// Native transform data created in the constructor, carrying the object's transform and
        /// hash, and deleted in the finalizer.
        /// </summary>
        protected nint object_transform;
        protected HandleHelper<int> object_triangles;
        protected HandleHelper<Vector3> object_vertices;

        public ObjectProcessor(GameObject inputObject)
        {
            if (!UnityHelper.IsObject(inputObject.transform))
                return;

            if (inputObject.transform.lossyScale == Vector3.zero)
            {
                VG_Debug.LogError("There is zero scale for object " + inputObject.name, inputObject);
                return;
            }

            if(!inputObject.TryGetComponent(out MeshFilter filter) || filter.sharedMesh == null)
            {
                VG_Debug.LogError("There is no mesh information available for object " + inputObject.name, inputObject);
                return;
            }

            Mesh mesh = filter.sharedMesh;
            if (!mesh.isReadable)
            {
                VG_Debug.LogError("The mesh for " + inputObject.name + " (" + mesh.name + ") is not readable. Object cannot be processed.", inputObject);
                return;
            }

            if (mesh.triangles.Length == 0 || mesh.vertices.Length == 0)
            {
                VG_Debug.LogError("The mesh for " + inputObject.name + " (" + mesh.name + ") is invalid (readable: " + mesh.isReadable + ") with " + mesh.vertices.Length + " vertices and " + mesh.triangles.Length + " triangles.", inputObject);
                return;
            }

            // With denominator 3, the triangle count is the index count divided by 3, so 36
            // indices give 12 triangles; the vertex handle counts single vertices.
            object_triangles = new HandleHelper<int>(mesh.triangles, 3);
            object_vertices = new HandleHelper<Vector3>(mesh.vertices);

            object_transform = VG_TransformDataHelper.CreateDefaultTransformData();
            // The transform data is filled before hashing because it is one of the inputs passed
            // to DLLvgsGetObjectHash together with the mesh.
            VG_TransformDataHelper.FillTransformDataFromObject(object_transform, inputObject.transform, true);

            m_hash = VG_SelectionInterface.DLLvgsGetObjectHash(object_transform, object_vertices.ptr, (uint)object_vertices.count, object_triangles.ptr, (uint)object_triangles.count, 3);
            VG_SelectionInterface.DLLvgsTransformDataSetObjectHash(object_transform, m_hash);

            isValid = true;
        }

        ~ObjectProcessor()
        {
            VG_SelectionInterface.DLLvgsTransformDataDelete(object_transform);
        }

        /// <summary>
        /// The base Run only logs an error; each subclass replaces it and sets m_returnCode.
        /// </summary>
        public virtual void Run()
        {
            VG_Debug.LogError("BaseClass ObjectProcessor::Run called.");
        }
    }

    internal class ObjectProcessorForHashing : ObjectProcessor
    {
        public ObjectProcessorForHashing(GameObject inputObject) : base(inputObject)
        { }

        public override void Run()
        {
            // A hash of 0 counts as no hash.
            m_returnCode = m_hash != 0 ? VG_ReturnCode.SUCCESS : VG_ReturnCode.NO_HASH_AVAILABLE;
        }
    }

    internal class ObjectProcessorForExporting : ObjectProcessor
    {
        public ObjectProcessorForExporting(GameObject inputObject) : base(inputObject)
        {}

        public override void Run()
        {
            m_returnCode = VG_SelectionInterface.DLLvgsExportOBJ(object_transform, object_vertices.ptr, (uint)object_vertices.count, object_triangles.ptr, (uint)object_triangles.count, 3, true, true) == VG_ReturnCode.SUCCESS ? VG_ReturnCode.SUCCESS : VG_ReturnCode.DLL_FUNCTION_FAILED;
        }
    }

    internal class ObjectProcessorForFallback : ObjectProcessor
    {
        public ObjectProcessorForFallback(GameObject inputObject) : base(inputObject)
        { }

        public override void Run()
        {
            m_returnCode = VG_SelectionInterface.DLLvgsFitRootBoxForUnbakedObject(object_transform, object_vertices.ptr, (uint)object_vertices.count, object_triangles.ptr, (uint)object_triangles.count, 3, false) == VG_ReturnCode.SUCCESS ? VG_ReturnCode.SUCCESS : VG_ReturnCode.DLL_FUNCTION_FAILED;
        }
    }
}
