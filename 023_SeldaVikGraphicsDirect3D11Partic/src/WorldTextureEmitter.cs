/*
 * Emits particles from the texels of a world texture in two compute passes. The filter pass runs
 * over the texture in 16x16 groups, shaped by the filter texture and Comparer, and appends
 * candidate positions into a counter buffer while writing colors. CopyStructureCount puts the
 * candidate count at byte 0 of dispatchData, and EmitterCountBuilder then writes to dispatchData
 * using MaxEmitCount and EmitCoverage. The emit pass is dispatched indirectly from byte 8 and
 * writes attributes through the resource binder, using a table of random offsets. The result
 * points the caller at byte 4 of dispatchData.
 */
using SharpDX;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using Utilities = SeldaVik.Core.Utilities;


namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class WorldTextureEmitter : IParticleEmitter, System.IDisposable
    {
        private readonly Direct3D11GraphicsDevice graphicsDevice;
        public Texture2dReadView WorldTexture;
        public Texture2dReadView FilterTexture;
        public Texture2dReadView ColorTexture;
        private DepthEmitterShaders shaders;

        /// <summary>
        /// Mirrors the emit pass constant buffer, so field order is fixed by that layout.
        /// EmitterOffset comes from the Offset setter, EmitterID is copied in on each Emit, and
        /// RandomOffsetCount is the length of the random offset table.
        /// </summary>
        public struct emitData
        {
            public uint EmitterOffset;
            public Vector3 defaultVelocity;

            public Color4 defaultColor;

            public float defaultSize;

            public int EmitterID;

            public uint RandomOffsetCount;
        }

        /// <summary>
        /// Mirrors the filter pass constant buffer; the public cbFilterData is written as it stands
        /// on each Emit.
        /// </summary>
        public struct filterData
        {
            public Matrix Transform;

            public Matrix CameraTransform;

            public Color4 Color;

            public Int4 RegionOfInterest;
            public Vector3 MinimumBounds;
            public uint referenceValue;

            public Vector3 MaximumBounds;
            public float MinAlpha;

        }
        public filterData cbFilterData;
        public int Offset { set => cbEmitData.EmitterOffset = (uint)value; }
        public int EmitterID;
        public string Name => "World Texture";

        public bool Enabled = true;
        public int MaxEmitCount = 32;
        public float EmitCoverage = 1.0f;
        public DepthEmitterShaders.MaskComparer Comparer;
        private emitData cbEmitData;

        private DynamicConstantBuffer cbufferFilter;
        private DynamicConstantBuffer cbufferEmit;
        private WriteableRawBuffer dispatchData;
        private RawBufferReadView dispatchReadView;
        private RawBufferWriteView dispatchWriteView;
        private StructuredBufferReadView offsetBuffer;
        private EmitterCountBuilder emitCountBuilder;

        public WorldTextureEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<DepthEmitterShaders>();
            this.cbufferFilter = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<filterData>();
            this.cbufferEmit = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<emitData>();
            // Five uints, 20 bytes. Byte 0 takes the candidate count, byte 4 is the uint handed
            // back in the result, and bytes 8 to 19 hold the three indirect dispatch arguments for
            // the emit pass.
            this.dispatchData = graphicsDevice.ResourceFactory.CreateWriteableRawBuffer(
                5 * sizeof(uint),
                new RawBufferBinding(RawBufferReadFlags.IndirectArgument, RawBufferWriteMode.UnorderedView),
                null);
            this.dispatchReadView = this.dispatchData.AcquireReadView();
            this.dispatchWriteView = this.dispatchData.AcquireWriteView();
            this.emitCountBuilder = new EmitterCountBuilder(graphicsDevice);

            // Builds a table of 65536 random uints once; only its read view is kept, and it is
            // bound at read slot 3 in the emit pass.
            cbEmitData.RandomOffsetCount = 65536;
            uint[] randomOffsets = RandomGenerator.GenerateUInt(
                (int)cbEmitData.RandomOffsetCount,
                0, 0, 30000000);
            using (var offsetBuffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer(randomOffsets, randomOffsets.Length))
            {
                this.offsetBuffer = offsetBuffer.AcquireReadView();
            }
        }

        public ParticleEmitterResult Emit(
            Direct3D11GraphicsContext graphicsContext,
            ParticleEmitterContext emitterContext)
        {
            // Returns DidNotRun when there is no world texture, when the emitter is disabled, or
            // when the particles lack the Color attribute that the emit pass writes.
            if (WorldTexture == null || !this.Enabled || !emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color))
            {
                return ParticleEmitterResult.DidNotRun();
            }

            bool setPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            bool setEmitter = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            bool useColorTexture = ColorTexture != null;

            // Comparer, color texture and fixed depth pick the filter shader variant. Without a
            // filter texture the comparison is turned off, and an R8_UNorm filter texture sets
            // isFixedDepth.
            DepthEmitterShaders.MaskComparer comparer = Comparer;
            bool isFixedDepth = false;
            if (FilterTexture == null)
            {
                comparer = DepthEmitterShaders.MaskComparer.None;
            }
            else if (FilterTexture.Format == SharpDX.DXGI.Format.R8_UNorm)
            {
                isFixedDepth = true;
            }


            // Both scratch buffers come from the resource cache with one element per texel; a
            // 1920x1080 texture gives 2,073,600 elements. Positions are 12 bytes each with a
            // counter, so the appended count can be copied, and colors are 16 bytes each. They
            // stay locked until the emit pass is recorded.
            var indices = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(
                new WriteableStructuredBufferDesc
                {
                    ElementCount = WorldTexture.Size.Width * WorldTexture.Size.Height,
                    ElementSize = 3 * sizeof(float),
                    WriteViewOption = StructuredBufferWriteViewOption.Counter,
                });
            var colors = graphicsDevice.ResourceCache.LockWriteableStructuredBuffer(
                new WriteableStructuredBufferDesc
                {
                    ElementCount = WorldTexture.Size.Width * WorldTexture.Size.Height,
                    ElementSize = 4 * sizeof(float),
                    WriteViewOption = StructuredBufferWriteViewOption.Default,
                });

            this.cbEmitData.EmitterID = EmitterID;
            graphicsContext.WriteConstantBuffer(this.cbufferFilter, ref cbFilterData);
            graphicsContext.WriteConstantBuffer(this.cbufferEmit, ref cbEmitData);

            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbufferFilter, 0, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachTextureReadView(WorldTexture, 0, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachTextureReadView(FilterTexture, 2, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachTextureReadView(ColorTexture, 3, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(indices.Resource.WriteView, 0, -1);
            graphicsContext.ResourceBindings.AttachBufferWriteViewCompute(colors.Resource.WriteView, 1, -1);
            graphicsContext.SetComputeState(shaders.GetFilter(comparer, useColorTexture, isFixedDepth));
            graphicsContext.DispatchXY(WorldTexture.Size, new SharpDX.Size2(16, 16));

            // Both UAVs are freed before the same buffers are bound as read views in the emit
            // pass, since Direct3D 11 does not let one resource be bound for write and read at
            // once.
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(0);
            graphicsContext.ResourceBindings.DetachComputeResourceWriteView(1);

            graphicsContext.CopyStructureCount(indices.Resource.WriteView, this.dispatchData, 0);

            // Apply runs with the emit-count shader that was set just before it and writes
            // dispatchData through its write view.
            graphicsContext.SetComputeState(shaders.GetEmitCountBuilder());
            emitCountBuilder.Apply(
                graphicsContext,
                (uint)MaxEmitCount,
                (float)EmitCoverage,
                128,
                dispatchWriteView);

            // Position, Velocity and Color are always written. InitialPosition and EmitterID are
            // added only if the binder has them, matching the flags given to GetEmitter.
            ParticleAttribute outputFlags = ParticleAttribute.Position
                | ParticleAttribute.Velocity
                | ParticleAttribute.Color;
            if (setPosition)
            {
                outputFlags |= ParticleAttribute.InitialPosition;
            }
            if (setEmitter)
            {
                outputFlags |= ParticleAttribute.EmitterID;
            }
            var outputBinder = emitterContext.ResourceBinder.BindForWrite(
                graphicsContext,
                outputFlags,
                0);

            // Constant slot 0 now holds the emit parameters instead of the filter parameters.
            graphicsContext.ResourceBindings.AttachConstantBuffer(this.cbufferEmit, 0, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachBufferReadView(this.dispatchReadView, 0, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachBufferReadView(indices.Resource.ReadView, 1, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachBufferReadView(colors.Resource.ReadView, 2, ResourceBindingStageFlags.All);
            graphicsContext.ResourceBindings.AttachBufferReadView(this.offsetBuffer, 3, ResourceBindingStageFlags.All);

            graphicsContext.SetComputeState(shaders.GetEmitter(setPosition, setEmitter));
            // Reads the three dispatch arguments at byte 8.
            graphicsContext.DispatchIndirect(this.dispatchData, 2 * sizeof(uint));


            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.All);

            // Returns the scratch buffers to the cache after their last use has been recorded.
            colors.Unlock();
            indices.Unlock();

            outputBinder.Dispose();
            return ParticleEmitterResult.Buffer(this.dispatchData, sizeof(uint), outputFlags);
        }

        /// <summary>
        /// Shaders go back to the factory rather than being disposed, and the public textures are
        /// not released here.
        /// </summary>
        public void Dispose()
        {
            Utilities.SafeDispose(ref this.offsetBuffer);
            Utilities.SafeDispose(ref this.emitCountBuilder);
            Utilities.SafeDispose(ref this.dispatchData);
            Utilities.SafeDispose(ref this.dispatchReadView);
            Utilities.SafeDispose(ref this.dispatchWriteView);
            Utilities.SafeDispose(ref this.cbufferFilter);
            Utilities.SafeDispose(ref this.cbufferEmit);
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }


    }
}
