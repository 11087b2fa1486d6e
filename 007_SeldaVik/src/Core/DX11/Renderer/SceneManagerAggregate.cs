namespace SeldaVik.Core.DX11.Renderer
{
    /// <summary>
    /// The scene manager made of the child processor and the resource loader it is given.
    /// </summary>
    public class SceneManagerAggregate : ISceneManager
    {
        public SceneManagerAggregate(IChildProcessor childProcessor, IResourceLoader resourceLoader)
        {
            ChildProcessor = childProcessor;
            ResourceLoader = resourceLoader;
        }

        public IChildProcessor ChildProcessor { get; private set; }

        public IResourceLoader ResourceLoader { get; private set; }
    }
}
