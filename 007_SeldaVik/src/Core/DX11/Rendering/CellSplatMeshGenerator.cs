/*
 * Builds a cell mesh whose vertices are written per cell by the misc.cells.Cells2d compute shader,
 * then triangulates it with the same fixed-generation technique used for shared-vertex meshes.
 * InitializeVertices reads the container's positions and cell topology, and writes target
 * positions, normals and a private index buffer. InitializeIndices then reads that private buffer
 * in place of the container's cell data, so InitializeVertices must run first. The private buffer
 * is borrowed from the device resource pool at construction and returned on Dispose.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;
using System;

namespace SeldaVik.Core.DX11.Rendering
{
    public class CellSplatMeshGenerator : IComputeGeometryInitializer, IDisposable
    {
        private EffectInstance shader;
        private RenderDevice device;

        private ICell2dGeometryContainer source;

        public CellSplatMeshGenerator(RenderDevice device)
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(device, "misc.cells.Cells2d");

            // Borrows a uint buffer of 256 * 1000 = 256000 elements from the pool, keeping its
            // unlock action so Dispose can hand it back.
            var splatIndexEntry = this.device.ResourcePool.LockStructuredBuffer<uint>(256 * 1000);
            this.splatIndexBuffer = splatIndexEntry.Element;
            this.releaseSplatIndexBuffer = splatIndexEntry.UnLock;
        }

        public void SetSource(ICell2dGeometryContainer source) 
        {
            this.source = source;
        }

        private DX11StructuredBuffer splatIndexBuffer;
        private Action releaseSplatIndexBuffer;

        public void InitializeVertices(
            RenderContext context,
            DX11StructuredBuffer positionBuffer,
            DX11StructuredBuffer normalsBuffer,
            Func<StructuredGeometry> updateVertexArgAction
        )
        {
            shader.SelectTechnique("SplatVerticesPerCellNormalCenter");
            shader.SetBySemantic("VERTEXCOUNT", source.VertexCount);
            shader.SetBySemantic("POSITIONBUFFER", source.PositionBuffer.ShaderView);
            
            shader.SetBySemantic("CELLCOUNT", source.CellPointCountBuffer.ElementCount);
            shader.SetBySemantic("CELLPOINTOFFSETBUFFER", source.CellPointOffsetBuffer.ShaderView);
            shader.SetBySemantic("CELLPOINTCOUNTBUFFER", source.CellPointCountBuffer.ShaderView);
            shader.SetBySemantic("CELLPOINTDATABUFFER", source.CellDataBuffer.ShaderView);

            shader.SetBySemantic("RWSPLATPOSITIONBUFFER",positionBuffer.UnorderedView, 0);
            shader.SetBySemantic("RWNORMALBUFFER",normalsBuffer.UnorderedView);
            shader.SetBySemantic("RWSPLATINDEXBUFFER", this.splatIndexBuffer.UnorderedView);

            shader.ApplyPass(context, 0);
            
            context.DispatchX(source.PositionBuffer.ElementCount, 64);
            context.CleanUpCS();
        }

        public void InitializeIndices(RenderContext context, DX11StructuredBuffer indexBuffer) 
        {
            shader.SelectTechnique("TriangulateFixedGeneration");
            shader.SetBySemantic("CELLCOUNT", source.CellPointCountBuffer.ElementCount);
            shader.SetBySemantic("CELLPOINTOFFSETBUFFER", source.CellPointOffsetBuffer.ShaderView);
            shader.SetBySemantic("CELLPOINTCOUNTBUFFER", source.CellPointCountBuffer.ShaderView);
            // Reads the per-cell indices written by InitializeVertices instead of the container's
            // CellDataBuffer, while still using the container's offsets and counts.
            shader.SetBySemantic("CELLPOINTDATABUFFER", this.splatIndexBuffer.ShaderView);
            shader.SetBySemantic("RWAPPENDTRIANGlEINDEXBUFFER", indexBuffer.UnorderedView, 0);

            shader.ApplyPass(context, 0);
            
            context.DispatchX(source.CellPointCountBuffer.ElementCount, 64);
            context.CleanUpCS();
        }

        public void Dispose()
        {
            shader.Dispose();
            if (this.releaseSplatIndexBuffer != null)
            {
                // Cleared after the call so a second Dispose does not return the pooled buffer
                // twice.
                this.releaseSplatIndexBuffer();
                this.releaseSplatIndexBuffer = null;
            }
        }
    }
}
