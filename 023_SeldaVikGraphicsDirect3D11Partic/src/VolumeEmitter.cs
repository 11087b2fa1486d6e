/*
 * Emits particles from the voxels of a 3D texture, either one per voxel or only for voxels a
 * filter keeps. With EmitAll set, a single direct compute pass writes particles straight into the
 * particle buffers, and the count comes from the binder's position view counter. Otherwise a
 * filter pass, picked by Comparer and by whether ColorTexture is set, writes voxel positions to a
 * counter buffer and colors to an append buffer. That count is copied into dispatchData,
 * EmitterCountBuilder turns it into dispatch arguments in the same buffer, and an indirect emit
 * pass turns the filtered voxels into particles using a table of random offsets.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class VolumeEmitter : IParticleEmitter, System.IDisposable
    {
        [StructLayout(LayoutKind.Sequential)]
        public struct filterData
        {
            public Matrix Transform;
            public Color4 Color;
            public Int3 Size;
            public float ReferenceValue;
            public Vector3 inverseSize;
            public float Tolerance;
            public int EmitterID;
        };
        [StructLayout(LayoutKind.Sequential)]
        public struct emitData
        {
            public uint EmitterOffset;
            public Vector3 defaultVelocity;
            public Color4 defaultColor;
            public float defaultSize;
            public int EmitterID;
            public uint RandomOffsetCount;
        };

        #region Internals

        Direct3D11GraphicsDevice graphicsDevice;

        public Texture3dReadView InputTexture;
        public Texture3dReadView ColorTexture;
        // shaders
        VolumeEmitterShaders shaders;
        // constant buffers
        public filterData cbFilterData;
        /// <summary>
        /// Selects the single-pass path that skips the filter, the count builder and the indirect
        /// dispatch.
        /// </summary>
        public bool EmitAll;
        public int EmitterID;
        /// <summary>
        /// Passed to the shader collection to pick the filter variant; not used on the EmitAll
        /// path.
        /// </summary>
        public VolumeEmitterShaders.Comparer Comparer;
        emitData cbEmitData;
        DynamicConstantBuffer cbufferFilter, cbufferEmit;
        //dispatches
        WriteableRawBuffer dispatchData;
        RawBufferReadView dispatchReadView;
        RawBufferWriteView dispatchWriteView;
        // working data
        StructuredBufferReadView offsetBuffer;
        EmitterCountBuilder emitCountBuilder;

        #endregion
        public int Offset { set => cbEmitData.EmitterOffset = (uint)value; }
        public string Name => "Volume";
        public bool Enabled = true;
        public int MaxEmitCount = 32;

        public VolumeEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<VolumeEmitterShaders>();
            // constant buffers
            cbufferFilter = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<filterData>();
            cbufferEmit = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<emitData>();
            // working data
            dispatchData = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(5 * 4, new RawBufferBinding(RawBufferReadFlags.ShaderView | RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.UnorderedView), null);
            dispatchReadView = dispatchData.AcquireReadView();
            dispatchWriteView = dispatchData.AcquireWriteView();
            emitCountBuilder = new EmitterCountBuilder(graphicsDevice);

            // random buffers
            cbEmitData.RandomOffsetCount = 65536;
            // Random unsigned integers with an upper bound of 30,000,000; only the read view of
            // the immutable buffer is kept.
            var offsetArray = RandomGenerator.GenerateUInt((int)cbEmitData.RandomOffsetCount, 0, 0, 30 * 1000 * 1000);
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(offsetArray, offsetArray.Length))
                offsetBuffer = buffer.AcquireReadView();
        }

        /// <summary>
        /// Releases every resource made in the constructor; InputTexture and ColorTexture belong to
        /// the caller and are not released here.
        /// </summary>
        public void Dispose()
        {
            SeldaVik.Core.Utilities.SafeDispose(ref offsetBuffer);
            SeldaVik.Core.Utilities.SafeDispose(ref emitCountBuilder);
            SeldaVik.Core.Utilities.SafeDispose(ref dispatchData);
            SeldaVik.Core.Utilities.SafeDispose(ref dispatchReadView);
            SeldaVik.Core.Utilities.SafeDispose(ref dispatchWriteView);
            SeldaVik.Core.Utilities.SafeDispose(ref cbufferFilter);
            SeldaVik.Core.Utilities.SafeDispose(ref cbufferEmit);
            graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Both paths write Color, so the emitter does not run unless the binder stores that
            // attribute.
            if (InputTexture == null || !Enabled || !emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
                return ParticleEmitterResult.DidNotRun();

            bool IsInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool IsEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Color;
            if (IsInitialPosition) attributes |= ParticleAttribute.InitialPosition;
            if (IsEmitterID) attributes |= ParticleAttribute.EmitterID;

            if (EmitAll)
            {
                // Update cb
                cbFilterData.Size = InputTexture.Size;
                // For example, a 64 by 32 by 16 volume gives inverseSize (0.015625, 0.03125,
                // 0.0625); this is float division, so a zero dimension gives infinity rather than
                // an exception.
                cbFilterData.inverseSize.X = 1f / cbFilterData.Size.X;
                cbFilterData.inverseSize.Y = 1f / cbFilterData.Size.Y;
                cbFilterData.inverseSize.Z = 1f / cbFilterData.Size.Z;
                // Set ID
                cbFilterData.EmitterID = this.EmitterID;
                // write constant buffer
                graphicsContext.WriteConstantBuffer(cbufferFilter, ref cbFilterData);
                // attach buffers
                graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferFilter, 0, ResourceBindingStageFlags.Compute);
                // Only the filter constant buffer and the volume are bound; the direct shader
                // writes through the binder's views, not through intermediate buffers.
                graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Compute);
                // get shader
                graphicsContext.SetComputeState(shaders.GetDirectEmitter(IsInitialPosition, IsEmitterID, true));

                // bind write view
                var directWriteBinder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

                // compute
                graphicsContext.DispatchXYZ( InputTexture.Size, new SharpDX.Int3(8,8,8) );

                // detach buffers
                graphicsContext.ResourceBindings.DetachResourceReadViews(0, 1, ResourceBindingStageFlags.Compute);

                // release write view
                directWriteBinder.Dispose();

                // The count is not known on the CPU, so the result is built from the counter on
                // the binder's position view.
                return emitterContext.ResourceBinder.GetPositionViewCounterEmitResult(attributes);
            }

            // Worst-case size of one element per voxel: 64 by 32 by 16 gives 32768 positions of 12
            // bytes and 32768 colors of 16 bytes. Both stay locked until the emit pass is issued.
            var voxels = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.X * InputTexture.Size.Y * InputTexture.Size.Z,
                ElementSize = 3 * sizeof(float), //float3 position
                WriteViewOption = StructuredBufferWriteViewOption.Counter
            });
            var colors = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.X * InputTexture.Size.Y * InputTexture.Size.Z,
                ElementSize = 4 * sizeof(float), // float4 color
                WriteViewOption = StructuredBufferWriteViewOption.Append
            });

            // Set ID
            cbEmitData.EmitterID = this.EmitterID;
            // Update cb
            cbFilterData.Size = InputTexture.Size;
            // These are rewritten on every call, so a newly assigned InputTexture is picked up
            // before the filter runs.
            cbFilterData.inverseSize.X = 1f / cbFilterData.Size.X;
            cbFilterData.inverseSize.Y = 1f / cbFilterData.Size.Y;
            cbFilterData.inverseSize.Z = 1f / cbFilterData.Size.Z;
            // Set ID
            cbFilterData.EmitterID = this.EmitterID;


            // write constant buffer
            graphicsContext.WriteConstantBuffer(cbufferFilter, ref cbFilterData);
            // Both constant buffers are uploaded now; the emit one is bound only when the emit
            // pass starts.
            graphicsContext.WriteConstantBuffer(cbufferEmit, ref cbEmitData);
            

            // attach buffers
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferFilter, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Compute);
            // ColorTexture is optional; the filter variant below is picked to match whether slot 1
            // was bound.
            if (ColorTexture != null) graphicsContext.ResourceBindings.AttachTextureReadView(ColorTexture, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(voxels.Resource.WriteView, 0, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(colors.Resource.WriteView, 1, 0);

            // get shader
            graphicsContext.SetComputeState(shaders.GetFilter(Comparer, ColorTexture != null));

            // compute
            graphicsContext.DispatchXYZ(InputTexture.Size, new SharpDX.Int3(8, 8, 8));

            // detach buffers
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            // Direct3D 11 will not bind one resource as both writable and readable at once, so
            // both write views are detached first. The voxel counter is then copied to byte 0 of
            // dispatchData.
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);

            // evaluated dispatch max threads
            graphicsContext.CopyStructureCount(voxels.Resource.WriteView, dispatchData, 0);

            // compute
            graphicsContext.SetComputeState(shaders.GetEmitCountBuilder());

            // evaluate count
            emitCountBuilder.Apply(graphicsContext, (uint)MaxEmitCount, 1, 128, dispatchWriteView);

            // bind write view
            var writeBinder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            // attach buffers
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferEmit, 0, ResourceBindingStageFlags.Compute);
            // Emit inputs fill slots 0 to 3, which the four-slot detach below clears; slot 0
            // replaces the volume texture from the filter pass.
            graphicsContext.ResourceBindings.AttachBufferReadView(dispatchReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(voxels.Resource.ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(colors.Resource.ReadView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(offsetBuffer, 3, ResourceBindingStageFlags.Compute);

            // get shader
            graphicsContext.SetComputeState(shaders.GetEmitter(IsInitialPosition, IsEmitterID));

            // dispatch
            graphicsContext.DispatchIndirect(dispatchData, 8);

            // detach buffers
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);
            colors.Unlock();
            // Cached buffers are unlocked only after the pass that reads them has been issued.
            voxels.Unlock();

            // release write view
            writeBinder.Dispose();

            // The count stays in dispatchData at byte offset 4, for the caller to take from the
            // GPU buffer.
            return ParticleEmitterResult.Buffer(dispatchData, 4, attributes);
        }
    }
}
