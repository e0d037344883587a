// Stand-in for the Unity engine's Application and SystemInfo (UnityEngine), written for this
// program: the player runs from the host's output folder on the machine it is started on.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace UnityEngine
{
    public static partial class Application
    {
        /// <summary>The player's data folder: the folder the program runs from, without a trailing separator.</summary>
        public static string dataPath => Path.TrimEndingDirectorySeparator(AppContext.BaseDirectory);

        /// <summary>True while the player runs, which is always the case in the host.</summary>
        public static bool isPlaying => true;
    }

    public static partial class SystemInfo
    {
        /// <summary>Name and version of the operating system the player runs on.</summary>
        public static string operatingSystem
        {
            get
            {
                if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
                {
                    return "Mac OS X " + Environment.OSVersion.Version;
                }
                return RuntimeInformation.OSDescription;
            }
        }
    }
}
