/*
 * Emits particles from a mesh by rasterizing it with a particle-writing shader instead of running
 * a compute dispatch. Each frame, the scene-graph node reads geometry, transform and camera from
 * its connected handlers inside UpdateProperties, moving the old transform into PreviousTransform
 * before storing the new one. DoEmit then binds the particle buffers for writing and loads every
 * shader variable through a cache built once at initialization. It draws the geometry into a Width
 * by Height viewport and unbinds everything afterwards. The pixel shader decides how many
 * particles appear, so the result comes from the GPU position counter rather than from a fixed
 * count.
 */
using SeldaVik.Core.DX11.Rendering;
using EvveTo.Particles;
using SeldaVik.API;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D11;
using Buffer = SharpDX.Direct3D11.Buffer;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.DX11.Nodes
{
    /// <summary>
    /// Holds the mesh, its current and previous world matrices and the camera matrix as plain
    /// properties, which the owning node fills in before each emit.
    /// </summary>
    public class GeometryPixelEmitter : AbstractParticleEmitter<GeometryPixelEmitter.Props>
    {
        public class Props : ParticleEmitterProperties
        {
            /// <summary>
            /// Width and Height size the viewport the geometry is rasterized into, so they set the
            /// sampling density; the default 1024 by 768 allows at most 786,432 covered pixels.
            /// </summary>
            public int Width { get; set; }
            public int Height { get; set; }

            public Color4 Color { get; set; }

            /// <summary>
            /// These scale the two velocity parts given to the shader: one along the vertex normal
            /// and one from the change between PreviousTransform and Transform. The elapsed seconds
            /// go with them as DELTATIME.
            /// </summary>
            public float VelocityNormalFactor { get; set; }
            public float VelocityTransformFactor { get; set; }

            /// <summary>
            /// JitterSeed and JitterFactor are sent alongside the fixed jitter table; the default
            /// factor is 1 / 1000 = 0.001.
            /// </summary>
            public int JitterSeed { get; set; }
            public float JitterFactor { get; set; }

            public Props()
            {
                Width = 1024;
                Height = 768;
                Color = Color4.White;
                VelocityNormalFactor = 1f;
                VelocityTransformFactor = 1f;
                JitterFactor = 1f / 1000f;
            }
        }

        public StructuredGeometry Geometry { get; set; }
        public Matrix Transform { get; set; }
        public Matrix PreviousTransform { get; set; }
        public Matrix ViewProjection { get; set; }

        public IDxTexture2D Texture { get; set; }

        private DX11StructuredBuffer jitterBuffer;

        protected override string ShaderName { get { return "PixelGeometryEmitter"; } }

        /// <summary>
        /// Cleared by the first emit that finds geometry; an emit that returns early leaves it set.
        /// </summary>
        private bool first = true;

        public GeometryPixelEmitter()
        {
            Properties = new Props();
            // Both matrices start as identity, so transform-driven motion is zero until a real
            // transform arrives.
            Transform = Matrix.Identity;
            PreviousTransform = Matrix.Identity;
            
        }

        protected override void OnInitialize()
        {
            // Builds a fixed table of random vectors once per emitter; the table never changes
            // afterwards, and its element count is sent as JITTERCOUNT on every emit.
            var pos = SeldaVik.Core.Maths.Generators.RandomGenerator.GenerateVector3(1024 * 8, 10, 1f);

            jitterBuffer = DX11StructuredBuffer.CreateImmutable(device, pos);
            // The cache looks up every variable by semantic from ShaderInstance, so it can only be
            // built once the shader instance exists.
            variableCache = new VariableCache(ShaderInstance);
            
        }

        protected override void OnDispose()
        {
            base.OnDispose();
            jitterBuffer.Dispose();
        }

        /// <summary>
        /// Resolves each effect variable by its semantic once, so DoEmit sets values without
        /// repeating the lookups. The pass stored here is replaced on every emit after the
        /// technique is chosen.
        /// </summary>
        private class VariableCache
        {
            public EffectShaderResourceVariable PositionBuffer;
            public EffectShaderResourceVariable NormalBuffer;
            public EffectVectorVariable EmitColor;

            public EffectScalarVariable VelocityNormalFactor;
            public EffectScalarVariable VelocityTransformFactor;

            public EffectScalarVariable DeltaTime;

            public EffectMatrixVariable WorldTransform;
            public EffectMatrixVariable PreviousWorldTransform;

            public EffectScalarVariable JitterSeed;
            public EffectScalarVariable JitterCount;
            public EffectScalarVariable JitterFactor;
            public EffectShaderResourceVariable JitterBuffer;

            public EffectMatrixVariable ViewProjection;

            public EffectPass Pass;

            public VariableCache(EffectInstance effect)
            {
                Pass = effect.GetPass(0);

                PositionBuffer = effect.GetVariableBySemantic("POSITIONBUFFER").AsShaderResource();
                NormalBuffer = effect.GetVariableBySemantic("NORMALBUFFER").AsShaderResource();
                EmitColor = effect.GetVariableBySemantic("EMITCOLOR").AsVector();
                VelocityNormalFactor = effect.GetVariableBySemantic("VELOCITYNORMALFACTOR").AsScalar();
                VelocityTransformFactor = effect.GetVariableBySemantic("VELOCITYTRANSFORMFACTOR").AsScalar();
                DeltaTime = effect.GetVariableBySemantic("DELTATIME").AsScalar();
                WorldTransform = effect.GetVariableBySemantic("WORLDTRANSFORM").AsMatrix();
                PreviousWorldTransform = effect.GetVariableBySemantic("PREVIOUSWORLDTRANSFORM").AsMatrix();

                JitterSeed = effect.GetVariableBySemantic("JITTERSEED").AsScalar();
                JitterCount = effect.GetVariableBySemantic("JITTERCOUNT").AsScalar();
                JitterFactor = effect.GetVariableBySemantic("JITTERFACTOR").AsScalar();
                JitterBuffer = effect.GetVariableBySemantic("JITTERBUFFER").AsShaderResource();

                ViewProjection = effect.GetVariableBySemantic("VIEWPROJECTION").AsMatrix();
            }
        }

        private VariableCache variableCache;

        /// <summary>
        /// A new Stopwatch is not running, so the first emit reads 0 seconds of elapsed time.
        /// </summary>
        private System.Diagnostics.Stopwatch frameTimer = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// Rasterizes the geometry at Width by Height through ViewProjection; the pixel shader
        /// writes one particle per covered pixel, moved along the surface normal and by the
        /// transform's motion since the last emit, so the count comes from the position counter.
        /// </summary>
        protected override ParticleEmitterResult DoEmit(RenderContext context, ParticleEmitterContext emitterContext)
        {
            // Without geometry or its index buffer there is nothing to draw, so the timer and the
            // first flag stay untouched.
            if (this.Geometry == null || this.Geometry.Indices == null)
            {
                return ParticleEmitterResult.DidNotRun();
            }

            // On the first emit there is no earlier transform, so no motion is added.
            if (this.first)
            {
                this.PreviousTransform = this.Transform;
                this.first = false;
            }
            // Elapsed time is read before Restart, so deltaTime is the gap since the previous emit
            // that got past the geometry check; for example, at 60 emits per second it is about
            // 0.0167.
            float deltaTime = (float)this.frameTimer.Elapsed.TotalSeconds;
            this.frameTimer.Restart();

            var attributes = ParticleAttribute.Position | ParticleAttribute.Velocity;
            // Color is written only when the particle system carries a color attribute; the
            // EmitColor technique and the EMITCOLOR value go together with that flag.
            if (emitterContext.HasAttribute(ParticleAttribute.Color))
            {
                this.ShaderInstance.SelectTechnique("EmitColor");
                this.variableCache.EmitColor.Set(this.Properties.Color);
                attributes |= ParticleAttribute.Color;
            }
            else
            {
                this.ShaderInstance.SelectTechnique("Emit");
            }
            // SelectTechnique changes which pass index 0 refers to, so the pass cached at
            // construction cannot be reused; it is fetched again after every selection.
            this.variableCache.Pass = this.ShaderInstance.GetPass(0);

            emitterContext.ApplyCountBuffer(this.ShaderInstance);
            // The attribute flags decide which particle buffers are bound as write targets for the
            // draw.
            emitterContext.BindForWrite(this.ShaderInstance, attributes, true);

            // The shader reads vertex positions and normals from the geometry's structured buffers
            // through these views.
            this.variableCache.PositionBuffer.SetResource(this.Geometry.Vertices.PositionBuffer.ShaderView);
            this.variableCache.NormalBuffer.SetResource(this.Geometry.Vertices.NormalsBuffer.ShaderView);
            this.variableCache.VelocityNormalFactor.Set(this.Properties.VelocityNormalFactor);
            this.variableCache.VelocityTransformFactor.Set(this.Properties.VelocityTransformFactor);
            this.variableCache.DeltaTime.Set(deltaTime);
            this.variableCache.WorldTransform.SetMatrix(this.Transform);
            this.variableCache.PreviousWorldTransform.SetMatrix(this.PreviousTransform);
            this.variableCache.ViewProjection.SetMatrix(this.ViewProjection);
            this.variableCache.JitterSeed.Set(this.Properties.JitterSeed);
            this.variableCache.JitterCount.Set(this.jitterBuffer.ElementCount);
            this.variableCache.JitterFactor.Set(this.Properties.JitterFactor);
            this.variableCache.JitterBuffer.SetResource(this.jitterBuffer.ShaderView);

            // The viewport must be in place before Apply and Draw, because it fixes the pixel grid
            // the triangles cover.
            context.Context.Rasterizer.SetViewport(new ViewportF(0, 0, this.Properties.Width, this.Properties.Height));
            // Apply commits the values set above, so every variable has to be set before this
            // call.
            this.variableCache.Pass.Apply(context.Context);
            this.Geometry.Bind(context);
            this.Geometry.Draw(context);
            // Shader stages are cleared and the output merger's UAV slots are filled with eight
            // nulls, so the particle buffers are no longer bound for writing when later passes
            // run.
            context.CleanUpPS();
            context.CleanUpVS();
            context.ClearShaderStages();
            context.Context.OutputMerger.SetTargets(0, new UnorderedAccessView[8], new int[8]);

            return emitterContext.GetPositionCounter();
        }
    }



    /// <summary>
    /// Scene-graph node that connects a GeometryPixelEmitter to geometry, transform and camera
    /// objects.
    /// </summary>
    [SeldaVik.API.DX11.SceneGraphNodeAttribute(SystemName = "flt.dx11.sg.particles.emit.geometrypixel", Category = "Particles", SubCategory = "Emitters", Name = "GeoPixelEmitter")]
    public class GeometryPixelEmitterNode : AbstractParticleEmitterNode<GeometryPixelEmitter>
    {
        private Core.DX11.GenericHandler<IComputeGeometryObject> geometry;
        private Core.DX11.GenericHandler<ITransformObject> transform;
        private Core.DX11.GenericHandler<ICameraObject> camera;

        /// <summary>
        /// The device argument is not used here; all setup happens in InitializeBehaviour.
        /// </summary>
        public GeometryPixelEmitterNode(RenderDevice device)
        {

        }

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Emitter = new GeometryPixelEmitter();
            Emitter.Initialize(device, EffectManager.Instance);

            // Each handler tracks whether an object of its interface is connected, and
            // HasInterface is checked before that object is used.
            geometry = new Core.DX11.GenericHandler<IComputeGeometryObject>(Container, null);
            transform = new Core.DX11.GenericHandler<ITransformObject>(Container, null);
            camera = new Core.DX11.GenericHandler<ICameraObject>(Container, null);

            Container.RegisterProperties<GeometryPixelEmitter.Props>(Emitter.Properties);

            // Returns true only when the emitter is enabled and a geometry object is connected.
            Emitter.UpdateProperties = () =>
            {
                var props = Emitter.Properties;

                if (geometry.HasInterface)
                {
                    // The geometry object is updated first, so Geometry picks up its current
                    // buffers.
                    geometry.Interface.Update(null, null);
                    Emitter.Geometry = geometry.Interface.Geometry;
                    
                    // The old Transform is copied before the new one is stored, so the emitter
                    // holds the last two matrices; with no transform connected, both settle to
                    // identity after two updates.
                    Emitter.PreviousTransform = Emitter.Transform;
                    Emitter.Transform = transform.HasInterface ? transform.Interface.Matrix : Matrix.Identity;
                }

                // Without a camera, ViewProjection keeps whatever value it last held.
                if (camera.HasInterface)
                {
                    Emitter.ViewProjection = camera.Interface.Camera.ViewProjection;
                }

                return Emitter.Properties.Enabled && geometry.HasInterface;
            };
        }
    }
}
