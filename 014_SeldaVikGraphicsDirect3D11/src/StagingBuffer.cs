/*
 * Provides CPU-readable staging buffers for bringing GPU buffer contents back to the CPU.
 * CopyFromBuffer creates one matching the source buffer's size and queues a copy on the device
 * context. AcquireReadStream then maps it for reading through BufferStreamReader. Unlike the other
 * wrappers here, it does not register with a ResourceTracker.
 */
using System;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace SeldaVik.Graphics.Direct3D11;

public class StagingBuffer : IDisposable
{
    private Buffer buffer;

    public int Size => buffer.Description.SizeInBytes;

    public StagingBuffer(Device device, int size)
    {
        if (device == null)
        {
            throw new ArgumentNullException(nameof(device));
        }

        if (size < 0)
        {
            throw new ArgumentOutOfRangeException(nameof(size), "Must be greater than zero");
        }

        // With staging usage, read access and no bind flags, the buffer can only be copied into
        // and mapped, never bound.
        var desc = new BufferDescription
        {
            BindFlags = BindFlags.None,
            CpuAccessFlags = CpuAccessFlags.Read,
            OptionFlags = ResourceOptionFlags.None,
            SizeInBytes = size,
            Usage = ResourceUsage.Staging
        };

        buffer = new Buffer(device, desc);
    }

    /// <summary>
    /// Matches only the size; no data is copied.
    /// </summary>
    public static StagingBuffer FromBuffer(Buffer buffer)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(nameof(buffer));
        }
        return new StagingBuffer(buffer.Device, buffer.Description.SizeInBytes);
    }

    public static StagingBuffer CopyFromBuffer(Buffer buffer, DeviceContext deviceContext)
    {
        if (buffer == null)
        {
            throw new ArgumentNullException(nameof(buffer));
        }

        if (deviceContext == null)
        {
            throw new ArgumentNullException(nameof(deviceContext));
        }
        var copy = new StagingBuffer(buffer.Device, buffer.Description.SizeInBytes);
        // CopyResource needs equal sizes, which taking the size from the source provides. The copy
        // is queued, and a later read map waits for it.
        deviceContext.CopyResource(buffer, copy);
        return copy;
    }

    public BufferStreamReader AcquireReadStream(DeviceContext deviceContext)
    {
        return new BufferStreamReader(deviceContext, buffer);
    }

    public static implicit operator Buffer(StagingBuffer stagingBuffer)
    {
        return stagingBuffer.buffer;
    }

    public void Dispose()
    {
        buffer?.Dispose();
        buffer = null;
    }
}
