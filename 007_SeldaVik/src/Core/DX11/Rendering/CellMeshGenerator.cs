/*
 * Runs the misc.cells.Cells2d compute shader against a cell geometry container to fill
 * caller-supplied vertex, normal and triangle index buffers. SetSource must be called before
 * either Initialize method, and both methods read that same container. InitializeVertices copies
 * source positions into the target buffers, and InitializeIndices triangulates the cells into an
 * append index buffer. Each pass selects a technique, binds its inputs and outputs by semantic,
 * applies pass 0, dispatches with a group size of 64, then clears compute state so later passes
 * start unbound.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;
using System;

namespace SeldaVik.Core.DX11.Rendering
{
    public class CellMeshGenerator : IComputeGeometryInitializer, IDisposable
    {
        private EffectInstance shader;
        private RenderDevice device;

        private ICell2dGeometryContainer source;

        public CellMeshGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "misc.cells.Cells2d");
        }

        public void SetSource(ICell2dGeometryContainer source) 
        {
            this.source = source;
        }

        public void InitializeVertices(
            RenderContext context,
            DX11StructuredBuffer positionBuffer,
            DX11StructuredBuffer normalsBuffer,
            Func<StructuredGeometry> updateVertexArgAction
        )
        {
            shader.SelectTechnique("CopyVertices");
            shader.SetBySemantic("VERTEXCOUNT", source.VertexCount);
            shader.SetBySemantic("POSITIONBUFFER", source.PositionBuffer.ShaderView);
            shader.SetBySemantic("RWPOSITIONBUFFER",positionBuffer.UnorderedView, source.VertexCount);
            shader.SetBySemantic("RWNORMALBUFFER",normalsBuffer.UnorderedView);

            shader.ApplyPass(context, 0);
            
            // The dispatch size follows the source position count, one element per source vertex.
            context.DispatchX(source.PositionBuffer.ElementCount, 64);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer) 
        {
            shader.SelectTechnique("TriangulateFixedGeneration");
            shader.SetBySemantic("CELLCOUNT", source.CellPointCountBuffer.ElementCount);
            shader.SetBySemantic("CELLPOINTOFFSETBUFFER", source.CellPointOffsetBuffer.ShaderView);
            shader.SetBySemantic("CELLPOINTCOUNTBUFFER", source.CellPointCountBuffer.ShaderView);
            shader.SetBySemantic("CELLPOINTDATABUFFER", source.CellDataBuffer.ShaderView);
            shader.SetBySemantic("RWAPPENDTRIANGlEINDEXBUFFER", indexBuffer.UnorderedView, 0);

            shader.ApplyPass(context, 0);
            
            // Sized by the number of cells, so each cell is one dispatched element.
            context.DispatchX(source.CellPointCountBuffer.ElementCount, 64);
            context.CleanUpCS();
        }

        public void Dispose()
        {
            shader.Dispose();
        }
    }
}
