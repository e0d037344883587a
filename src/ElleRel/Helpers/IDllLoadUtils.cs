namespace ElleRel.Helpers
{
    /// <summary>
    /// Loads a native library by path and finds its entry points, the same way on each platform.
    /// </summary>
    internal interface IDllLoadUtils
    {
        /// <summary>Returns the library handle, or 0 when it cannot be loaded.</summary>
        nint LoadLibrary(string fileName);
        /// <summary>Returns the address of the named entry point, or 0 when it is missing.</summary>
        nint GetProcAddress(nint dllHandle, string name);
        /// <summary>Releases the library; the result is the platform call's own.</summary>
        int FreeLibrary(nint handle);
    }
}
