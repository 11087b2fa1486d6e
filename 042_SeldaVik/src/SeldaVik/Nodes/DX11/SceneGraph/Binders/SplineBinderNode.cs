/*
 * Exposes a shader binder that passes connected spline geometry to shaders, with the binder's
 * settings shown as editable properties. AssignContainer builds the properties, the binder over
 * them and a handler for the spline input, then binds the binder as the node's IShaderBinder.
 */
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SharpDX.Direct3D11;
using SeldaVik.API.DX11;
using SeldaVik.Common.Maths;
using SharpDX;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.SceneGraph;

namespace SeldaVik.Nodes.DX11.SceneGraph.Binders
{
    [SceneGraphNode(Name = "Binder", Category = "Splines", SubCategory = "", SystemName = "flt.dx11.sg.binders.splines")]
    public class SplineBinderNode : ISceneGraphNodeInstance
    {
        SplineBinder binder;
        SplineBinderProperties props;
        GenericHandler<ISplineGeometryObject> splines;

        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            props = new SplineBinderProperties();
            binder = new SplineBinder(props);
            splines = new GenericHandler<ISplineGeometryObject>(container, null);
            // On each invalidation request the binder is handed the handler's current interface,
            // so it tracks whatever spline geometry is connected at that moment.
            splines.InvalidateRequest += (s, e) => binder.AttachSplines(splines.Interface);

            container.BindInterface<IShaderBinder>(binder);
            container.RegisterProperties<SplineBinderProperties>(props);
        }

        public void Dispose()
        {
        }
    }
}
