/*
 * Renders the particles of a connected particle system as line paths in a forward pass. It uses
 * the "forward.LinePath" effect and two curve textures built from timeline clips. Initialized
 * creates the particle handler, the renderable with its draw callback, the shader-attached
 * properties and the curve builders, so it must run before OnUpdate or OnRender. Each frame,
 * OnUpdate advances the particle system and refreshes both curves. OnRender then binds four
 * particle attribute buffers and the two curve textures and issues one point-list draw through the
 * particle reader's null drawer.
 */
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.Attributes;
using SeldaVik.Core.DX11;
using SeldaVik.Core.IO;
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
    [SceneGraphNode(Name = "LinePath", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.linePath")]
    public class LinePathNode : SceneGraphRenderObjectNode
    {
        /// <summary>
        /// Holds the connected particle system; the update and render steps check HasInterface
        /// first, so nothing is advanced or drawn while it is unconnected.
        /// </summary>
        GenericHandler<IParticleSystemObject> particleHandler;
        SimpleRenderableObject<IParticleSystemObject> renderable;
        readonly ClipManagerBase clipManager;
        ClipExporter clipExporter;
        ClipResourceBuilder<float> positionCurve;
        ClipResourceBuilder<float> colorDecayCurve;

        Props properties = new Props();
    

        public LinePathNode(ClipManagerBase clipManager)
        {
            this.clipManager = clipManager;
        }

        protected override void Initialized()
        {
            this.particleHandler = new GenericHandler<IParticleSystemObject>(this.Container);
            using (var effect = EffectManager.Instance.GetEffect("forward.LinePath"))
            {

                // The callback binds the particle reader's null drawer with no input layout and
                // draws it as a point list. The shader reads per-particle data from the buffers
                // bound in OnRender. The effect is disposed when the using block ends, after the
                // renderable has been created from it.
                this.renderable = SimpleRenderableObject<IParticleSystemObject>.FromEffect(base.Container.RenderDevice, effect, (drawable, ctx) =>
                {
                    drawable.Particles.ReaderContext.NullDrawer.Bind(ctx, null);
                    ctx.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.PointList;
                    drawable.Particles.ReaderContext.NullDrawer.Draw(base.RenderContext);
                });
            }
            // MoveSpeed and ColorDecaySpeed reach the shader through this attachment under their
            // NamedAttachment names, so OnRender never sets them itself.
            Container.CreateAttachedProperties(this.properties, renderable.ShaderInstance);
            clipExporter = new ClipExporter(RenderDevice, clipManager);

            // Both curves get the same device, container, exporter and numeric settings and differ
            // only in label; their textures are bound as positionCurve and colorDecayCurve.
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
                // Clearing before and after the draw keeps stages bound by earlier nodes out of
                // this effect and this node's bindings out of later ones.
                base.RenderContext.ClearShaderStages();
                var particles = this.particleHandler.Interface.Particles.ParticleData;
                // The draw is skipped for the frame unless the particle data carries both Age and
                // Color.
                if (!particles.HasAttribute(ParticleAttribute.Age) || !particles.HasAttribute(ParticleAttribute.Color))
                    return;
                this.renderable.ApplyGlobals(settings);
                this.renderable.SetDrawObject(this.particleHandler.Interface);
                
                this.renderable.ShaderInstance.SetByName("positionBuffer", particles.GetShaderView(ParticleAttribute.Position));
                this.renderable.ShaderInstance.SetByName("targetBuffer", particles.GetShaderView(ParticleAttribute.InitialPosition));
                this.renderable.ShaderInstance.SetByName("ageBuffer", particles.GetShaderView(ParticleAttribute.Age));
                this.renderable.ShaderInstance.SetByName("colorBuffer", particles.GetShaderView(ParticleAttribute.Color));

                this.renderable.ShaderInstance.SetByName("positionCurve", positionCurve.Texture.ShaderView);
                this.renderable.ShaderInstance.SetByName("colorDecayCurve", colorDecayCurve.Texture.ShaderView);

                this.renderable.DrawGeometry(settings, Matrix.Identity, 0);
                base.RenderContext.ClearShaderStages();
            }
        }

        private class Props
        {
            public Props()
            {
                this.MoveSpeed = 1.0f;
                this.ColorDecaySpeed = 1.0f;
            }

            [Name("Move Speed"), NamedAttachment("moveSpeed")]
            public float MoveSpeed { get; set; }

            [Name("Color Decay Speed"), NamedAttachment("colorDecaySpeed")]
            public float ColorDecaySpeed { get; set; }
        }

    }
}
