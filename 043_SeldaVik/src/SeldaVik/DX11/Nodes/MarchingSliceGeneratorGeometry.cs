/*
 * Exposes a marching-slice compute generator driven by the distance volume of a connected
 * ISdfResource. Update refreshes the resource, hands its distance volume to the
 * MarchingSliceGenerator, and sets the target value and the slice bounds from the node parameters.
 * Generate then copies the generator's output into the given StructuredGeometry and reports
 * whether a resource was present.
 */
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Maths;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Graphics.Direct3D11;
using System.ComponentModel;

namespace SeldaVik.DX11.Nodes
{
    [SceneGraphNode(
        Name = "MarchingSlices", Category = "Generator", SubCategory = "Compute", SystemName = MarchingSliceGeneratorGeometry.SID)]
    public class MarchingSliceGeneratorGeometry : ISceneGraphNodeInstance, IComputeGenerator
    {
        public const string SID = "flt.dx11.sg.csg.marchingslice";
        INodeParameter<float> target;

        ISceneGraphNodeContainer container;

        private MarchingSliceGenerator mc;

        protected GenericHandler<ISdfResource> sdfresource;

        INodeParameter<int> minSlice;
        INodeParameter<int> sliceCount;
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.mc = new MarchingSliceGenerator(container.RenderDevice);
            sdfresource = new GenericHandler<ISdfResource>(container);
            this.container.BindInterface<IComputeGenerator>(this);
            target = container.CreateParameter<float>("Target", 0);
            minSlice = container.CreateParameter("Min Slice", 0);
            sliceCount = container.CreateParameter("Slice Count", 8);
        }

        /// <summary>
        /// The Y bounds pick a slab of slices, while X and Z span the whole volume. For example,
        /// Min Slice 2 and Slice Count 8 on a 64x64x64 volume give X 0..63, Y 2..10 and Z 0..63.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.sdfresource.Interface != null)
            {
                this.sdfresource.Interface.Update(parent, settings);


            
                    var df = this.sdfresource.Interface.DistanceVolume;
                    this.mc.SetField(df);
                    this.mc.Properties.Target = target.Value;
                    this.mc.MinSliceXYZ.X = 0;
                    this.mc.MinSliceXYZ.Y = minSlice.Value;
                    this.mc.MinSliceXYZ.Z = 0;
                    this.mc.MaxSliceXYZ.X = df.Width-1;
                    this.mc.MaxSliceXYZ.Y = minSlice.Value+sliceCount.Value;
                    this.mc.MaxSliceXYZ.Z = df.Depth - 1;
            }
        }

        /// <summary>
        /// Returns false and leaves geometry untouched when no SDF resource is connected; otherwise
        /// it copies using the field and bounds last set in Update.
        /// </summary>
        public bool Generate(StructuredGeometry geometry)
        {
            if (this.sdfresource.Interface != null)
            {
                geometry.CopyInitial(container.RenderContext, this.mc);
            }
            return this.sdfresource.Interface != null;
        }

        public void Dispose()
        {
            this.mc.Dispose();
        }
    }
}
