/*
 * Wraps raw buffers in three usages: dynamic for CPU writes, immutable with fixed initial data,
 * and default-usage writeable. It also provides the shader-resource and unordered-access views
 * over them. Each owner registers its buffer with a ResourceTracker and unregisters it on Dispose.
 * The extension methods pass that same tracker to new views, which register themselves as views. A
 * read view needs the raw-view option plus the shader-resource bind flag, and a write view needs
 * the raw-view option plus unordered access. The RawBufferBinding given at creation therefore
 * decides which views can be acquired.
 */
using System;
using SeldaVik.Core;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11;

public sealed class DynamicRawBuffer : IDisposable
{
    private readonly ResourceTracker resourceTracker;
    
    private Buffer buffer;

    /// <summary>
    /// Lets the extension methods give views the tracker that owns the buffer.
    /// </summary>
    internal ResourceTracker ResourceTracker => resourceTracker;

    public DynamicRawBuffer(Device device, ResourceTracker resourceTracker, int size, RawBufferBinding binding)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        if (size <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(size), "must be greater than 0");
        }

        // Dynamic usage gives the description CPU write access, and the size is padded to a
        // multiple of 4.
        BufferDescription desc = BufferDescriptionUtilities.DefaultRawBuffer(size, binding, ResourceUsage.Dynamic);

        this.resourceTracker = resourceTracker;

        buffer = new Buffer(device, desc);
        this.resourceTracker.Register(buffer);
    }

    public IntPtr NativePointer => buffer.NativePointer;

    public void Dispose()
    {
        resourceTracker.UnRegister(buffer);
        Utilities.SafeDispose(ref buffer);
    }

    public static implicit operator Buffer(DynamicRawBuffer buffer)
    {
        return buffer.buffer;
    }
}

public sealed class ImmutableRawBuffer : IDisposable
{
    private readonly ResourceTracker resourceTracker;
        
    private Buffer buffer;

    internal ResourceTracker ResourceTracker => resourceTracker;

    public ImmutableRawBuffer(Device device, ResourceTracker resourceTracker, IntPtr initialData, int size, RawBufferBinding binding)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        if (size <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(size), "must be greater than 0");
        }

        if (initialData == IntPtr.Zero)
        {
            throw new ArgumentException(nameof(initialData), "Data must be provided for immutable resources");
        }

        // Immutable usage filled from caller data, with no CPU access set.
        BufferDescription desc = BufferDescriptionUtilities.DefaultRawBuffer(size, binding, ResourceUsage.Immutable);

        this.resourceTracker = resourceTracker;
        
        buffer = new Buffer(device, initialData, desc);
        this.resourceTracker.Register(buffer);
    }
        
    public void Dispose()
    {
        resourceTracker.UnRegister(buffer);
        Utilities.SafeDispose(ref buffer);
    }

    public static implicit operator Buffer(ImmutableRawBuffer buffer)
    {
        return buffer.buffer;
    }
}

public static class RawBufferExtensionMethods
{
    /// <summary>
    /// Each call creates a new view that the caller must dispose. The implicit conversion supplies
    /// the underlying Buffer.
    /// </summary>
    public static RawBufferReadView AcquireReadView(this DynamicRawBuffer rawBuffer)
    {
        return new RawBufferReadView(rawBuffer, rawBuffer.ResourceTracker);
    }

    public static RawBufferReadView AcquireReadView(this ImmutableRawBuffer rawBuffer)
    {
        return new RawBufferReadView(rawBuffer, rawBuffer.ResourceTracker);
    }

    /// <summary>
    /// WriteableRawBuffer is the only buffer type here with both read and write view methods.
    /// </summary>
    public static RawBufferReadView AcquireReadView(this WriteableRawBuffer rawBuffer)
    {
        return new RawBufferReadView(rawBuffer, rawBuffer.ResourceTracker);
    }        

    public static RawBufferWriteView AcquireWriteView(this WriteableRawBuffer rawBuffer)
    {
        return new RawBufferWriteView(rawBuffer, rawBuffer.ResourceTracker);
    }
}

/// <summary>
/// Shader-resource view that reads a buffer as 32-bit words. It holds its own COM reference to the
/// buffer and releases it on Dispose.
/// </summary>
public sealed class RawBufferReadView : IDisposable
{
    private ResourceTracker resourceTracker;

    private Buffer parentBuffer;
        
    private ShaderResourceView view;
        
    /// <summary>
    /// Rejects buffers that cannot take a raw shader view before any native object is created.
    /// </summary>
    private void Validate(Buffer buffer)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(nameof(buffer));
        }

        BufferDescription desc = buffer.Description;

        if (!desc.OptionFlags.HasFlag(ResourceOptionFlags.BufferAllowRawViews))
        {
            throw new ArgumentException(nameof(buffer), "Buffer is not a raw buffer");
        }

        if (!desc.BindFlags.HasFlag(BindFlags.ShaderResource))
        {
            throw new ArgumentException(nameof(buffer), "Buffer does not have shader resource flag");
        }
    }

    public RawBufferReadView(Buffer buffer, ResourceTracker resourceTracker)
    {
        Validate(buffer);
            
        // Raw views use R32_Typeless and count elements in 32-bit words, so a 1024-byte buffer
        // gives 256 elements. Sizes from DefaultRawBuffer are multiples of 4, so the division is
        // exact for them.
        ShaderResourceViewDescription shaderResourceViewDesc = new ShaderResourceViewDescription
        {
            Format = SharpDX.DXGI.Format.R32_Typeless,
            Dimension = SharpDX.Direct3D.ShaderResourceViewDimension.ExtendedBuffer,
            BufferEx = new ShaderResourceViewDescription.ExtendedBufferResource
            {
                FirstElement = 0,
                ElementCount = buffer.Description.SizeInBytes / 4,
                Flags = ShaderResourceViewExtendedBufferFlags.Raw
            }
        };

        this.resourceTracker = resourceTracker;
            
        // QueryInterface adds a COM reference, so ParentBuffer stays usable while this view lives.
        parentBuffer = buffer.QueryInterface<Buffer>();
        view = new ShaderResourceView(buffer.Device, buffer, shaderResourceViewDesc);
        this.resourceTracker.RegisterView(view);
    }

    public ShaderResourceView View => view;

    public Buffer ParentBuffer => parentBuffer;

    /// <summary>
    /// Unregisters the view before disposing it, and releases the view before the buffer reference.
    /// </summary>
    public void Dispose()
    {
        resourceTracker.UnRegisterView(view);
        Utilities.SafeDispose(ref view);
        Utilities.SafeDispose(ref parentBuffer);
    }
}

/// <summary>
/// Unordered-access view for writing a raw buffer from shaders. Unlike the read view, it keeps no
/// reference of its own to the buffer.
/// </summary>
public sealed class RawBufferWriteView : IDisposable
{
    private ResourceTracker resourceTracker;
    
    private UnorderedAccessView view;

    private void Validate(Buffer buffer)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(nameof(buffer));
        }

        BufferDescription desc = buffer.Description;

        if (!desc.OptionFlags.HasFlag(ResourceOptionFlags.BufferAllowRawViews))
        {
            throw new ArgumentException(nameof(buffer), "Buffer is not a raw buffer");
        }

        if (!desc.BindFlags.HasFlag(BindFlags.UnorderedAccess))
        {
            throw new ArgumentException(nameof(buffer), "Buffer does not have unordered access flag");
        }
    }

    public RawBufferWriteView(Buffer buffer, ResourceTracker resourceTracker)
    {
        Validate(buffer);

        // Counts elements in 32-bit words like the read view, but an unordered-access raw view
        // uses the Buffer dimension with the Raw flag.
        var unorderedAccessViewDesc = new UnorderedAccessViewDescription
        {
            Format = SharpDX.DXGI.Format.R32_Typeless,
            Dimension = UnorderedAccessViewDimension.Buffer,
            Buffer = new UnorderedAccessViewDescription.BufferResource
            {
                FirstElement = 0,
                ElementCount = buffer.Description.SizeInBytes / 4,
                Flags = UnorderedAccessViewBufferFlags.Raw
            }
        };

        this.resourceTracker = resourceTracker;
        
        view = new UnorderedAccessView(buffer.Device, buffer, unorderedAccessViewDesc);
        this.resourceTracker.RegisterView(view);
    }

    public UnorderedAccessView View => view;

    public void Dispose()
    {
        resourceTracker.UnRegisterView(view);
        Utilities.SafeDispose(ref view);
    }
}

/// <summary>
/// Default-usage raw buffer with no CPU access. It is GPU-writable when the binding asks for stream
/// output or unordered access.
/// </summary>
public sealed class WriteableRawBuffer : IDisposable
{
    private readonly ResourceTracker resourceTracker;
    
    private Buffer buffer;

    public int Size => buffer.Description.SizeInBytes;

    internal ResourceTracker ResourceTracker => resourceTracker;

    public WriteableRawBuffer(Device device, ResourceTracker resourceTracker, int size, RawBufferBinding binding, SharpDX.DataStream initialData)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        if (size <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(size), "must be greater than 0");
        }

        BufferDescription desc = BufferDescriptionUtilities.DefaultRawBuffer(size, binding, ResourceUsage.Default);

        this.resourceTracker = resourceTracker;

        // Initial data is optional here, unlike in the immutable buffer; without it the buffer
        // starts with no supplied contents.
        if (initialData != null)
        {
            buffer = new Buffer(device, initialData, desc);
        }
        else
        {
            buffer = new Buffer(device, desc);
        }
        this.resourceTracker.Register(buffer);
    }
        
    public void Dispose()
    {
        resourceTracker.UnRegister(buffer);
        Utilities.SafeDispose(ref buffer);
    }

    public static implicit operator Buffer(WriteableRawBuffer buffer)
    {
        return buffer.buffer;
    }
}
