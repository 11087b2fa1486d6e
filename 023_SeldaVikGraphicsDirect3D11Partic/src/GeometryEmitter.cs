/*
 * Emits GPU particles from the vertices of a mesh by running a compute shader over its vertex
 * streams. Each Emit call fills a constant buffer from the public fields and checks which vertex
 * streams the geometry has and which particle attributes the binder holds. It then picks a shader
 * variant from those flags, binds outputs and inputs, dispatches, and unbinds. A table of 65536
 * random values is built once in the constructor and is bound only when Randomize is set; the
 * constant buffer, table view and shader collection are released in Dispose.
 */
using System;
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Core.Graphics;
using SharpDX;
using SharpDX.Mathematics.Interop;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using Utilities = SeldaVik.Core.Utilities;
using SeldaVik.Core;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics.Geometry;
using System.Threading;

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GeometryEmitter : IParticleEmitter, System.IDisposable
    {

        public string Name { get { return "Geometry"; } }

        public bool Enabled = true;

        public enum EmitMode
        {
            All,
            Fixed
        }

        Direct3D11GraphicsDevice graphicsDevice;
        public int EmitterID;
        /// <summary>
        /// All emits one particle per vertex of the first vertex buffer; Fixed emits FixedEmitCount
        /// particles whatever the vertex count.
        /// </summary>
        public EmitMode Mode;
        public int FixedEmitCount;
        public int Seed;
        public bool  Randomize;
        /// <summary>
        /// When this is PerSecond, Emit scales the emit count by the frame's DeltaTime; any other
        /// value uses the count unscaled.
        /// </summary>
        public EmitterRate Rate;
        

        /// <summary>
        /// Kept untransposed here and only transposed when copied into the constant buffer on each
        /// Emit.
        /// </summary>
        public Matrix Transform = Matrix.Identity;
        public Color4 BaseColor = Color.White;
        public Vector3 VelocityScale = Vector3.One;



        public Geometry Geometry;
        public Texture2dReadView InputTexture;

        GeometryEmitterShaders shaders;
        /// <summary>
        /// Staging copy of the constant buffer, reused across Emit calls and rewritten field by
        /// field before each upload.
        /// </summary>
        private data bufferData;
        private DynamicConstantBuffer cbuffer;


        public GeometryEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryEmitterShaders>();

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // The random values are generated once. Only the read view is kept, because the using
            // block disposes the buffer wrapper right after the view is acquired.
            uint[] randomArray = RandomGenerator.GenerateUInt(OffsetCount,0,0,int.MaxValue);
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<uint>(randomArray, OffsetCount))
                this.offsetBufferView = buffer.AcquireReadView();
        }
     
        /// <summary>
        /// Mirrors the compute shader's constant buffer, so field order and types must match it.
        /// VertexCount and VelocityScale share one 16-byte register, so moving either one changes
        /// the packing.
        /// </summary>
        private struct data
        {
            public Matrix Transform;
            public Color4 BaseColor;
            public int VertexCount;
            public Vector3 VelocityScale;
            public int EmitterID;
            public int Seed;
            public int RandomCount;
        }


        /// <summary>
        /// Length of the random table, also sent to the shader as RandomCount.
        /// </summary>
        const int OffsetCount = 65536;
        private StructuredBufferReadView offsetBufferView;


        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            // Without geometry, or when disabled, nothing is bound or dispatched and the caller
            // gets a did-not-run result.
            if (Geometry == null || Enabled == false)
                return ParticleEmitterResult.DidNotRun();

            // SharpDX matrices are row-major while HLSL constant buffers default to column-major
            // packing, so the matrix is transposed before upload.
            this.bufferData.Transform = Matrix.Transpose(this.Transform);
            this.bufferData.BaseColor = BaseColor;          
            this.bufferData.VelocityScale = VelocityScale;
            // The count comes from the first vertex buffer only and sets the emit count in All
            // mode.
            this.bufferData.VertexCount = Geometry.VertexBuffers[0].VertexCountView.VertexCount;
            this.bufferData.EmitterID = EmitterID;
            this.bufferData.Seed = this.Seed;
            // Tells the shader how long the table bound at read slot 4 is.
            this.bufferData.RandomCount = OffsetCount;

            RawBufferReadView positionView;
            var opositionView = Geometry.TryGetReadView("POSITION", out positionView);

            RawBufferReadView normalView, texcoordView, objectIDView;
            var hasNormalView = Geometry.TryGetReadView( "NORMAL", out normalView);
            var hasTexCoordView = Geometry.TryGetReadView( "TEXCOORD", out texcoordView);
            var hasObjectIDView = Geometry.TryGetReadView( "OBJECTID", out objectIDView);

            var hasAttributeInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var hasAttributeColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            // Normals are written only when the binder has a Normals slot and the mesh has a
            // NORMAL stream; the shader selector also receives hasNormalView on its own.
            var hasAttributeNormals = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) & hasNormalView;
            var hasAttributeEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            var hasAttributeCustom = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom);

            // A POSITION stream is required; the checks above have already run, but their results
            // are dropped on this path.
            if(opositionView == false)
                return ParticleEmitterResult.DidNotRun();

            // Position and Velocity are always written; every other attribute is added only if the
            // binder holds it.
            ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            if (hasAttributeColor)
                attributes |= ParticleAttribute.Color;
            if (hasAttributeNormals)
                attributes |= ParticleAttribute.Normals;       
            if (hasAttributeEmitterID)
                attributes |= ParticleAttribute.EmitterID;                                   
            // An OBJECTID stream with a Custom attribute sets the Custom flag, so the custom
            // output slot is bound for writing.
            if (hasAttributeCustom && hasObjectIDView)
                attributes |= ParticleAttribute.Custom;
      
            // Texture colour needs three things: colour is wanted, the mesh has TEXCOORD, and
            // InputTexture is set. For example, a mesh with TEXCOORD but no InputTexture picks the
            // variant with FetchTexture false.
            bool FetchTexture = false;
            if(hasAttributeColor)
                FetchTexture = hasTexCoordView && InputTexture != null;

            // Each flag combination selects its own shader variant from the collection, so these
            // flags must agree with the bindings below.
            var computeShader = shaders.GetEmitter(hasAttributeInitialPosition, hasAttributeColor, hasNormalView, hasAttributeNormals, FetchTexture, hasAttributeEmitterID, this.Randomize);

            graphicsContext.SetComputeState(computeShader);

            // Compute state Slots Lock:
            // CONSTANT_BUFFER
            // 0 CBuffer
            // UAV COG
            // 0-7 - Output

            var bindResult = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);
            // The constant buffer is uploaded after the output bind and then attached to compute
            // slot 0, as the slot lock above lays out.
            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Read slots are 0 positions, 1 normals, 2 texture coordinates, 3 input texture, 4
            // random table and 5 object IDs. The normal, texcoord and object ID views are attached
            // whether or not TryGetReadView found them.
            graphicsContext.ResourceBindings.AttachBufferReadView(positionView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(normalView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(texcoordView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(objectIDView, 5, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachTextureReadView(this.InputTexture, 3, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicWrap), 0, ResourceBindingStageFlags.Compute);

            // The random table goes to slot 4 only under the same Randomize flag that was passed
            // to the shader selector.
            if (Randomize)
                graphicsContext.ResourceBindings.AttachBufferReadView(offsetBufferView,4, ResourceBindingStageFlags.Compute);

            // DispatchX gets this count together with 128: the vertex count in All mode,
            // FixedEmitCount in Fixed mode. The same number is reported in the result.
            int threadGroupsX = (int)Mode == (int)EmitMode.All ? this.bufferData.VertexCount : this.FixedEmitCount;

            // PerSecond treats the count as a rate and truncates. FixedEmitCount 1000 at DeltaTime
            // 0.016 gives 16, while 50 at 0.016 gives 0.8, which truncates to 0.
            if (this.Rate == EmitterRate.PerSecond)
            {
                var deltaTime = emitterContext.DeltaTime;
                threadGroupsX = (int)((float)threadGroupsX * deltaTime);
            }
            graphicsContext.DispatchX(threadGroupsX, 128);

            
            // The second argument matches the six read slots 0 to 5 used above, so the geometry
            // views are cleared before other compute passes run.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 6, ResourceBindingStageFlags.Compute);

            // Disposing the bind result releases the output bindings, so it must come after the
            // dispatch that writes them.
            bindResult.Dispose();

            // Reports the dispatched count and the attribute mask that was actually bound for
            // writing.
            return ParticleEmitterResult.Static((uint)threadGroupsX, attributes);
        }

        public void Dispose()
        {
            // Releases the constant buffer, the random table view and the shader collection, all
            // created in the constructor.
            Utilities.SafeDispose(ref cbuffer);
            Utilities.SafeDispose(ref offsetBufferView);

            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);

        }
    }
}
