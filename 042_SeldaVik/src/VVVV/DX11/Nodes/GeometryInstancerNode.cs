/*
 * Geometry drawer node that wraps a connected geometry in an instanced copy. On each Update it
 * takes the instance count from its parameter, or from the element count of a connected structured
 * buffer. It then asks a connected DX11Geometry for an instanced copy and sets that copy's
 * topology. The topology parameter overrides the source topology unless it is left at Undefined.
 * InitialGeometry and Geometry both return the result of the most recent Update.
 */
using SeldaVik.Core;
using System;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.Core.DX11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SharpDX.Direct3D;

namespace VVVV.DX11.Nodes
{
    [SceneGraphNode(Name = "Instancer", Category = "Geometry", SubCategory = "Drawer", SystemName = "flt.dx11.sg.geometry.drawer.instancer",Help=@"
Creates an instance drawer for a given geometry. Please note that connecting a buffer to the drawer will automatically assign element count instead.")]
    public class GeometryInstancerNode : ISceneGraphNodeInstance, IGeometryObject
    {

        private INodeParameter<int> instanceCount;
        private INodeParameter<string> topology;

        private ISceneGraphNodeContainer container;

        private GenericHandler<IGeometryObject> geometryHandler;
        private GenericHandler<IResourceObject> resourceHandler;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;

            this.container.BindInterface<IGeometryObject>(this);

            this.geometryHandler = new GenericHandler<IGeometryObject>(this.container, null);
            this.resourceHandler = new GenericHandler<IResourceObject>(this.container, null);
            this.instanceCount = container.CreateParameter<int>("Instance count", 1);

            this.topology = container.CreateParameter<string>("Topology", "Undefined").SetAsEnumChoice(new StaticEnum<PrimitiveTopology>());
            this.topology.ValueChanged += Topology_ValueChanged;
        }


        void Topology_ValueChanged(object sender, EventArgs e)
        {
            // Runs only when the value changes; until then the field holds its default,
            // PrimitiveTopology.Undefined, which matches the parameter's default.
            this.topo = (PrimitiveTopology)Enum.Parse(typeof(PrimitiveTopology), this.topology.Value);
        }

        private IDxGeometry geom;
        private PrimitiveTopology topo;

        public IDxGeometry InitialGeometry
        {
            get { return geom; }
        }

        public IDxGeometry Geometry
        {
            get
            {
                return geom;
            }
            set
            {
            }
        }


        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // Cleared first, so that without a connected DX11Geometry no copy from an earlier
            // frame is returned.
            geom = null;
            int count = this.instanceCount.Value;
            // A connected structured buffer replaces the parameter count; for example, a
            // DX11StructuredBuffer of 500 elements yields 500 instances.
            if (this.resourceHandler.HasInterface)
            {
                this.resourceHandler.Interface.Update(parent, settings);
                IDxShaderResource resource = this.resourceHandler.Interface.Resource;

                if (resource != null && resource is DX11StructuredBuffer)
                {
                    count = ((DX11StructuredBuffer)resource).ElementCount;
                }
            }


            if (this.geometryHandler.HasInterface)
            {
                geometryHandler.Interface.Update(parent, settings);
                IDxGeometry initial = geometryHandler.Interface.Geometry;
                //copy topollogie
                PrimitiveTopology surf = initial != null ? initial.Topology : topo;
                if (topo != PrimitiveTopology.Undefined)
                {
                    surf = topo;
                }
                // Only DX11Geometry can be copied; any other geometry type leaves geom null.
                if (initial is DX11Geometry)
                {
                    geom = ((DX11Geometry)initial).GetInstancedCopy(count);
                    geom.Topology = surf;
                }
            }
        }



        public void Dispose()
        {
            
        }
    }
}
