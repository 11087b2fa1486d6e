namespace SeldaVik.DX11.SceneGraph
{
    using Core.DX11;
    using API.DX11;
    using API;
    using FeralTic.DX11.Resources;

    /// <summary>
    /// Defines the <see cref="PostProcessorNode{TPost, TProperties}" />: the container side of the
    /// node and the pass it runs.
    /// </summary>
    public abstract partial class PostProcessorNode<TPost, TProperties>
    {
        /// <summary>
        /// Defines the properties, registered as the node's parameters (boxed, so a struct keeps
        /// the values set through the pins)
        /// </summary>
        private object properties;

        /// <summary>
        /// The AssignContainer
        /// </summary>
        /// <param name="container">The container<see cref="ISceneGraphNodeContainer"/></param>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            this.container = container;
            this.device = container.RenderDevice;

            isEnabled = true;
            container.RegisterProperty(this, () => this.IsEnabled, "Enabled");

            properties = new TProperties();
            container.RegisterProperties(properties, typeof(TProperties));

            processor = new TPost();
            processor.Properties = (TProperties)properties;
            processor.Initialize(device, EffectManager.Instance);

            // The processor's imported properties are filled from the settings before each pass.
            foreach (var pi in typeof(TPost).GetProperties())
            {
                RegisterCameraConnector(pi);
                RegisterDepthConnector(pi);
                RegisterTextureConnector(pi);
            }

            container.BindInterface<IPostProcessingObject>(this);
            childHandler = new MultipleGenericHandler<IPostProcessingObject>(container, null);
        }

        /// <summary>
        /// The Apply
        /// </summary>
        /// <param name="settings">The settings<see cref="PostProcessorSettings"/></param>
        /// <returns>The <see cref="DX11RenderTarget2D"/></returns>
        public DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            processor.Properties = (TProperties)properties;
            foreach (var connector in connectors)
            {
                connector(settings);
            }
            return processor.Process(settings.RenderContext);
        }
    }
}
