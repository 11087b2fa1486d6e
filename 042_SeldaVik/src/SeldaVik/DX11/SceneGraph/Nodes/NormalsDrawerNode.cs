/*
 * Draws a debug view of the normals of a connected geometry with the "forward.Normals" effect, and
 * picks one of two paths each frame. When a compute-geometry input is connected, RenderCompute
 * passes its position and normal buffers to the "RenderBuffer" technique. Otherwise OnRender binds
 * the plain geometry with an input layout built from pass 0 and draws it through the "Render"
 * technique. That draw happens either once with an identity world or once per controller child.
 * The connect and disconnect handlers keep the geometry, compute and layout fields in step with
 * the node's inputs, and OnUpdate forwards updates to whichever inputs are present.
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
    using FeralTic.DX11.Resources;
    using SeldaVik.Patches.DX11.Rendering;
    using SeldaVik.Core.DX11;

    [SceneGraphNode(Name = "DrawNormals", Category = "Materials", SubCategory="Forward", SystemName="flt.dx11.sg.fmat.normals")]
    public class NormalsDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {
        IGeometryObject geometry;
        /// <summary>
        /// Set by the sink handlers. When both inputs are connected, compute takes precedence in
        /// OnRender.
        /// </summary>
        IComputeGeometryObject compute;

        //Render Semantic Cache
        RenderSemanticCache cache = new RenderSemanticCache();

        /// <summary>
        /// Controller children of the container. When any exist, they drive the drawing instead of
        /// the single identity-world draw.
        /// </summary>
        MultipleGenericHandler<IRenderableControllerObject> controllersHandler;

        protected override void Initialized()
        {
            Container.AddHandler<IGeometryObject>(false);
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.AddHandler<IResourceObject>(false);

            controllersHandler = new MultipleGenericHandler<IRenderableControllerObject>(
                Container);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            // The effect is fetched once with no macros. The semantic cache and the effect
            // instance are both built from this same effect.
            DX11Effect normals = ShaderManager.Instance.GetShader("forward.Normals", (ShaderMacro[])null);
            cache.Initialize(normals);

            instance = new EffectInstance(RenderContext.Device, normals);
        }

        /// <summary>
        /// Input layout matched to the current geometry and pass 0. Null means it is rebuilt before
        /// the next non-compute draw.
        /// </summary>
        InputLayout layout;

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IGeometryObject)
            {
                geometry = (IGeometryObject)instance;
                // A new geometry may have a different vertex format, so any layout built for the
                // old one is released.
                if (layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }
            if (instance is IComputeGeometryObject)
            {
                compute = (IComputeGeometryObject)instance;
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
            if (instance is IComputeGeometryObject)
            {
                compute = null;
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
            //none
        }

        void RenderCompute(SceneGraphSettings settings)
        {
            // World is forced to identity on the stored settings before ApplyWorld reads it below.
            // The stored settings are the same object OnRender was given.
            this.settings.World = Matrix.Identity;
            ShaderInstance.SelectTechnique("RenderBuffer");

            RenderContext.ClearShaderStages();

            // The draw call is generated and the geometry is bound with a triangle-list topology
            // before its buffers are handed to the shader.
            compute.Geometry.GenerateDrawCall(settings.RenderContext, 1);
            compute.Geometry.Bind(settings.RenderContext, PrimitiveTopology.TriangleList);

            // Positions and normals reach the shader as shader-resource views set by semantic, so
            // this path builds no input layout.
            ShaderInstance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
            ShaderInstance.SetBySemantic("NORMALBUFFER", compute.Geometry.Vertices.NormalsBuffer.ShaderView);

            settings.SetGlobalSemantics(instance, cache);
            cache.ApplyWorld(instance, this.settings);

            // ApplyPass comes after every variable is set, so pass 0 commits the current values
            // before the draw.
            instance.ApplyPass(RenderContext, 0);

            compute.Geometry.Draw(settings.RenderContext);
        }


        SeldaVik.DX11.SceneGraph.SceneGraphSettings settings;

        IDxGeometry lastgeom = null;
        public IDxGeometry CurrentGeometry { get; set; }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // Stored for DrawGeometry, which controllers may call later in this frame without
            // being given settings.
            this.settings = settings;

            if (compute != null)
            {
                RenderCompute(settings);
            }
            else
            {
                if (geometry == null)
                    return;

                if (geometry.Geometry == null)
                    return;

                ShaderInstance.SelectTechnique("Render");

                // Comparing against the last drawn geometry catches a new geometry object arriving
                // through the same input, which the connect handler does not see. For example, a
                // regenerated mesh forces a new layout on the next frame.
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
                    // ValidateLayout receives pass 0's input signature and fills layout by
                    // reference. It runs only while layout is null, so a layout is built once per
                    // geometry.
                    geometry.Geometry.ValidateLayout(instance.GetPass(0).Description.Signature, ref layout);
                }

                RenderContext.ClearShaderStages();
                geometry.Geometry.Bind(RenderContext, layout);

                settings.SetGlobalSemantics(instance, cache);

                // Each controller receives this node and can call DrawGeometry with its own world
                // matrix. With no controllers, the geometry is drawn once at identity.
                if (controllersHandler.ChildCount > 0)
                {
                    controllersHandler.ForEach((renderable) => renderable.Render(this, settings));
                }
                else
                {
                    DrawGeometry(Matrix.Identity);
                }
            }
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (geometry != null)
            {
                geometry.Update(this, settings);
            }
            if (compute != null)
            {
                compute.Update(this, settings);
            }
        }

        protected override bool AllowControllers
        {
            get { return false; }
        }

        /// <summary>
        /// Sets the world, lets the cache write world-dependent semantics, commits pass 0 and
        /// draws. It relies on OnRender having already stored settings and bound the geometry.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            settings.World = world;
            cache.ApplyWorld(instance, settings);
            instance.ApplyPass(RenderContext, 0);
            geometry.Geometry.Draw(RenderContext);
        }

        EffectInstance instance;

        public EffectInstance ShaderInstance { get { return instance; } }

        /// <summary>
        /// Guarded bounds query: it returns false when no geometry, or no built geometry, is
        /// connected.
        /// </summary>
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
