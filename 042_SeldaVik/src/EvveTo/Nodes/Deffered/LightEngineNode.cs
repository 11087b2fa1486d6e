/*
 * Gathers every connected light each frame and runs the deferred lighting pass over the scene's
 * albedo, normals and depth. Initialized builds the lights processor, exposes its settings as node
 * properties and creates one multi-input handler per light kind. Apply empties the shared
 * collector and the shadow list, refills them from the handlers, binds the textures and the
 * camera, and returns the processed target. Shadow-casting directional lights go to the shadow
 * list instead of the collector.
 */
using SeldaVik.API;
using SeldaVik.Core.Graphics.Lights;

using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.SceneGraph;

using EvveTo.Modules.PostProcessing.Deffered;
using EvveTo.Rendering.Shadow;

using FeralTic.DX11.Resources;

namespace EvveTo.Nodes.Deffered
{
    /// <summary>
    /// Lights the deferred image with the connected point, spot and directional lights
    /// (DefferedLights), from the scene's albedo, normals and depth; directional lights that cast
    /// shadows go through the shadowed pass.
    /// </summary>
    [SceneGraphNode(Name = "LightEngine", Category = "Post", SubCategory = "Deffered", SystemName = "flt.dx11.sg.post.lightproc")]
    public class LightEngineNode : SceneGraphPostProcessorNode
    {
        private DefferedLights lights;

        /// <summary>
        /// The same collector is handed to the lights processor, so what Apply adds here is what
        /// Process reads.
        /// </summary>
        private LightCollector collector = new LightCollector();

        private MultipleGenericHandler<IPointLightObject> pointlights;
        private MultipleGenericHandler<IPointLightArrayObject> pointlightarrays;
        private MultipleGenericHandler<ISpotLightObject> spotlights;
        private MultipleGenericHandler<ISpotLightArrayObject> spotlightarrays;
        private MultipleGenericHandler<IDirectionalLightObject> directionallights;

        protected override void Initialized()
        {
            this.lights = new DefferedLights();
            this.lights.Initialize(RenderDevice, SeldaVik.DX11.EffectManager.Instance);
            this.lights.Properties = new DefferedLightsSettings();
            // Registers the very object held in lights.Properties, so edits to these node
            // properties reach the processor without any copy.
            Container.RegisterProperties<DefferedLightsSettings>(this.lights.Properties);
            this.lights.LightCollector = this.collector;

            this.pointlights = new MultipleGenericHandler<IPointLightObject>(Container);
            this.pointlightarrays = new MultipleGenericHandler<IPointLightArrayObject>(Container);
            this.spotlights = new MultipleGenericHandler<ISpotLightObject>(Container);
            this.spotlightarrays = new MultipleGenericHandler<ISpotLightArrayObject>(Container);
            this.directionallights = new MultipleGenericHandler<IDirectionalLightObject>(Container);
        }

        /// <summary>
        /// Off while no light is connected: the light passes give no image then.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Example: two point lights and nothing else give a sum of 2, so the node is on;
                // with every handler empty the sum is 0 and it is off.
                return base.Enabled && (this.pointlights.ChildCount + this.pointlightarrays.ChildCount + this.spotlights.ChildCount
                    + this.spotlightarrays.ChildCount + this.directionallights.ChildCount) > 0;
            }
        }

        public override DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            // Clearing first keeps the previous frame's lights out; without it the collector and
            // the shadow list would grow every frame.
            this.collector.Clear();
            this.lights.DirectionalShadow.Clear();

            this.pointlights.ForEach(l => { var light = l.Light; this.collector.Add(ref light); });
            // Each array element is copied into a local because Add takes it by ref and a foreach
            // variable cannot be passed by ref.
            this.pointlightarrays.ForEach(l => { foreach (var light in l.Light) { var copy = light; this.collector.Add(ref copy); } });
            this.spotlights.ForEach(l => { var light = l.Light; this.collector.Add(ref light); });
            this.spotlightarrays.ForEach(l => { foreach (var light in l.Light) { var copy = light; this.collector.Add(ref copy); } });
            this.directionallights.ForEach(l =>
            {
                // Update is called with this frame's scene settings before Light, CastShadow and
                // Camera are read.
                l.Update(settings.SceneGraphSettings);
                var light = l.Light;
                if (l.CastShadow)
                {
                    // A shadowed light is added only here, not also to the collector, so it is lit
                    // once, by the shadowed pass.
                    this.lights.DirectionalShadow.Add(new DirectionalLightShadow() { Light = light, Camera = l.Camera, Override = l.Override });
                }
                else
                {
                    this.collector.Add(ref light);
                }
            });

            this.lights.AlbedoTexture = settings.InitialTexture;
            this.lights.NormalsTexture = settings.NormalsTexture;
            this.lights.DepthTexture = settings.DepthTexture;
            this.lights.Camera = settings.CameraData;

            return this.lights.Process(settings.RenderContext);
        }
    }
}
