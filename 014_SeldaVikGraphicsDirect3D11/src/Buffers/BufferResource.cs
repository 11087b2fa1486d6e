/*
 * Registers a Direct3D 11 buffer with a resource tracker on construction and, on Dispose,
 * unregisters it before releasing it.
 */
using System;
using SharpDX.Direct3D11;
using SeldaVik.Core;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11.Buffers;

public sealed class BufferResource : IDisposable
{
    private ResourceTracker? resourceTracker;
    private Buffer? buffer;

    public BufferResource(Buffer buffer, ResourceTracker resourceTracker)
    {
        this.buffer = buffer;
        this.resourceTracker = resourceTracker;

        this.resourceTracker.Register(this.buffer, "");
    }

    public void Dispose()
    {
        // Unregistering must come first, because SafeDispose releases the buffer and sets the
        // field to null.
        resourceTracker!.UnRegister(buffer!);
        Utilities.SafeDispose(ref buffer);
    }
}
