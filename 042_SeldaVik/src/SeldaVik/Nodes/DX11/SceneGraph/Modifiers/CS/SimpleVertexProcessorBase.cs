/*
 * Base for per-vertex compute modifiers that run a single pass per Modify. Before the dispatch, it
 * binds the vertex counter buffer's shader view under the VERTEXCOUNTERBUFFER semantic and binds
 * the vertex buffer for writing. Nothing is needed after the pass.
 */
using SeldaVik.Core.DX11.Resources;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using SeldaVik.API;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    public abstract class SimpleVertexProcessorBase : SeldaVik.Patches.DX11.AbstractComputeSimpleNode
    {
        protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {
            //set up buffers -> vertices, counter    
            this.ShaderInstance.SetBySemantic("VERTEXCOUNTERBUFFER", geometry.Geometry.Vertices.VertexCountBuffer.ShaderView);
            geometry.Geometry.Vertices.BindForWrite(this.ShaderInstance);
        }

        protected override void EndShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {
            
        }

        protected override bool Iterative
        {
            get { return false; }
        }

        protected override bool PerVertex
        {
            get { return true; }
        }
    }
}
