using SeldaVik.Core.Graphics.Lights;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.DX11.SceneGraph;

using EvveTo.Modules.PostProcessing.Deffered;

using FeralTic.DX11.Resources;

namespace EvveTo.Nodes.Deffered
{
    /// <summary>
    /// Adds the specular light of the connected point lights to the deferred image, from the
    /// scene's albedo, normals and depth (Specularizer); with Accumulate it blends onto the
    /// previous pass's result.
    /// </summary>
    [SceneGraphNode(Name = "Specularizer", Category = "Post", SubCategory = "Deffered", SystemName = "flt.dx11.sg.post.specul")]
    public class SpecularizerNode : SceneGraphPostProcessorNode
    {
        private Specularizer specularizer;

        private INodeParameter<bool> accumulate;

        private MultipleGenericHandler<IPointLightObject> pointlights;
        private MultipleGenericHandler<IPointLightArrayObject> pointlightarrays;

        protected override void Initialized()
        {
            this.accumulate = Container.CreateParameter<bool>("Accumulate", true);

            this.pointlights = new MultipleGenericHandler<IPointLightObject>(Container);
            this.pointlightarrays = new MultipleGenericHandler<IPointLightArrayObject>(Container);

            this.specularizer = new Specularizer();
            this.specularizer.Initialize(RenderDevice, SeldaVik.DX11.EffectManager.Instance);
        }

        /// <summary>
        /// Off while no point light is connected: the specularizer gives no image then.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return base.Enabled && (this.pointlights.ChildCount > 0 || this.pointlightarrays.ChildCount > 0);
            }
        }

        public override DX11RenderTarget2D Apply(PostProcessorSettings settings)
        {
            var lights = this.specularizer.Point;
            lights.Clear();
            this.pointlights.ForEach(l => lights.Add(l.Light));
            this.pointlightarrays.ForEach(l => lights.AddRange(l.Light));

            // Albedo is the scene's colour before any pass; CurrentTexture is what the passes
            // before this one made, which the accumulating shader adds onto.
            this.specularizer.AlbedoTexture = settings.InitialTexture;
            this.specularizer.NormalsTexture = settings.NormalsTexture;
            this.specularizer.DepthTexture = settings.DepthTexture;
            this.specularizer.CurrentTexture = settings.LastTarget;
            this.specularizer.Camera = settings.CameraData;
            this.specularizer.Properties = new SpecularizerSettings() { Accumulate = this.accumulate.Value };

            return this.specularizer.Process(settings.RenderContext);
        }
    }
}
