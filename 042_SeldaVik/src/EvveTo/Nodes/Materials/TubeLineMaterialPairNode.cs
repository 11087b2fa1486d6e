/*
 * Draws particles from a connected IParticleSystemObject as tube lines with the TubeLinePair
 * effect. The sink handlers hold the particles reference that gates CanRender and DrawGeometry.
 * DoUpdate updates the particle system after the base update. PrepareRender passes the particle
 * position shader view and the tube parameters. DrawGeometry binds the reader's NullDrawer, sets a
 * line list and draws one vertex per particle.
 */
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;

using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;

using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph;

using SharpDX.Direct3D;
using SharpDX.Direct3D11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "TubeLinePair", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.tubelinepair")]
    public class TubeLineMaterialPairNode : AbstractMaterialNode
    {
        private DefferedMaterialPreset material;

        private INodeParameter<float> lerp;
        private INodeParameter<float> minedge;
        private INodeParameter<float> maxedge;
        private INodeParameter<float> radius;

        private IParticleSystemObject particles;

        protected override string EffectName
        {
            get { return "deffered.materials.TubeLinePair"; }
        }
        protected override bool CanRender
        {
            get { return particles != null; }
        }
        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<IParticleSystemObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            this.material = new DefferedMaterialPreset(this.Container);
            lerp = Container.CreateParameter<float>("Lerp", 0.0f);
            minedge = Container.CreateParameter<float>("Min Edge", 0.0f);
            maxedge = Container.CreateParameter<float>("Max Edge", 1.0f);
            radius = Container.CreateParameter<float>("Radius", 0.05f);
        }

        /// <summary>
        /// Stores the most recent particle system. The handler parameter named instance hides the
        /// inherited field.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject) particles = (IParticleSystemObject)instance;
        }
        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject) particles = null;
        }


        protected override void PrepareRender()
        {
            // Reads the position attribute view from the particle reader context each time
            // PrepareRender runs, instead of caching it.
            instance.SetBySemantic("POSITIONBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
            instance.SetByName("lerpFlat", lerp.Value);
            instance.SetBySemantic("MINEDGELENGTH", minedge.Value);
            instance.SetBySemantic("MAXEDGELENGTH", maxedge.Value);
            instance.SetBySemantic("RADIUS", radius.Value);
            material.Apply(instance);
        }
        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        public override void DrawGeometry(SharpDX.Matrix world)
        {
            if (particles != null)
            {
                settings.World = world;
                settings.UpdateWorldMatrices(instance, cache);

                // Binds NullDrawer with a null input layout, then sets LineList after it so that
                // LineList is the topology in force for the draw below.
                particles.Particles.ReaderContext.NullDrawer.Bind(settings.RenderContext, (InputLayout)null);
                settings.RenderContext.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;

                instance.ApplyPass(settings.RenderContext, 0);
                // Draws ParticleCount vertices starting at vertex 0. In a line list each
                // consecutive pair forms one line, so 10 particles give 5 lines, and with an odd
                // count the last particle forms no line.
                settings.RenderContext.Context.Draw(particles.Particles.ReaderContext.ParticleCount, 0);
            }
        }

        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            base.DoUpdate(parent, settings);
            // The particle system updates after the base update on every DoUpdate while it is
            // connected.
            if (particles != null) particles.Update(this, settings);
        }


    }
}
