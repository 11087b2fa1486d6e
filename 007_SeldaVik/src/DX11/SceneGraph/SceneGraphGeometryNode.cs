namespace SeldaVik.DX11.SceneGraph
{
    using Core.DX11;
    using Core.DX11.Renderer;
    using API.DX11;
    using API;
    using Interfaces;
    using System;
    using System.Collections.Generic;
    using FeralTic.DX11.Geometry;
    using FeralTic.DX11.Resources;
    using FeralTic.DX11;
    using SharpDX;
    using SharpDX.Direct3D11;
    using SharpDX.D3DCompiler;
    using SharpDX.Direct3D;
    using System.Reflection;
    using SeldaVik.Runtime.Reflection;
    using SeldaVik.Core.Reflection;
    using SeldaVik.Core.Attributes;
    using SeldaVik.Core.Graphics.Geometry;

    /// <summary>
    /// Defines the <see cref="SceneGraphGeometryNode" />
    /// </summary>
    public abstract class SceneGraphGeometryNode : ISceneGraphNodeInstance, IGeometryObject
    {

        /// <summary>
        /// Defines the modifier
        /// </summary>
        protected IModifierObject modifier;

        /// <summary>
        /// Defines the childprocessor
        /// </summary>
        protected IChildProcessor childprocessor;

        /// <summary>
        /// Defines the resourceloader
        /// </summary>
        protected IResourceLoader resourceloader;

        /// <summary>
        /// Defines the container
        /// </summary>
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Defines the initialGeometry
        /// </summary>
        private IDxGeometry initialGeometry;

        /// <summary>
        /// Defines the geometry
        /// </summary>
        private IDxGeometry geometry;

        /// <summary>
        /// Gets the Container
        /// </summary>
        protected ISceneGraphNodeContainer Container
        {
            get { return container; } private set { container = value; }
        }

        /// <summary>
        /// The Initialized
        /// </summary>
        protected virtual void Initialized()
        {
        }

        /// <summary>
        /// Gets a value indicating whether IsModifiable
        /// </summary>
        protected virtual bool IsModifiable
        {
            get
            {
                return true;
            }
        }


        /// <summary>
        /// The AssignContainer
        /// </summary>
        /// <param name="container">The container<see cref="ISceneGraphNodeContainer"/></param>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            // Everything below reads the container through the property, so the container has to
            // be stored before the child processor and resource loader are taken from its scene
            // manager.
            Container = container;
            // The child processor and resource loader come from the scene manager and are cached
            // here so that Update can reach them on every frame without going back through the
            // container.
            childprocessor = Container.SceneManager.ChildProcessor;
            resourceloader = Container.SceneManager.ResourceLoader;
            Container.BindInterface<IGeometryObject>(this);
            // Only a modifiable node accepts a modifier, so a subclass that returns false never
            // subscribes to the sink, and the modifier field stays null for its whole lifetime.
            if (IsModifiable)
            {
                Container.AddHandler<IModifierObject>(false);
                Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
                Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            }
            // Initialized runs last, so a subclass override can already use Container, the child
            // processor and the resource loader.
            Initialized();
        }

        /// <summary>
        /// The Sink_SubObjectDisconnected
        /// </summary>
        /// <param name="instance">The instance<see cref="object"/></param>
        private void Sink_SubObjectDisconnected(object instance)
        {
            // Any other kind of object that is connected or disconnected is ignored, so the
            // modifier field only ever changes in response to a modifier.
            if (instance is IModifierObject)
            {
                modifier = null;
            }
        }

        /// <summary>
        /// The Sink_SubObjectConnected
        /// </summary>
        /// <param name="instance">The instance<see cref="object"/></param>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IModifierObject)
            {
                modifier = (IModifierObject)instance;
            }
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
            if (IsModifiable)
            {
                Container.Sink.SubObjectConnected -= Sink_SubObjectConnected;
                Container.Sink.SubObjectDisconnected -= Sink_SubObjectDisconnected;
            }
            // InitialGeometry is the node's own shape, while Geometry may hold a modifier's output,
            // so Geometry is released only by a node that keeps no InitialGeometry.
            if (InitialGeometry != null)
            {
                InitialGeometry.Dispose();
            }
            else if (Geometry != null)
            {
                Geometry.Dispose();
            }
        }

        /// <summary>
        /// The Update
        /// </summary>
        /// <param name="parent">The parent<see cref="IRenderObject"/></param>
        /// <param name="settings">The settings<see cref="SceneGraphSettings"/></param>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {
            // The subclass rebuilds or queues its geometry first, so the modifier pass below works
            // on the current initial geometry.
            Update();
            if (IsModifiable)
            {
                // ProcessChild receives the modifier even when it is null, so the shown code
                // leaves it to the child processor to decide whether the callback runs at all.
                childprocessor.ProcessChild(modifier, () =>
                {
                    // Geometry is reset to the unmodified shape before every pass, because a
                    // modifier may replace Geometry with its own output; without the reset,
                    // modifiers would stack on last frame's result.
                    Geometry = InitialGeometry;
                    modifier.Modify(this, null, settings);
                }, false);
            }
        }

        /// <summary>
        /// Gets or sets the InitialGeometry
        /// </summary>
        public IDxGeometry InitialGeometry
        {
            get { return initialGeometry; }
            protected set { initialGeometry = value; }
        }

        /// <summary>
        /// Gets or sets the Geometry
        /// </summary>
        public IDxGeometry Geometry
        {
            get { return geometry; }
            set { geometry = value; }
        }

        /// <summary>
        /// The Update
        /// </summary>
        protected abstract void Update();
    }

    /// <summary>
    /// Defines the <see cref="SceneGraphGeometryNode{T}" />
    /// </summary>
    /// <typeparam name="T"></typeparam>
    public class SceneGraphGeometryNode<T> : SceneGraphGeometryNode where T : PrimitiveDescriptorBase, new()
    {

        /// <summary>
        /// Defines the descriptor
        /// </summary>
        private T descriptor;


        /// <summary>
        /// Defines the invalidate
        /// </summary>
        private bool invalidate = false;

        /// <summary>
        /// The Update
        /// </summary>
        protected override void Update()
        {
            var geom = Geometry;
            // A rebuild is needed when there is no geometry yet or when a descriptor property has
            // changed since the last update.
            if (geom == null || invalidate)
            {
                // The new shape is made inside a load task that receives a device, so Geometry and
                // InitialGeometry are only set when the resource loader runs that task, not on
                // this call.
                resourceloader.AddLoadTask((device) =>
                {
                    // Geometry and InitialGeometry are given the same object, which makes it the
                    // unmodified base that each modifier pass starts from.
                    geom = device.Primitives.FromDescriptor(descriptor);
                    var old = InitialGeometry;
                    Geometry = geom;
                    InitialGeometry = geom;
                    if (old != null)
                    {
                        // The old geometry is disposed only once its replacement is in place.
                        old.Dispose();
                    }
                });
            }

            // The flag is cleared as soon as the load task is queued, so several property changes
            // within one frame lead to a single rebuild.
            invalidate = false;
        }

        /// <summary>
        /// The Initialized
        /// </summary>
        protected override void Initialized()
        {
            // A fresh descriptor is created for each node, and its properties are registered on
            // the container so they show up as the node's parameters.
            descriptor = new T();
            Container.RegisterProperties(descriptor, null, null);
            descriptor.PropertyChanged += ValueChanged;
        }

        /// <summary>
        /// The ValueChanged
        /// </summary>
        /// <param name="sender">The sender<see cref="object"/></param>
        /// <param name="e">The e<see cref="EventArgs"/></param>
        private void ValueChanged(object sender, EventArgs e)
        {
            // This only marks the geometry as stale; the rebuild itself waits until the next
            // Update.
            invalidate = true;
        }
    }

    /// <summary>
    /// Defines the <see cref="SceneGraphPostProcessorNode" />
    /// </summary>
    public abstract class SceneGraphPostProcessorNode : ISceneGraphNodeInstance, IPostProcessingObject
    {

        /// <summary>
        /// Defines the enabled
        /// </summary>
        private INodeParameter<bool> enabled;
        /// <summary>
        /// Defines the childHandler
        /// </summary>
        private MultipleGenericHandler<IPostProcessingObject> childHandler;
        /// <summary>
        /// Defines the renderDevice
        /// </summary>
        private RenderDevice renderDevice;

        /// <summary>
        /// Gets the RenderDevice
        /// </summary>
        protected RenderDevice RenderDevice
        {
            get { return renderDevice; }
            private set { renderDevice = value; }
        }

        /// <summary>
        /// Defines the container
        /// </summary>
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Gets the Container
        /// </summary>
        protected ISceneGraphNodeContainer Container
        {
            get { return container; }
            private set { container = value; }
        }

        /// <summary>
        /// The Initialized
        /// </summary>
        protected virtual void Initialized()
        {

        }

        /// <summary>
        /// Gets a value indicating whether ApplyInPlace
        /// </summary>
        public virtual bool ApplyInPlace
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The AssignContainer
        /// </summary>
        /// <param name="container">The container<see cref="ISceneGraphNodeContainer"/></param>
        public void AssignContainer(ISceneGraphNodeContainer container)
        {
            // The enabled toggle is created first and starts out on, so Enabled can be read as
            // soon as the container has been assigned.
            enabled = container.PresetEnabledToggle(true);
            RenderDevice = container.RenderDevice;
            Container = container;
            Container.BindInterface<IPostProcessingObject>(this);
            // The child handler collects every post-processing object connected to this node, and
            // Register walks them in turn.
            childHandler = new MultipleGenericHandler<IPostProcessingObject>(container, null);
            // Initialized runs after the device, the container and the child handler are all set,
            // so a subclass override can use any of them.
            Initialized();
        }

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose() { }

        /// <summary>
        /// Gets a value indicating whether DefferedOnly
        /// </summary>
        public bool DefferedOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether Enabled
        /// </summary>
        public virtual bool Enabled { get { return enabled.Value; } }

        /// <summary>
        /// The BeforeRegister
        /// </summary>
        /// <param name="settings">The settings<see cref="PostProcessorSettings"/></param>
        protected virtual void BeforeRegister(PostProcessorSettings settings)
        {

        }

        /// <summary>
        /// The Register
        /// </summary>
        /// <param name="settings">The settings<see cref="PostProcessorSettings"/></param>
        public void Register(PostProcessorSettings settings)
        {
            // The hook runs before this node registers itself, so a subclass can adjust the
            // settings first; this node is then registered ahead of its children, which makes the
            // chain run from parent down to child.
            BeforeRegister(settings);
            settings.Register(this);
            childHandler.ForEach(c => c.Register(settings));
        }

        /// <summary>
        /// The Apply
        /// </summary>
        /// <param name="settings">The settings<see cref="PostProcessorSettings"/></param>
        /// <returns>The <see cref="DX11RenderTarget2D"/></returns>
        public abstract DX11RenderTarget2D Apply(PostProcessorSettings settings);
    }

    /// <summary>
    /// Defines the <see cref="PostProcessorNode{TPost, TProperties}" />
    /// </summary>
    /// <typeparam name="TPost"></typeparam>
    /// <typeparam name="TProperties"></typeparam>
    public abstract partial class PostProcessorNode<TPost, TProperties> : ISceneGraphNodeInstance, IPostProcessingObject
        where TPost : EvveTo.PostProcessing.PostProcessorBase<TProperties>, new()
        where TProperties : new()
    {
        #region Variables

        /// <summary>
        /// Defines the device
        /// </summary>
        private RenderDevice device;

        /// <summary>
        /// Defines the container
        /// </summary>
        private ISceneGraphNodeContainer container;

        /// <summary>
        /// Defines the processor
        /// </summary>
        protected TPost processor;

        /// <summary>
        /// Defines the connectors
        /// </summary>
        private List<Action<PostProcessorSettings>> connectors = new List<Action<PostProcessorSettings>>();

        /// <summary>
        /// Defines the childHandler
        /// </summary>
        private MultipleGenericHandler<IPostProcessingObject> childHandler;

        /// <summary>
        /// Defines the isEnabled
        /// </summary>
        private bool isEnabled;

        /// <summary>
        /// Gets or sets a value indicating whether IsEnabled
        /// </summary>
        [Name("Enabled")]
        public bool IsEnabled
        {
            get { return isEnabled; }
            set { isEnabled = value; }
        }

        /// <summary>
        /// Gets a value indicating whether ApplyInPlace
        /// </summary>
        public virtual bool ApplyInPlace
        {
            get
            {
                return false;
            }
        }

        #endregion

        #region Connectors

        /// <summary>
        /// The RegisterCameraConnector
        /// </summary>
        /// <param name="pi">The pi<see cref="PropertyInfo"/></param>
        private void RegisterCameraConnector(PropertyInfo pi)
        {
            // Only properties marked with ImportPropertyAttribute receive the camera data; any
            // other property is skipped and adds no connector.
            var ip = pi.GetCustomAttribute<EvveTo.PostProcessing.ImportPropertyAttribute>();
            if (ip == null)
            {
                return;
            }
            // The setter is bound to the current processor instance, so a connector that was built
            // earlier keeps writing into that instance.
            var action = pi.BuildSetter<EvveTo.ICameraObject>(processor);
            connectors.Add((p) => action(p.CameraData));
        }

        /// <summary>
        /// The RegisterDepthConnector
        /// </summary>
        /// <param name="pi">The pi<see cref="PropertyInfo"/></param>
        private void RegisterDepthConnector(PropertyInfo pi)
        {
            var ip = pi.GetCustomAttribute<EvveTo.PostProcessing.TextureImportAttribute>();
            if (ip == null)
            {
                return;
            }
            // Only a depth usage is accepted here, because the setter is typed for a depth stencil
            // and the settings hand over their depth texture.
            if (ip.TextureUsage != EvveTo.PostProcessing.TextureImportAttribute.Usage.Depth)
            {
                return;
            }
            var action = pi.BuildSetter<DX11DepthStencil>(processor);
            connectors.Add((p) => action(p.DepthTexture));
        }

        /// <summary>
        /// The RegisterTextureConnector
        /// </summary>
        /// <param name="pi">The pi<see cref="PropertyInfo"/></param>
        private void RegisterTextureConnector(PropertyInfo pi)
        {
            var ip = pi.GetCustomAttribute<EvveTo.PostProcessing.TextureImportAttribute>();
            if (ip == null)
            {
                return;
            }
            var action = pi.BuildSetter<IDxTexture2D>(processor);

            // Any usage not listed below adds no connector, so a property marked with it is never
            // filled in.
            switch (ip.TextureUsage)
            {
                case EvveTo.PostProcessing.TextureImportAttribute.Usage.Input:
                    connectors.Add((p) => action(p.LastTarget));
                    break;
                case EvveTo.PostProcessing.TextureImportAttribute.Usage.Albedo:
                    connectors.Add((p) => action(p.InitialTexture));
                    break;
                case EvveTo.PostProcessing.TextureImportAttribute.Usage.Depth:
                    // The depth texture is also routed through the 2D texture setter here, next to
                    // the separate depth stencil connector.
                    connectors.Add((p) => action(p.DepthTexture));
                    break;
                case EvveTo.PostProcessing.TextureImportAttribute.Usage.Normals:
                    connectors.Add((p) => action(p.NormalsTexture));
                    break;
            }

        }
        #endregion

        /// <summary>
        /// The Dispose
        /// </summary>
        public void Dispose()
        {
            // The processor is disposed without a null check, so this throws if no processor was
            // ever assigned.
            processor.Dispose();
        }
        /// <summary>
        /// Gets a value indicating whether DefferedOnly
        /// </summary>
        public bool DefferedOnly
        {
            get { return false; }
        }

        /// <summary>
        /// Gets a value indicating whether Enabled
        /// </summary>
        public bool Enabled { get { return IsEnabled; } }

        /// <summary>
        /// The BeforeRegister
        /// </summary>
        /// <param name="settings">The settings<see cref="PostProcessorSettings"/></param>
        protected virtual void BeforeRegister(PostProcessorSettings settings)
        {

        }

        /// <summary>
        /// The Register
        /// </summary>
        /// <param name="settings">The settings<see cref="PostProcessorSettings"/></param>
        public void Register(PostProcessorSettings settings)
        {
            BeforeRegister(settings);
            settings.Register(this);
            // Children register after this node, so this node's pass comes before theirs.
            childHandler.ForEach(pc => pc.Register(settings));
        }

    }
}
