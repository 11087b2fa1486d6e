/*
 * Builds a shadow light camera that covers a fixed box in world space. AssignContainer binds the
 * node as the light camera builder and registers the box properties. Fit passes the light
 * direction, centre, extent and inflate value to ShadowMapUtilities.FromBoundingBox.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11.Rendering;
using SeldaVik.Core.Graphics.Lights;
using SeldaVik.DX11.Interfaces;
using SharpDX;

namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "FitBox", Category = "Transform", SubCategory = "Shadow",
                    SystemName = "flt.dx11.sg.fitshadowtobox")]
    public class FitShadowToBoxNode : ISceneGraphNodeInstance, ILightCameraBuilder
    {
        private class Properties
        {
            public Properties()
            {
                // The defaults describe a box at the origin with extent 1 and inflate 3.
                Extent = 1;
                Inflate = 3;
                Center = Vector3.Zero;
            }

            public Vector3 Center { get; set; }

            public float Extent { get; set; }
            public float Inflate { get; set; }
        }

        private Properties p = new Properties();

        #region ISceneGraphNodeInstance Members

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            container.BindInterface<ILightCameraBuilder>(this);
            container.RegisterProperties(p);
        }

        public void Dispose()
        {

        }

        #endregion

        #region ILightCameraBuilder Members

        /// <summary>
        /// The settings argument is not read, so the result depends only on the light direction and
        /// the stored properties.
        /// </summary>
        public void Fit(SceneGraphSettings settings, Vector3 lightDir, out Matrix lightView, out Matrix lightProj)
        {
            ShadowMapUtilities.FromBoundingBox(lightDir, p.Center, p.Extent, p.Inflate,
                                                 out lightView, out lightProj);
        }

        #endregion
    }
}
