// Stand-in for Unity engine attributes (UnityEngine) used by the ElleRel layer, written for this
// program. They only mark fields and classes for Unity's Inspector; nothing reads them here.
using System;

namespace UnityEngine
{
    /// <summary>Keeps a serialized field out of the Inspector.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class HideInInspector : Attribute
    {
    }

    /// <summary>Shows an array or list field without reordering handles.</summary>
    [AttributeUsage(AttributeTargets.Field)]
    public sealed class NonReorderableAttribute : Attribute
    {
    }

    /// <summary>Gives a class the URL of its documentation page.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public class HelpURLAttribute : Attribute
    {
        public HelpURLAttribute(string url)
        {
            URL = url;
        }

        public string URL { get; }
    }
}
