namespace SeldaVik.Core.Graphics
{
    /// <summary>
    /// Settings a graphics device is created with.
    /// </summary>
    public class GraphicsDeviceConfiguration
    {
        /// <summary>
        /// Rebuilds shaders when their source files change.
        /// </summary>
        public bool EnableShaderHotReload { get; set; }

        /// <summary>
        /// Whether shader collections are shared between users or built for each one.
        /// </summary>
        public ShaderCollectionFactoryStorage ShaderCollectionStorage { get; set; }
    }
}
