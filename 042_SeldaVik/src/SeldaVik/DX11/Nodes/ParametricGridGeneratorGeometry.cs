/*
 * Generates a grid geometry on the GPU whose vertices are shaped by a connected parametric
 * function builder. The grid size follows the Res X and Res Y parameters and is set on every
 * Update. When the function handler raises an invalidate request, the grid receives the handler's
 * current builder together with this node's id. Generate copies the grid into the supplied
 * geometry only while a builder is connected, and it reports whether it did.
 */
using System;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name="ParametricGrid",Category="Generator",SubCategory="Compute",SystemName="flt.dx11.sg.csg.prmgrid")]
    public class ParametricGridGeneratorGeometry : ISceneGraphNodeInstance, IComputeGenerator
    {
        
        private INodeParameter<int> resx;
        private INodeParameter<int> resy;

        private ISceneGraphNodeContainer container;

        private StructuredGeometry geometry;
        private GridGenerator grid;

        protected GenericHandler<ParametricFunctionBuilder> paramfunc;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.geometry = new StructuredGeometry(container.RenderDevice);

            this.grid = new GridGenerator(container.RenderDevice);

            this.paramfunc = new GenericHandler<ParametricFunctionBuilder>(container);
            this.paramfunc.InvalidateRequest += this.paramfunc_InvalidateRequest;

            this.container.BindInterface<IComputeGenerator>(this);
            this.resx = container.CreateParameter("Res X", 32);
            this.resy = container.CreateParameter("Res Y", 32);
        }
        /// <summary>
        /// Runs on each invalidate request from the handler, so a newly connected or changed
        /// function reaches the grid without waiting for Update.
        /// </summary>
        private void paramfunc_InvalidateRequest(object sender, EventArgs e)
        {
            this.grid.AssignBuilder(paramfunc.Interface, this.container.NodeId);
        }
        public void Dispose()
        {
         
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Set on every Update even when unchanged; with the defaults this is a 32 by 32 grid.
            this.grid.SetSize(this.resx.Value, this.resy.Value);
        }

       
        public bool Generate(StructuredGeometry geometry)
        {

            // The presence of a builder is checked here, not the grid's state, so a grid sized but
            // never given a builder is not copied.
            if (this.paramfunc.Interface != null)
            {
                geometry.CopyInitial(this.container.RenderContext, this.grid);
            }
            return (this.paramfunc.Interface != null);
        }

    }
}
