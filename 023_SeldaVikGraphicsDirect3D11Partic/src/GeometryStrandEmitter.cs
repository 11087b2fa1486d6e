/*
 * Emits strands of particles rooted on mesh vertices with a compute shader. StrandResolution,
 * StrandDistance, directionToNormal, fixedDirection and Pin go to the shader as constants, and the
 * reported count is the root count times StrandResolution. Emit requires NORMAL and POSITION
 * streams and picks one of two shader families depending on whether colour is sampled from a
 * texture. It then binds inputs and outputs, dispatches and unbinds. A table of 65536 random
 * values is built once in the constructor and bound only when Randomize is set.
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

namespace SeldaVik.Graphics.Direct3D11.Particles
{
    public class GeometryStrandEmitter : IParticleEmitter, System.IDisposable
    {

        public string Name { get { return "Geometry Strand"; } }

        public bool Enabled = true;

        public enum EmitMode
        {
            All,
            Fixed
        }

        Direct3D11GraphicsDevice graphicsDevice;
        public int EmitterID;
        /// <summary>
        /// All uses one root per vertex; Fixed uses FixedEmitCount roots.
        /// </summary>
        public EmitMode Mode;
        public int FixedEmitCount;
        public int Seed;
        public bool Randomize;
        public float StrandDistance;
        /// <summary>
        /// Particles per root; it multiplies the reported emit count.
        /// </summary>
        public int StrandResolution;
        public float   directionToNormal;
	    public Vector3 fixedDirection;



        /// <summary>
        /// Kept untransposed here and transposed only when copied into the constant buffer.
        /// </summary>
        public Matrix Transform = Matrix.Identity;
        public Color4 BaseColor = Color.White;
       

        public Geometry Geometry;
        public Texture2dReadView InputTexture;
        /// <summary>
        /// Sent to the shader as the int 1 or 0.
        /// </summary>
        public bool Pin;

    
        GeometryStrandEmitterShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        public GeometryStrandEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryStrandEmitterShaders>();
          
            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();

            // Generated once. Only the read view is kept, because the using block disposes the
            // buffer wrapper after the view is acquired.
            uint[] randomArray = RandomGenerator.GenerateUInt(OffsetCount,0,0,int.MaxValue);
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<uint>(randomArray, OffsetCount))
                this.offsetBufferView = buffer.AcquireReadView();
        }

        public void Dispose()
        {
            Utilities.SafeDispose(ref offsetBufferView);

            Utilities.SafeDispose(ref cbuffer);
    
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Mirrors the shader constant buffer, so order must match the shader. After the matrix and
        /// colour, the four scalars from StrandResolution to EmitterID fill one register, the next
        /// four fill another, and fixedDirection starts a new one.
        /// </summary>
        private struct data
        {
            public Matrix Transform;
            public Color4 BaseColor;
            public int StrandResolution;
            public float StrandDistance;
            public int VertexCount;
            public int EmitterID;
            public int Seed;
            public int RandomCount;
            public int Pin;
            public float directionToNormal;
            public Vector3 fixedDirection;
        }
     
        const int OffsetCount = 65536;
        private StructuredBufferReadView offsetBufferView;
        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (Geometry == null || Enabled == false)
                return ParticleEmitterResult.DidNotRun();
                

            // SharpDX matrices are row-major and HLSL constant buffers default to column-major,
            // hence the transpose.
            this.bufferData.Transform = Matrix.Transpose(this.Transform);
            this.bufferData.BaseColor = BaseColor;
            // The vertex count is read through the graphics context with ReadVertexCountDebug
            // rather than from a vertex buffer's count view.
            this.bufferData.VertexCount = Geometry.ReadVertexCountDebug( graphicsContext);
            this.bufferData.EmitterID = EmitterID;
            this.bufferData.Seed = this.Seed;
            // Tells the shader how long the random table at read slot 4 is.
            this.bufferData.RandomCount = OffsetCount;
            this.bufferData.StrandDistance = StrandDistance;
            this.bufferData.StrandResolution = StrandResolution;
            this.bufferData.Pin = this.Pin ? 1 : 0;
            this.bufferData.fixedDirection = this.fixedDirection;
            this.bufferData.directionToNormal = this.directionToNormal;
            
            RawBufferReadView positionView;
            var opositionView = Geometry.TryGetReadView("POSITION", out positionView);

            RawBufferReadView normalView, texcoordView;
            var hasNormalView = Geometry.TryGetReadView("NORMAL", out normalView);
            
            // NORMAL is checked before POSITION, so a mesh without normals stops here.
            if(!hasNormalView)
                return ParticleEmitterResult.DidNotRun();

            var hasTexCoordView = Geometry.TryGetReadView("TEXCOORD", out texcoordView);

            var hasAttributeInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var hasAttributeColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            var hasAttributeNormals = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) & hasNormalView;
            var hasAttributeEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            var hasAttributeMass = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Mass);

            // A POSITION stream is required as well; nothing has been bound yet when this returns.
            if (opositionView == false)
                return ParticleEmitterResult.DidNotRun();

            ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;

            if (hasAttributeColor)
                attributes |= ParticleAttribute.Color;
            if (hasAttributeNormals)
                attributes |= ParticleAttribute.Normals;
            if (hasAttributeEmitterID)
                attributes |= ParticleAttribute.EmitterID;
            // Mass is written whenever the binder holds it, and the same flag selects the shader
            // variant.
            if (hasAttributeMass)
                attributes |= ParticleAttribute.Mass;
            
            bool FetchTexture = false;
            if( hasAttributeColor)
                FetchTexture = hasTexCoordView && InputTexture != null;
            ComputeShaderResource computeShader;

            // FetchTexture can be true only when colour is wanted, so the texture family takes no
            // colour flag. Neither family takes a normals flag.
            if (FetchTexture)
                computeShader = shaders.GetEmitterFetchTexture(hasAttributeInitialPosition, hasAttributeEmitterID, hasAttributeMass , this.Randomize);
            else computeShader = shaders.GetEmitter(hasAttributeInitialPosition, hasAttributeColor, hasAttributeMass , hasAttributeEmitterID, this.Randomize);

            graphicsContext.SetComputeState(computeShader);
            
            
            // Outputs are bound first; bindResult holds them until it is disposed after the
            // dispatch.
            var bindResult = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Read slots are 0 positions, 1 normals, 2 texcoords, 3 input texture and 4 random
            // table. The texcoord view is attached whether or not it was found.
            graphicsContext.ResourceBindings.AttachBufferReadView(positionView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(normalView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(texcoordView, 2, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachTextureReadView(this.InputTexture, 3, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicWrap), 0, ResourceBindingStageFlags.Compute);

            if (Randomize)
                graphicsContext.ResourceBindings.AttachBufferReadView(offsetBufferView,4, ResourceBindingStageFlags.Compute);

            // DispatchX gets this root count together with 128. Unlike the vertex emitter, there
            // is no per-second scaling here.
            int threadGroupsX = (int)Mode == (int)EmitMode.All ? this.bufferData.VertexCount : this.FixedEmitCount;

            graphicsContext.DispatchX(threadGroupsX, 128);

            
            // The second argument matches the five read slots 0 to 4 bound above.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 5, ResourceBindingStageFlags.Compute);

            bindResult.Dispose();

            // The reported count is roots times StrandResolution; for example, 1000 roots at
            // resolution 8 report 8000. The product is int arithmetic before the uint cast.
            return ParticleEmitterResult.Static((uint)(threadGroupsX * this.StrandResolution),attributes);
        }
    }
}
