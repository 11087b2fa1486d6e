/*
 * Issues the instanced draw calls for the DX11InstancedGeometry it has been assigned to.
 * PrepareInputAssembler sets the layout, lets the wrapped geometry bind its own buffers, and then
 * binds the instance buffer to slot 1. Draw then chooses an indexed or a plain instanced draw from
 * the type of the wrapped geometry.
 */
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;
using SharpDX.DXGI;
using Devices = SharpDX.Direct3D11;

namespace SeldaVik.DX11
{
    public class DX11InstancedGeometryDrawer: IDX11GeometryDrawer<DX11InstancedGeometry>, IDxGeometryDrawer
    {
        protected DX11InstancedGeometry geom;

        public void Assign(DX11InstancedGeometry geometry)
        {
            this.geom = geometry;
        }

        public void Draw(RenderContext context)
        {

            // Starts at index 0 with base vertex 0; a wrapped geometry of neither type draws
            // nothing.
            if (geom.Geometry is DX11IndexedGeometry)
            {
                DX11IndexedGeometry temp = (DX11IndexedGeometry)geom.Geometry;
                context.Context.DrawIndexedInstanced(temp.IndexBuffer.IndicesCount, geom.InstanceCount, 0, 0, geom.StartInstanceLocation);
            }

            if (geom.Geometry is DX11VertexGeometry)
            {
                DX11VertexGeometry temp = (DX11VertexGeometry)geom.Geometry;

                context.Context.DrawInstanced(temp.VerticesCount ,geom.InstanceCount,0,geom.StartInstanceLocation);
            }
        }


        public void PrepareInputAssembler(RenderContext ctx, Devices.InputLayout layout)
        {
            ctx.Context.InputAssembler.InputLayout  = layout;
            geom.Geometry.Bind(ctx, layout);
            // Slot 1 matches the per-instance elements declared in the instance layouts, which
            // leaves slot 0 to the wrapped geometry's vertices.
            ctx.Context.InputAssembler.SetVertexBuffers(1, new Devices.VertexBufferBinding(geom.InstanceBuffer, geom.InstanceStride, 0));
        }
    }
}
