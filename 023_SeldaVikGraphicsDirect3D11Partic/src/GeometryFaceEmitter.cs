/*
 * Emits GPU particles on the faces of an indexed mesh with a compute shader. It uses a table of
 * 65536 barycentric coordinates, built once in the constructor, alongside the index buffer. Emit
 * copies the public fields into a constant buffer, checks which vertex streams the geometry has
 * and which attributes the particle binder holds, picks a shader variant from those flags, binds
 * everything, dispatches and unbinds. Meshes without POSITION or an index buffer are skipped.
 * Dispose releases the table view, the constant buffer and the shader collection.
 */
using SeldaVik.Graphics.Direct3D11.Algorithms;
using SeldaVik.Core;
using SeldaVik.Core.Graphics;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.Core.Graphics.Geometry;
using SeldaVik.Core.Maths;
using SharpDX;
using SharpDX.Direct3D11;
using System;
using Utilities = SeldaVik.Core.Utilities;

namespace SeldaVik.Graphics.Direct3D11.Particles {

    public class GeometryFaceEmitter : IParticleEmitter, System.IDisposable {

        public string Name { get { return "Geometry Face"; } }

        public bool Enabled = true;
  
        public int EmitterID;
        
        /// <summary>
        /// Kept untransposed here and transposed only when copied into the constant buffer.
        /// </summary>
        public Matrix Transform = Matrix.Identity;
        public Color4 BaseColor = Color.White;
        public Vector3 VelocityScale = Vector3.One;

        

        
        public Geometry Geometry;
        public Texture2dReadView InputTexture;
        /// <summary>
        /// The sign is dropped at upload, so -5 and 5 send the same offset.
        /// </summary>
        public int BarycentricOffset;

    

        Direct3D11GraphicsDevice graphicsDevice;

        GeometryFaceEmitterShaders shaders;
        private data bufferData;
        private DynamicConstantBuffer cbuffer;

        const int BaryCount = 65536;
        private StructuredBufferReadView baryCentricBufferView;


        public GeometryFaceEmitter(Direct3D11GraphicsDevice graphicsDevice)
        {
            this.graphicsDevice = graphicsDevice;

            this.shaders = this.graphicsDevice.ShaderCollectionFactory.CreateShaderCollection<GeometryFaceEmitterShaders>();

            this.cbuffer = graphicsDevice.ResourceFactory.CreateDynamicConstantBuffer<data>();
                       
            // Generated once. Only the read view is kept, because the using block disposes the
            // buffer wrapper once the view is acquired.
            Vector3[] barycentricArray = BarycentricGenerator.Generate(0, BaryCount);
            using (var buffer = graphicsDevice.ResourceFactory.CreateImmutableStructuredBuffer<Vector3>(barycentricArray, BaryCount))
                this.baryCentricBufferView = buffer.AcquireReadView();

        }

        public void Dispose()
        {

            Utilities.SafeDispose(ref baryCentricBufferView);

            Utilities.SafeDispose(ref cbuffer);
            this.graphicsDevice.ShaderCollectionFactory.Release(shaders);
        }

        /// <summary>
        /// Mirrors the shader constant buffer, so order must match the shader. VertexCount and
        /// VelocityScale share one 16-byte register.
        /// </summary>
        private struct data
        {
            public Matrix Transform;
            public Color4 BaseColor;
            public int VertexCount;
            public Vector3 VelocityScale;
            public int EmitterID;
            public int BarycentricOffset;
        }
               
        public ParticleEmitterResult Emit(Direct3D11GraphicsContext graphicsContext, ParticleEmitterContext emitterContext)
        {
            if (Geometry == null || Enabled == false)
                return ParticleEmitterResult.DidNotRun();

            // SharpDX matrices are row-major and HLSL constant buffers default to column-major,
            // hence the transpose.
            this.bufferData.Transform = Matrix.Transpose(this.Transform);
            this.bufferData.BaseColor = BaseColor;
            this.bufferData.VelocityScale = VelocityScale;
            // The emit count comes from the first vertex buffer's vertex count, not from the index
            // count.
            this.bufferData.VertexCount = Geometry.VertexBuffers[0].VertexCountView.VertexCount;
            this.bufferData.EmitterID = EmitterID;
            // Math.Abs throws OverflowException for int.MinValue, so that value fails here.
            this.bufferData.BarycentricOffset = Math.Abs( BarycentricOffset);

            RawBufferReadView positionView;
            var opositionView = Geometry.TryGetReadView("POSITION", out positionView);

            RawBufferReadView normalView, texcoordView, indexView, objectIDView;
            var hasNormalView = Geometry.TryGetReadView("NORMAL", out normalView);
            var hasTexCoordView = Geometry.TryGetReadView("TEXCOORD", out texcoordView);
            // The index buffer is fetched through its own accessor rather than by semantic name,
            // and it is bound to read slot 4 below.
            var hasIndexView = Geometry.TryGetIndexBufferReadView(out indexView);
            var hasObjectIDView = Geometry.TryGetReadView("OBJECTID", out objectIDView);
            
            var hasAttributeInitialPosition = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.InitialPosition);
            var hasAttributeColor = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Color);
            var hasAttributeNormals = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Normals) & hasNormalView;
            var hasAttributeEmitterID = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.EmitterID);
            var hasAttributeCustom = emitterContext.ResourceBinder.HasAttribute(ParticleAttribute.Custom);

            // Positions and an index buffer are both required; if either is missing, nothing is
            // bound.
            if (opositionView == false || hasIndexView == false)
                return ParticleEmitterResult.DidNotRun();

            ParticleAttribute attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;

            if (hasAttributeColor)
                attributes |= ParticleAttribute.Color;
            if (hasAttributeNormals)
                attributes |= ParticleAttribute.Normals;
            if (hasAttributeEmitterID)
                attributes |= ParticleAttribute.EmitterID;
            // InitialPosition is written here whenever the binder holds it.
            if (hasAttributeInitialPosition)
                attributes |= ParticleAttribute.InitialPosition;
            // The Custom output is bound only when the mesh also carries an OBJECTID stream.
            if (hasAttributeCustom && hasObjectIDView)
                attributes |= ParticleAttribute.Custom;

            // Texture colour needs three things: colour is wanted, TEXCOORD exists, and
            // InputTexture is set.
            bool FetchTexture = false;
            if(hasAttributeColor)
                FetchTexture = hasTexCoordView && InputTexture != null;

            // The flags pick one shader variant, so they must match the attributes and views bound
            // below.
            var computeShader = shaders.GetEmitter(hasAttributeInitialPosition, hasAttributeColor, hasNormalView, hasAttributeNormals, FetchTexture, hasAttributeEmitterID);

            graphicsContext.SetComputeState(computeShader);

            // Outputs are bound before the constant buffer upload; bindResult keeps them bound
            // until it is disposed after the dispatch.
            var bindResult = emitterContext.ResourceBinder.BindForWrite(graphicsContext, attributes, 0);

            graphicsContext.WriteConstantBuffer(cbuffer, ref bufferData);
            graphicsContext.ResourceBindings.AttachConstantBuffer(cbuffer, 0, ResourceBindingStageFlags.Compute);

            // Read slots are 0 positions, 1 normals, 2 texcoords, 3 input texture, 4 indices, 5
            // barycentric table and 6 object IDs. Views are attached whether or not they were
            // found.
            graphicsContext.ResourceBindings.AttachBufferReadView(positionView, 0, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(normalView, 1, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(texcoordView, 2, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(objectIDView, 6, ResourceBindingStageFlags.Compute);
            
            graphicsContext.ResourceBindings.AttachTextureReadView(this.InputTexture, 3, ResourceBindingStageFlags.Compute);
            
            graphicsContext.ResourceBindings.AttachSampler(this.graphicsDevice.RenderStates.Sampler.GetState(SamplerStatePreset.AnisotropicWrap), 0, ResourceBindingStageFlags.Compute);

            graphicsContext.ResourceBindings.AttachBufferReadView(indexView, 4, ResourceBindingStageFlags.Compute);
            graphicsContext.ResourceBindings.AttachBufferReadView(baryCentricBufferView, 5, ResourceBindingStageFlags.Compute);
            
            // The vertex count is passed with 128. For example, a mesh of 3000 vertices dispatches
            // with 3000 and reports 3000 particles.
            graphicsContext.DispatchX(bufferData.VertexCount, 128);


            // The second argument matches the seven read slots 0 to 6 bound above.
            graphicsContext.ResourceBindings.DetachResourceReadViews(0, 7, ResourceBindingStageFlags.Compute);

            bindResult.Dispose();

            // Reports the vertex count as the emitted count, along with the attribute mask bound
            // for writing.
            return ParticleEmitterResult.Static( (uint)bufferData.VertexCount, attributes);
        }
    }
}
