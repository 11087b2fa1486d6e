/*
 * Forward material node that draws a connected particle system as colored lines through a tube
 * color effect. The particle system arrives through the container's sink and is kept in a field,
 * and CanRender depends on it being set. DoUpdate advances the particle system. PrepareRender
 * binds its position and color buffers, an optional selection lookup, and the color and edge
 * parameters. DrawGeometry forces line-list topology before drawing through the particle reader's
 * NullDrawer.
 */
using SharpDX;

using EvveTo.Particles;
using FeralTic;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;



namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "WireColor", Category = "Materials", SubCategory="Forwward", SystemName = "flt.dx11.sg.dmat.wirecolored")]
    public class WireColorNode : AbstractMaterialNode
    {
        private SeldaVik.API.INodeParameter<SharpDX.Color4> color;
        private SeldaVik.API.INodeParameter<float> minedge;
        private SeldaVik.API.INodeParameter<float> maxedge;
        private SeldaVik.API.INodeParameter<float> radius;

        /// <summary>
        /// Connected particle system or null; the sink handlers set and clear it.
        /// </summary>
        private IParticleSystemObject particles;

        protected override string EffectName
        {
            get { return "forward.TubeColor"; }
        }

        protected override bool CanRender
        {
            get { return this.particles != null; }
        }
        protected override bool NeedGeometry
        {
            get
            {
                return false;
            }
        }

        protected override void OnInitialize()
        {
            this.Container.AddHandler<IParticleSystemObject>(false);
            this.Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            this.Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;
            // Color4(1.0f) puts 1 in every component, which gives opaque white.
            this.color = Container.CreateParameter<SharpDX.Color4>("Color", new SharpDX.Color4(1.0f));
            this.minedge = this.Container.CreateParameter<float>("Min Edge", 0);
            this.maxedge = this.Container.CreateParameter<float>("Max Edge", 1);
            this.radius = this.Container.CreateParameter<float>("Radius", 0.05f);
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.particles = (IParticleSystemObject)instance;
            }
        }
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                // Any particle system object that disconnects clears the field, whether or not
                // another one was stored.
                this.particles = null;
            }
        }


        protected override void PrepareRender()
        {
            ParticleReaderContext cont = this.particles.Particles.ReaderContext;
            // When there is a selection, its lookup is bound to the effect and useLookup becomes
            // true; otherwise only useLookup is set, to false.
            if (cont.HasSelection)
            {
                cont.Selection.BindSelection(this.instance);
            }
            instance.SetByName("useLookup", cont.HasSelection);

            instance.SetBySemantic("POSITIONBUFFER", this.particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
            instance.SetBySemantic("COLORBUFFER", this.particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Color));

            // COLOR carries the single color parameter, while COLORBUFFER above supplies
            // per-particle colors.
            instance.SetBySemantic("COLOR", this.color.Value);

            instance.SetBySemantic("MINEDGELENGTH", this.minedge.Value);
            instance.SetBySemantic("MAXEDGELENGTH", this.maxedge.Value);
            instance.SetBySemantic("RADIUS", this.radius.Value);
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }
        public override void DrawGeometry(global::SharpDX.Matrix world)
        {
            if (this.particles != null)
            {
                settings.ApplyWorldMatrix(world, false);
                settings.UpdateWorldMatrices(instance, cache);
                this.particles.Particles.ReaderContext.NullDrawer.Bind(settings.RenderContext, null);

                // Topology is set to LineList after NullDrawer.Bind and before the pass and draw,
                // so each vertex pair is drawn as a line segment.
                settings.RenderContext.Context.InputAssembler.PrimitiveTopology = global::SharpDX.Direct3D.PrimitiveTopology.LineList;
                instance.ApplyPass(settings.RenderContext,0);
                this.particles.Particles.ReaderContext.NullDrawer.Draw(settings.RenderContext);
            }

        }

        protected  override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            if (this.particles != null)
            {
                // Keeps the particle system advancing while this node takes part in the update
                // pass.
                this.particles.Update(this, settings);
            }
        }
    }
}
