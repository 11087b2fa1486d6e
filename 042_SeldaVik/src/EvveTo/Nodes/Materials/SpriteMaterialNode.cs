/*
 * Draws point sprites in a deferred material, from either a connected particle system or connected
 * compute geometry. When both are connected, compute geometry takes precedence in PrepareRender
 * and DrawGeometry, while DoUpdate still updates both. The technique is chosen by hand in
 * SelectTechnique, since AutoSelectTechnique is false, and the input layout is dropped whenever
 * the technique name changes. Each frame, PrepareRender binds the position, colour and size
 * buffers, and DrawGeometry sets the world matrices and issues the draw.
 */
using EvveTo.Particles;
using SeldaVik.API.DX11;
using SeldaVik.API;
using SharpDX.Direct3D11;
using FeralTic.DX11.Geometry;
using SharpDX.Direct3D;
using SharpDX;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Nodes.DX11.SceneGraph;
using FeralTic.DX11.Resources;
using FeralTic.DX11;


namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "Sprite", Category = "Materials", SystemName="flt.dx11.sg.dmat.sprite", SubCategory="Deffered")]
    public class SpriteMaterialNode : AbstractMaterialNode
    {
        /// <summary>
        /// The previous technique name, used to detect a change. It starts empty, so the first
        /// selection always counts as a change.
        /// </summary>
        string lasttech = "";
        

        INodeParameter<float> radius; 
        INodeParameter<float> flatstr; 
        DefferedMaterialPreset material;
 
        IParticleSystemObject particles;
        IComputeGeometryObject compute;

        protected override string EffectName
        {
            get
            {
                return "deffered.materials.RenderSprites";
            }
        }

        protected override bool NeedGeometry
        {
            get { return false; }
        }

        protected override void OnInitialize()
        {
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IComputeGeometryObject>(false);
            Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);
            radius = Container.CreateParameter<float>("Radius", 0.1f);
            material = new DefferedMaterialPreset(this.Container);
            // The default of 1.0 is passed to the shader as FLATSTR.
            flatstr = Container.CreateParameter<float>("Sphere Norm", 1.0f);

           
        }

        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
                particles = null;
            if (instance is IComputeGeometryObject)
                compute = null;
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
                particles = instance as IParticleSystemObject;
            if (instance is IComputeGeometryObject)
                compute = instance as IComputeGeometryObject;
           
        }

        protected override bool CanRender
        {
            // Either source is enough to render.
            get { return particles != null || compute != null; }
        }

        /// <summary>
        /// Example: particles with colour enabled and no compute input select RenderColor; adding
        /// compute input selects RenderSimple, since the compute path binds no colour buffer.
        /// </summary>
        protected override void SelectTechnique()
        {
            string techName = "";

            // The shadow technique takes precedence; otherwise the chosen technique depends
            // only on colour and compute inputs.
            if (settings.RenderHint == eRenderHint.Shadow)
                techName = "RenderShadow";
            



            else if (particles != null && particles.Particles.Properties.EnableColor && compute == null)
                techName = "RenderColor";
            else
                techName = "RenderSimple";

            // An existing input layout belongs to the previous technique, so it is disposed and
            // cleared when the name changes.
            if (techName != lasttech)
            {
                if(layout != null)
                {
                    layout.Dispose();
                    layout = null;
                }
            }

            lasttech = techName;
            instance.SelectTechnique(techName);
        }

        /// <summary>
        /// In the particle path, the colour and size buffers are bound only when those attributes
        /// are enabled. HASSIZE tells the shader whether a size buffer is present, and it is always
        /// false for compute input.
        /// </summary>
        protected override void PrepareRender()
        {
            instance.SetBySemantic("RADIUS", radius.Value);
            instance.SetBySemantic("FLATSTR", flatstr.Value);
            material.ApplySemantic(instance);
            if (compute != null)
            {
                instance.SetBySemantic("POSITIONBUFFER", compute.Geometry.Vertices.PositionBuffer.ShaderView);
                instance.SetBySemantic("HASSIZE", false);
            }
            else
            {
                instance.SetBySemantic("POSITIONBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
                if (particles.Particles.Properties.EnableColor)
                    instance.SetBySemantic("COLORBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Color));
                instance.SetBySemantic("HASSIZE", particles.Particles.Properties.EnableSize);
                if (particles.Particles.Properties.EnableSize)
                    instance.SetBySemantic("SIZEBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Size));
            }
        }

        /// <summary>
        /// Both sources are updated when connected, even though only the compute geometry is drawn
        /// when both are present.
        /// </summary>
        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (particles != null)
            {

                particles.Update(this, settings);
            }
            if (compute != null)
            {

                compute.Update(this, settings);
            }
        }

        protected override bool AutoSelectTechnique
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// The world matrix is stored in settings and pushed into the instance before the pass is
        /// applied.
        /// </summary>
        public override void DrawGeometry(Matrix world)
        {
            settings.World = world;
            settings.UpdateWorldMatrices(instance, cache);
            instance.ApplyPass(base.RenderContext, 0);
            
            if (compute != null)
            {
                // Compute geometry is drawn as a point list, one sprite per point.
                compute.Geometry.Bind(base.RenderContext, PrimitiveTopology.PointList);
                compute.Geometry.GenerateDrawCall(base.RenderContext, 1);
                compute.Geometry.Draw(base.RenderContext);
            }
            else
            {
                ((DX11BaseGeometry)particles.Particles.ReaderContext.NullDrawer).Bind(base.RenderContext, null);
                ((DX11BaseGeometry)particles.Particles.ReaderContext.NullDrawer).Draw(base.RenderContext);
            }
        }
    }
}
