/*
 * Base for compute modifiers that dispatch over indices and may repeat over several iterations.
 * Each pass writes vertices and binds the indices as append/consume buffers; after each pass the
 * dispatchers are updated and the index buffers are swapped.
 */
using SeldaVik.Core.DX11.Resources;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using SeldaVik.API;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    public abstract class SubdivideSimpleNodeBase : SeldaVik.Patches.DX11.AbstractComputeSimpleNode
    {
        protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {
            geometry.Geometry.Vertices.BindForWrite(this.ShaderInstance);
            geometry.Geometry.Indices.BindAppendConsume(this.ShaderInstance);
        }

        protected override void EndShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {
            // Dispatchers are updated before the swap, and on the next iteration PrepareShader
            // binds the swapped index buffers.
            geometry.Geometry.UpdateDispatchers(RenderContext);
            geometry.Geometry.SwapIndexBuffers();
        }

        protected override bool Iterative
        {
            get { return true; }
        }

        protected override bool PerVertex
        {
            get { return false; }
        }
    }
}
