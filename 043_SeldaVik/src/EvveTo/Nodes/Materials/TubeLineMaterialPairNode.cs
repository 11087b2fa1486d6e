/*
 * Draws a connected particle system as a deferred tube-line material. The shader reads particle
 * positions from a buffer, and the draw is issued as a line list through the particle context's
 * null drawer. Four float parameters, the deferred material preset and, when present, the particle
 * selection are pushed to the effect each frame. Nothing renders until a particle system is
 * connected.
 */
using SeldaVik.API.DX11;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Core.DX11;
using EvveTo.Particles;

using SharpDX;
using SharpDX.Direct3D11;
using SharpDX.Direct3D;
using FeralTic.DX11.Resources;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "TubeLinePair", Category = "Materials", SubCategory="Deffered", SystemName = "flt.dx11.sg.dmat.tubelinepair")]
    public class TubeLineMaterialPairNode : AbstractMaterialNode
    {
        private SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset material;
        private SeldaVik.API.INodeParameter<float> lerp;
        private SeldaVik.API.INodeParameter<float> minedge;
        private SeldaVik.API.INodeParameter<float> maxedge;
        private SeldaVik.API.INodeParameter<float> radius;
        private IParticleSystemObject particles;


        protected override string EffectName
        {
            get { return "deffered.materials.TubeLinePair"; }
        }

        protected override bool CanRender
        {
            // Only a connected particle system is required; PrepareRender and DrawGeometry read it
            // directly.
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
            material = new SeldaVik.Nodes.DX11.SceneGraph.DefferedMaterialPreset(Container);
            // Defaults: lerp 0, edge lengths from 0 to 1, radius 0.05; PrepareRender sends the
            // current values each frame.
            lerp = Container.CreateParameter("Lerp", 0.0f);
            minedge = Container.CreateParameter("Min Edge", 0.0f);
            maxedge = Container.CreateParameter("Max Edge", 1.0f);
            radius = Container.CreateParameter("Radius", 0.05f);
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.particles = (IParticleSystemObject)instance;
            }
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                this.particles = null;
            }
        }


        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        /// <summary>
        /// Draws nothing without particles. The RenderMRT technique is selected explicitly, and the
        /// line list topology consumes vertices in pairs, each pair one segment.
        /// </summary>
        public override void DrawGeometry(SceneGraphSettings sceneSettings, Matrix world, int index)
        {
            if (this.particles != null)
            {
                this.instance.SelectTechnique("RenderMRT");
                sceneSettings.ApplyWorldMatrix(world, false);
                this.settingsBinder.ApplyWorld(sceneSettings);
                // The null drawer is bound with a null layout; positions reach the shader through
                // the POSITIONBUFFER resource set in PrepareRender.
                this.particles.Particles.NullDrawer.Bind(sceneSettings.RenderContext, null);
                sceneSettings.RenderContext.Context.InputAssembler.PrimitiveTopology = PrimitiveTopology.LineList;
                this.instance.ApplyPass(sceneSettings.RenderContext,0);
                this.particles.Particles.NullDrawer.Draw(sceneSettings.RenderContext);
            }
        }

        protected override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            // Updates the base, then the particle system with this node as parent, so positions
            // are current before drawing.
            base.DoUpdate(parent, settings);
            if (this.particles != null)
            {
                this.particles.Update(this, settings);
            }
        }

        protected override void PrepareRender(SceneGraphSettings settings)
        {
            // Used without a null check; CanRender is false while no particle system is connected.
            ParticleReaderContext context = this.particles.Particles;

            if (context.HasSelection)
            {
                context.Selection.BindSelection(this.instance);
            }

            // Set from the same flag that decides whether the selection was bound above, so the
            // shader sees false whenever no selection is bound.
            this.instance.SetByName("useLookup", context.HasSelection);
            this.instance.SetBySemantic("POSITIONBUFFER", this.particles.Particles.GetShaderView(ParticleAttribute.Position));
            this.instance.SetByName("lerpFlat", this.lerp.Value);
            this.instance.SetBySemantic("MINEDGELENGTH", this.minedge.Value);
            this.instance.SetBySemantic("MAXEDGELENGTH", this.maxedge.Value);
            this.instance.SetBySemantic("RADIUS", this.radius.Value);


            this.material.Apply(this.instance);



        }
    }
}
