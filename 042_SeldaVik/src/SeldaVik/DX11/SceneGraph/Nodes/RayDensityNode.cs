/*
 * Renders the 3D texture from a connected resource as a single full-screen pass with the
 * RayDensity forward effect. Initialized registers the resource input, builds the effect instance
 * and its semantic cache, creates the zoom, colour, scale and gamma parameters, and looks up the
 * texture variable. The connection events keep one resource reference, and OnUpdate lets that
 * resource update. OnRender binds a full-screen triangle, pushes the parameters, volume size and
 * texture into the effect, then calls DrawGeometry. DrawGeometry reads the settings that OnRender
 * stored, so OnRender must run first; with no resource connected nothing is drawn.
 */
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;

using FeralTic.DX11;

using SeldaVik.Core;
using SeldaVik.DX11.Interfaces;

using SeldaVik.DX11.SceneGraph;

using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "RayDensity", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.raydensity")]
    public class RayDensityNode : SceneGraphRenderObjectNode,IRenderableObject
    {
        /// <summary>
        /// Initialized builds this from the same effect as the instance; it pushes global semantics
        /// and the per-draw world matrix into that instance.
        /// </summary>
        private RenderSemanticCache cache = new RenderSemanticCache();

        // world connected resource
        private IResourceObject resource;

        private EffectInstance instance;

        private INodeParameter<float> zoom;

        private INodeParameter<Color4> col1;
        private INodeParameter<Color4> col2;

        private INodeParameter<float> scale;
        private INodeParameter<float> gamma;

        protected override void Initialized()
        {
            // Only resource sub-objects are accepted; the connection events below pick them up.
            Container.AddHandler<IResourceObject>(false);

            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            DX11Effect x = ShaderManager.Instance.GetShader("forward.RayDensity");

            cache.Initialize(x);

            this.instance = new EffectInstance(base.RenderContext.Device, x);

            zoom = Container.CreateParameter<float>("Zoom",1.0f);

            col1 = Container.CreateParameter<Color4>("Color 1",Color4.Black);
            col2 = Container.CreateParameter<Color4>("Color 2",Color4.White);

            scale = Container.CreateParameter<float>("Scale", 1.0f);
            gamma = Container.CreateParameter<float>("Gamma", 1.0f);

            // This is fetched once because the effect never changes for this node, so OnRender
            // only rebinds the texture on it; it must come after the instance is created because
            // ShaderInstance returns that field.
            vartexture = this.ShaderInstance.Effect.GetVariableBySemantic("SPEEDTEXTURE").AsShaderResource();
        }

        /// <summary>
        /// Only the latest resource is kept, so a second connection replaces the first.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
            {
                resource = (IResourceObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IResourceObject)
            {
                // Disconnecting any resource clears the reference, which makes OnRender return
                // early.
                resource = null;
            }
        }

        protected override void OnAfterRender(IRenderObject parent, SceneGraphSettings settings)
        {
        }

        public IDxGeometry CurrentGeometry { get; set; }

        SceneGraphSettings settings;

        EffectShaderResourceVariable vartexture;

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings)
        {
            if (resource == null) return;

            // The connected resource must hold a 3D texture; any other type makes this cast throw.
            IDxTexture3D i = (IDxTexture3D)resource.Resource;

            // store settings
            this.settings = settings;

            // Stages are cleared so resources bound by earlier nodes do not stay bound during this
            // pass.
            this.RenderContext.ClearShaderStages();

            // The triangle is bound with a null layout; DrawGeometry issues its three vertices.
            this.RenderDevice.Primitives.FullScreenTriangle.Bind(RenderContext, null);

            ShaderInstance.SetBySemantic("ZOOM",zoom.Value);
            ShaderInstance.SetBySemantic("COLORSCALE", scale.Value);

            // For example, a 128×64×32 volume is passed as (128, 64, 32) in floats.
            ShaderInstance.SetBySemantic("VOLUMEDIMENSIONS",new Vector3(i.Width,i.Height,i.Depth));

            ShaderInstance.SetBySemantic("COLOR0", col1.Value);
            ShaderInstance.SetBySemantic("COLOR1", col2.Value);

            ShaderInstance.SetBySemantic("GAMMA", gamma.Value);

            vartexture.SetResource((ShaderResourceView)(i.ShaderView));

            // transfer
            settings.SetGlobalSemantics(instance, cache);

            this.DrawGeometry(Matrix.Identity);
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            // run the object
            if (resource != null)
            {
                resource.Update(this, settings);
            }
        }

        protected override bool AllowControllers
        {
            get { return false; }
        }

        /// <summary>
        /// This depends on the settings stored by OnRender, whose World is overwritten here before
        /// the cache applies it.
        /// </summary>
        public void DrawGeometry(Matrix world)
        {
            // skip staging since it will dispatch directly
 
            // prepare per-object settings
            settings.World = world;
            this.cache.ApplyWorld(instance, settings);

            instance.ApplyPass(base.RenderContext, 0);

            // Three vertices with no buffer-driven count match the full-screen triangle bound in
            // OnRender.
            this.RenderContext.Context.Draw(3, 0);
        }

        public EffectInstance ShaderInstance
        {
            get { return instance; }
        }

        /// <summary>
        /// The node reports no bounds, and BoundingBox returns an empty default box.
        /// </summary>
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
