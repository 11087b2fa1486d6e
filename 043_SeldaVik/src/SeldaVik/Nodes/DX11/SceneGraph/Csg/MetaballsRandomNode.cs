/*
 * Produces a group of randomly scattered metaballs from the count, seed, centre and deviation
 * parameters. Each read of Metaballs asks RandomGenerator for that many positions and radii, then
 * packs each position with its radius in W. The result buffer is cached and only reallocated when
 * the count changes.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.Core.Maths.Generators;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Runtime.Attributes;
using SharpDX;

namespace SeldaVik.Nodes.DX11.SceneGraph.Csg
{
    [SceneGraphNode(Name = "Metaballs", Category = "Csg", SubCategory = "Random", SystemName = "flt.dx11.metaballs")]
    public class MetaballsRandomNode : ISceneGraphNodeInstance, IMetaBallObject
    {
        #region parameters

        INodeParameter<int> count;
        INodeParameter<int> posseed;
        INodeParameter<Vector3> position;
        INodeParameter<Vector3> positiondev;
        INodeParameter<int> radseed;
        INodeParameter<float> radius;
        INodeParameter<float> radiusdev;


        #endregion parameters






        #region nodeoverrides



        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IMetaBallObject>(this);
            // Count also sets the output array length. Positions and radii each have their own
            // seed parameter, and each seed is passed to the generator separately.
            this.count = container.CreateParameter("Count", 4);
            this.posseed = container.CreateParameter("Position Seed", 0);
            this.position = container.CreateParameter<Vector3>("Position", Vector3.Zero);
            this.positiondev = container.CreateParameter<Vector3>("Position Dev", new Vector3(0.1f));

            this.radseed = container.CreateParameter("Radius Seed", 0);
            this.radius = container.CreateParameter<float>("Radius", 0.1f);
            this.radiusdev = container.CreateParameter("Radius Dev", 0.01f);
        }

        #endregion nodeoverrides


        public void Dispose()
        {
        }

        #region Implementation of IMetaBallObject

        Vector4[] metaballs = new Vector4[1];
        public Vector4[] Metaballs
        {
            get
            {
                // Reallocation happens only when Count changes. Otherwise the previous array is
                // refilled in place, so anyone still holding it sees the new values.
                if (this.metaballs.Length != this.count.Value)
                {
                    this.metaballs = new Vector4[this.count.Value];
                }
                
                var vec3 = RandomGenerator.GenerateVector3(this.count.Value,this.posseed.Value, this.positiondev.Value, this.position.Value);
                var flt = RandomGenerator.GenerateFloat(this.count.Value, this.radseed.Value, this.radiusdev.Value, this.radius.Value);

                // The loop runs over the generated positions rather than Count. It therefore
                // assumes the generator returns Count entries for both the vectors and the floats.
                for (int i = 0; i < vec3.Length; i++)
				{
                    metaballs[i] = new Vector4(vec3[i], flt[i]);
				}

                return metaballs;
            }
        }

        
        #endregion
    }
}
