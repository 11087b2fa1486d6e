/*
 * Extends the pin factory with scene graph pins: one render object source, one render object sink,
 * and named typed event sources.
 */
namespace SeldaVik.API.DX11
{
    public interface ISceneGraphPinFactory : IPinFactory
    {
        SeldaVik.DX11.SceneGraph.RenderObjectSourcePin CreateRenderObjectSource();
        SeldaVik.Runtime.Graph.IEventSourcePin<T> CreateEventSource<T>(string name);
        SeldaVik.DX11.SceneGraph.RenderObjectSinkPin CreateRenderObjectSink();
    }
}
