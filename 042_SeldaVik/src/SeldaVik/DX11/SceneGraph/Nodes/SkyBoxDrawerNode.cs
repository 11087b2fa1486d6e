/*
 * Draws an environment texture from a connected resource with the SkyBox forward effect, either on
 * a four-vertex null-geometry strip or through a connected controller. Initialized registers the
 * controller and resource inputs, creates the effect instance, finds the TextureEnvironment
 * variable and builds the strip. The connection events hold at most one controller and one
 * resource. OnRender stores the settings, chooses the geometry, binds the texture and global
 * semantics, then either hands off to the controller or calls DrawGeometry itself. DrawGeometry
 * relies on the settings and CurrentGeometry that OnRender left behind.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Core;
using SeldaVik.DX11.Interfaces;

using SeldaVik.DX11.SceneGraph;

using SeldaVik.API;
using SeldaVik.API.DX11;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "SkyBox", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.skybox")]
    public class SkyBoxDrawerNode : SceneGraphRenderObjectNode, IRenderableObject
    {
        /// <summary>
        /// Initialized builds this from the SkyBox effect; it moves global semantics and the world
        /// matrix into the instance on each draw.
        /// </summary>
        private RenderSemanticCache cache = new RenderSemanticCache();

        // world connected controller
        private IRenderableControllerObject controller;

        // world connected resource
        private IResourceObject resource;

        private EffectInstance instance;

        protected override void Initialized()
        {
            Container.AddHandler<IRenderableControllerObject>(false);
            Container.AddHandler<IResourceObject>(false);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            DX11Effect x = ShaderManager.Instance.GetShader("forward.SkyBox");

            cache.Initialize(x);

            this.instance = new EffectInstance(base.RenderContext.Device, x);

            // The variable is looked up by name, not by semantic, so the effect must declare
            // TextureEnvironment.
            vartexture = this.ShaderInstance.Effect.GetVariableByName("TextureEnvironment").AsShaderResource();

            // The null geometry has no vertex buffer, so the shader must produce positions. Four
            // vertices as a triangle strip form two triangles, which make one quad.
            nullgeom = new DX11NullGeometry((DxDevice)(this.RenderDevice), 4);
            nullgeom.Topology = SharpDX.Direct3D.PrimitiveTopology.TriangleStrip;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            // The two checks are independent, so one object that implements both interfaces fills
            // both fields.
            if (instance is IRenderableControllerObject)
            {
                controller = (IRenderableControllerObject)instance;
            }

            if (instance is IResourceObject)
            {
                resource = (IResourceObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Clearing the controller sends later renders back to drawing the strip directly.
            if (instance is IRenderableControllerObject)
            {
                controller = null;
            }

            if (instance is IResourceObject)
            {
                resource = null;
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
        }

        public IDxGeometry CurrentGeometry { get; set; }

        // settings
        SceneGraphSettings settings;

        EffectShaderResourceVariable vartexture;

        DX11NullGeometry nullgeom;

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            // store settings
            this.settings = settings;

            this.RenderContext.ClearShaderStages();

            if (controller != null)
            {
                // When the controller supplies its own geometry, CurrentGeometry is cleared and no
                // strip is bound here.
                if (controller.ProvidesGeometry)
                {
                    // no valid geometry
                    CurrentGeometry = null;

                    // direct call, so the controller can manipulate the world
                }
                else
                {
                    // Otherwise the strip is bound and recorded so that DrawGeometry draws it when
                    // the controller calls back.
                    nullgeom.Bind(RenderContext, null);
                    CurrentGeometry = nullgeom;
                }
            }
            else
            {
                // just the geometry
                nullgeom.Bind(RenderContext, null);
                CurrentGeometry = nullgeom;
            }

            if (resource != null)
            {
                // A connected resource with no texture yet unbinds the variable. With no resource
                // connected at all, the variable is left as it was.
                if (resource != null && resource.Resource != null)
                {
                    vartexture.SetResource((ShaderResourceView)resource.Resource.ShaderView);
                }
                else
                {
                    vartexture.SetResource(null);
                }
            }

            // transfer
            settings.SetGlobalSemantics(instance, cache);

            // A controller takes over the drawing and may call DrawGeometry with its own world
            // matrices; without one, the strip is drawn once with the identity matrix.
            if (controller != null)
            {
                controller.Render(this, settings);

            }
            else
            {
                this.DrawGeometry(Matrix.Identity);
            }

         }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            // run the object
            if (resource != null)
            {
                // The resource is updated only in the update pass; OnRender only reads its current
                // texture.
                resource.Update(this, settings);
            }
        }

        protected override bool AllowControllers
        {
            get { return false; }
        }

        /// <summary>
        /// The world matrix is written into the shared settings before ApplyWorld, so each call
        /// from a controller draws with its own matrix.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            // skip staging since it will dispatch directly
 
            // prepare per-object settings
            settings.World = world;
            this.cache.ApplyWorld(instance, settings);

            instance.ApplyPass(base.RenderContext, 0);

            // This draws whatever OnRender selected, which is the strip in both paths that set it.
            CurrentGeometry.Draw(RenderContext);
        }

        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        public bool HasBoundingBox
        {
            get { return false; }
        }

        public BoundingBox BoundingBox
        {
            get { return new BoundingBox(); }
        }
    }
}
