/*
 * Exposes one metaball to the scene graph through a Position parameter and a Radius parameter,
 * bound under the metaball interface when the container is assigned. Reading Metaballs packs the
 * current values into a single Vector4, with position in XYZ and radius in W.
 */
using SharpDX;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using FeralTic.DX11;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SharpDX.Direct3D11;

using SeldaVik.Patches.DX11;
using SharpDX.DXGI;
using SeldaVik.API.DX11;



namespace SeldaVik.Nodes.DX11.SceneGraph.Csg
{
    [SceneGraphNodeAttribute(Name = "Metaball", Category = "Csg", SubCategory = "", SystemName = "flt.dx11.metaball")]
    public class MetaballNode : ISceneGraphNodeInstance, IMetaBallObject
    {


        INodeParameter<Vector3> position;
        INodeParameter<float> radius;
        

        public void AssignContainer(SeldaVik.API.DX11.ISceneGraphNodeContainer container)
        {
            container.BindInterface<IMetaBallObject>(this);

            this.position = container.CreateParameter<Vector3>("Position", Vector3.Zero);
            this.radius = container.CreateParameter<float>("Radius", 0.1f);
        }

        public void Dispose()
        {
           
        }

        /// <summary>
        /// One-element buffer that is reused. Each read of Metaballs overwrites element 0 with the
        /// current parameter values, and every caller gets this same array instance.
        /// </summary>
        Vector4[] metaballs = new Vector4[1];

        public Vector4[] Metaballs
        {
            get
            {
                 metaballs[0]= new Vector4(position.Value, radius.Value);
                 return metaballs;
            }
        }
    }
}
