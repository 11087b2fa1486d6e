/*
 * Compute generator node that builds cylinder geometry along a connected spline. AssignContainer
 * creates the generator and a handler for a spline geometry object, binds itself as
 * IComputeGenerator, and exposes the generator's properties. Update hands the current spline to
 * the generator and refreshes it. Generate then copies the generator's output into the supplied
 * geometry.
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
    [SceneGraphNode(Name = "SplineCylinder", Category = "Generator", SubCategory="Compute", SystemName = "flt.dx11.sg.csg.splinecylinder")]
    public class SplineCylinderGeometryNode : ISceneGraphNodeInstance, IComputeGenerator
    {
        private ISceneGraphNodeContainer container;
        private CylinderSplineGenerator generator;
        protected GenericHandler<ISplineGeometryObject> splineObject;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.generator = new CylinderSplineGenerator(container.RenderDevice);
            this.splineObject = new GenericHandler<ISplineGeometryObject>(container);
            this.container.BindInterface<IComputeGenerator>(this);
            this.container.RegisterProperties<SeldaVik.Core.DX11.Rendering.CylinderSplineGenerator.Prop>(this.generator.Properties);
        }

        public void Dispose()
        {
            generator.Dispose();
        }


        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Assigned on every update, so when the spline is disconnected the generator receives
            // null.
            this.generator.SplineGenerator = splineObject.Interface;
            if (this.splineObject.Interface != null)
            {
                // The spline object is updated with null parent and settings.
                this.splineObject.Interface.Update(null, null);
            }
        }

        public bool Generate(StructuredGeometry geometry)
        {
            if (this.splineObject.Interface != null)
            {
                geometry.CopyInitial(this.container.RenderContext, this.generator);
            }
            // Returns true only when a spline is connected, which is also the only case in which
            // geometry was copied.
            return this.splineObject.Interface != null;
        }
    }
}
