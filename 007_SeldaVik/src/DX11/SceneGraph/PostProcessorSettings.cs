using FeralTic.Addons.Settings;
using FeralTic.DX11;
using FeralTic.DX11.Effects;
using FeralTic.DX11.Geometry;
using FeralTic.DX11.Resources;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using System.Collections.Generic;

namespace SeldaVik.DX11.SceneGraph
{
    /// <summary>
    /// Runs enabled post-processing objects in connection order, feeding each the previous output
    /// through LastTarget.
    /// </summary>
    public class PostProcessorSettings
    {
        /// <summary>
        /// Gets or sets base settings for Scene Graph
        /// </summary>
        public SceneGraphSettings SceneGraphSettings { get; protected set; }

        /// <summary>
        /// Gets or sets the initial texture containing just the initial color data
        /// </summary>
        public DX11RenderTarget2D InitialTexture { get; protected set; }

        /// <summary>
        /// Gets or Sets the depth texture
        /// </summary>
        public DX11DepthStencil DepthTexture { get; protected set; }

        /// <summary>
        /// Gets or Sets the render context for teh assigned device
        /// </summary>
        public RenderContext RenderContext { get; protected set; }

        /// <summary>
        /// Gets or Sets the render device
        /// </summary>
        public RenderDevice RenderDevice { get; protected set; }

        /// <summary>
        /// Gets or Sets the camera data
        /// </summary>
        public SeldaVik.Core.DX11.CameraInterface CameraData { get; protected set; }

        /// <summary>
        /// Gets or Sets the normals texture
        /// </summary>
        public IDxTexture2D NormalsTexture { get; protected set; }
        /// <summary>
        /// Gets whether the post processor has normal data
        /// </summary>
        public bool HasNormals { get { return this.NormalsTexture != null; } }

        private DX11RenderTarget2D lasttarget;

        private DX11RenderTarget2D temptarget;


        private List<IPostProcessingObject> postobjects = new List<IPostProcessingObject>();

        private ISceneGraphNodeContainer container;
        private List<IPostProcessingObject> children = new List<IPostProcessingObject>();
        public void Initialize(ISceneGraphNodeContainer container)
        {
            this.CameraData = new SeldaVik.Core.DX11.CameraInterface();

            this.RenderContext = container.RenderContext;
            this.RenderDevice = container.RenderDevice;

            this.container = container;
            this.container.Sink.AddHandler<IPostProcessingObject>(true);

            this.container.Sink.OnConnect += Sink_OnConnect;
            this.container.Sink.OnDisconnect += Sink_OnDisconnect;

            
        }

        void Sink_OnDisconnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            // The child list is rebuilt from the sink on every connect or disconnect rather than
            // patched.
            this.children = this.container.Sink.FindSources<IPostProcessingObject>();
        }

        void Sink_OnConnect(SeldaVik.Runtime.Graph.IDataPinInstance other)
        {
            this.children = this.container.Sink.FindSources<IPostProcessingObject>();   
        }

        public void Prepare(SceneGraphSettings settings, DX11RenderTarget2D initial, DX11DepthStencil depth, IDxTexture2D normals=null)
        {
            this.RenderContext = settings.RenderContext;
            this.SceneGraphSettings = settings;
            this.InitialTexture = initial;
            this.DepthTexture = depth;
            this.NormalsTexture = normals;

            // Registration is redone each Prepare, so objects enabled or disabled since the last
            // frame are picked up.
            this.postobjects.Clear();

            foreach (var child in this.children)
            {
                child.Register(this);
            }
        }

        public void Register(IPostProcessingObject postobject)
        {
            if (postobject.Enabled)
            {
                this.postobjects.Add(postobject);
            }
        }

        public DX11RenderTarget2D LastTarget
        {
            get { return this.lasttarget; }
        }

        public void ResetLastTarget()
        {
            this.lasttarget = null;
        }

        public void Apply()
        {

            this.CameraData.Update(this.SceneGraphSettings.Camera);

            // The previous frame's final target is only released now, so it stays valid until the
            // next Apply.
            if (this.temptarget != null)
            {
                RenderDevice.ResourcePool.Unlock(this.temptarget);
                this.temptarget = null;
            }

            // The chain starts from the initial color texture, which is never returned to the pool
            // here.
            this.lasttarget = InitialTexture;
            
            foreach (var postobject in this.postobjects)
            {
                // Stages are cleared before each pass so bindings from the previous pass do not
                // leak into it.
                RenderContext.ClearShaderStages();

                var output = postobject.Apply(this);

                // In-place passes keep the current target; otherwise the previous temporary is
                // unlocked and the output becomes both the new input and the pooled target to
                // release later.
                if (!postobject.ApplyInPlace)
                {
                    if (this.temptarget != null)
                    {
                        RenderDevice.ResourcePool.Unlock(this.temptarget);
                    }

                    this.lasttarget = output;
                    this.temptarget = output;
                }
            }
           
          
        }
    }

}
