/*
 * Publishes a list of point lights taken from a "Lights" parameter through IPointLightArrayObject.
 * It never reports shadow casting, and each read of Light turns the current list into a new array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.Runtime;

namespace SeldaVik.DX11.SceneGraph.Nodes {
    [SceneGraphNode(Name = "PointLight", Category = "Resources", SubCategory = "Array", SystemName = "flt.dx11.sg.resources.pointlightarray")]
    public class PointLightArrayPinNode : ISceneGraphNodeInstance, IPointLightArrayObject {


        protected ISceneGraphNodeContainer Container { get; private set; }
        public void AssignContainer(ISceneGraphNodeContainer container) {
            Container = container;
            Container.BindInterface<IPointLightArrayObject>(this);

            // The default is an empty array, so Value starts as an empty list rather than null.
            lights = container.CreateParameter<IReadOnlyList<PointLight>>("Lights", new PointLight[] { });
            
        }

        

        #region IDisposable Members

        public void Dispose() {
            

            
        }

        #endregion

        #region IPointLightArrayObject Members

        public bool CastShadow {
            // Fixed at false whatever lights are supplied.
            get { return false; }
        }

        INodeParameter<IReadOnlyList<PointLight>> lights;
        public PointLight[] Light {
            get {
                // A null list gives an empty array, and every get allocates a new array, so
                // callers can't resize or reorder the parameter's list through it.
                return lights.Value == null ? new PointLight[] { } : lights.Value.ToArray();
            }
        }
        #endregion
    }
}
