/*
 * Draws every particle of a connected particle system as a sphere, using one of four variants of
 * the same effect. The variant is chosen each frame from whether the particles carry Size and
 * Color data. Initialized builds all four variants up front, together with a cached set of effect
 * variables and a scene-settings binder for each. The flag enum's integer value is the slot in
 * three parallel arrays, so all three arrays must stay indexed the same way. OnUpdate keeps the
 * particle system updated. OnRender binds parameters and buffers, picks a pass from the render
 * hint, and issues one draw through the particles' NullDrawer.
 */
using SharpDX;
using SeldaVik;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.SceneGraph;
using FeralTic;
using EvveTo.Particles;
using SharpDX.Direct3D11;

using SeldaVik.Core.DX11;

namespace EvveTo.Nodes.Materials
{
    [SceneGraphNode(Name = "RaySphere", Category = "Materials", SubCategory = "Deffered", SystemName = "flt.dx11.sg.materials.raySphere")]
    public class RaySphereNode : SceneGraphRenderObjectNode
    {
        /// <summary>
        /// Resolves the connected particle system, if any; both OnUpdate and OnRender do nothing
        /// with particles when HasInterface is false.
        /// </summary>
        private GenericHandler<IParticleSystemObject> particlesHandler;

        private INodeParameter<float> radius;
        private INodeParameter<Color4> color;
        private INodeParameter<float> roughness;
        private INodeParameter<float> specular;

        /// <summary>
        /// Bit flags whose combined value (0 to 3) is the index into effects, variableCache and
        /// sceneSettings; the BinaryMacro attributes mark each bit with the shader macro that turns
        /// on that attribute's code path.
        /// </summary>
        private enum AttributeFlags
        {
            None = 0,
            [BinaryMacro("ENABLE_SIZE")]
            Size = 1,
            [BinaryMacro("ENABLE_COLOR")]
            Color = 2,
        }

        protected override void Initialized()
        {
            base.Initialized();

            particlesHandler = new GenericHandler<IParticleSystemObject>(Container);


            radius = Container.CreateParameter<float>("Radius", 0.1f);
            color = Container.CreateParameter<Color4>("Color", (Color4)Color.White);
            roughness = Container.CreateParameter<float>("Roughness", 0.1f);
            specular = Container.CreateParameter<float>("Specular", 0.1f);

            // Each of the four combinations is built explicitly so that slots 0, 1, 2 and 3 are
            // all filled before the loop below reads them; for example, Color | Size gives 2 | 1 =
            // 3.
            var flags = AttributeFlags.None;
            ShaderElement element = new ShaderElement("deffered.materials", "RaySphere");
            // The no-flag variant is built with GetInstance rather than GetInstanceWithFlags, so
            // no attribute macros apply to slot 0.
            effects[(int)flags] = EffectManager.Instance.GetInstance(RenderDevice, element);
            
            flags = AttributeFlags.Color;
            effects[(int)flags] = EffectManager.Instance.GetInstanceWithFlags<AttributeFlags>(RenderDevice, element, flags);

            flags = AttributeFlags.Size;
            effects[(int)flags] = EffectManager.Instance.GetInstanceWithFlags<AttributeFlags>(RenderDevice, element, flags);

            flags = AttributeFlags.Color | AttributeFlags.Size;
            effects[(int)flags] = EffectManager.Instance.GetInstanceWithFlags<AttributeFlags>(RenderDevice, element, flags);

            // Runs after every slot has been assigned, so each variant gets its own variable cache
            // and binder built from its own compiled effect.
            for (int i = 0; i < effects.Length; i++)
            {
                variableCache[i] = new EffectVariableCache(effects[i]);
                sceneSettings[i] = new SceneGraphSettingsBinder(effects[i]);
            }
        }

        /// <summary>
        /// These three arrays are created when the object is constructed, before Initialized runs,
        /// so Initialized can fill them by index; their length 4 matches the number of
        /// AttributeFlags combinations.
        /// </summary>
        FeralTic.DX11.EffectInstance[] effects = new FeralTic.DX11.EffectInstance[4];
        EffectVariableCache[] variableCache = new EffectVariableCache[4];
        SceneGraphSettingsBinder[] sceneSettings = new SceneGraphSettingsBinder[4];

        /// <summary>
        /// Looks up the effect variables by semantic and the first pass of each technique once per
        /// variant, so OnRender only sets values and does not look them up again.
        /// </summary>
        private class EffectVariableCache
        {
            public EffectScalarVariable Radius;
            public EffectVectorVariable Color;
            public EffectScalarVariable Rough;
            public EffectScalarVariable Specular;
            public EffectShaderResourceVariable PositionBuffer;
            public EffectShaderResourceVariable ColorBuffer;
            public EffectShaderResourceVariable SizeBuffer;
            public EffectPass RenderShadow;
            public EffectPass RenderForward;
            public EffectPass RenderMRT;
            public EffectVariableCache(FeralTic.DX11.EffectInstance e)
            {
                Radius = e.GetVariableBySemantic("RADIUS").AsScalar();
                Color = e.GetVariableBySemantic("COLOR").AsVector();
                Rough = e.GetVariableBySemantic("ROUGHNESS").AsScalar();
                Specular = e.GetVariableBySemantic("SPECULAR").AsScalar();
                PositionBuffer = e.GetVariableBySemantic("POSITIONBUFFER").AsShaderResource();
                ColorBuffer = e.GetVariableBySemantic("COLORBUFFER").AsShaderResource();
                SizeBuffer = e.GetVariableBySemantic("SIZEBUFFER").AsShaderResource();
                RenderShadow = e.Effect.GetTechniqueByName("RenderShadow").GetPassByIndex(0);
                RenderForward = e.Effect.GetTechniqueByName("RenderForward").GetPassByIndex(0);
                RenderMRT = e.Effect.GetTechniqueByName("RenderMRT").GetPassByIndex(0);
            }
        }






        /// <summary>
        /// Forwards the scene-graph update to the connected particle system; without a connection
        /// nothing is updated.
        /// </summary>
        protected override void OnUpdate(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (particlesHandler.HasInterface)
            {
                particlesHandler.Interface.Update(this, settings);
            }
        }

        protected override void OnRender(SeldaVik.DX11.Interfaces.IRenderObject parent, SceneGraphSettings settings)
        {
            if (!particlesHandler.HasInterface) return;
            var particle = particlesHandler.Interface.Particles.ReaderContext;

            // Rebuilds the flags from the live reader context every frame, so the variant follows
            // changes in the particle layout; for example, particles with Color but no Size give
            // index 2.
            var flags = AttributeFlags.None;
            if (particle.HasAttribute(ParticleAttribute.Size)) flags |= AttributeFlags.Size;
            if (particle.HasAttribute(ParticleAttribute.Color)) flags |= AttributeFlags.Color;

            int index = (int)flags;

            FeralTic.DX11.EffectInstance instance = effects[index];
            EffectVariableCache cache = variableCache[index];
            SceneGraphSettingsBinder sceneBinder = sceneSettings[index];

            // Globals and the world transform are applied to the selected variant's binder only,
            // because each variant is a separate effect with its own variables.
            sceneBinder.ApplyGlobals(settings);
            sceneBinder.ApplyWorld(settings);

            
            cache.Radius.Set(radius.Value);
            cache.Rough.Set(roughness.Value);
            cache.Color.Set(color.Value);
            cache.Specular.Set(specular.Value);

            // Position is always bound; the Size and Color buffers are bound only when present,
            // which matches the variant chosen above, whose macros include exactly those
            // attributes.
            cache.PositionBuffer.SetResource(particle.GetShaderView(ParticleAttribute.Position));
            if (particle.HasAttribute(ParticleAttribute.Size)) cache.SizeBuffer.SetResource(particle.GetShaderView(ParticleAttribute.Size));
            if (particle.HasAttribute(ParticleAttribute.Color)) cache.ColorBuffer.SetResource(particle.GetShaderView(ParticleAttribute.Color));

            

            // The NullDrawer is bound before the pass is applied and drawn after it; the draw
            // works from the shader-view buffers bound above rather than from vertex data.
            particle.NullDrawer.Bind(RenderContext);

            
            // Deferred MRT is the default; the forward hint uses the forward pass, and the shadow
            // hint overrides both.
            var pass = cache.RenderMRT;
            if (settings.RenderHint == SeldaVik.DX11.SceneGraph.eRenderHint.Forward)
            {
                pass = cache.RenderForward;
            }
            if (settings.RenderHint == SeldaVik.DX11.SceneGraph.eRenderHint.Shadow)
            {
                pass = cache.RenderShadow;
            }
            pass.Apply(RenderContext);
            particle.NullDrawer.Draw(RenderContext);


        }
    }
}
