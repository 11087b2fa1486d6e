/*
 * Runs a compute-shader plane split over geometry in a compute modifier chain, following the same
 * sequence as the plane slice node with extra inputs. The plane is built from separate normal and
 * W parameters. Two integer generation parameters, multiply and increment, are passed to the
 * effect unchanged. When enabled, Modify binds vertices for writing and indices as append/consume,
 * dispatches indirectly from the index dispatcher and swaps the index buffers. Whether enabled or
 * not, it raises PreModify and PostModify and hands the geometry to the ComputeModifierHandler.
 */
using System;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SeldaVik.Core.DX11.Rendering;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;


namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "PlaneSplit", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.planesplit")]
    [Obsolete("Fix GC")]
    public class PlaneSplitNode : ISceneGraphNodeInstance, IComputeModifierObject
    {
        private RenderDevice device;
        private RenderContext context;

        private ISceneGraphNodeContainer container;

        private INodeParameter<bool> enabled;
        private INodeParameter<Vector3> planeNormal;
        private INodeParameter<float> planeW;
        private INodeParameter<bool> invert;
        private INodeParameter<int> mulGen;
        private INodeParameter<int> incGen;


        private EffectInstance sliceShader;

        private ComputeModifierHandler modifierhandler;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeModifierObject>(this);
            this.device = container.RenderDevice;
            this.context = container.RenderContext;

            // Modify finishes every call through this handler, so downstream modifiers run whether
            // or not the split is enabled.
            this.modifierhandler = new ComputeModifierHandler(container, true);

            // The effect instance is owned by this node and released in Dispose.
            this.sliceShader = EffectManager.Instance.GetInstance(container.RenderDevice, "modifiers.compute.SplitPlane");
            this.enabled = this.container.CreateParameter("Enabled", true);
            this.planeNormal = this.container.CreateParameter("Plane Normal", new Vector3(0f, 1f, 0f));
            this.planeW = this.container.CreateParameter("Plane W", 0.0f);
            this.invert = this.container.CreateParameter<bool>("Invert", false);
            this.mulGen = this.container.CreateParameter<int>("Generation Multiply", 1);
            this.incGen = this.container.CreateParameter<int>("Generation Increment", 1);
        }


        public void Dispose()
        {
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
               // Normal and W are packed into one Vector4: normal (0, 1, 0) with W 0.5 gives (0,
               // 1, 0, 0.5).
               this.sliceShader.SetBySemantic("SLICEPLANE", new SharpDX.Vector4(planeNormal.Value, planeW.Value));
                this.sliceShader.SetBySemantic("INVERTPLANE",this.invert.Value);
                // Both generation values go to the effect as raw integers, each defaulting to 1,
                // and no range is enforced here.
                this.sliceShader.SetBySemantic("GENERATIONMULTIPLY", this.mulGen.Value);
                this.sliceShader.SetBySemantic("GENERATIONINCREMENT", this.incGen.Value);


                geometry.Vertices.BindForWrite(this.sliceShader);
                geometry.Indices.BindAppendConsume(this.sliceShader);
                this.sliceShader.ApplyPass(this.container.RenderContext, 0);

                // DispatchIndirect reads its group counts from the GPU argument buffer, so the
                // dispatch size tracks the current index count without a CPU read-back.
                this.container.RenderContext.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);
                this.container.RenderContext.CleanUpCS();

                // The dispatchers are refreshed before the swap, so the next pass is sized from
                // what this one appended.
                geometry.UpdateDispatchers(this.container.RenderContext);
                geometry.SwapIndexBuffers();

                if (this.PostModify != null)
                    this.PostModify(this, parent);

                this.modifierhandler.Apply(parent, this, settings);
            }
            else
            {
                // The disabled path skips the dispatch but still raises PostModify and calls
                // Apply, keeping listeners and the modifier chain running.
                if (this.PostModify != null)
                    this.PostModify(this, parent);
                this.modifierhandler.Apply(parent, this, settings);
            }
        }
    }

}
