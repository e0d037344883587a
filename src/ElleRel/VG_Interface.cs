using System.Runtime.InteropServices;
using UnityEngine;
using ElleRel.ClientInterface;

namespace ElleRel
{
    /// <summary>
    /// Class to store all the delegate functions called by Selection.dll.
    /// </summary>
    internal class VG_Interface
    {
        /// <summary>
        /// Static flag read by other code to choose the native import path.
        /// </summary>
        internal static bool UseDllImport = true;

        /// <summary>
        /// Cdecl matches the calling convention expected by the native library that invokes this
        /// delegate.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        internal delegate void DebugDelegate(string str);
    }
}
