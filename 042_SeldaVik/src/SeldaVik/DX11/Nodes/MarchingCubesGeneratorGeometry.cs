/*
 * Generates geometry on the GPU with a marching cubes generator fed by a connected signed-distance
 * resource. Update refreshes the resource, hands its distance volume to the generator and copies
 * the Target parameter into the generator's properties. Generate then copies the generator's
 * output into the supplied geometry. Without a connected resource, Update does nothing and
 * Generate returns false.
 */
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Geometry;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(Name="MarchingCubes",Category="Generator",SubCategory="Compute",SystemName="flt.dx11.sg.csg.marchingcubes")]
    public class MarchingCubesGeneratorGeometry : ISceneGraphNodeInstance, IComputeGenerator
    {
        
        /// <summary>
        /// Copied into the generator's Target property on each Update while a resource is
        /// connected; defaults to 0.
        /// </summary>
        private INodeParameter<float> target;

        private ISceneGraphNodeContainer container;
        private MarchingCubesGenerator mc;
        
        protected GenericHandler<ISdfResource> sdfresource;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.mc = new MarchingCubesGenerator(container.RenderDevice);
            this.sdfresource = new GenericHandler<ISdfResource>(container);
            this.container.BindInterface<IComputeGenerator>(this);
            this.target = container.CreateParameter("Target", 0f);
        }

        public void Dispose()
        {
            this.mc.Dispose();
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.sdfresource.Interface != null)
            {
                // The resource is updated before its volume is read, so the field handed to the
                // generator reflects this frame.
                this.sdfresource.Interface.Update(parent, settings);
                this.mc.SetField(this.sdfresource.Interface.DistanceVolume);
                this.mc.Properties.Target = this.target.Value;
            }
        }

      
       
        public bool Generate(StructuredGeometry geometry)
        {
            if (this.sdfresource.Interface != null)
            {
                geometry.CopyInitial(this.container.RenderContext, this.mc);
            }
            // Reports whether anything was copied, which callers use to decide whether to process
            // the geometry further.
            return (this.sdfresource.Interface != null);
        }
    }
}
