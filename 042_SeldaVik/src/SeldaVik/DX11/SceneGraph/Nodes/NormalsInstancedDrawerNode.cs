/*
 * Draws one copy of a connected geometry for each particle of a connected particle system, using
 * the "forward.NormalsInstanced" effect. OnRender needs both a built geometry and particles before
 * it does anything. It binds the geometry with a pass-0 input layout and hands the particle
 * position buffer to the shader by semantic, along with the colour and rotation buffers when those
 * are enabled. DrawGeometry then issues one instanced draw whose instance count is the particle
 * count of the reader context. The connect and disconnect handlers keep both input fields and the
 * cached layout in step with the node's inputs.
 */
namespace SeldaVik.DX11.SceneGraph.Nodes
{
    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.Core;
    using SeldaVik.DX11.Interfaces;
    using SeldaVik.DX11.SceneGraph;
    using SharpDX;
    using SharpDX.Direct3D;
    using SharpDX.Direct3D11;
    using SharpDX.D3DCompiler;
    using FeralTic.DX11;
    using SeldaVik.Patches.DX11.Rendering;
    using SeldaVik.Core.DX11;
    using FeralTic.DX11.Resources;

    [SceneGraphNode(Name = "NormalsInstanced", Category = "Materials", SubCategory = "Forward", SystemName="flt.dx11.sg.fmat.normalinstanced")]
    public class NormalsInstancedDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {
        /// <summary>
        /// Source of the per-instance data. Rendering is skipped while it is null.
        /// </summary>
        IParticleSystemObject particles;
        IGeometryObject geometry;

        //Render Semantic Cache
        RenderSemanticCache cache = new RenderSemanticCache();

        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IParticleSystemObject>(false);
           
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            // The semantic cache and the effect instance are both built from this one effect.
            DX11Effect normals = ShaderManager.Instance.GetShader("forward.NormalsInstanced");
            cache.Initialize(normals);

            instance = new EffectInstance(RenderContext.Device, normals);
        }

        /// <summary>
        /// Layout for the current geometry against pass 0. Null means it is rebuilt on the next
        /// render.
        /// </summary>
        InputLayout layout;

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                geometry = (IGeometryObject)instance;
                // A newly connected geometry may use a different vertex format, so the old layout
                // is released.
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IParticleSystemObject)
            {
                particles = (IParticleSystemObject)instance;
            }
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                geometry = null;
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IParticleSystemObject)
            {
                particles = null;
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            //none
        }

        SeldaVik.DX11.SceneGraph.SceneGraphSettings settings; 

        IDxGeometry lastgeom = null;
        public IDxGeometry CurrentGeometry { get; set; }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            this.settings = settings;

            if(geometry == null)
                return;

            if(geometry.Geometry == null)
                return;
            
            // All three inputs are required. A missing one skips the frame before anything is
            // bound.
            if(particles == null)
                return;

            ShaderInstance.SelectTechnique("RenderSimple");

            // Catches a new geometry object arriving through the same input, which the connect
            // handler does not see, and forces a new layout for it.
            if (lastgeom != geometry.Geometry)
            {
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
                lastgeom = geometry.Geometry;
            }

            if (layout == null)
            {
                // Fills layout by reference from pass 0's input signature. It runs only while
                // layout is null, so it runs once per geometry.
                geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
            }

            RenderContext.ClearShaderStages();

            geometry.Geometry.Bind(RenderContext, layout);

            settings.SetGlobalSemantics(instance, cache);
            
            // Particle positions come from a shader view of the reader context, not from the
            // vertex stream, which carries only the shared mesh.
            ShaderInstance.SetBySemantic("POSITIONBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Position));
            // USEROTATION is written every frame, so the shader can tell whether a rotation buffer
            // is in use.
            ShaderInstance.SetBySemantic("USEROTATION", particles.Particles.Properties.EnableRotation);
            
            // Colour and rotation buffers are bound only when the particle system enables those
            // attributes.
            if (particles.Particles.Properties.EnableColor)
            {
                ShaderInstance.SetBySemantic("COLORBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Color));
            }
            if (particles.Particles.Properties.EnableRotation)
            {
                ShaderInstance.SetBySemantic("ROTATIONBUFFER", particles.Particles.ReaderContext.GetShaderView(EvveTo.Particles.ParticleAttribute.Rotation));
            }

            // One identity-world call covers every instance.
            DrawGeometry(Matrix.Identity);
        }

        /// <summary>
        /// Both inputs get their update pass before rendering, when they are connected.
        /// </summary>
        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
            if (particles != null)
            {
                particles.Update(this, settings);
            }
        }

        protected override bool AllowControllers
        {
            get { return false; }
        }

        /// <summary>
        /// Skips the geometry's own Draw and issues the instanced call directly, taking the index
        /// or vertex count from the concrete geometry type.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(RenderContext, 0);

            if(geometry.Geometry is DX11IndexedGeometry)
            { 
                DX11IndexedGeometry geo=(DX11IndexedGeometry)geometry.Geometry;
                // Indexed path. For example, a mesh with 36 indices and 500 particles gives
                // DrawIndexedInstanced(36, 500, 0, 0, 0), which draws 500 instances from index 0,
                // base vertex 0 and instance 0.
                RenderContext.Context.DrawIndexedInstanced(geo.IndexBuffer.IndicesCount, particles.Particles.ReaderContext.ParticleCount, 0, 0, 0);
            }
            else if (geometry.Geometry is DX11VertexGeometry)
            { 
                DX11VertexGeometry geo=(DX11VertexGeometry)geometry.Geometry;
                // Non-indexed path uses the vertex count. A geometry of any other type draws
                // nothing.
                RenderContext.Context.DrawInstanced(geo.VerticesCount, particles.Particles.ReaderContext.ParticleCount, 0, 0);
            }
        }

        EffectInstance instance;

        public EffectInstance ShaderInstance { get { return instance; } }

        public bool HasBoundingBox
        {
            get
            {
                if (geometry == null)
                    return false;

                if (geometry.Geometry == null)
                    return false;

                return geometry.Geometry.HasBoundingBox;
            }
        }

        /// <summary>
        /// Reads the bounds without null checks, so it needs a connected, built geometry.
        /// HasBoundingBox is the guarded query.
        /// </summary>
        public BoundingBox BoundingBox
        {
            get
            {
                return geometry.Geometry.BoundingBox;
            }
        }
    }
}
