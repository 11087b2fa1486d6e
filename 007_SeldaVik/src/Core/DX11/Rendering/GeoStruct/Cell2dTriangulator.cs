/*
 * Triangulates 2D cells on the GPU into an append buffer of triangle records that it owns.
 * MaxTriangleCount must be called before Build to create that buffer. Build then picks one of two
 * Cells2d techniques, binds the cell offset, count and vertex ID buffers of a Cell2dGeometry, and
 * dispatches one element per cell in groups of 64.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.DX11;
using System;

namespace SeldaVik.Core.DX11.Rendering.GeoStruct
{
    public class Cell2dTriangulator : IDisposable
    {
        private readonly RenderDevice device;
        private EffectInstance shader;
        private DX11StructuredBuffer indexBuffer;

        public Cell2dTriangulator(RenderDevice device) 
        {
            this.device = device;
            this.shader = ShaderManager.Instance.GetShaderInstance(this.device, "misc.cells.Cells2d");
        }

        public void MaxTriangleCount(int count) 
        {
            // The buffer is rebuilt only when the requested count differs, so repeated calls with
            // the same count keep it; its elements have a 16-byte stride.
            if (this.indexBuffer != null) {
                if (this.indexBuffer.ElementCount != count) {
                    this.indexBuffer.Dispose();
                    this.indexBuffer = null;
                }
            }
            if (this.indexBuffer == null)
                this.indexBuffer = DX11StructuredBuffer.CreateWriteable(this.device, count, 16, eDxBufferMode.Append);
        }

        public void Build(RenderContext context, Cell2dGeometry geom, bool genPerRegion) 
        {            
            // When genPerRegion is true, TriangulateRegionGeneration is used; otherwise the fixed
            // technique is used, the same one the mesh generators use.
            var techName = genPerRegion ? "TriangulateRegionGeneration" : "TriangulateFixedGeneration";
            this.shader.SelectTechnique(techName);
            this.shader.SetBySemantic("CELLCOUNT", geom.CellPointCountBuffer.ElementCount);
            this.shader.SetBySemantic("CELLPOINTOFFSETBUFFER", geom.CellPointOffsetBuffer.ShaderView);
            this.shader.SetBySemantic("CELLPOINTCOUNTBUFFER", geom.CellPointCountBuffer.ShaderView);
            this.shader.SetBySemantic("CELLPOINTDATABUFFER", geom.CellDataBuffer.ShaderView);
            this.shader.SetBySemantic("RWAPPENDTRIANGlEINDEXBUFFER", indexBuffer.UnorderedView, 0);

            this.shader.ApplyPass(context, 0);

            context.DispatchX(geom.CellPointCountBuffer.ElementCount, 64);
            context.CleanUpCS();
        }

        public void Dispose()
        {
            this.shader.Dispose();
            if (this.indexBuffer != null)
                this.indexBuffer.Dispose();
        }
    }
}
