/*
 * Exposes a single metaball to the scene graph. The node registers itself as a metaball source and
 * holds a position and a radius parameter. Each read packs both into one Vector4, with the radius
 * in W. The same two parameters also back the viewport tool handle and the bounding sphere drawn
 * in the viewport.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime.Attributes;
using SharpDX;


namespace SeldaVik.Nodes.DX11.SceneGraph.Csg
{
    [SceneGraphNode(Name = "Metaball", Category = "Csg", SubCategory="", SystemName = "flt.dx11.metaball")]
    public class MetaballNode : ISceneGraphNodeInstance, IMetaBallObject
    {
        #region parameters

        INodeParameter<Vector3> position;
        INodeParameter<float> radius;
        #endregion parameters



 

        #region nodeoverrides

  

        /// <summary>
        /// Must run before any other member, since every accessor reads the parameter fields
        /// created here.
        /// </summary>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IMetaBallObject>(this);
            this.position = container.CreateParameter<Vector3>("Position", Vector3.Zero);
            this.radius = container.CreateParameter<float>("Radius", 0.1f);
        }

        #endregion nodeoverrides

       

        [ViewportTool]
        public Vector3 Position
        {
            get { return this.position.Value; }
            set { this.position.Value = value; }
        }

        [ViewportDisplay]
        public BoundingSphere InnerSphere
        {
            get 
            { 
                
                return new BoundingSphere( position.Value,radius.Value);
            }
        }



        public void Dispose()
        {
        }

        #region Implementation of IMetaBallObject

        /// <summary>
        /// A single-element buffer is reused on every read, so callers always receive the same
        /// array instance, refreshed from the current parameter values.
        /// </summary>
        Vector4[] metaballs = new Vector4[1];
        public Vector4[] Metaballs
        {
            get 
            { 
                metaballs[0] = new Vector4(this.position.Value,this.radius.Value);

                return metaballs;
            }
        }
        #endregion
    }



}
