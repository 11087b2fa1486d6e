/*
 * Smooths mesh positions in place on the GPU with a Laplacian compute shader. AssignContainer must
 * run before Modify: it binds the node as an IComputeModifierObject, loads a connection-building
 * shader and a smoothing shader, and creates the Enabled, Iter and Smooth Amount parameters. When
 * enabled, Modify first builds a per-vertex neighbour table from the index buffer. It then runs
 * the smoothing shader Iter times, bouncing positions through a pooled temporary buffer, and
 * finally hands the geometry to the ComputeModifierHandler. Pooled buffers are locked for each
 * call and unlocked before PostModify fires.
 */
using System;
using System.ComponentModel;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;

using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;
using FeralTic.DX11;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "LaplacianEdge", Category = "Modifiers", SubCategory = "Compute", SystemName = "flt.dx11.sg.csmod.laplacianedges")]
    public class LaplacianEdgeNode : ISceneGraphNodeInstance, IComputeModifierObject
    {
        /// <summary>
        /// These are cached from the container in AssignContainer, and Modify uses them without
        /// null checks.
        /// </summary>
        RenderDevice device;
        RenderContext context;
        ISceneGraphNodeContainer container;

        INodeParameter<bool> enabled;
        INodeParameter<int> iter;
        INodeParameter<float> smoothAmount;

        #region Shaders

        EffectInstance connectionShader;
        EffectInstance normalsShader;
        #endregion

        #region IModifierObject

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeModifierObject>(this);
            
            device = container.RenderDevice;
            context = container.RenderContext;

            modifierhandler = new Core.DX11.Rendering.ComputeModifierHandler(container, true);
            // Both shaders are fetched once here and reused on every Modify call.
            connectionShader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "modifiers.compute.VertexConnectionsDuet", null);
            normalsShader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "modifiers.compute.LaplacianSmooth", null);

            enabled = container.CreateParameter<bool>("Enabled", true);
            iter = container.CreateParameter<int>("Iter", 1);
            // With the defaults, Iter 1 gives one read/write pair of passes, and Smooth Amount 0.0
            // is sent to the shader as SMOOTHAMOUNT.
            smoothAmount = container.CreateParameter<float>("Smooth Amount", 0.0f);
        }

        public void Dispose()
        {
            
        }

        /// <summary>
        /// Modify writes straight into the parent's PositionBuffer instead of producing new
        /// geometry.
        /// </summary>
        public bool IsInPlace { get { return true; } }

        Core.DX11.Rendering.ComputeModifierHandler modifierhandler;

        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
        {
            // PreModify fires on every call, including when the node is disabled.
            if (PreModify != null)
            {
                PreModify(this, parent);
            }

            if (enabled.Value)
            {

                var connCount = device.ResourcePool.LockStructuredBuffer<Int32>(parent.Geometry.Vertices.MaxVertexCount);
                // The connection table reserves 16 Vector2 entries per vertex slot, so a
                // MaxVertexCount of 1000 locks 16000 entries, while connCount holds one Int32 per
                // slot.
                var connData = device.ResourcePool.LockStructuredBuffer<Vector2>(parent.Geometry.Vertices.MaxVertexCount * 16);

                // The counters come from a pool and can hold earlier contents, so they are zeroed
                // before the connection pass writes into them.
                context.Context.ClearUnorderedAccessView(connCount.Element.UnorderedView, new Int4(0, 0, 0, 0));



                connectionShader.SetBySemantic("INDEXCOUNTERBUFFER", parent.Geometry.Indices.IndexCountBuffer.ShaderView);
                connectionShader.SetBySemantic("INDEXBUFFER", parent.Geometry.Indices.IndexReadBuffer.ShaderView);
                connectionShader.SetBySemantic("RWCONNECTIONCOUNTBUFFER", connCount.Element.UnorderedView);
                connectionShader.SetBySemantic("RWCONNECTIONBUFFER", connData.Element.UnorderedView);
                connectionShader.ApplyPass(context, 0);
                // The thread group counts come from the index dispatcher's argument buffer, so the
                // pass follows the index count held on the GPU.
                context.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);

                // The next passes bind connCount and connData as shader views, and Direct3D 11
                // does not allow that while they are still bound as unordered views, so this call
                // sits between the two uses.
                context.CleanUpCS();

                // This is scratch space for ping-ponging, so no pass reads and writes
                // PositionBuffer through the same bindings.
                var tempBuffer = device.ResourcePool.LockStructuredBuffer<Vector3>(parent.Geometry.Vertices.MaxVertexCount);

                normalsShader.SelectTechnique("GenerateNormalsIndirect");

                // Each iteration runs two passes, positions into tempBuffer and then tempBuffer
                // back into PositionBuffer, so the result always ends in PositionBuffer. For
                // example, Iter 3 gives six dispatches. Iter 0 or below skips smoothing, but the
                // connection pass still runs.
                for (int i = 0; i < iter.Value; i++)
                {
                    normalsShader.SetBySemantic("VERTEXCOUNTBUFFER", parent.Geometry.Vertices.VertexCountBuffer.ShaderView);
                    normalsShader.SetBySemantic("CONNECTIONCOUNTBUFFER", connCount.Element.ShaderView);
                    normalsShader.SetBySemantic("CONNECTIONBUFFER", connData.Element.ShaderView);
                    normalsShader.SetBySemantic("SMOOTHAMOUNT", smoothAmount.Value);
                    normalsShader.SetBySemantic("POSITIONBUFFER", parent.Geometry.Vertices.PositionBuffer.ShaderView);
                    normalsShader.SetBySemantic("RWPOSITIONBUFFER", tempBuffer.Element.UnorderedView);
                    normalsShader.ApplyPass(context, 0);
                    context.Context.DispatchIndirect(parent.Geometry.VertexDispatcher.ArgumentBuffer, 0);

                    context.CleanUpCS();

                    // Every input is bound again after CleanUpCS, and only the source and
                    // destination swap compared with the first pass.
                    normalsShader.SetBySemantic("VERTEXCOUNTBUFFER", parent.Geometry.Vertices.VertexCountBuffer.ShaderView);
                    normalsShader.SetBySemantic("CONNECTIONCOUNTBUFFER", connCount.Element.ShaderView);
                    normalsShader.SetBySemantic("CONNECTIONBUFFER", connData.Element.ShaderView);
                    normalsShader.SetBySemantic("SMOOTHAMOUNT", smoothAmount.Value);
                    normalsShader.SetBySemantic("POSITIONBUFFER", tempBuffer.Element.ShaderView);
                    normalsShader.SetBySemantic("RWPOSITIONBUFFER", parent.Geometry.Vertices.PositionBuffer.UnorderedView);
                    normalsShader.ApplyPass(context, 0);
                    context.Context.DispatchIndirect(parent.Geometry.VertexDispatcher.ArgumentBuffer, 0);

                    context.CleanUpCS();
                }


                // The buffers go back to the pool here, so nothing after this point may use them.
                connCount.UnLock();
                connData.UnLock();
                tempBuffer.UnLock();

                if (PostModify != null)
                {
                    PostModify(this, parent);
                }

                modifierhandler.Apply(parent, this, settings);
            }
            else
            {
                if (PostModify != null)
                {
                    PostModify(this, parent);
                }

                modifierhandler.Apply(parent, this, settings);
            }
        }

        #region IModifierNode

        public event EventHandler<IComputeGeometryObject> PreModify;

        public event EventHandler<IComputeGeometryObject> PostModify;

        #endregion
        #endregion
    }
}
