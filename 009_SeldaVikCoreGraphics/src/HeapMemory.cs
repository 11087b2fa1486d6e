using System;
using System.Runtime.InteropServices;

namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// A block of unmanaged memory of a fixed size, taken from the process heap at construction and
    /// given back on Dispose. The content starts zeroed.
    /// </summary>
    public sealed class HeapMemory : IDisposable
    {
        IntPtr dataPointer;

        public HeapMemory(int sizeInBytes)
        {
            if (sizeInBytes < 0)
                throw new ArgumentOutOfRangeException(nameof(sizeInBytes));
            Capacity = sizeInBytes;
            // A zero size still gets a valid block, so DataPointer is never zero before Dispose.
            dataPointer = Marshal.AllocHGlobal(Math.Max(sizeInBytes, 1));
            SharpDX.Utilities.ClearMemory(dataPointer, 0, Math.Max(sizeInBytes, 1));
        }

        public int Capacity { get; }

        public IntPtr DataPointer => dataPointer;

        public void Dispose()
        {
            if (dataPointer != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(dataPointer);
                dataPointer = IntPtr.Zero;
            }
        }
    }
}
