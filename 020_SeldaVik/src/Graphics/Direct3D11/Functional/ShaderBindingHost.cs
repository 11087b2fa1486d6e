/*
 * Maps selected shader resources, samplers and constant variables to their bind points so that
 * values can be bound or written by name. The constructor records slots for read-mode resources
 * whose names are in the injected list. It also creates one dynamic constant buffer for each
 * reflected buffer that holds any injected variable. Callers bind views and samplers, write
 * variables with WriteVariable, then call FlushConstantBuffers to flush and attach the buffers.
 * Every lookup silently ignores names the constructor did not record. The host owns the buffers it
 * created and disposes them.
 */
using SeldaVik.Core;
using SeldaVik.Core.D3DCompiler.Reflection;
using SeldaVik.Graphics.Direct3D11;
using SharpDX.Direct3D11;
using SharpDX;
using System;
using System.Collections.Generic;
using System.Linq;

namespace SeldaVik.Graphics.Direct3D11.Functional
{
    public sealed class ShaderBindingHost : IDisposable
    {
        /// <summary>
        /// Resource name to bind point, holding only read-mode, non-sampler resources whose names
        /// are in the injected list.
        /// </summary>
        private Dictionary<string, int> resourceSlots = new Dictionary<string, int>();
        /// <summary>
        /// Sampler name to bind point, filled by the same read-mode and injected-name filter as
        /// resourceSlots.
        /// </summary>
        private Dictionary<string, int> samplerSlots = new Dictionary<string, int>();
        /// <summary>
        /// Variable name to its buffer and location, covering every variable of each selected
        /// buffer, not only the injected ones.
        /// </summary>
        private Dictionary<string, ConstantBinding> constantBindings = new Dictionary<string, ConstantBinding>();

        /// <summary>
        /// Pairs a constant buffer with the location of one variable inside it, so WriteVariable
        /// needs a single lookup.
        /// </summary>
        public class ConstantBinding
        {
            public UnmanagedDynamicConstantBuffer Buffer;
            public int Location;
        }

        private UnmanagedDynamicConstantBuffer[] buffers;
        private ResourceBindingStageFlags bindingFlags = ResourceBindingStageFlags.All;

        /// <summary>
        /// Dictionary.Add throws on a repeated key, so a resource name listed twice, or a variable
        /// name shared by two selected buffers, makes construction fail.
        /// </summary>
        public ShaderBindingHost(Direct3D11GraphicsDevice graphicsDevice, ResourceBindingStageFlags bindingFlags,ShaderReflectionResult reflectionResult, List<string> injectedVariableList)
        {
            this.bindingFlags = bindingFlags;

            // Find flagged resources
            foreach (var resource in reflectionResult.ShaderResources)
            {
                if (resource.Mode == ShaderResourceMode.Read && injectedVariableList.Contains(resource.Name))
                {
                    if (resource.Kind == ShaderResourceKind.Sampler)
                    {
                        samplerSlots.Add(resource.Name, resource.BindPoint);
                    }
                    else
                    {
                        resourceSlots.Add(resource.Name, resource.BindPoint);
                    }
                }
            }

            // Find affected constant buffers            
            var bufferList = reflectionResult.ConstantsBuffers.Where(cb => cb.ContainsAnyVariable(injectedVariableList)).ToList();
            buffers = new UnmanagedDynamicConstantBuffer[bufferList.Count];

            for (int i = 0; i < buffers.Length; i++)
            {
                // Each buffer is sized to the reflected total size and keeps the reflected bind
                // slot, which FlushConstantBuffers later attaches it to.
                buffers[i] = graphicsDevice.ResourceFactory.CreateUnmanagedConstantBuffer(bufferList[i].TotalSize,bufferList[i].BindSlot, bindingFlags);
                foreach (var variable in bufferList[i].Variables)
                {
                    ConstantBinding locationBinding = new ConstantBinding()
                    {
                        Buffer = buffers[i],
                        Location = variable.Location
                    };
                    constantBindings.Add(variable.Name, locationBinding);
                }
            }
        }

        /// <summary>
        /// Uses the same slot table as the typed Bind overloads and hands the raw pointer on
        /// unchanged; an unknown name does nothing.
        /// </summary>
        public void BindResource(Direct3D11GraphicsContext graphicsContext, string name, nint nativePointer)
        {
            if (resourceSlots.ContainsKey(name))
            {
                int slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachNativeView(nativePointer, slot, bindingFlags);
            }
        }

        /// <summary>
        /// The Bind overloads differ only in the view type they pass on; each looks up the slot and
        /// does nothing for names outside resourceSlots.
        /// </summary>
        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, Texture2dReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                int slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, Texture3dReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                int slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, Texture1dReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                int slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachTextureReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, StructuredBufferReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                int slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachBufferReadView(readView, slot, bindingFlags);
            }
        }

        public void Bind(Direct3D11GraphicsContext graphicsContext, string name, RawBufferReadView readView)
        {
            if (resourceSlots.ContainsKey(name))
            {
                int slot = resourceSlots[name];
                graphicsContext.ResourceBindings.AttachBufferReadView(readView, slot, bindingFlags);
            }
        }

        /// <summary>
        /// Looks only in samplerSlots, so a sampler name sent to Bind, or a texture name sent here,
        /// is ignored.
        /// </summary>
        public void BindSampler(Direct3D11GraphicsContext graphicsContext, string name, SamplerState samplerState)
        {
            if (samplerSlots.ContainsKey(name))
            {
                int slot = samplerSlots[name];
                graphicsContext.ResourceBindings.AttachSampler(samplerState, slot, bindingFlags);
            }
        }

        /// <summary>
        /// Writes into the buffer found by name at the variable's location; FlushConstantBuffers
        /// must run afterwards for the buffer to be flushed and attached.
        /// </summary>
        public void WriteVariable<T>(string name, T value) where T : struct
        {
            if (constantBindings.ContainsKey(name))
            {
                var binding = constantBindings[name];
                binding.Buffer.Write(binding.Location, ref value);
            }
        }

        public void FlushConstantBuffers(Direct3D11GraphicsContext graphicsContext)
        {
            // Each buffer is flushed before it is attached to its reflected slot, so the attached
            // buffer carries every write made since the last flush; an empty array makes this a
            // no-op.
            foreach (var buffer in buffers)
            {
                buffer.Flush(graphicsContext);
                buffer.AttachToDefaultSlot(graphicsContext);
            }
        }

        public void Dispose()
        {
            // Disposes the buffers the constructor created, but constantBindings still points at
            // them, so the host must not be used afterwards.
            SeldaVik.Core.Utilities.SafeDisposeAll(buffers);
        }
    }
}
