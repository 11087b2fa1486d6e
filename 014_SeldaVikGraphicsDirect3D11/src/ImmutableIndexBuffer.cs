/*
 * Creates an immutable index buffer of 16- or 32-bit indices from caller memory, optionally
 * readable from shaders through a raw view. The stored index format and count feed the implicit
 * conversion to IndexBufferReadView. That view covers the buffer from index 0.
 * GetNativeIndexFormat turns the format flag into the matching DXGI format.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11;

public sealed class ImmutableIndexBuffer : IDisposable
{
    private readonly ResourceTracker resourceTracker;
        
    private Buffer buffer;

    private bool largeIndexFormat;

    private int indicesCount;

    private RawBufferReadView view;

    public ImmutableIndexBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int indicesCount, bool isLargeIndexFormat, bool allowRawViewAccess = false)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        if (indicesCount <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(indicesCount), "must be greater than 0");
        }

        if (initialData == IntPtr.Zero)
        {
            throw new ArgumentException(nameof(initialData), "Data must be provided for immutable resources");
        }

        this.resourceTracker = resourceTracker;

        // Stride is 4 bytes for 32-bit indices and 2 bytes for 16-bit ones, so 1000 small indices
        // take 2000 bytes.
        int stride = isLargeIndexFormat ? 4 : 2;

        var desc = new BufferDescription
        {
            BindFlags = BindFlags.IndexBuffer,
            CpuAccessFlags = CpuAccessFlags.None,
            OptionFlags = ResourceOptionFlags.None,
            SizeInBytes = stride * indicesCount,
            StructureByteStride = stride,
            Usage = ResourceUsage.Immutable
        };

        // Raw view access needs both the shader-resource bind flag and the raw-view option, and
        // RawBufferReadView checks for both.
        if (allowRawViewAccess)
        {
            desc.BindFlags |= BindFlags.ShaderResource;
            desc.OptionFlags |= ResourceOptionFlags.BufferAllowRawViews;
        }

        this.indicesCount = indicesCount;
        largeIndexFormat = isLargeIndexFormat;
            
        buffer = new Buffer(device, initialData, desc);
        this.resourceTracker.Register(buffer);

        // The view is created only after the buffer exists. Without raw access, view stays null
        // and the conversion passes null as ShaderReadView.
        if (allowRawViewAccess)
        {
            view = new RawBufferReadView(buffer, this.resourceTracker);
        }
    }

    public void Dispose()
    {
        resourceTracker.UnRegister(buffer);
        // Releases the view before the buffer it was created on.
        Utilities.SafeDispose(ref view);
        Utilities.SafeDispose(ref buffer);
    }

    public static implicit operator Buffer(ImmutableIndexBuffer indexBuffer)
    {
        return indexBuffer.buffer;
    }

    public static implicit operator IndexBufferReadView(ImmutableIndexBuffer indexBuffer)
    {
        // Each conversion builds a new IndexBufferReadView. It refers to this object's buffer and
        // raw view instead of creating new ones.
        return new IndexBufferReadView
        {
            Buffer = indexBuffer.buffer,
            LargeIndexFormat = indexBuffer.largeIndexFormat,
            FirstIndexLocation = 0,
            IndicesView = new IndexCounterView{ IsInGpuBuffer = false, IndexCount = indexBuffer.indicesCount },
            ShaderReadView = indexBuffer.view
        };
    }
}

public static class IndexBufferReadViewExtensions
{
    public static SharpDX.DXGI.Format GetNativeIndexFormat(this IndexBufferReadView view)
    {
        // 32-bit indices map to R32_UInt and 16-bit to R16_UInt, matching the stride chosen in the
        // constructor.
        return view.LargeIndexFormat ? SharpDX.DXGI.Format.R32_UInt : SharpDX.DXGI.Format.R16_UInt;
    }
}
