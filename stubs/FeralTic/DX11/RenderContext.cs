// Stand-in for FeralTic's RenderContext (the FeralTic DX11 layer, see README.md): the device
// context that work on a device's resources goes through, with the render target and render
// state stacks, and the unbinding done between passes.
using System;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;

namespace FeralTic.DX11
{
    public class RenderContext : IDisposable
    {
        public RenderContext(RenderDevice device)
        {
            Device = device;
            Context = device.Device.ImmediateContext;
            RenderTargetStack = new RenderTargetStack(this);
            RenderStateStack = new RenderStateStack(this);
        }

        public RenderDevice Device { get; private set; }

        public DeviceContext Context { get; private set; }

        public RenderTargetStack RenderTargetStack { get; private set; }

        public RenderStateStack RenderStateStack { get; private set; }

        /// <summary>Unbinds the compute shader and its resources and unordered views (the first eight slots).</summary>
        public void CleanUpCS()
        {
            Context.ComputeShader.Set(null);
            Context.ComputeShader.SetShaderResources(0, new ShaderResourceView[8]);
            Context.ComputeShader.SetUnorderedAccessViews(0, new UnorderedAccessView[8], new int[8]);
        }

        /// <summary>Unbinds the pixel shader's resources (the first eight slots).</summary>
        public void CleanUpPS()
        {
            Context.PixelShader.SetShaderResources(0, new ShaderResourceView[8]);
        }

        /// <summary>Unbinds the vertex shader's resources (the first eight slots).</summary>
        public void CleanUpVS()
        {
            Context.VertexShader.SetShaderResources(0, new ShaderResourceView[8]);
        }

        /// <summary>Unbinds the shaders of the drawing stages.</summary>
        public void ClearShaderStages()
        {
            Context.VertexShader.Set(null);
            Context.HullShader.Set(null);
            Context.DomainShader.Set(null);
            Context.GeometryShader.Set(null);
            Context.PixelShader.Set(null);
        }

        /// <summary>Unbinds the shaders of every stage.</summary>
        public void ClearPipelineStages()
        {
            ClearShaderStages();
            Context.ComputeShader.Set(null);
        }

        /// <summary>Unbinds the resources of every stage.</summary>
        public void CleanUpPipelineResources()
        {
            CleanUpVS();
            CleanUpPS();
            CleanUpCS();
        }

        /// <summary>Enough groups of groupSize threads along X to cover count elements.</summary>
        public void DispatchX(int count, int groupSize)
        {
            Context.Dispatch((count + groupSize - 1) / groupSize, 1, 1);
        }

        /// <summary>Enough groups of groupSizeX by groupSizeY threads to cover countX by countY elements.</summary>
        public void DispatchXY(int countX, int groupSizeX, int countY, int groupSizeY)
        {
            Context.Dispatch((countX + groupSizeX - 1) / groupSizeX, (countY + groupSizeY - 1) / groupSizeY, 1);
        }

        public void BindConstantBufferToAllStages(Buffer buffer, int slot)
        {
            Context.VertexShader.SetConstantBuffer(slot, buffer);
            Context.HullShader.SetConstantBuffer(slot, buffer);
            Context.DomainShader.SetConstantBuffer(slot, buffer);
            Context.GeometryShader.SetConstantBuffer(slot, buffer);
            Context.PixelShader.SetConstantBuffer(slot, buffer);
            Context.ComputeShader.SetConstantBuffer(slot, buffer);
        }

        /// <summary>Where a device context is asked for, a RenderContext gives its own.</summary>
        public static implicit operator DeviceContext(RenderContext context)
        {
            return context.Context;
        }

        /// <summary>The immediate context is the device's, so nothing is released here.</summary>
        public void Dispose()
        {
        }
    }
}
