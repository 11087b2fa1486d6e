namespace SeldaVik.API.DX11
{
    /// <summary>
    /// Adds render object source and sink pins.
    /// </summary>
    public interface ISceneGraphPinFactory : IPinFactory
    {
        SeldaVik.DX11.SceneGraph.RenderObjectSourcePin CreateRenderObjectSource();
        SeldaVik.DX11.SceneGraph.RenderObjectSinkPin CreateRenderObjectSink();
    }
}
