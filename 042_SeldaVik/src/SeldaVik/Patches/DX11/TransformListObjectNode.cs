/*
 * Scene graph node that publishes a list of transform matrices, taken from its Transforms
 * parameter, through ITransformListObject.
 */
using System.Collections.Generic;

using SharpDX;

using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.DX11.SceneGraph;


using SeldaVik.API.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;

namespace SeldaVik.Patches.DX11
{
    [SceneGraphNode(Name = "Transform", Category = "Transforms", SubCategory="List", SystemName = "flt.dx11.sg.transformlistobj")]
    public class TransformListObjectNode : ISceneGraphNodeInstance, ITransformListObject
    {
        private INodeParameter<IReadOnlyList<Matrix>> matrices;

        protected ISceneGraphNodeContainer Container { get; private set; }


        /// <summary>
        /// Falls back to a one-element identity list when the parameter value is null, so callers
        /// receive a list instead of null once the container is assigned.
        /// </summary>
        public IReadOnlyList<Matrix> Matrices { get { if (this.matrices.Value == null) { return this.defaultList; } else { return this.matrices.Value; } } }


        public void AssignContainer(ISceneGraphNodeContainer instance)
        {
            this.Container = instance;
            this.Container.BindInterface<ITransformListObject>(this);
            // The parameter's own default is also a single identity matrix.
            this.matrices = this.Container.CreateParameter<IReadOnlyList<Matrix>>("Transforms", new Matrix[] { Matrix.Identity });
            this.defaultList.Add(Matrix.Identity);
        }

        /// <summary>
        /// Created with the object, so it already exists when AssignContainer adds its identity
        /// entry.
        /// </summary>
        private List<Matrix> defaultList = new List<Matrix>();

        public void Dispose()
        {

        }
    }
}
