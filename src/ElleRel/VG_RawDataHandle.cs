using System;
using System.Runtime.InteropServices;

namespace ElleRel
{
    /// <summary>
    /// Internal class which manages allocation and freeing of protocol receiving buffers.
    /// In order to avoid unnecessary copying of data, the user receives direct memory
    /// pointers within this structure, rather then allocating and copying data into new structures
    /// </summary>
    internal class VG_RawDataHandle : IDisposable
    {
        /// <summary>
        /// The pinned GC handle
        /// </summary>
        public GCHandle Handle { get; private set; }

        /// <summary>
        /// The buffer used to store protocol data
        /// </summary>
        public byte[] Data { get; private set; }

        /// <summary>
        /// Pointer to the internal buffer
        /// </summary>
        public IntPtr Ptr { get { return Handle.AddrOfPinnedObject(); } }

        /// <summary>
        /// Allocates space for protocol receive buffer and pins it in memory
        /// </summary>
        /// <param name="size">Size of the buffer in bytes</param>
        public void Alloc(int size)
        {
            // A second allocation would overwrite the existing pinned handle, which could then
            // never be freed.
            if (Handle.IsAllocated)
            {
                throw new InvalidOperationException("Cannot allocate twice on the same VG_RawDataHandle object");
            }

            // A negative size throws OverflowException.
            this.Data = new byte[size];
            // Pinning stops the garbage collector from moving the array, so Ptr stays valid until
            // the handle is freed.
            this.Handle = GCHandle.Alloc(this.Data, GCHandleType.Pinned);
        }

        /// <summary>
        /// Performs dispose resource freeing
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Performs the actual resource freeing
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this.Handle.IsAllocated)
                {
                    this.Handle.Free();
                    // Resetting to default makes IsAllocated false, so a repeated Dispose does
                    // nothing and Alloc may be called again.
                    this.Handle = default(GCHandle);
                    this.Data = null;
                }
            }
        }
    }
}
