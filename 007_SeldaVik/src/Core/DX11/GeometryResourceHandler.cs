/*
 * Gathers the geometry and the shader resource connected to a scene graph node container and
 * exposes them through one object. Two GenericHandler instances watch the same container, one for
 * IGeometryObject and one for IResourceObject. Update forwards to whichever of them is connected,
 * resource first. The properties report whether each is present and return null when nothing is
 * connected.
 */
using FeralTic.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.API.DX11;
using Effect = FeralTic.DX11.DX11Effect;
using SharpDX.Direct3D11;

namespace SeldaVik.Core.DX11
{
    public class GeometryResourceHandler
    {
        private GenericHandler<IGeometryObject> geometryHandler;
        private GenericHandler<IResourceObject> resourceHandler;

        public GeometryResourceHandler(ISceneGraphNodeContainer container)
        {
            resourceHandler = new GenericHandler<IResourceObject>(container, null);
            geometryHandler = new GenericHandler<IGeometryObject>(container, null);
        }

        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            if (resourceHandler.HasInterface) resourceHandler.Interface.Update(parent, settings);
            if (geometryHandler.HasInterface) geometryHandler.Interface.Update(parent, settings);
        }
        public bool HasGeometry
        {
            get { return geometryHandler.HasInterface; }
        }
        public bool HasResource
        {
            get { return resourceHandler.HasInterface; }
        }
        public IDxGeometry Geometry
        {
            // With no geometry object connected this returns null rather than throwing, so callers
            // check HasGeometry or handle null.
            get { return geometryHandler.HasInterface ? geometryHandler.Interface.Geometry : null; }
        }
        public IDxShaderResource ShaderResource
        {
            get { return resourceHandler.HasInterface ? resourceHandler.Interface.Resource : null; }
        }
    }
}
