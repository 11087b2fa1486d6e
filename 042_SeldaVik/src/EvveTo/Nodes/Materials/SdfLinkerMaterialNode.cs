/*
 * Fills a 3D distance-field volume by rendering a quad once per depth slice and publishes it
 * through ISdfResource. AssignContainer registers the node and looks for an optional
 * IDistanceFieldShader input. It also creates the 64×64×64 target, loads the build shader, and
 * prepares a size-2 quad with an instanced drawer and an input layout from pass 0. Update runs
 * once per frame, guarded by a flag that OnBeginFrame clears. It updates the optional input, picks
 * technique 1 when that input exists and 0 otherwise, draws into the target, and restores the
 * previous render target.
 */
using SeldaVik.Runtime;
using System;

using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;
using SeldaVik.API.DX11;

using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.Core.DX11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SdfLinker", Category = "Volumes", SubCategory = "", SystemName = "flt.dx11.sdfLinker")]
    public class SdfLinkerMaterialNode : ISceneGraphNodeInstance, ISdfResource
    {
        private IParameter<int> resx;
        private IParameter<int> resy;
        private IParameter<int> resz;


        private EffectInstance shader;
        private DX11IndexedGeometry quad;

        private SharpDX.Direct3D11.InputLayout quadlayout;

        private DX11RenderTexture3D volumeTarget;

        private DX11InstancedIndexedDrawer drawer;

        /// <summary>
        /// Optional input. Its presence switches the shader technique and adds its own bindings
        /// before the draw.
        /// </summary>
        private GenericHandler<IDistanceFieldShader> sdfhandler;


        private ISceneGraphNodeContainer _container;
        private ISceneGraphNodeContainer Container
        {
            get { return _container; }
            set { _container = value; }
        }

        private RenderContext _renderContext;
        private RenderContext RenderContext
        {
            get { return _renderContext; }
            set { _renderContext = value; }
        }
        
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.Container = container;
            this.Container.Context.OnBeginFrame += Context_OnBeginFrame;
            this.RenderContext = container.RenderContext;

            Container.BindInterface<ISdfResource>(this);
            sdfhandler = new GenericHandler<IDistanceFieldShader>(container);

            
            this.resx = container.CreateParameter<int>("Res X", 64);
            this.resx.ValueChanged += this.ResChanged;

            this.resy = container.CreateParameter<int>("Res Y", 64);
            this.resy.ValueChanged += this.ResChanged;

            this.resz = container.CreateParameter<int>("Res Z", 64);
            this.resz.ValueChanged += this.ResChanged;

            this.volumeTarget = new DX11RenderTexture3D(container.RenderDevice, 64, 64, 64, SharpDX.DXGI.Format.R32G32B32A32_Float);
            this.shader = SeldaVik.DX11.ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "volumes.BuildDistanceFieldGS");


            this.quad = container.RenderDevice.Primitives.QuadNormals(new SeldaVik.Core.Graphics.Geometry.Quad() { Size = new SharpDX.Vector2(2.0f) });
            // Builds quadlayout against the input signature of pass 0, the pass Update applies.
            this.quad.ValidateLayout(this.shader.GetPass(0).Description.Signature, ref this.quadlayout);

            // Instanced drawer, so Update can draw the single quad as many times as the target has
            // slices.
            this.drawer = new DX11InstancedIndexedDrawer();

            this.quad.AssignDrawer(this.drawer);
        }


        void Context_OnBeginFrame(object sender, EventArgs e)
        {
            this.updated = false;
        }

        /// <summary>
        /// Disposes the current volume and allocates one at the new size. Any of the three
        /// resolution parameters triggers this, and all three current values are read.
        /// </summary>
        private void ResChanged(object sender, EventArgs e)
        {
            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
            }

            this.volumeTarget = new DX11RenderTexture3D(this.Container.RenderDevice, resx.Value, resy.Value, resz.Value, SharpDX.DXGI.Format.R32G32B32A32_Float);
        }

        /// <summary>
        /// Cleared on frame begin and set at the end of Update, so the volume is rebuilt at most
        /// once per frame however many parents update the node.
        /// </summary>
        bool updated = false;
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            RenderContext context = settings.RenderContext;

            if (!this.updated)
            {

                if (this.sdfhandler.HasInterface)
                {
                    this.sdfhandler.Interface.Update();
                }

                // Technique 1 is used only with a connected distance-field input, and technique 0
                // without one.
                this.shader.SelectTechnique((this.sdfhandler.HasInterface) ? 1 : 0);

                // Pushed so the draw writes into the volume. The matching Pop after Draw restores
                // the caller's target.
                context.RenderTargetStack.Push(volumeTarget);
                // The shader receives the slice count, equal to the target depth. A depth of 64
                // gives 64 here and 64 instances below.
                this.shader.SetByName("SliceCount", this.volumeTarget.Depth);

                this.quad.Bind(context, this.quadlayout);
                this.shader.ApplyPass(context, 0);

                this.drawer.InstanceCount = this.volumeTarget.Depth;

                if (this.sdfhandler.HasInterface)
                {
                    // The input binds its own resources after the pass is applied and before the
                    // draw.
                    this.sdfhandler.Interface.Bind(context);
                }
                this.quad.Draw(context);

                context.RenderTargetStack.Pop();
            }

            this.updated = true;
        }

        /// <summary>
        /// Unhooks the frame event and frees the volume, the layout and the shader. The quad and
        /// drawer are not disposed here.
        /// </summary>
        public void Dispose()
        {
            if (this.Container != null)
            {
                this.Container.Context.OnBeginFrame -= Context_OnBeginFrame;
            }
            if (this.volumeTarget != null)
            {
                this.volumeTarget.Dispose();
                this.volumeTarget = null;
            }
            if (this.quadlayout != null)
            {
                this.quadlayout.Dispose();
                this.quadlayout = null;
            }
            if (this.shader != null)
            {
                this.shader.Dispose();
                this.shader = null;
            }
        }


        /// <summary>
        /// Always the node's own target, whether or not a distance-field input is connected.
        /// </summary>
        public IDxTexture3D DistanceVolume
        {
            get { return this.volumeTarget; }
        }
    }
}
