/*
 * Keeps the particle emit counter on the GPU as one EmitData element and turns it into indirect
 * dispatch arguments, so compute passes can size themselves to the particle count without a CPU
 * readback. Each call that changes the counter runs one single-group dispatch of a named technique
 * against emitBuffer and then calls UpdateInternal. UpdateInternal copies the record into the
 * constant buffer exposed as EmitDataBuffer and rebuilds the default 64-thread dispatch arguments.
 * Emitter results arrive through the IParticleEmitterResultHandler methods; a DidNotRun result
 * leaves the counter as it was.
 */
using System;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;

namespace EvveTo.Particles
{
    public class IndirectParticleCountManager : IParticleCountManager, IDisposable, IParticleEmitterResultHandler
    {
        public const int ConstantBufferDefaultSlot = 12;

        private readonly RenderDevice device;
        /// <summary>
        /// Constant-buffer copy of the emit record, refreshed by CopyResource in UpdateInternal and
        /// handed out through EmitDataBuffer for shaders that read cbEmitData.
        /// </summary>
        private ConstantBuffer<EmitData> cbEmitBuffer;
        /// <summary>
        /// One-element writable structured buffer holding the counter state; every technique in
        /// this class reads or writes it.
        /// </summary>
        private DX11StructuredBuffer emitBuffer;
        private EffectInstance effect;

        /// <summary>
        /// Indirect arguments for 64-thread groups, rebuilt after every counter change so
        /// DispatchAll with the default size can use them directly.
        /// </summary>
        private DispatchIndirectBuffer indirectDispatcher;

        /// <summary>
        /// Rebuilt on every DispatchThisFrameEmit call with the GenerateDispatchCallThisFrame
        /// technique.
        /// </summary>
        private DispatchIndirectBuffer thisFrameDispatch;

        /// <summary>
        /// Rebuilt on each DispatchAll call whose group size is not 64, so the default arguments in
        /// indirectDispatcher are left alone.
        /// </summary>
        private DispatchIndirectBuffer customDispatch;

        /// <summary>
        /// 16-byte raw buffer that receives one count, either a UAV hidden counter or a 4-byte
        /// slice of a caller's buffer, before the UpdateEmitCounterBuffer technique reads it.
        /// </summary>
        private DX11RawBuffer lastEmitBuffer;

        /// <summary>
        /// Releases the six GPU buffers created in the constructor; the effect instance obtained
        /// from the shader manager is not released here.
        /// </summary>
        public void Dispose()
        {
            cbEmitBuffer.Dispose();
            indirectDispatcher.Dispose();
            thisFrameDispatch.Dispose();
            customDispatch.Dispose();
            emitBuffer.Dispose();
            lastEmitBuffer.Dispose();
        }

        public IndirectParticleCountManager(RenderDevice device, IEffectManager shaderManager)
        {
            this.device = device;
            var elm = new ShaderElement("particles.compute", "ParticleCountBuffer");
            effect = shaderManager.GetInstance(device, elm);

            cbEmitBuffer = new ConstantBuffer<EmitData>(device);
            indirectDispatcher = new DispatchIndirectBuffer(device);
            thisFrameDispatch = new DispatchIndirectBuffer(device);
            customDispatch = new DispatchIndirectBuffer(device);
            emitBuffer = DX11StructuredBuffer.CreateWriteable<EmitData>(device, 1);
            lastEmitBuffer = DX11RawBuffer.CreateWriteable(device, 16, new RawBufferBindings(false, false, eRawBufferWriteMode.Default));
        }

        public SharpDX.Direct3D11.Buffer EmitDataBuffer
        {
            get { return cbEmitBuffer.Buffer; }
        }

        /// <summary>
        /// MaxParticles is passed to the shader as a float. The final UpdateInternal makes
        /// EmitDataBuffer and the default dispatch arguments match the new state; without it they
        /// would still describe the previous counter.
        /// </summary>
        public void Reset(RenderContext context, uint MaxParticles)
        {
            effect.SelectTechnique("Reset");
            effect.SetByName("resetMaxParticles", (float)MaxParticles);
            effect.SetByName("regionID", 0.0f);
            
            effect.SetBySemantic("RWPARTICLEEMITBUFFER", emitBuffer.UnorderedView);  
            effect.ApplyPass(context, 0);
            // A single thread group is enough because the technique updates one EmitData element.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            UpdateInternal(context);
        }

        public void ResetCounter(RenderContext context)
        {
            effect.SelectTechnique("ResetCounter");
            effect.SetBySemantic("RWPARTICLEEMITBUFFER", emitBuffer.UnorderedView);
            effect.SetByName("regionID", 0.0f);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            UpdateInternal(context);
        }

        public void ResetFrame(RenderContext context)
        {
            effect.SelectTechnique("ResetFrame");
            effect.SetBySemantic("RWPARTICLEEMITBUFFER", emitBuffer.UnorderedView);
            effect.SetByName("regionID", 0.0f);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            UpdateInternal(context);
        }

        /// <summary>
        /// Runs after every counter change. The requiredThreadGroup value of 64 has to match the
        /// default group size that DispatchAll checks for before it reuses indirectDispatcher.
        /// </summary>
        private void UpdateInternal(RenderContext context)
        {
            context.Context.CopyResource(emitBuffer.Buffer, cbEmitBuffer.Buffer);
            effect.SelectTechnique("GenerateDispatchCall");
            effect.SetByName("requiredThreadGroup", 64f);
            effect.SetBySemantic("PARTICLEEMITBUFFER", emitBuffer.ShaderView);
            effect.SetBySemantic("RWDISPATCHBUFFER", indirectDispatcher.WriteBuffer.UnorderedView);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            indirectDispatcher.UpdateArgumentBuffer(context);
        }

        /// <summary>
        /// Issues only the indirect dispatch, so the caller's compute shader has to be applied
        /// first. With the default 64, the arguments prepared by UpdateInternal are reused; any
        /// other size, for example 256, regenerates customDispatch with requiredThreadGroup 256 on
        /// every call.
        /// </summary>
        public void DispatchAll(RenderContext context, int groupSize = 64)
        {
            if (groupSize == 64)
            {
                context.Context.DispatchIndirect(indirectDispatcher.ArgumentBuffer, 0);
                return;
            }

            effect.SelectTechnique("GenerateDispatchCall");
            // The cast through uint means a negative size wraps, so -1 becomes 4294967295 before
            // it is converted to float.
            effect.SetByName("requiredThreadGroup", (float)(uint)groupSize);
            effect.SetBySemantic("PARTICLEEMITBUFFER", emitBuffer.ShaderView);
            effect.SetBySemantic("RWDISPATCHBUFFER", customDispatch.WriteBuffer.UnorderedView);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            customDispatch.UpdateArgumentBuffer(context);
            context.Context.DispatchIndirect(customDispatch.ArgumentBuffer, 0);
        }

        /// <summary>
        /// Rebuilds thisFrameDispatch from the current emitBuffer on every call, always with 64
        /// threads per group, and then dispatches indirectly.
        /// </summary>
        public void DispatchThisFrameEmit(RenderContext context, int groupSize = 64)
        {
            effect.SelectTechnique("GenerateDispatchCallThisFrame");
            effect.SetByName("requiredThreadGroup", 64f);
            effect.SetBySemantic("PARTICLEEMITBUFFER", emitBuffer.ShaderView);
            effect.SetBySemantic("RWDISPATCHBUFFER", thisFrameDispatch.WriteBuffer.UnorderedView);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            thisFrameDispatch.UpdateArgumentBuffer(context);
            context.Context.DispatchIndirect(thisFrameDispatch.ArgumentBuffer, 0);
        }

        
        /// <summary>
        /// Leaves the counter and the dispatch arguments unchanged when an emitter did not run.
        /// </summary>
        public void HandleDidNotRun(RenderContext context)
        {
        }

        /// <summary>
        /// The count is known on the CPU and is handed to the shader as lastEmitCount, with no
        /// buffer copy.
        /// </summary>
        public void HandleStaticResult(RenderContext context, uint elementCount)
        {
            effect.SelectTechnique("UpdateEmitCounter");
            effect.SetByName("lastEmitCount", (float)elementCount);
            effect.SetByName("regionID", 0.0f);
            effect.SetBySemantic("RWPARTICLEEMITBUFFER", emitBuffer.UnorderedView);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            UpdateInternal(context);
        }

        public void HandleUavResult(RenderContext context, UnorderedAccessView uav)
        {
            // Copies the UAV's hidden counter into the first four bytes of lastEmitBuffer entirely
            // on the GPU.
            context.Context.CopyStructureCount(lastEmitBuffer.Buffer, 0, uav);
            effect.SelectTechnique("UpdateEmitCounterBuffer");
            effect.SetBySemantic("LASTEMITBUFFER", lastEmitBuffer.ShaderView);
            effect.SetByName("regionID", 0.0f);
            effect.SetBySemantic("RWPARTICLEEMITBUFFER", emitBuffer.UnorderedView);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            UpdateInternal(context);
        }

        public void HandleBuffer(RenderContext context, SharpDX.Direct3D11.Buffer buffer, int offset)
        {
            // Selects a 4-byte box, one 32-bit value, starting at the byte offset. For example,
            // offset 8 copies bytes 8 to 12 of the source to the start of lastEmitBuffer.
            var region = new ResourceRegion(offset, 0, 0, offset + 4, 1, 1);
            context.Context.CopySubresourceRegion(buffer, 0, region, lastEmitBuffer.Buffer, 0);
            effect.SelectTechnique("UpdateEmitCounterBuffer");
            effect.SetBySemantic("LASTEMITBUFFER", lastEmitBuffer.ShaderView);
            effect.SetByName("regionID", 0.0f);
            effect.SetBySemantic("RWPARTICLEEMITBUFFER", emitBuffer.UnorderedView);
            effect.ApplyPass(context, 0);
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();
            UpdateInternal(context);
        }
    }
}
