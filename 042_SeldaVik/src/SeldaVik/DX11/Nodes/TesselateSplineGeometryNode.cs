/*
 * Compute generator node that tessellates a connected spline into geometry. AssignContainer
 * creates the tessellation generator and a spline handler, binds the node as IComputeGenerator,
 * and registers the generator's properties on the container. Update passes the current spline,
 * possibly null, to the generator and refreshes the spline. Generate fills the given geometry from
 * the generator when a spline exists.
 */
using FeralTic.DX11.Resources;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.IO;
using SeldaVik.Core.DX11;


using FeralTic.DX11;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "SplineGeometry", Category = "Generator", SubCategory="Compute", SystemName = "flt.dx11.sg.csg.splinegeometry")]
    public class TesselateSplineGeometryNode : ISceneGraphNodeInstance, IComputeGenerator
    {
        private ISceneGraphNodeContainer container;
        private SplineTesselateGenerator generator;
        protected GenericHandler<ISplineGeometryObject> splineObject;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.generator = new SplineTesselateGenerator(container.RenderDevice);
            this.splineObject = new GenericHandler<ISplineGeometryObject>(container);
            this.container.BindInterface<IComputeGenerator>(this);
            this.container.RegisterProperties<SeldaVik.Core.DX11.Rendering.SplineTesselateGenerator.Prop>(this.generator.Properties);
        }

        public void Dispose()
        {
            generator.Dispose();
        }


        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Reassigned each update, so connecting or disconnecting a spline takes effect on the
            // next frame.
            this.generator.SplineGenerator = splineObject.Interface;
            if (this.splineObject.Interface != null)
            {
                // The spline object is refreshed with null parent and settings before any Generate
                // call reads it.
                this.splineObject.Interface.Update(null, null);
            }
        }

        public bool Generate(StructuredGeometry geometry)
        {
            if (this.splineObject.Interface != null)
            {
                geometry.CopyInitial(this.container.RenderContext, this.generator);
            }
            // The result reports whether a spline was available, and therefore whether the
            // geometry received a copy.
            return this.splineObject.Interface != null;
        }
    }
}
