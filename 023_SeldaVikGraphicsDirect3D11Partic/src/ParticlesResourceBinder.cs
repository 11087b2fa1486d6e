/*
 * Binds particle attribute buffers from a data store to shader slots as compute read views,
 * compute write views or output-merger unordered views. Every bind walks the attributes in one
 * fixed order, Position through Custom, giving each requested attribute the next free slot. The
 * layout therefore depends only on the requested flags and the start slot. Read and write results
 * record their start slot and count, so disposing them detaches exactly what was bound; the
 * combined result disposes both.
 */
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SharpDX.Direct3D11;
using System;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class ParticlesResourceBinder
    {
        private readonly IParticleDataStore particleData;
        public IParticleDataStore DataStore => particleData;

        /// <summary>
        /// Rejects a null store up front, since every bind reads its views from it.
        /// </summary>
        public ParticlesResourceBinder(IParticleDataStore particleData)
        {
            if (particleData == null)
                throw new ArgumentNullException(nameof(particleData));
            this.particleData = particleData;
        }

        public bool HasAttribute(ParticleAttribute attribute)
        {
            return particleData.HasAttribute(attribute);
        }

        /// <summary>
        /// Builds an emit result from the Position buffer's write view and the attribute the caller
        /// says it wrote; the view is always Position's, whatever attribute is passed.
        /// </summary>
        public ParticleEmitterResult GetPositionViewCounterEmitResult(ParticleAttribute writtenAttribute)
        {
            return ParticleEmitterResult.UnorderedView(particleData.GetWriteView(ParticleAttribute.Position), writtenAttribute);
        }

        /// <summary>
        /// Read and write slots are counted independently, so the same start value can be given for
        /// both.
        /// </summary>
        public ParticleReadWriteBinderResult Bind(Direct3D11GraphicsContext graphicsContext, ParticleAttribute readAttributes, int startReadSlot, ParticleAttribute writeAttributes, int startwriteSlot)
        {
            var read = BindForRead(graphicsContext, readAttributes, startReadSlot);
            var write = BindForWrite(graphicsContext, writeAttributes, startwriteSlot);
            return new ParticleReadWriteBinderResult(read, write);
        }

        /// <summary>
        /// Binds the read view of every requested attribute to the compute stage. For example,
        /// Position|Age|Mass with startSlot 2 binds Position at 2, Age at 3 and Mass at 4,
        /// returning a result for slots 2 to 4 with a count of 3. Flags outside the fixed list are
        /// not bound, and requesting nothing returns a count of 0.
        /// </summary>
        public ParticlesReadBinderResult BindForRead(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, int startSlot)
        {
            // The starting value is kept because startSlot advances with each bound attribute; the
            // difference between the two is the number bound.
            int buffercount = startSlot;
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Position, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Velocity, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Force, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Color, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Age, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Size, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Normals, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.TexCoords, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.EmitterID, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.CollisionData, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Mass, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.InitialPosition, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.TargetPosition, ref startSlot);
            AttachReadBufferInternal(graphicsContext, attributes, ParticleAttribute.Custom, ref startSlot);
            return new ParticlesReadBinderResult(graphicsContext, buffercount, startSlot - buffercount);
        }

        /// <summary>
        /// Uses the same fixed order and packing as BindForRead but binds compute write views; a
        /// shader writing Velocity and Color from slot 0 sees Velocity at 0 and Color at 1.
        /// </summary>
        public ParticlesWriteBinderResult BindForWrite(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, int startSlot)
        {
            var startSlotValue = startSlot;
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Position, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Velocity, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Force, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Color, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Age, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Size, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Normals, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.TexCoords, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.EmitterID, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.CollisionData, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Mass, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.InitialPosition, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.TargetPosition, ref startSlot);
            AttachWriteBufferInternal(graphicsContext, attributes, ParticleAttribute.Custom, ref startSlot);
            return new ParticlesWriteBinderResult(graphicsContext, startSlotValue, startSlot - startSlotValue);
        }

        /// <summary>
        /// Scratch arrays for AttachToOutputMerger, where index i holds the view and initial count
        /// for output-merger slot i.
        /// </summary>
        private UnorderedAccessView[] outputMergerWriteViews = new UnorderedAccessView[8];
        private int[] outputMergerWriteViewsCount = new int[8];

        /// <summary>
        /// Clears all 8 entries, then fills the requested attributes from startSlot in the fixed
        /// order. It applies them with the depth-stencil view in one call starting at slot 0, so
        /// array index equals slot and cleared entries leave their slots empty. Each view gets an
        /// initial count of 0.
        /// </summary>
        public void AttachToOutputMerger(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, int startSlot, DepthStencilView depthStencil)
        {
            for (int i = 0; i < outputMergerWriteViews.Length; i++)
            {
                outputMergerWriteViews[i] = null;
                outputMergerWriteViewsCount[i] = 0;
            }

            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Position, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Velocity, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Force, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Color, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Age, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Size, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Normals, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.TexCoords, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.EmitterID, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.CollisionData, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Mass, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.InitialPosition, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.TargetPosition, ref startSlot);
            AttachWriteBufferInternalToOutputMerger(graphicsContext, attributes, ParticleAttribute.Custom, ref startSlot);
            ((DeviceContext)graphicsContext).OutputMerger.SetTargets(depthStencil, 0, outputMergerWriteViews, outputMergerWriteViewsCount);
        }

        /// <summary>
        /// Binds one attribute only if it is in the requested flags and advances the slot only
        /// then, which keeps the layout packed.
        /// </summary>
        private void AttachReadBufferInternal(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, ParticleAttribute attributeToAttach, ref int slot)
        {
            if (attributes.ContainsFlags(attributeToAttach))
            {
                graphicsContext.ResourceBindings.AttachBufferReadView(particleData.GetReadView(attributeToAttach), slot++, ResourceBindingStageFlags.Compute);
        }
        }

        /// <summary>
        /// Write counterpart of AttachReadBufferInternal, using the compute write-view binding; the
        /// slot advances only when the attribute is bound.
        /// </summary>
        private void AttachWriteBufferInternal(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, ParticleAttribute attributeToAttach, ref int slot)
        {
            if (attributes.ContainsFlags(attributeToAttach))
            {
                graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(particleData.GetWriteView(attributeToAttach), slot++, -1);
            }
        }

        /// <summary>
        /// Stores rather than binds: the view goes into the scratch arrays at the current slot, and
        /// the single SetTargets call in AttachToOutputMerger applies it later.
        /// </summary>
        private void AttachWriteBufferInternalToOutputMerger(Direct3D11GraphicsContext graphicsContext, ParticleAttribute attributes, ParticleAttribute attributeToAttach, ref int slot, int initialCount = 0)
        {
            if (attributes.ContainsFlags(attributeToAttach))
            {
                outputMergerWriteViews[slot] = particleData.GetWriteView(attributeToAttach).View;
                outputMergerWriteViewsCount[slot] = initialCount;
                slot++;
        }
        }

        /// <summary>
        /// Remembers where a BindForRead started and how many views it bound; Dispose detaches that
        /// range from the compute stage and does nothing when the count is 0.
        /// </summary>
        public struct ParticlesReadBinderResult : IDisposable
        {
            private readonly Direct3D11GraphicsContext graphicsContext;
            private readonly int startSlot;
            public readonly int ResourceCount;
            public ParticlesReadBinderResult(Direct3D11GraphicsContext graphicsContext, int startSlot, int resourceCount)
            {
                this.graphicsContext = graphicsContext;
                this.startSlot = startSlot;
                this.ResourceCount = resourceCount;
            }
            public void Dispose()
            {
                if (ResourceCount > 0)
                    graphicsContext.ResourceBindings.DetachResourceReadViews(startSlot, ResourceCount, ResourceBindingStageFlags.Compute);
            }
        }

        /// <summary>
        /// Dispose detaches compute write views one slot at a time over the bound range; a count of
        /// 0 makes the loop run zero times.
        /// </summary>
        public struct ParticlesWriteBinderResult : IDisposable
        {
            private readonly Direct3D11GraphicsContext graphicsContext;
            private readonly int startSlot;
            public readonly int ResourceCount;
            public ParticlesWriteBinderResult(Direct3D11GraphicsContext graphicsContext, int startSlot, int resourceCount)
            {
                this.graphicsContext = graphicsContext;
                this.startSlot = startSlot;
                this.ResourceCount = resourceCount;
            }
            public void Dispose()
            {
                for (int i = startSlot; i < startSlot + ResourceCount; i++)
                {
                    graphicsContext.ResourceBindings.DetachComputeResourceWriteView(i);
                }
            }
        }

        /// <summary>
        /// Holds both results from Bind; Dispose releases the read views first, then the write
        /// views.
        /// </summary>
        public struct ParticleReadWriteBinderResult : IDisposable
        {
            public readonly ParticlesReadBinderResult readBinder;
            public readonly ParticlesWriteBinderResult writeBinder;
            public ParticleReadWriteBinderResult(ParticlesReadBinderResult readBinder, ParticlesWriteBinderResult writeBinder)
            {
                this.readBinder = readBinder;
                this.writeBinder = writeBinder;
            }

            public void Dispose()
            {
                readBinder.Dispose();
                writeBinder.Dispose();
            }
        }

    }

}
