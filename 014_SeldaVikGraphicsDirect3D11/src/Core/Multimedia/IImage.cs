using System;

namespace SeldaVik.Core.Multimedia
{
    /// <summary>
    /// A decoded image in memory: its layout and a pointer to its first row.
    /// </summary>
    public interface IImage
    {
        ImageDescriptor Descriptor { get; }
        IntPtr DataPointer { get; }
    }
}
