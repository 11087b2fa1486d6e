/*
 * Emits particles from the pixels of a 2D texture in two compute passes joined by an indirect
 * dispatch. A filter pass reads InputTexture, writing a position into a counter buffer and a color
 * into an append buffer for each pixel it keeps. The hidden counter is copied into dispatchData,
 * and EmitterCountBuilder fills dispatch arguments in that same buffer. The emit pass reads those
 * positions and colors with a table of random offsets and writes Position, Velocity and Color
 * particles. The result points back at dispatchData, so the particle count stays on the GPU.
 */
using SeldaVik.Graphics.Direct3D11;
using SeldaVik.Core.Maths.Generators;
using SharpDX;
using SharpDX.Direct3D11;
using System.Runtime.InteropServices;
using SeldaVik.Core;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class TextureEmitter : IParticleEmitter, System.IDisposable
    {
        /// <summary>
        /// Filter-pass constant buffer, exposed through the public cbFilterData field so the caller
        /// sets transform, color weight, region and reference range; the sequential layout must
        /// match the shader.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct filterData
        {
            public Matrix Transform;
            public Color4 ColorWeight;
            public Int4 RegionOfInterest;
            public float MinimumRefValue;
            public float MaximumRefValue;
        };
        /// <summary>
        /// Emit-pass constant buffer; this class sets only EmitterOffset, EmitterID and
        /// RandomOffsetCount.
        /// </summary>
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

        public Texture2dReadView InputTexture;
        // shaders
        TextureEmitterShaders shaders;
        // constant buffers
        public filterData cbFilterData;
        public int EmitterID;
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
        /// <summary>
        /// Write-only; stores into cbEmitData, which is uploaded on the next Emit.
        /// </summary>
        public int Offset { set => cbEmitData.EmitterOffset = (uint)value; }
        public string Name => "Texture";
        public bool Enabled = true;
        /// <summary>
        /// Passed as the first value to EmitterCountBuilder.Apply on every Emit.
        /// </summary>
        public int MaxEmitCount = 32;

        public TextureEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;
            shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<TextureEmitterShaders>();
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
            // Random unsigned integers with an upper bound of 30,000,000; the immutable buffer is
            // disposed once its read view is acquired, and only the view is kept.
            var offsetArray = RandomGenerator.GenerateUInt((int)cbEmitData.RandomOffsetCount, 0, 0, 30 * 1000 * 1000);
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(offsetArray, offsetArray.Length))
                offsetBuffer = buffer.AcquireReadView();
        }

        /// <summary>
        /// Releases every resource made in the constructor; InputTexture is assigned by the caller
        /// and is not released here.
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
            // Emitted particles always carry color, so the emitter does not run unless the
            // particle binder stores Color.
            if (InputTexture == null || !Enabled || !emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
                return ParticleEmitterResult.DidNotRun();

            bool IsInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool IsEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);

            // Cache-locked, worst-case buffers with one element per pixel: a 512 by 512 texture
            // gives 262144 positions of 12 bytes and 262144 colors of 16 bytes. Both stay locked
            // until the emit pass is issued.
            var pixels = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.Width * InputTexture.Size.Height,
                ElementSize = 3 * sizeof(float), //float3 position
                WriteViewOption = StructuredBufferWriteViewOption.Counter
            });
            var colors = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(new WriteableStructuredBufferDesc()
            {
                ElementCount = InputTexture.Size.Width * InputTexture.Size.Height,
                ElementSize = 4 * sizeof(float), // float4 color
                WriteViewOption = StructuredBufferWriteViewOption.Append
            });

            // Set ID
            cbEmitData.EmitterID = this.EmitterID;

            // write constant buffer
            graphicsContext.WriteConstantBuffer(cbufferFilter, ref cbFilterData);
            graphicsContext.WriteConstantBuffer(cbufferEmit, ref cbEmitData);

            // attach buffers
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferFilter, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachTextureReadView(InputTexture, 0, ResourceBindingStageFlags.Compute);
            // Filter outputs: positions at write slot 0 with a counter, colors at write slot 1 as
            // an append buffer.
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(pixels.Resource.WriteView, 0, 0);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(colors.Resource.WriteView, 1, 0);

            // get shader
            graphicsContext.SetComputeState(shaders.GetFilter());

            // compute
            graphicsContext.DispatchXY(InputTexture.Size, new Size2(16, 16));

            // detach buffers
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            // Direct3D 11 will not bind one resource as both writable and readable at once, so
            // both write views are detached first. The position counter is then copied to byte 0
            // of dispatchData for the count builder to read.
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);

            // evaluated dispatch max threads
            graphicsContext.CopyStructureCount(pixels.Resource.WriteView, dispatchData, 0);

            // compute
            graphicsContext.SetComputeState(shaders.GetEmitCountBuilder());

            // evaluate count
            emitCountBuilder.Apply(graphicsContext, (uint)MaxEmitCount, 1, 128, dispatchWriteView);

            // Color is always in the mask here, matching the early exit above; InitialPosition and
            // EmitterID follow the binder and pick the emitter shader variant.
            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity | ParticleAttribute.Color;
            if (IsInitialPosition) attributes |= ParticleAttribute.InitialPosition;
            if (IsEmitterID) attributes |= ParticleAttribute.EmitterID;

            // bind write view
            var writeBinder = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            // attach buffers
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbufferEmit, 0, ResourceBindingStageFlags.Compute);
            // Emit inputs are dispatch data at slot 0, filtered positions at 1, colors at 2 and
            // random offsets at 3. Slot 0 replaces the texture bound for the filter pass, and the
            // emit constant buffer replaces the filter one at constant slot 0.
            graphicsContext.ResourceBindings.AttachBufferReadView(dispatchReadView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(pixels.Resource.ReadView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(colors.Resource.ReadView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(offsetBuffer, 3, ResourceBindingStageFlags.Compute);

            // get shader
            graphicsContext.SetComputeState(shaders.GetEmitter(IsInitialPosition, IsEmitterID));

            // dispatch
            graphicsContext.DispatchIndirect(dispatchData, 8);

            // detach buffers
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 4, ResourceBindingStageFlags.Compute);
            colors.Unlock();
            // Both cached buffers are unlocked only after the emit pass that reads them has been
            // issued.
            pixels.Unlock();

            // release write view
            writeBinder.Dispose();

            // The particle count is left in dispatchData at byte offset 4, so the caller takes it
            // from the GPU buffer rather than a CPU-side number.
            return ParticleEmitterResult.Buffer(dispatchData, 4, attributes);
        }
    }
}
