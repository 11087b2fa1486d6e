/*
 * Produces a set of metaballs from generated positions and radii and exposes them through
 * IMetaBallObject. The Metaballs getter rebuilds every entry from the current parameters on each
 * read, packing the position into xyz and the radius into w.
 */
using System;
using SeldaVik.API.DX11;
using SeldaVik.API.Graph;
using SharpDX.Direct3D11;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SharpDX;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API;

namespace SeldaVik.Nodes.DX11.SceneGraph.Csg
{
    [SceneGraphNodeAttribute(Name = "Metaballs", Category = "Csg",SubCategory="Random", SystemName = "flt.dx11.metaballs")]
    public class MetaballsRandomNode : ISceneGraphNodeInstance,  IMetaBallObject
    {
        INodeParameter<int> count;
        INodeParameter<int> posseed;
        INodeParameter<Vector3> position;
        INodeParameter<Vector3> positiondev;

        INodeParameter<int> radseed;
        INodeParameter<float> radius;
        INodeParameter<float> radiusdev;

        /// <summary>
        /// Reused between reads and reallocated only when Count changes, so an array a caller keeps
        /// is overwritten by the next read.
        /// </summary>
        Vector4[] metaballs = new Vector4[1];


        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<IMetaBallObject>(this);

            count = container.CreateParameter("Count", 4);
            posseed = container.CreateParameter("Position Seed", 0);
            position = container.CreateParameter("Position", Vector3.Zero);
            positiondev = container.CreateParameter("Position Dev", new Vector3(0.1f));

            radseed = container.CreateParameter("Radius Seed", 0);
            radius = container.CreateParameter("Radius", 0.1f);
            radiusdev = container.CreateParameter("Radius Dev", 0.01f);
        }

        public void Dispose()
        {
            
        }


        public Vector4[] Metaballs
        {
            get 
            {

                if (metaballs.Length != count.Value)
                {
                    metaballs = new Vector4[count.Value];
                }

                // Positions and radii come from separate calls, each with its own seed, deviation
                // and centre value from the parameters.
                Vector3[] pos = SeldaVik.Core.Maths.Generators.RandomGenerator.GenerateVector3(count.Value, posseed.Value, positiondev.Value, position.Value);
                float[] rad = SeldaVik.Core.Maths.Generators.RandomGenerator.GenerateFloat(count.Value, radseed.Value, radiusdev.Value, radius.Value);

                for (int i = 0; i < pos.Length; i++)
                {
                    // Each entry packs the position with the radius in w; for example, position
                    // (0,0,0) and radius 0.1 give (0,0,0,0.1).
                    metaballs[i] = new Vector4(pos[i], rad[i]);
                }

                return metaballs;
            }


        }
    }
}
