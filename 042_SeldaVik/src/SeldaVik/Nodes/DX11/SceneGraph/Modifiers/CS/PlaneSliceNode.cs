/*
 * Runs a compute-shader plane slice over geometry passing down a compute modifier chain.
 * AssignContainer registers the node as IComputeModifierObject, loads the slice effect and creates
 * the Enabled, Plane and Invert parameters. When enabled, Modify feeds the plane to the effect,
 * binds vertices for writing and indices as append/consume, dispatches from the index dispatcher's
 * argument buffer and swaps the index buffers. Enabled or not, it raises PreModify first, then
 * PostModify, and hands the geometry on through the ComputeModifierHandler.
 */
namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    using FeralTic.DX11;
    using FeralTic.DX11.Resources;
    using SeldaVik.API;
    using SeldaVik.API.DX11;
    using SeldaVik.Core.DX11.Rendering;
    using SeldaVik.DX11;
    using SeldaVik.DX11.SceneGraph;
    using SharpDX;
    using SharpDX.Direct3D11;
    using System;

    [SceneGraphNode(Name = "PlaneSlice", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.planeSlice")]
    public class PlaneSliceNode : ISceneGraphNodeInstance, IComputeModifierObject
    {
        private RenderDevice device;
        private RenderContext context;

        private ISceneGraphNodeContainer container;

        private INodeParameter<bool> enabled;
        private INodeParameter<Vector4> plane;
        private INodeParameter<bool> invert;

        private EffectInstance sliceShader;

        private ComputeModifierHandler modifierhandler;


        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeModifierObject>(this);
            this.device = container.RenderDevice;
            this.context = container.RenderContext;

            // Modify ends every call with this handler's Apply, so all downstream work goes
            // through it.
            this.modifierhandler = new ComputeModifierHandler(container, true);

            this.sliceShader = EffectManager.Instance.GetInstance(container.RenderDevice, "modifiers.compute.SlicePlane");
            this.enabled = this.container.CreateParameter("Enabled", true);
            // The plane is held as a single Vector4; the default has normal (0, 1, 0) and a last
            // component of zero.
            this.plane = this.container.CreateParameter("Plane", new Vector4(0, 1, 0,0));
            this.invert = this.container.CreateParameter<bool>("Invert", false);
        }


        public void Dispose()
        {
            // The effect instance is the only resource this node creates itself.
            this.sliceShader.Dispose();
        }

        public bool IsInPlace
        {
            get { return false; }
        }

        public event EventHandler<IComputeGeometryObject> PreModify;
        public event EventHandler<IComputeGeometryObject> PostModify;

        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
        {
            if (this.PreModify != null)
                this.PreModify(this, parent);

            if (this.enabled.Value)
            {
                var geometry = parent.Geometry;
                this.sliceShader.SetBySemantic("SLICEPLANE", this.plane.Value);
                this.sliceShader.SetBySemantic("INVERTPLANE", this.invert.Value);

                geometry.Vertices.BindForWrite(this.sliceShader);
                geometry.Indices.BindAppendConsume(this.sliceShader);
                this.sliceShader.ApplyPass(this.container.RenderContext, 0);

                // DispatchIndirect reads its thread-group counts from the GPU argument buffer, so
                // the dispatch size tracks the current index count without a CPU read-back.
                this.container.RenderContext.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);
                this.container.RenderContext.CleanUpCS();

                // The dispatchers are refreshed before the index buffers swap, so the next
                // dispatch is sized from what this pass appended.
                geometry.UpdateDispatchers(this.container.RenderContext);
                geometry.SwapIndexBuffers();

                if (this.PostModify != null)
                    this.PostModify(this, parent);

                this.modifierhandler.Apply(parent, this, settings);
            }
            else
            {
                // When disabled, the geometry passes through unchanged, but PostModify and Apply
                // still run, so listeners and downstream modifiers still see it.
                if (this.PostModify != null)
                    this.PostModify(this, parent);
                this.modifierhandler.Apply(parent, this, settings);
            }
        }
    }

}
