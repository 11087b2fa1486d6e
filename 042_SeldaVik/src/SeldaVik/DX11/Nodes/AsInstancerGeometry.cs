/*
 * Builds a filtered position buffer for instancing from the geometry of a connected
 * IComputeGeometryObject. Each Update first updates that upstream object and makes sure two GPU
 * buffers match its position buffer's element count. It then runs three techniques of the
 * "modifiers.compute.Clean" shader in order: Clear, ComputeEdgeCount and FilterPosition, each
 * dispatched indirectly from the geometry's own argument buffers. The first two write a per-vertex
 * uint buffer that the third reads while it writes positions into a counter buffer. PositionBuffer
 * hands that buffer to consumers, or a one-element zero buffer when no geometry is connected.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SharpDX;
using System;
using System.ComponentModel;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name="Instancer", Category="Geometry", SubCategory="Compute", SystemName = "flt.dx11.sg.csg.asinstance")]
    public class AsInstancerGeometry : ISceneGraphNodeInstance, IInstancedPositionBuffer
    {
        ISceneGraphNodeContainer container;
        GenericHandler<IComputeGeometryObject> geometryHandler;

        /// <summary>
        /// A one-element buffer holding Vector3.Zero, returned by PositionBuffer while no geometry
        /// source is connected so that consumers still receive a buffer.
        /// </summary>
        DX11StructuredBuffer dummy;
        DX11StructuredBuffer edgecountbuffer;
        DX11StructuredBuffer geometrybuffer;

        EffectInstance shader;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.container.BindInterface<IInstancedPositionBuffer>(this);
            geometryHandler = new GenericHandler<IComputeGeometryObject>(container);

            shader = ShaderManager.Instance.GetShaderInstance(container.RenderDevice, "modifiers.compute.Clean");

            
            Vector3[] dummyarr = new Vector3[] { Vector3.Zero };
            dummy = DX11StructuredBuffer.CreateImmutable<Vector3>(container.RenderDevice, dummyarr);
        }

        public void Dispose()
        {
        }

        public void Update(IRenderObject parent,SceneGraphSettings settings)
        {
            if (geometryHandler.Interface != null)
            {
                var context = container.RenderContext;
                geometryHandler.Interface.Update(parent, settings);
                var g = geometryHandler.Interface.Geometry;

                if (geometrybuffer != null)
                {
                    // Both buffers are sized to the source's position element count. For example,
                    // a source that grows from 1000 to 2000 elements has both buffers disposed
                    // here and recreated at 2000 below.
                    if (geometrybuffer.ElementCount != g.Vertices.PositionBuffer.ElementCount)
                    {
                        geometrybuffer.Dispose();
                        edgecountbuffer.Dispose();
                        geometrybuffer = null;
                    }
                }

                if (geometrybuffer == null)
                {
                    geometrybuffer = DX11StructuredBuffer.CreateCounter<Vector3>(container.RenderDevice, g.Vertices.PositionBuffer.ElementCount);
                    edgecountbuffer = DX11StructuredBuffer.CreateWriteable<uint>(container.RenderDevice, g.Vertices.PositionBuffer.ElementCount);
                }

                // Each pass dispatches with the geometry's indirect argument buffers, so thread
                // counts follow the vertex or index counts held on the GPU rather than a value
                // computed on the CPU.
                shader.SelectTechnique("Clear");
                shader.SetBySemantic("VERTEXCOUNTERBUFFER", g.Vertices.VertexCountBuffer.ShaderView);
                shader.SetBySemantic("RWEDGECOUNTBUFFER", edgecountbuffer.UnorderedView);
                shader.ApplyPass(context, 0);
                context.Context.DispatchIndirect(g.VertexDispatcher.ArgumentBuffer, 0);
                context.CleanUpCS();



                shader.SelectTechnique("ComputeEdgeCount");
                shader.SetBySemantic("INDEXCOUNTERBUFFER", g.Indices.IndexCountBuffer.ShaderView);
                shader.SetBySemantic("RWEDGECOUNTBUFFER", edgecountbuffer.UnorderedView);
                shader.SetBySemantic("INDEXBUFFER", g.Indices.IndexReadBuffer.ShaderView);
                shader.ApplyPass(context, 0);
                context.Context.DispatchIndirect(g.IndexDispatcher.ArgumentBuffer, 0);
                context.CleanUpCS();


                // edgecountbuffer was bound through its unordered view in the two passes above and
                // is read through its shader view here, so this pass must come after them, with
                // CleanUpCS run between passes.
                shader.SelectTechnique("FilterPosition");
                shader.SetBySemantic("VERTEXCOUNTERBUFFER", g.Vertices.VertexCountBuffer.ShaderView);
                shader.SetBySemantic("EDGECOUNTBUFFER", edgecountbuffer.ShaderView);
                shader.SetBySemantic("POSITIONBUFFER", g.Vertices.PositionBuffer.ShaderView);
                shader.SetBySemantic("RWPOSITIONBUFFER", geometrybuffer.UnorderedView,0);
                shader.ApplyPass(context, 0);

                context.Context.DispatchIndirect(g.VertexDispatcher.ArgumentBuffer, 0);
                context.CleanUpCS();
            }
        }

        public DX11StructuredBuffer PositionBuffer
        {
            get { return geometryHandler.Interface != null ? geometrybuffer : dummy; }
        }
    }
}
