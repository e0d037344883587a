/*
 * Locates and loads the native selection library, and copies data into and out of unmanaged memory
 * for it. MachineHelper turns a hint into a platform-specific file name and returns the first
 * plugin folder that holds that file. The two loader classes wrap kernel32 and libdl behind
 * IDllLoadUtils, so callers load a library, resolve symbols and free it the same way on either
 * platform. ConversionHelper moves strings and byte arrays to and from blocks allocated with
 * AllocCoTaskMem.
 */
using ElleRel.Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine;
using ElleRel.Core;
using Object = System.Object;
using UnityEngine.Assertions;

namespace ElleRel.Helpers
{
    /// <summary>
    /// Common logic to determine the dlls to load.
    /// </summary>
    internal class MachineHelper
    {
        public static bool IsLinux()
        {
            // MacOSX counts as Unix here too, so on both platforms GetDllName picks the .so name.
            switch (System.Environment.OSVersion.Platform)
            {
                case PlatformID.Unix:
                case PlatformID.MacOSX:
                case (PlatformID)128:  // legacy Mono value for Unix
                    return true;
                default:
                    return false;
            }
        }

        internal static string GetDllName(string dllHint)
        {
            // The match is case-sensitive, and only hints containing "selection" map to a file.
            // Any other hint gives an empty name, which GetDllPath then cannot find, so it logs
            // its warning.
            if (dllHint.Contains("selection"))
            {
                if (IsLinux())
                {
                    return "libellerel-selection.so";
                }
                else
                {
                    return "ellerel-selection.dll";
                }
            }
            return "";
        }

        internal static string GetDllPath(string dllHint)
        {
            // The result is the matching folder, with its trailing slash, not the full file path.
            // It is empty when no folder matches.
            string res = "";
            string dllName = GetDllName(dllHint);
            List<string> folders = new List<string>();
            folders.Add(Application.dataPath + "/Plugins/");  // Unity 2022/2023
            folders.Add(Application.dataPath + "/Plugins/x86_64/");  // ElleRel
            folders.Add(Application.dataPath + "/Plugins/Android/");  // Quest
            folders.Add(Application.dataPath + "/ThirdParty/ElleRel/Plugins/x86_64/");  // ElleRel
            folders.Add(System.IO.Path.GetDirectoryName(Application.dataPath) + "/lib/arm/");
            folders.Add(System.IO.Path.GetDirectoryName(Application.dataPath) + "/lib/arm64/");

            // Folders are tried in list order and the first one holding the file wins, so a copy
            // in Plugins/ shadows one in Plugins/x86_64/.
            foreach (string path in folders)
            {
                if (System.IO.File.Exists(path + dllName))
                {
                    res = path;
                    break;
                }
            }
            if (res == "")
            {
                VG_Debug.LogWarning("Could not find " + dllName + " in any common plugin folder.");
            }
            return res;
        }
    }

    /// <summary>
    /// These are explicit interface implementations, so the wrappers are reachable only through an
    /// IDllLoadUtils reference. Each one forwards straight to the kernel32 import of the same name.
    /// </summary>
    internal class DllLoadUtilsWindows : IDllLoadUtils
    {
        [DllImport("kernel32")]
        private static extern IntPtr LoadLibrary(string fileName);
        nint IDllLoadUtils.LoadLibrary(string fileName)
        {
            return LoadLibrary(fileName);
        }
        [DllImport("kernel32.dll")]
        private static extern IntPtr GetProcAddress(IntPtr handle, string procedureName);
        nint IDllLoadUtils.GetProcAddress(nint dllHandle, string name)
        {
            return GetProcAddress(dllHandle, name);
        }
        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern int FreeLibrary(IntPtr handle);
        int IDllLoadUtils.FreeLibrary(nint handle)
        {
            return FreeLibrary(handle);    
        }
    }

    internal class DllLoadUtilsLinux : IDllLoadUtils
    {
        /// <summary>
        /// RTLD_NOW makes dlopen resolve every symbol at load time, so a missing dependency shows
        /// up as a null handle from LoadLibrary.
        /// </summary>
        const int RTLD_NOW = 2; // for dlopen's flags 
        [DllImport("dl")]
        static extern IntPtr dlopen(String fileName, int flags);
        public IntPtr LoadLibrary(string fileName)
        {
            return dlopen(fileName, RTLD_NOW);  
        }

        [DllImport("dl")]
        static extern IntPtr dlsym(IntPtr handle, String symbol);
        public IntPtr GetProcAddress(nint dllHandle, string name)
        {
            // try get often fails, so we need to reset the error
            dlerror();
            // A null result from dlsym can be a valid symbol value, so success is judged by
            // dlerror instead. A non-null message means this lookup failed, and the method throws.
            IntPtr res = dlsym(dllHandle, name);
            IntPtr errPtr = dlerror();
            if (errPtr != IntPtr.Zero)
            {
                throw new Exception("dl sym: " + Marshal.PtrToStringAnsi(errPtr));
            }
            return res;
        }

        [DllImport("dl")]
        static extern int dlclose(IntPtr handle);
        public int FreeLibrary(nint handle)
        {
            return dlclose(handle);
        }

        [DllImport("dl")]
        private static extern IntPtr dlerror();
    }

    internal class ConversionHelper
    {
        public static bool IsAlphaNum(string str)
        {
            if (string.IsNullOrEmpty(str))
                return false;

            // Letters and digits follow Char.IsLetterOrDigit, which includes non-ASCII ones, and
            // '_' and '-' are also allowed. "cup_01-b" passes, while "my cup" fails on the space.
            return !str.Any(c => !Char.IsLetterOrDigit(c) && c != '_' && c != '-');
        }

        public static IntPtr StringToByteArray(string s, bool clean = false)
        {
            if (clean)
            {
                s = s.GetDisplayName();
                if (!ConversionHelper.IsAlphaNum(s))
                {
                    VG_Debug.LogWarning("Non-alphanumeric name " + s + ". This will be renamed to [unknown].");
                    s = "unknown";  // empty string leads to error
                }
            }
            // Each char is cast to one byte, which keeps only its low 8 bits, and a zero byte is
            // appended. For example, "ab" becomes the three bytes 0x61 0x62 0x00.
            byte[] arr = new byte[s.Length + 1];
            char[] cs = s.ToCharArray();
            for (int i = 0; i < s.Length; ++i)
            {
                arr[i] = (byte)cs[i];
            }
            arr[s.Length] = 0;  // terminate.
            // The caller owns this block and must release it with Marshal.FreeCoTaskMem.
            IntPtr pnt = System.Runtime.InteropServices.Marshal.AllocCoTaskMem(s.Length + 1);
            Marshal.Copy(arr, 0, pnt, s.Length + 1);

            // Reading the bytes back as ANSI and comparing them with s logs an error whenever the
            // copy did not reproduce the string, for example with an embedded '\0'.
            if (s != Marshal.PtrToStringAnsi(pnt))
            {
                VG_Debug.LogError("StringToByteArray " + s + " != " + Marshal.PtrToStringAnsi(pnt) + ": " + new string(cs));
            }
            return pnt;
        }

        /// <summary>
        /// Copies the array as-is, with no terminator added. The caller owns the returned block.
        /// </summary>
        public static IntPtr ByteArrayToPtr(byte[] b)
        {
            IntPtr ptr = Marshal.AllocCoTaskMem(b.Length);
            Marshal.Copy(b, 0, ptr, b.Length);
            return ptr;
        }

        public static byte[] PtrToByteArray(System.IntPtr p, int size)
        {
            byte[] b = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(p, b, 0, size);
            return b;
        }
        /// <summary>
        /// Reads exactly size bytes and widens each one to a char, so zero bytes stay in the result
        /// instead of ending it. For example, 0x41 0x00 gives "A\0", with length 2.
        /// </summary>
        public static string IntPtrToString(System.IntPtr p, int size)
        {
            byte[] b = new byte[size];
            System.Runtime.InteropServices.Marshal.Copy(p, b, 0, size);
            System.Text.StringBuilder builder = new System.Text.StringBuilder("");
            for (int i = 0; i < b.Length; i++)
            {
                builder.Append((char)b[i]);
            }
            return builder.ToString();
        }

        /// <summary>
        /// Only allocates num + 1 uninitialized bytes, which is room for num characters and a
        /// terminator.
        /// </summary>
        public static IntPtr StringToByteArray(int num)
        {
            return System.Runtime.InteropServices.Marshal.AllocCoTaskMem(num + 1);
        }

        public static List<T> InitList<T>(int count, T initValue)
        {
            // Every element is the same initValue, so for a reference type the list holds count
            // references to one object.
            return Enumerable.Repeat<T>(initValue, count).ToList();
        }
    }
}
