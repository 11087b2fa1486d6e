/*
 * Defines three scene-graph nodes that plug resources into rendering. The palette and FFT binder
 * nodes each create a binder with its properties and register it as the node's IShaderBinder. Each
 * then reattaches the resource found by a GenericHandler whenever that handler requests
 * invalidation. The compute geometry drawer registers itself as a renderable controller. When an
 * effect-driven parent renders it, it binds the compute geometry's position and normal buffers to
 * the effect, applies the effect's first pass and issues the draw.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core;
using FeralTic.DX11;
using SeldaVik.Core.DX11.Rendering;
using SharpDX.Direct3D;

namespace SeldaVik.Nodes.DX11.SceneGraph.Binders
{
    [SceneGraphNode(Name = "Binder", Category = "Palette", SubCategory = "", SystemName = "flt.dx11.sg.binders.palette")]
    public class PaletteBinderNode : ISceneGraphNodeInstance
    {

        ColorPaletteBinder binder;
        ColorPaletteBinderProperties props;
        GenericHandler<IColorPaletteFactory> ropes;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.props = new ColorPaletteBinderProperties();
            this.binder = new ColorPaletteBinder(props);
            this.ropes = new GenericHandler<IColorPaletteFactory>(container);
            // Reattaching on every invalidation keeps the binder pointing at the palette factory
            // that is currently connected, because ropes.Interface is read when the event fires,
            // not captured at setup.
            this.ropes.InvalidateRequest += (s, e) => this.binder.AttachResource(ropes.Interface);
            container.BindInterface<IShaderBinder>(this.binder);
            container.RegisterProperties(this.props);
        }

        public void Dispose()
        {

        }
    }

    [SceneGraphNode(Name = "Binder", Category = "FFT", SubCategory = "", SystemName = "flt.dx11.sg.binders.fft")]
    public class FFTBinderNode : ISceneGraphNodeInstance
    {

        FFTBinder binder;
        FFTBinderProperties props;
        GenericHandler<IFFTObject> ropes;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.props = new FFTBinderProperties();
            // Unlike the palette binder, the FFT binder also takes the container's render context.
            this.binder = new FFTBinder(container.RenderContext, props);
            this.ropes = new GenericHandler<IFFTObject>(container);
            this.ropes.InvalidateRequest += (s, e) => this.binder.AttachResource(ropes.Interface);
            container.BindInterface<IShaderBinder>(this.binder);
            container.RegisterProperties(this.props);
        }

        public void Dispose()
        {

        }
    }

    [SceneGraphNode(Name = "Drawer", Category = "Geometry", SubCategory = "Compute", SystemName = "flt.dx11.sg.binders.computedrawer")]
    public class ComputeGeometryDrawerNode : ISceneGraphNodeInstance, IRenderableControllerObject
    {
        private ISceneGraphNodeContainer container;
        private INodeParameter<bool> aspatch;

        private GenericHandler<IComputeGeometryObject> handler;
        private GenericHandler<ITransformObject> transform;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.handler = new GenericHandler<IComputeGeometryObject>(container);
            this.transform = new GenericHandler<ITransformObject>(container);
            // Registering this object as the renderable controller is what routes the parent's
            // Render calls here.
            container.BindInterface<IRenderableControllerObject>(this);
            this.aspatch = this.container.CreateParameter("As Patch", false);

        }

        public void Dispose()
        {
        }

        public bool ProvidesGeometry
        {
            get { return true; }
        }

        public void Render(IDrawableObject parent, SceneGraphSettings settings)
        {
           
            // With no compute geometry connected nothing is drawn, not even the parent's own
            // geometry.
            if (!handler.HasInterface)
                return;

            // Parents whose drawable data is not an EffectInstance are skipped, since binding the
            // buffers needs effect variables.
            if (parent is IDrawableObject<EffectInstance>)
            {
               var dparent  = (IDrawableObject<EffectInstance>)(parent);
                // A missing transform falls back to the identity matrix.
                var mx = this.transform.HasInterface ? this.transform.Interface.Matrix : SharpDX.Matrix.Identity;

                parent.DrawGeometry(settings, mx);

                var positionsemantic = dparent.Data.GetVariableBySemantic("POSITIONBUFFER").AsShaderResource();
                // A null result means the effect declares no such semantic, so that buffer is
                // simply not bound.
                if (positionsemantic != null)
                {
                    positionsemantic.SetResource(this.handler.Interface.Geometry.Vertices.PositionBuffer.ShaderView);
                }

                var normalssemantic = dparent.Data.GetVariableBySemantic("NORMALSBUFFER").AsShaderResource();
                if (normalssemantic != null)
                {
                    normalssemantic.SetResource(this.handler.Interface.Geometry.Vertices.NormalsBuffer.ShaderView);
                }

                // The pass is applied once the buffers are set, so it commits them.
                dparent.Data.ApplyPass(this.container.RenderContext, 0);

                // The As Patch parameter switches the topology to three-control-point patches for
                // a tessellating effect; otherwise the geometry is drawn as a plain triangle list.
                this.handler.Interface.Geometry.Bind(container.RenderContext, this.aspatch.Value ? PrimitiveTopology.PatchListWith3ControlPoints : PrimitiveTopology.TriangleList);
                this.handler.Interface.Geometry.Draw(container.RenderContext);
            }
        }
    }
}
