/*
 * Turns the distance volume of a connected SDF resource into geometry using a marching cubes
 * generator. Update refreshes the SDF resource, passes its distance volume to the generator and
 * sets the generator's target from the Target parameter. Generate then copies the generator's
 * output into the supplied geometry. Without an SDF resource, Update does nothing, and Generate
 * leaves the geometry untouched and returns false.
 */
using FeralTic.DX11.Resources;
using FeralTic.DX11;
using SharpDX.Direct3D11;
using SharpDX;
using SharpDX.Mathematics;

using SeldaVik.API.Nodes.DX11;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name = "MarchingCubes", Category = "Generator", SubCategory = "Compute", SystemName = "flt.dx11.sg.csg.marchingcubes")]
    public class MarchingCubesGeneratorGeometry : ISceneGraphNodeInstance, SceneGraph.IComputeGenerator
    {
        private API.INodeParameter<float> target;
        private ISceneGraphNodeContainer container;
        private MarchingCubesGenerator mc;
        protected SeldaVik.Core.DX11.GenericHandler<SceneGraph.ISdfResource> sdfresource;

        #region Node Implementation
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.mc = new MarchingCubesGenerator(container.RenderDevice);
            this.sdfresource = new SeldaVik.Core.DX11.GenericHandler<SceneGraph.ISdfResource>(container);
            this.container.BindInterface<SceneGraph.IComputeGenerator>(this);

            // Defaults to 0.0; the value is pushed to the generator only in Update, and only while
            // an SDF resource is present.
            this.target = container.CreateParameter<float>("Target", 0.0f);
        }

        public void Update(DX11.Interfaces.IRenderObject parent,DX11.SceneGraph.SceneGraphSettings settings)
        {
            if (this.sdfresource.Interface != null)
            {
                this.sdfresource.Interface.Update(parent, settings);
                this.mc.SetField(this.sdfresource.Interface.DistanceVolume);
                this.mc.Properties.Target = this.target.Value;
            }
        }

        public bool Generate(SeldaVik.Core.DX11.Rendering.StructuredGeometry geometry)
        {
            if(this.sdfresource.Interface!=null)
                geometry.CopyInitial(this.container.RenderContext, this.mc);
            // The return value tells the caller whether the geometry was written.
            return this.sdfresource.Interface!=null;
        }

        public void Dispose()
        {
            this.mc.Dispose();
        }

        #endregion
    }
}
