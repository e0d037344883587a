// Stand-in for the Unity engine (UnityEngine.ScriptableObject), written for this program.
using System;

namespace UnityEngine
{
    /// <summary>Data object that lives outside the scene (profiles, recordings).</summary>
    public partial class ScriptableObject : Object
    {
        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = Construct(type);
            so?.Wake();
            return so;
        }

        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));
    }
}
