/*
 * Renders a connected particle system as textured, normal-mapped sprites in the deferred material
 * pipeline. OnInitialize registers the inputs, watches the sink for a particle system connecting
 * or disconnecting, creates the parameters and resolves the effect variables once into a Cache.
 * DoUpdate updates the particle system and the optional texture and normal map sources,
 * PrepareRender pushes parameter values and buffer views into the effect, and DrawGeometry issues
 * a draw with no vertex buffer, so the shader reads particle attributes from those views.
 * CanRender reports false until a particle system is attached.
 */
using SharpDX;
using EvveTo.Particles;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core.DX11;
using SeldaVik.Core.DX11.ShaderGraph;
using SeldaVik.DX11.Interfaces;
using SeldaVik.DX11.SceneGraph;
using SeldaVik.Nodes.DX11.SceneGraph;
using FeralTic.DX11;
using SharpDX.Direct3D11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "SpriteNormalMap", SystemName = "flt.dx11.sg.dmat.spritenormalmap", Category = "Materials",
        SubCategory = "Deffered")]
    public class SpriteNormalMapNode : AbstractMaterialNode
    {
        /// <summary>
        /// Defaults to 0.1 by 0.1 and is copied to the RADIUS effect variable in PrepareRender.
        /// </summary>
        private INodeParameter<Vector2> radius;
        /// <summary>
        /// Defaults to 0.3 and is copied to the CLIPTO scalar in PrepareRender.
        /// </summary>
        private INodeParameter<float> clipTo;
        private INodeParameter<Vector2> offset;

        /// <summary>
        /// Applies the deferred material preset values to the same effect instance that the Cache
        /// writes to.
        /// </summary>
        private DefferedMaterialPresetCache material;

        /// <summary>
        /// Set and cleared only by the sink event handlers; CanRender, PrepareRender and
        /// DrawGeometry all read it.
        /// </summary>
        private IParticleSystemObject particles;

        private GenericHandler<IResourceObject> texture;
        private GenericHandler<INormalMapObject> normalMap;

        /// <summary>
        /// Holds this node's sprite variables. It is separate from base.cache, which DrawGeometry
        /// passes for the world-matrix update.
        /// </summary>
        private Cache cache;

        protected override string EffectName
        {
            // The Cache resolves its variables by semantic from this effect, so any replacement
            // effect must expose every semantic listed in Cache.
            get { return "deffered.materials.RenderSpritesNormalMap"; }
        }

        protected override bool NeedGeometry
        {
            get { return false; }
        }


        protected override void OnInitialize()
        {
            // The particle system is tracked through the sink events below rather than through a
            // handler field.
            Container.AddHandler<IParticleSystemObject>(false);
            Container.AddHandler<IComputeGeometryObject>(false);

            // The particles field is assigned only in these handlers.
            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            this.texture = new GenericHandler<IResourceObject>(Container);
            this.normalMap = new GenericHandler<INormalMapObject>(Container);

            this.radius = Container.CreateParameter("Radius", new Vector2(0.1f, 0.1f));
            this.offset = Container.CreateParameter("Offset", Vector2.Zero);
            this.clipTo = Container.CreateParameter("Clip", 0.3f);

            this.material = new DefferedMaterialPresetCache(Container);
            // Both objects take instance here, so it has to be valid at this point in
            // initialization.
            this.material.AttachInstance(instance);
            this.cache = new Cache(instance);
        }

        /// <summary>
        /// Clears the reference when any particle system leaves the sink; other objects are
        /// ignored.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = null;
            }
        }

        void Sink_SubObjectConnected(object instance)
        {
            if (instance is IParticleSystemObject)
            {
                particles = instance as IParticleSystemObject;
            }
        }

        /// <summary>
        /// Guards rendering, because PrepareRender and DrawGeometry dereference particles without
        /// checking it.
        /// </summary>
        protected override bool CanRender
        {
            get { return particles != null; }
        }

        protected override void PrepareRender()
        {
            cache.RADIUS.Set(radius.Value);
            cache.OFFSET.Set(offset.Value);
            cache.CLIPTO.Set(clipTo.Value);

            this.material.Apply();

            // Particle positions are bound as a shader view rather than as vertices, which the
            // null draw in DrawGeometry depends on.
            cache.POSITIONBUFFER.SetResource(this.particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));
            // When no texture is connected, SPRITETEXTURE is not written this frame. The same
            // holds for SPRITENORMALMAP below.
            if (texture.HasInterface)
            {
                cache.SPRITETEXTURE.SetResource(texture.Interface.Resource.ShaderView);
            }
            if (normalMap.HasInterface)
            {
                cache.SPRITENORMALMAP.SetResource(normalMap.Interface.Resource.ShaderView);
            }

            // Size is optional per particle system. HASSIZE tells the shader whether SIZEBUFFER
            // was bound; when it is false, SIZEBUFFER is left unwritten.
            var hasSize = this.particles.Particles.ReaderContext.HasAttribute(ParticleAttribute.Size);
            cache.HASSIZE.Set(hasSize);
            if (hasSize)
            {
                cache.SIZEBUFFER.SetResource(this.particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Size));
            }
        }

        protected override void DoUpdate(IRenderObject parent, SceneGraphSettings settings)
        {
            if (this.particles != null)
            {
                // Passes this node as the parent, while the texture and normal map sources receive
                // the caller's parent.
                this.particles.Update(this, settings);
            }
            if (texture.HasInterface)
            {
                texture.Interface.Update(parent, settings);
            }
            if (normalMap.HasInterface)
            {
                normalMap.Interface.Update(parent, settings);
            }
        }

        protected override bool AutoSelectTechnique
        {
            get { return true; }
        }

        public override void DrawGeometry(Matrix world)
        {
            // The world matrix goes through the settings and base.cache before pass 0 is applied,
            // so the pass sees the current world transform.
            settings.ApplyWorldMatrix(world);
            settings.UpdateWorldMatrices(instance, base.cache);
            this.instance.ApplyPass(this.RenderContext, 0);
            // Binds with null and draws through the particle reader's null drawer, so no vertex
            // buffer is involved; the shader fetches positions from POSITIONBUFFER.
            this.particles.Particles.ReaderContext.NullDrawer.Bind(RenderContext, null);
            this.particles.Particles.ReaderContext.NullDrawer.Draw(RenderContext);
        }

        /// <summary>
        /// Resolves each effect variable once by semantic at initialization, so PrepareRender only
        /// has to set values.
        /// </summary>
        private class Cache
        {
            public EffectVectorVariable RADIUS;
            public EffectVectorVariable OFFSET;
            public EffectScalarVariable CLIPTO;
            public EffectShaderResourceVariable POSITIONBUFFER;
            public EffectShaderResourceVariable SPRITETEXTURE;
            public EffectShaderResourceVariable SPRITENORMALMAP;
            public EffectScalarVariable HASSIZE;
            public EffectShaderResourceVariable SIZEBUFFER;

            public Cache(EffectInstance effect)
            {
                RADIUS = effect.GetVariableBySemantic("RADIUS").AsVector();
                OFFSET = effect.GetVariableBySemantic("OFFSET").AsVector();
                CLIPTO = effect.GetVariableBySemantic("CLIPTO").AsScalar();
                HASSIZE = effect.GetVariableBySemantic("HASSIZE").AsScalar();
                POSITIONBUFFER = effect.GetVariableBySemantic("POSITIONBUFFER").AsShaderResource();
                SPRITETEXTURE = effect.GetVariableBySemantic("SPRITETEXTURE").AsShaderResource();
                SPRITENORMALMAP = effect.GetVariableBySemantic("SPRITENORMALMAP").AsShaderResource();
                SIZEBUFFER = effect.GetVariableBySemantic("SIZEBUFFER").AsShaderResource();
            }
        }
    }
}
