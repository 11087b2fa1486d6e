/*
 * A post-processing node projects a texture, taken from a connected resource object, using a
 * connected camera's view-projection if there is one. Connection events from the container's sink
 * keep the resource and camera references current. Apply updates the resource and passes its
 * texture, the scene camera, the depth texture and the previous target into the ProjectTexture
 * effect. It then picks the selected blend state and runs the effect. The node reports itself
 * disabled while no resource object is connected.
 */
using SharpDX;
using EvveTo.PostProcessing;
using FeralTic.DX11.Resources;
using EvveTo;
using SeldaVik.API.DX11;
using FeralTic.DX11;
using SeldaVik.API;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core;
using ICameraObject = SeldaVik.DX11.Interfaces.ICameraObject;

namespace SeldaVik.DX11.SceneGraph
{
    [SceneGraphNode(Name = "ProjectTexture",
        Category = "Post",
        SubCategory = "Standard",
        SystemName = "flt.dx11.sg.post.projexture"
    )]
    public class ProjectTextureNode : SceneGraphPostProcessorNode, IRenderObject
    {
        /// <summary>
        /// Created once; Initialized prepares it with the device and effect manager before Apply
        /// uses it.
        /// </summary>
        ProjectTexture projecttecture = new ProjectTexture();
        DX11Texture2D texture;
        IResourceObject ro;
        /// <summary>
        /// Fallback camera for when no camera object is connected; it is a default CameraSettings
        /// that nothing in this class configures.
        /// </summary>
        CameraSettings camera = new CameraSettings();
        ICameraObject cameraobject;
        IEnumParameter blend;
        /// <summary>
        /// One RenderState is reused for every Apply, and only its Blend is changed.
        /// </summary>
        RenderState state;

        public override bool ApplyInPlace
        {
            get
            {
                return true;
            }
        }

        protected override void Initialized()
        {
            projecttecture.Initialize(this.RenderDevice, EffectManager.Instance);
            this.Container.AddHandler<IResourceObject>(false);
            this.Container.AddHandler<ICameraObject>(true);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            state = new RenderState();

            blend = this.Container.CreateEnumParameter("Blend");
            // The choices are the device's blend state keys, so Apply can look the selected string
            // up again.
            blend.SetEnum(new DynamicEnum(this.RenderDevice.BlendStates.EnumName, this.RenderDevice.BlendStates.StateKeys));

           
        }

        public override bool Enabled
        {
            get
            {
                // Needs a connected resource object on top of the base enable flag.
                return base.Enabled && ro != null;
            }
        }


        void Sink_SubObjectConnected(object instance)
        {
            // The two checks are independent, so an instance implementing both interfaces fills
            // both slots; a later connection of the same type replaces the earlier one.
            if (instance is IResourceObject)
                ro = (IResourceObject)instance;

            if (instance is ICameraObject)
                cameraobject = (ICameraObject)instance;
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            // Clears the slot for any disconnected instance of that type, without checking that it
            // is the one currently stored.
            if (instance is IResourceObject)
                ro = null;

            if (instance is ICameraObject)
                cameraobject = null;
        }

        public override FeralTic.DX11.Resources.DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            if(ro != null)
                { 
          

          // The resource is updated first so that Resource holds the current texture; if that is
          // not a DX11Texture2D, the cast gives null and ProjectedTexture becomes null.
          ro.Update(this, settings.SceneGraphSettings);

          texture = ro.Resource as FeralTic.DX11.Resources.DX11Texture2D;


          projecttecture.ProjectedTexture = texture;
            }
          // When ro is null, the previous ProjectedTexture stays as it was, but these inputs are
          // still refreshed on every call.
          projecttecture.Camera = settings.CameraData;
          projecttecture.DepthTexture = settings.DepthTexture;
          projecttecture.InitialTexture = settings.LastTarget;


            state.Blend= this.RenderDevice.BlendStates.GetState(blend.ValueAsString);
          projecttecture.RenderState = state;

          CameraSettings camera;

          // A connected camera object takes priority; otherwise the unconfigured fallback field is
          // used.
          if(cameraobject != null)
          {
              camera = cameraobject.Camera;
          }else
          {
              camera = this.camera;

          }

          // The chosen camera's far plane becomes MaximumZ and its ViewProjection the projection
          // matrix; OtherColor is always black.
          projecttecture.Properties.MaximumZ = camera.Far;
          projecttecture.Properties.OtherColor = SharpDX.Color4.Black;
          projecttecture.Properties.ViewProjection = camera.ViewProjection;



          return projecttecture.Process(settings.RenderContext);
        }

        /// <summary>
        /// These IRenderObject members do nothing; all of the node's work happens in Apply.
        /// </summary>
        public void Update(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        public void Render(IRenderObject parent, SceneGraphSettings settings)
        {

        }

        public void AfterRender(IRenderObject parent, SceneGraphSettings settings)
        {

        }
    }
}
