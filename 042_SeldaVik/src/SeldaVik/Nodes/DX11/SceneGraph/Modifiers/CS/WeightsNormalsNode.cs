/*
 * Recomputes the normals of compute geometry in place, using two compute passes of the
 * modifiers.compute.SmoothNormals effect. The first pass, dispatched over the index data, writes
 * per-vertex connection counts and weighted normals into two pooled scratch buffers. The second
 * pass, dispatched over the vertices, reads those buffers back and writes the normals buffer. The
 * Enable Weight and By Angle switches choose among three techniques for the first pass. PreModify
 * and PostModify are raised around this work, and the modifier handler is applied whether the node
 * is enabled or disabled.
 */
using FeralTic.DX11;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using System;
using SeldaVik.API;
using SeldaVik.Runtime;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "WeightedNormals", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.weightsnorm")]
	public class WeightsNormalsNode : ISceneGraphNodeInstance, IComputeModifierObject
    {
        RenderDevice device;
        RenderContext context;
        ISceneGraphNodeContainer container;

        INodeParameter<bool> enabled;
        INodeParameter<bool> enableWeight;
        INodeParameter<bool> byAngle;
        EffectInstance instance;
        /// <summary>
        /// Created in AssignContainer and applied at the end of every Modify call.
        /// </summary>
        ComputeModifierHandler modifierhandler;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeModifierObject>(this);
            this.device = container.RenderDevice;
            this.context = container.RenderContext;
            this.modifierhandler = new ComputeModifierHandler(this.container, true);
            // The effect instance is the only resource that Dispose releases.
            this.instance = SeldaVik.DX11.EffectManager.Instance.GetInstance(this.container.RenderDevice, "modifiers.compute.SmoothNormals");
            this.enabled = this.container.CreateParameter<bool>("Enabled", true);
            this.enableWeight = this.container.CreateParameter<bool>("Enable Weight", false);
            this.byAngle = this.container.CreateParameter<bool>("By Angle", false);
        }

        #region IDisposable Members

        public void Dispose()
        {
            if (this.instance != null)
            {
                this.instance.Dispose();
            }
        }

        #endregion

        #region IComputeModifierObject Members


        /// <summary>
        /// True because the result is written into the parent geometry's own normals buffer.
        /// </summary>
        public bool IsInPlace
        {
            get { return true; }
        }
        
        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier,SceneGraphSettings settings)
        {
            if (PreModify != null)
            {
                PreModify(this, parent);
            }
            if (this.enabled.Value)
            {


                // Both scratch buffers are locked from the device's resource pool for this call
                // only; the normal buffer holds 16 Vector4 values per vertex slot, so a maximum of
                // 1000 vertices gives 16000 entries.
                var cnt = this.device.ResourcePool.LockStructuredBuffer<int>(parent.Geometry.Vertices.MaxVertexCount);
                var wng = this.device.ResourcePool.LockStructuredBuffer<SharpDX.Vector4>(parent.Geometry.Vertices.MaxVertexCount * 16);

                // Counts are zeroed first so the first pass starts at 0 for every vertex instead
                // of at whatever the locked buffer held; the weighted normal buffer is not
                // cleared.
                this.context.Context.ClearUnorderedAccessView(cnt.Element.UnorderedView, new SharpDX.Int4(0, 0, 0, 0));
                

                // With Enable Weight off, the uniform technique is picked regardless of By Angle;
                // with it on, By Angle chooses between angle and cross-length weighting.
                if (this.enableWeight.Value)
                {

                    if (this.byAngle.Value)
                    {
                        this.instance.SelectTechnique("BuildWeightedNormalsAngle");
                    }
                    else
                    {
                        this.instance.SelectTechnique("BuildWeightedNormalsCrossLength");
                    }
                }
                else
                {
                    this.instance.SelectTechnique("BuildWeightedNormalsUniform");
                }
                // The first pass reads indices and positions and writes counts and weighted
                // normals through unordered views.
                this.instance.SetBySemantic("INDEXCOUNTERBUFFER", parent.Geometry.Indices.IndexCountBuffer.ShaderView);
                this.instance.SetBySemantic("INDEXBUFFER", parent.Geometry.Indices.IndexReadBuffer.ShaderView);
                this.instance.SetBySemantic("POSITIONBUFFER", parent.Geometry.Vertices.PositionBuffer.ShaderView);
                this.instance.SetBySemantic("RWCONNECTIONCOUNTBUFFER", cnt.Element.UnorderedView);
                this.instance.SetBySemantic("RWWEIGHTEDNORMALSBUFFER", wng.Element.UnorderedView);

                this.instance.ApplyPass(this.context, 0);
                // Sizes for this dispatch come from the index dispatcher's argument buffer, and
                // sizes for the second from the vertex dispatcher's.
                context.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);
                // Cleanup between the passes matters because the buffers just bound for unordered
                // writes are bound as shader resources next, and Direct3D 11 does not allow both
                // bindings at once.
                context.CleanUpCS();
                this.instance.SelectTechnique("AccumulateNormals");
                this.instance.SetBySemantic("VERTEXCOUNTBUFFER", parent.Geometry.Vertices.VertexCountBuffer.ShaderView);
                this.instance.SetBySemantic("CONNECTIONCOUNTBUFFER",cnt.Element.ShaderView);
                this.instance.SetBySemantic("WEIGHTEDNORMALSBUFFER", wng.Element.ShaderView);
                this.instance.SetBySemantic("RWNORMALBUFFER", parent.Geometry.Vertices.NormalsBuffer.UnorderedView);
                
                this.instance.ApplyPass(this.context, 0);
                context.Context.DispatchIndirect(parent.Geometry.VertexDispatcher.ArgumentBuffer, 0);
                context.CleanUpCS();
                // Unlocked only after both dispatches are issued, since the second pass reads both
                // buffers.
                cnt.UnLock();
                wng.UnLock();
                if (PostModify != null)
                {
                    PostModify(this, parent);
                }
                // PostModify and the handler run whether or not Enabled is on, so a disabled node
                // leaves the normals unchanged but still raises the event and calls the handler.
                this.modifierhandler.Apply(parent, this, settings);

            }
            else
            {
                if (PostModify != null)
                {
                    PostModify(this, parent);
                }
                this.modifierhandler.Apply(parent, this, settings);
            }
            
           
        }

        public event EventHandler<IComputeGeometryObject> PreModify;

        public event EventHandler<IComputeGeometryObject> PostModify;

        #endregion
    }

   
}
