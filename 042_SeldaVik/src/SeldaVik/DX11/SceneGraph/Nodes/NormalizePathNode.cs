/*
 * Renders particle paths through the "forward.NormalizedLinePath" effect, drawing each particle as
 * a one-control-point patch. Speeds come from TimedProps, which are registered as plain container
 * properties. Each frame those speeds are divided by the length of the matching clip before they
 * reach the shader. TesselationFactor and MinimumElevation in Props are attached to the shader
 * directly. Initialized must run before OnUpdate and OnRender. Those two advance the particle
 * system and both curves, then bind particle buffers, curve textures and the scaled speeds for a
 * single draw.
 */
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11;
using SeldaVik.Core.Maths;
using SeldaVik.Core.Model.Timeliner;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Nodes.DX11.SceneGraph.Resources;
using SeldaVik.Runtime.Attributes;
using SeldaVik.Runtime.Timeliner;
using FeralTic.DX11;
using FeralTic.DX11.Resources;


using EvveTo.Particles;
using SharpDX;
using SharpDX.Direct3D;
namespace SeldaVik.DX11.SceneGraph.Nodes
{
    [SceneGraphNode(Name = "NormalizePath", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.normalizePath")]
    public class NormalizePathNode : SceneGraphRenderObjectNode
    {
        GenericHandler<IParticleSystemObject> particleHandler;
        SimpleRenderableObject<IParticleSystemObject> renderable;
        readonly ClipManagerBase clipManager;
        ClipExporter clipExporter;
        ClipResourceBuilder<float> positionCurve;
        ClipResourceBuilder<float> colorDecayCurve ;

        Props properties = new Props();
        TimedProps timedProperties = new TimedProps();

        public NormalizePathNode(ClipManagerBase clipManager)
        {
            this.clipManager = clipManager;
        }

        protected override void Initialized()
        {
            this.particleHandler = new GenericHandler<IParticleSystemObject>(this.Container);
            using (var effect = EffectManager.Instance.GetEffect("forward.NormalizedLinePath"))
            {

                this.renderable = SimpleRenderableObject<IParticleSystemObject>.FromEffect(base.Container.RenderDevice, effect, (drawable, ctx) =>
                {
                    drawable.Particles.ReaderContext.NullDrawer.Bind(ctx, null);
                    // A patch list topology sends each particle into the effect's tessellation
                    // stages as its own one-point patch, instead of as a plain point.
                    ctx.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PatchListWith1ControlPoints;
                    drawable.Particles.ReaderContext.NullDrawer.Draw(base.RenderContext);
                });
            }
            // TimedProps are only registered, not attached, because OnRender scales their values
            // before setting them. Props values go to the shader by attachment name unchanged.
            Container.RegisterProperties<TimedProps>(timedProperties);
            Container.CreateAttachedProperties(this.properties, renderable.ShaderInstance);
            clipExporter = new ClipExporter(RenderDevice, clipManager);

            positionCurve = new ClipResourceBuilder<float>(base.RenderDevice, Container, clipExporter, 0.5f, "Position", 60);
            colorDecayCurve = new ClipResourceBuilder<float>(base.RenderDevice, Container, clipExporter, 0.5f, "Color Decay", 60);
        }

        public override void Dispose()
        {
            this.renderable.ShaderInstance.Dispose();
            base.Dispose();
        }

        protected override void OnUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.particleHandler.HasInterface)
                this.particleHandler.Interface.Update(this, settings);
            this.positionCurve.Update();
            this.colorDecayCurve.Update();
        }

        protected override void OnRender(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.particleHandler.HasInterface)
            {
                base.RenderContext.ClearShaderStages();
                var particles = this.particleHandler.Interface.Particles.ParticleData;
                // The draw is skipped for the frame unless the particle data carries both Age and
                // Color.
                if (!particles.HasAttribute(ParticleAttribute.Age) || !particles.HasAttribute(ParticleAttribute.Color))
                    return;
                this.renderable.ApplyGlobals(settings);
                this.renderable.SetDrawObject(this.particleHandler.Interface);
                // Scales the speed by the position clip's length, for example MoveSpeed 1 with a
                // 4-second clip sends 0.25. A clip time of 0 makes this float division give
                // infinity instead of throwing.
                this.renderable.ShaderInstance.SetByName("moveSpeed", this.timedProperties.MoveSpeed/positionCurve.ClipTimeInSeconds);
                // Same scaling for colour decay, divided by the colour decay clip's length.
                this.renderable.ShaderInstance.SetByName("colorDecaySpeed", this.timedProperties.ColorDecaySpeed/colorDecayCurve.ClipTimeInSeconds);
                
                this.renderable.ShaderInstance.SetByName("positionBuffer", particles.GetShaderView(ParticleAttribute.Position));
                // targetBuffer is filled from the particles' InitialPosition attribute.
                this.renderable.ShaderInstance.SetByName("targetBuffer", particles.GetShaderView(ParticleAttribute.InitialPosition));
                this.renderable.ShaderInstance.SetByName("ageBuffer", particles.GetShaderView(ParticleAttribute.Age));
                this.renderable.ShaderInstance.SetByName("colorBuffer", particles.GetShaderView(ParticleAttribute.Color));

                this.renderable.ShaderInstance.SetByName("positionCurve",positionCurve.Texture.ShaderView);
                this.renderable.ShaderInstance.SetByName("colorDecayCurve", colorDecayCurve.Texture.ShaderView);

                this.renderable.DrawGeometry(settings, Matrix.Identity, 0);
                // Clearing again after the draw keeps this node's buffer and texture bindings out
                // of later nodes.
                base.RenderContext.ClearShaderStages();
            }
        }

        private class Props
        {
            public Props()
            {
                this.TesselationFactor = 1.0f;
                this.MinimumElevation = 1.0f;
            }

            [Name("Tesselation Factor"), NamedAttachment("tesselationFactor")]
            public float TesselationFactor { get; set; }

            [Name("Minimum Elevation"), NamedAttachment("minimumElevation")]
            public float MinimumElevation { get; set; }
        }

        /// <summary>
        /// With the default speeds of 1, the values sent to the shader are simply the reciprocals
        /// of the two clip lengths.
        /// </summary>
        private class TimedProps
        {
            public TimedProps()
            {
                this.MoveSpeed = 1;
                this.ColorDecaySpeed = 1;
            }

            [Name("Move Speed")]
            public float MoveSpeed { get; set; }

            [Name("Color Decay Speed")]
            public float ColorDecaySpeed { get; set; }
        }
    }
}
