/*
 * Runs a compute shader over each vertex's position and normal buffers, in place, with a matrix
 * taken from a connected transform, or the identity matrix when none is connected. Vertices are
 * read through an IComputeVertexFetcher: the default one until a fetcher is connected and again
 * after it disconnects. The shader instance is rebuilt with the new fetcher's macro at each
 * change. On each pass, PrepareModify lets the fetcher pre-process the geometry, then
 * PrepareShader binds the buffers and the matrix, and the fetcher dispatches.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Patches.DX11;
using SharpDX;
using SharpDX.Direct3D;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.Nodes.DX11.SceneGraph.Modifiers.CS
{
    [SceneGraphNode(
        Name = "TransformVertex",
        Category = "Modifiers",
        SubCategory = "Compute",
        SystemName="flt.dx11.sg.csmod.trsv")]
    public class TransformVertexNode : AbstractComputeSimpleNode
    {
        /// <summary>
        /// Supplies the matrix from whatever ITransformObject is connected; its Interface is null
        /// when nothing is.
        /// </summary>
        GenericHandler<ITransformObject> tr;
        SeldaVik.DX11.SceneGraph.IComputeVertexFetcher fetcher;

        
        protected override void Initialized()
        {
            this.fetcher = new DefaultVertexFetcher();
            this.tr = new GenericHandler<ITransformObject>(Container,null);
            Container.AddHandler<SeldaVik.DX11.SceneGraph.IComputeVertexFetcher>(false);
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeVertexFetcher)
            {
                this.fetcher = new DefaultVertexFetcher();
                Recompile();
            }
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is SeldaVik.DX11.SceneGraph.IComputeVertexFetcher)
            {
                this.fetcher = (SeldaVik.DX11.SceneGraph.IComputeVertexFetcher)instance;
                Recompile();
            }
        }

        /// <summary>
        /// Disposes the current instance before replacing it, then asks ShaderManager for a new
        /// instance built from ShaderPath with the fetcher's macro as the only define.
        /// </summary>
        private void Recompile()
        {
            if (this.ShaderInstance != null)
            {
                this.ShaderInstance.Dispose();
            }

            var macro = new ShaderMacro[] { fetcher.Macro };
            this.ShaderInstance = ShaderManager.Instance.GetShaderInstance( this.Container.RenderDevice,this.ShaderPath, macro);
        }

        protected override void PrepareModify(FeralTic.DX11.RenderContext context, StructuredGeometry geom)
        {
            this.fetcher.PreProcess(context, geom);
        }

        protected override void PrepareShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {

            this.ShaderInstance.SetBySemantic("RWPOSITIONBUFFER", geometry.Geometry.Vertices.PositionBuffer.UnorderedView);
            this.ShaderInstance.SetBySemantic("RWNORMALSBUFFER", geometry.Geometry.Vertices.NormalsBuffer.UnorderedView);

            // With no ITransformObject connected, Identity is passed, so SetByName always receives
            // a matrix.
            Matrix matrix = (this.tr.Interface!=null) ?  this.tr.Interface.Matrix : Matrix.Identity;
            this.ShaderInstance.SetByName("Transform", matrix);
            // Dispatch comes last, so the buffers and Transform are already set when the fetcher
            // runs the shader.
            this.fetcher.Dispatch(this.RenderContext, this.ShaderInstance, geometry.Geometry);

        }

      

        protected override bool AutoDispatch
        {
            get
            {
                return true;
            }
        }

        protected override string ShaderName
        {
            get { return "TransformVertex"; }
        }

        protected override bool Iterative
        {
            get
            {
                return false;
            }
        }

        protected override bool PerVertex
        {
            get { return true; }
        }

        protected override void EndShader(SeldaVik.DX11.SceneGraph.IComputeGeometryObject geometry)
        {

        }
    }
}
