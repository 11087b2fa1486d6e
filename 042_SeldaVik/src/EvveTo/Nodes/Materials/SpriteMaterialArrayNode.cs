/*
 * A deferred sprite material that draws each particle of a connected particle system as a sprite
 * textured from a connected texture-array resource. The particle system is tracked through the
 * container sink's connect and disconnect events, and the texture through a generic handler.
 * Rendering is allowed only when both are present. PrepareRender pushes the parameters and the
 * particle buffers into the effect instance. DrawGeometry then applies the world matrix and pass
 * 0, binds any particle selection, and issues one draw through the particles' NullDrawer.
 */
using SharpDX;
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using FeralTic;
using EvveTo.Particles;
using SharpDX.Direct3D11;
using SeldaVik.Nodes.DX11.SceneGraph;
using SeldaVik.Core.DX11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SpriteArray", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.dmat.spritearray")]
    public class SpriteMaterialArrayNode : AbstractMaterialNode
    {
        private INodeParameter<Vector2> radius;
        private INodeParameter<float> clipTo;
        private INodeParameter<Vector2> offset;

        private DefferedMaterialPreset material;

        /// <summary>
        /// The effect is loaded under this name; the semantics set in PrepareRender and the
        /// RenderSimple technique have to exist in it.
        /// </summary>
        protected override string EffectName
        {
            get { return "deffered.materials.RenderSpritesArray"; }
        }

        /// <summary>
        /// Returns false because the particle buffers supply the sprite data, so no geometry input
        /// is expected.
        /// </summary>
        protected override bool NeedGeometry
        {
            get { return false; }
        }

        /// <summary>
        /// Set and cleared only by the sink event handlers below; a null value means that no
        /// particle system is connected.
        /// </summary>
        private IParticleSystemObject particles;

        private GenericHandler<IResourceObject> textureArray;

        protected override void OnInitialize()
        {
            this.Container.AddHandler<IParticleSystemObject>(false);
            this.Container.AddHandler<IComputeGeometryObject>(false);

            // These subscriptions are the only code that assigns the particles field, so it stays
            // null until a particle system connects.
            this.Container.Sink.SubObjectConnected += new SubObjectConnectionDelegate(Sink_SubObjectConnected);
            this.Container.Sink.SubObjectDisconnected += new SubObjectConnectionDelegate(Sink_SubObjectDisconnected);

            textureArray = new GenericHandler<IResourceObject>(this.Container);

            // The radius is a Vector2, so sprites can have a different width and height; the
            // default is 0.1 on both axes.
            radius = this.Container.CreateParameter<Vector2>("Radius", new Vector2(0.1f, 0.1f));
            offset = this.Container.CreateParameter<Vector2>("Offset", Vector2.Zero);
            clipTo = this.Container.CreateParameter<float>("Clip", 0.3f);
            
            material = new DefferedMaterialPreset(this.Container);
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = null;
            }
        }

        /// <summary>
        /// Objects of other types connecting to the sink are ignored, so the field only tracks
        /// particle systems.
        /// </summary>
        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = (IParticleSystemObject)instance;
            }
        }

        /// <summary>
        /// Both checks are needed because PrepareRender reads from the particles and from the
        /// texture resource without checking either for null.
        /// </summary>
        protected override bool CanRender
        {
            get { return particles != null && textureArray.HasInterface; }
        }

        /// <summary>
        /// Always RenderSimple, whatever the render hint or particle attributes.
        /// </summary>
        protected override void SelectTechnique()
        {
            instance.SelectTechnique("RenderSimple");
        }

        protected override void PrepareRender()
        {
            instance.SetBySemantic("RADIUS", radius.Value);
            instance.SetBySemantic("OFFSET", offset.Value);
            instance.SetBySemantic("CLIPTO", clipTo.Value);

            material.ApplySemantic(instance);

            instance.SetBySemantic("POSITIONBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
            instance.SetBySemantic("SPRITETEXTURE", textureArray.Interface.Resource.ShaderView); 
            // The color buffer is bound only when particles carry Color; there is no separate flag
            // for this, unlike the size buffer.
            if (particles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Color))
            {
                instance.SetBySemantic("COLORBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Color));
            }
            // HASSIZE is always written, true or false, so the shader is told on every frame
            // whether SIZEBUFFER holds data for this draw.
            bool hasSize = particles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Size);
            instance.SetBySemantic("HASSIZE", hasSize);
            if (hasSize)
            {
                instance.SetBySemantic("SIZEBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Size));
            }
        }

        /// <summary>
        /// Updates the particle system and the texture source separately; the texture receives the
        /// parent rather than this node.
        /// </summary>
        protected override void DoUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (particles != null)
            {
                particles.Update(this, settings);
            }
            if (textureArray.HasInterface)
            {
                textureArray.Interface.Update(parent, settings);
            }
        }

        /// <summary>
        /// Returns false, leaving the technique to the SelectTechnique override above.
        /// </summary>
        protected override bool AutoSelectTechnique
        {
            get { return false; }
        }

        public override void DrawGeometry(Matrix world)
        {
            settings.ApplyWorldMatrix(world);
            settings.UpdateWorldMatrices(instance, cache);
            instance.ApplyPass(this.RenderContext, 0);

            ParticleReaderContext pcontext = particles.Particles.ReaderContext;
            // A selection, when present, is bound to the effect, and useLookup is set to match, so
            // it is true only when selection buffers were bound.
            if (pcontext.HasSelection)
            {
                pcontext.Selection.BindSelection(this.instance);
            }
            instance.SetByName("useLookup", pcontext.HasSelection);

            particles.Particles.ReaderContext.NullDrawer.Bind(this.RenderContext);
            particles.Particles.ReaderContext.NullDrawer.Draw(this.RenderContext);
        }

    }
}
