/*
 * Rebuilds vertex normals on the GPU in two indirect compute passes. The first pass reads the
 * index buffer and fills pooled per-vertex connection count and connection buffers. The second
 * pass reads those buffers together with the positions and writes normals in place into the parent
 * geometry's normals buffer. The PreModify and PostModify events wrap the work, and the
 * ComputeModifierHandler receives the geometry afterwards whether or not the node is enabled.
 */
using System;
using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.DXGI;

using SeldaVik.API;
using SeldaVik.API.DX11;

using SeldaVik.DX11.SceneGraph;

using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using FeralTic.DX11.Geometry;

using SeldaVik.Core.DX11.Rendering;


namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(Name = "SmoothNormals", Category = "Modifiers", SubCategory="Compute", SystemName = "flt.dx11.sg.csmod.smoothnorm")]
    public class SmoothNormalsNode : ISceneGraphNodeInstance, IComputeModifierObject
    {
        RenderDevice device;
        RenderContext context;


        ISceneGraphNodeContainer container;
        INodeParameter<bool> enabled;


        EffectInstance connectionShader;
        EffectInstance normalsShader;

        ComputeModifierHandler modifierhandler;

        /// <summary>
        /// Must run before Modify: it caches the device and context, creates the handler, both
        /// shader instances and the Enabled parameter, and registers this object with the container
        /// as its IComputeModifierObject.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IComputeModifierObject>(this);
            device = container.RenderDevice;
            context = container.RenderContext;
            
            this.modifierhandler = new ComputeModifierHandler(container, true);
            
            this.connectionShader = SeldaVik.DX11.ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "modifiers.compute.VertexConnections");
            this.normalsShader = SeldaVik.DX11.ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "modifiers.compute.VertexNormals");
            enabled = container.CreateParameter<bool>("Enabled", true);
        }
        public void Dispose()
        {
        }
        /// <summary>
        /// True because the normals are written straight into the parent geometry's own normals
        /// buffer rather than into a new geometry.
        /// </summary>
        public bool IsInPlace
        {
            get 
            { 
                return true;
            }
        }
        /// <summary>
        /// PreModify fires on every call, including when the node is disabled. Both branches then
        /// raise PostModify and pass the geometry on to the handler, so turning the node off only
        /// skips the two compute passes and leaves the normals as they were.
        /// </summary>
        public void Modify(IComputeGeometryObject parent, IComputeModifierObject parentmodifier, SceneGraphSettings settings)
        {
            if (PreModify != null)
            {
                PreModify(this, parent);
            }
            if (enabled.Value)
            {
                // Both buffers are sized from MaxVertexCount, not from the live vertex count.
                // Connections get 16 Int3 slots per vertex, so 1000 vertices lock 1000 counters
                // and 16000 Int3 entries.
                var connectionCountBuffer = device.ResourcePool.LockStructuredBuffer<int>( parent.Geometry.Vertices.MaxVertexCount ); 
                var connectionBuffer = device.ResourcePool.LockStructuredBuffer<Int3>(parent.Geometry.Vertices.MaxVertexCount * 16); 

                // The pooled buffer is zeroed first so that no counts from an earlier lock carry
                // into this run.
                context.Context.ClearUnorderedAccessView(connectionCountBuffer.Element.UnorderedView, new Int4(0, 0, 0, 0));

                connectionShader.SetBySemantic("INDEXCOUNTERBUFFER", parent.Geometry.Indices.IndexCountBuffer.ShaderView);
                connectionShader.SetBySemantic("INDEXBUFFER", parent.Geometry.Indices.IndexReadBuffer.ShaderView);

                connectionShader.SetBySemantic("RWCONNECTIONCOUNTBUFFER", connectionCountBuffer.Element.UnorderedView);
                connectionShader.SetBySemantic("RWCONNECTIONBUFFER", connectionBuffer.Element.UnorderedView);
                connectionShader.ApplyPass( context, 0);

                // The dispatch size is read from the GPU-side argument buffer, so the CPU never
                // needs to know the index count. CleanUpCS runs before the second pass because
                // Direct3D 11 cannot bind the same buffer for unordered writes and for shader
                // reads at the same time.
                context.Context.DispatchIndirect(parent.Geometry.IndexDispatcher.ArgumentBuffer, 0);
                context.CleanUpCS();

                // Selects the indirect technique so that this pass, too, takes its thread counts
                // from the vertex dispatcher's argument buffer.
                normalsShader.SelectTechnique("GenerateNormalsIndirect");

                normalsShader.SetBySemantic("VERTEXCOUNTBUFFER", parent.Geometry.Vertices.VertexCountBuffer.ShaderView);
                normalsShader.SetBySemantic("CONNECTIONCOUNTBUFFER", connectionCountBuffer.Element.ShaderView);
                normalsShader.SetBySemantic("CONNECTIONBUFFER", connectionBuffer.Element.ShaderView);
                normalsShader.SetBySemantic("POSITIONBUFFER", parent.Geometry.Vertices.PositionBuffer.ShaderView);


                normalsShader.SetBySemantic("RWNORMALBUFFER", parent.Geometry.Vertices.NormalsBuffer.UnorderedView);



                normalsShader.ApplyPass( context, 0);

                context.Context.DispatchIndirect(parent.Geometry.VertexDispatcher.ArgumentBuffer, 0);
                context.CleanUpCS();

                // Both buffers stay locked until the second dispatch has been issued, because that
                // pass still reads them. Only afterwards are they handed back to the pool.
                connectionCountBuffer.UnLock();
                connectionBuffer.UnLock();
    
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


        public event EventHandler<IComputeGeometryObject> PreModify;
        public event EventHandler<IComputeGeometryObject> PostModify;
    }
}
