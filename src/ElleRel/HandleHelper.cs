/*
 * Pins a managed array, or wraps a pointer that already exists, so that its address can be passed
 * to native calls. count gives the number of element groups of size denominator, and valid is true
 * only when count is positive. Nine indices with denominator 3 give count 3; a length that does
 * not divide evenly logs an error and leaves valid false.
 */
using System;
using System.Runtime.InteropServices;

namespace ElleRel
{
    internal class HandleHelper<T>
    {
        public int count = 0;
        public bool valid = false;
        public nint ptr = IntPtr.Zero;
        private GCHandle? pinnedArray = null;

        public HandleHelper(nint _ptr, int num, int denominator = 1)
        {
            if (num % denominator != 0)
            {
                VG_Debug.LogError("HandleHelper data is not dividable by " + denominator);
                valid = false;
                return;
            }
            this.ptr = _ptr;
            this.count = num / denominator;
            valid = count > 0;
        }

        public HandleHelper(T[] input, int denominator = 1)
        {
            if(input.Length % denominator != 0)
            {
                VG_Debug.LogError("HandleHelper data is not dividable by " + denominator);
                valid = false;
                return;
            }

            // Pinning stops the garbage collector from moving the array while ptr is in use; the
            // finalizer releases the pin.
            pinnedArray = GCHandle.Alloc(input, GCHandleType.Pinned);
            ptr = pinnedArray.Value.AddrOfPinnedObject();
            count = input.Length / denominator;

            if (count == 0)
            {
                pinnedArray.Value.Free();
                pinnedArray = null;
            }

            valid = count > 0;
        }

        ~HandleHelper()
        {
            if(pinnedArray != null)
                pinnedArray.Value.Free();
        }

    }
}
