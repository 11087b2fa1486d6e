/*
 * Two GPU compute helpers for particle selections. AggregateRegionSelector runs one compute pass
 * per particle region and appends that region's particles into a selection's buffer.
 * ParticleSelectionDispatcher runs a one-group compute pass that reads a selection's counter and
 * writes dispatch arguments. It then moves those arguments into an argument buffer, so Dispatch
 * can launch a group count chosen on the GPU without a CPU readback. UpdateDispatcher must run
 * before Dispatch whenever the selection's contents change.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SharpDX.Mathematics.Interop;
using System;
using System.Collections.Generic;

namespace EvveTo.Particles
{
    public class AggregateRegionSelector : IDisposable
    {
        private EffectInstance shader;

        private EffectScalarVariable startRegionVariable;
        private EffectPass pass;

        public AggregateRegionSelector(RenderDevice device, IEffectManager shaderManager)
        {
            ShaderElement element = new ShaderElement("particles.compute.selectors", "AggregateRegions");
            this.shader = shaderManager.GetInstance(device, element);
            startRegionVariable = shader.GetVariableByName("StartRegionOffset").AsScalar();
            pass = shader.GetPass(0);
        }

        public void Aggregate(RenderContext context, IEnumerable<ParticleRegionContext> regions, ParticleSelection selection)
        {
            bool first = true;
            foreach (var region in regions)
            {
                // The first region gets 0 and every later region -1. In Direct3D 11 UAV binding,
                // -1 keeps the current append count, so regions accumulate into one selection
                // instead of each overwriting the last.
                int resetFlag = first ? 0 : -1;

                startRegionVariable.Set(region.RegionStartOffset);
                region.ApplyCountBuffer(shader);

                selection.BindAppend(shader, resetFlag);
                pass.Apply(context.Context);
                // One thread per particle counted in the region's own count buffer, in groups of
                // 64.
                region.DispatchAll(context, 64);

                // Compute-stage bindings are cleared after each region, before the next region
                // binds its own buffers.
                context.CleanUpCS();

                first = false;
            }
        }

        public void Dispose()
        {
            shader.Dispose();
        }
    }


    public class ParticleSelectionDispatcher : IDisposable
    {
        private readonly EffectInstance shader;

        private DispatchIndirectBuffer dispatchBuffer;

        public ParticleSelectionDispatcher(RenderDevice device, IEffectManager shaderManager)
        {
            ShaderElement element = new ShaderElement("particles.compute.selectors", "SelectionDispatch");
            shader = shaderManager.GetInstance(device, element);
            dispatchBuffer = new DispatchIndirectBuffer(device);
        }

        public void UpdateDispatcher(RenderContext context, ParticleSelection selection, int groupSize)
        {
            selection.BindCounter(shader);
            shader.SetByName("requiredThreadGroup", groupSize);
            shader.SetBySemantic("RWDISPATCHBUFFER", dispatchBuffer.WriteBuffer.UnorderedView);

            shader.ApplyPass(context, 0);

            // A single thread group is enough because the shader only turns one counter value into
            // one set of dispatch arguments.
            context.Context.Dispatch(1, 1, 1);
            context.CleanUpCS();

            // The arguments written through the UAV are moved into ArgumentBuffer, which Dispatch
            // reads.
            dispatchBuffer.UpdateArgumentBuffer(context);
        }

        public void Dispatch(RenderContext context)
        {
            context.Context.DispatchIndirect(dispatchBuffer.ArgumentBuffer, 0);
        }

        public void Dispose()
        {
            shader.Dispose();
            dispatchBuffer.Dispose();
        }
    }
}
