/*
 * Draws a connected particle system as sprites with the forward.SpritesTextureArray effect. Two
 * effect instances are built at initialization, one compiled with ENABLE_SIZE. Each draw uses the
 * sized one when the particles carry a Size attribute and picks a technique from selection and
 * MiscID presence. It binds the attribute buffers and an optional texture, applies the globals and
 * the world matrix, and draws through the reader's null drawer. The connected resource and
 * particle objects are tracked through sink events and updated in OnUpdate, and nothing is drawn
 * without particles.
 */
using EvveTo.Particles;
using FeralTic.DX11;
using FeralTic.DX11.Resources;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.Core;
using SeldaVik.Core.DX11;
using SeldaVik.DX11;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Runtime;
using SharpDX.Direct3D11;
namespace SeldaVik.DX11.SceneGraph.Nodes {
    [SceneGraphNode(Name = "SpritesArray", Category = "Materials", SubCategory = "Forward", SystemName = "flt.dx11.sg.fmat.spritesarray")]
    public class SpriteArrayNode : SceneGraphRenderObjectNode {

        IParticleSystemObject particles;
        IResourceObject resource;
        GenericHandler<ITransformObject> transform;
        EffectInstance standardInstance;
        EffectInstance sizeInstance;

        SceneGraphSettingsBinder settingsBinderStandard;
        SceneGraphSettingsBinder settingsBinderSize;

        INodeParameter<float> radius;
        INodeParameter<SharpDX.Color4> color;

        protected override void Initialized() {
            Container.AddHandler<IGeometryObject>(true);
            Container.AddHandler<IResourceObject>(true);
            Container.AddHandler<IParticleSystemObject>(true);
            Container.AddHandler<IComputeGeometryObject>(false);

            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected;

            transform = new GenericHandler<ITransformObject>(Container);

            DX11Effect fx;

            fx = EffectManager.Instance.GetEffect("forward.SpritesTextureArray");
            standardInstance = new EffectInstance(RenderDevice, fx);
            fx.Dispose();

            // The ENABLE_SIZE variant is the one chosen whenever particles carry per-particle
            // sizes.
            fx = EffectManager.Instance.GetEffect("forward.SpritesTextureArray", new[] { new SharpDX.Direct3D.ShaderMacro("ENABLE_SIZE", "1") });
            sizeInstance = new EffectInstance(RenderDevice, fx);
            fx.Dispose();

            // Each instance gets its own binder, so the binder chosen at draw time writes globals
            // and the world matrix into the same instance that is applied.
            settingsBinderStandard = new SceneGraphSettingsBinder(standardInstance);
            settingsBinderSize = new SceneGraphSettingsBinder(sizeInstance);


            // Sprites default to a radius of 0.01 and white.
            radius = Container.CreateParameter<float>("Radius", 0.01f);
            color = Container.CreateParameter<SharpDX.Color4>("Color", (SharpDX.Color4)SharpDX.Color.White);
        }

        /// <summary>
        /// The two checks are independent, so an object implementing both interfaces fills both
        /// fields.
        /// </summary>
        void Sink_SubObjectConnected(object instance) {
            if (instance is IResourceObject) {
                resource = instance as IResourceObject;
            }
            if (instance is IParticleSystemObject) {
                particles = instance as IParticleSystemObject;
            }
        }

        /// <summary>
        /// Any disconnected object of either type clears the matching field, even if it was not the
        /// tracked one.
        /// </summary>
        void Sink_SubObjectDisconnected(object instance) {
            if (instance is IResourceObject) {
                resource = null;
            }
            if (instance is IParticleSystemObject) {
                particles = null;
            }
        }

        protected override void OnRender(IRenderObject parent, SceneGraphSettings settings) {
            // With no particle system connected, nothing is bound or drawn.
            if (particles == null) return;

            // Shader stages are cleared before binding so stages left over from earlier draws
            // don't stay active.
            RenderContext.ClearShaderStages();

            if (particles != null) {

                ParticleReaderContext ct = particles.Particles.ReaderContext;

                ct.NullDrawer.Bind(RenderContext, null);

                var tec = "";

                // The technique follows two flags: selection with MiscID gives
                // RenderMiscSelection, selection alone RenderSelection, MiscID alone RenderMisc,
                // and neither RenderSimple.
                if (ct.HasSelection) {
                    tec = ct.HasAttribute(ParticleAttribute.MiscID) ? "RenderMiscSelection" : "RenderSelection";
                } else {
                    tec = ct.HasAttribute(ParticleAttribute.MiscID) ? "RenderMisc" : "RenderSimple";
                }


                // The same Size test picks both the instance and its binder, keeping them paired.
                var fx = ct.HasAttribute(ParticleAttribute.Size) ? sizeInstance : standardInstance;
                var bi = ct.HasAttribute(ParticleAttribute.Size) ? settingsBinderSize : settingsBinderStandard;

                fx.SelectTechnique(tec);
                fx.SetBySemantic("SPRITERADIUS", radius.Value);
                fx.SetBySemantic("SPRITECOLOR", new SharpDX.Color4(color.Value.ToVector4()));
                // The texture is set only when a resource and its Resource are present; otherwise
                // SPRITETEXTURE keeps whatever this instance last held.
                if (resource != null && resource.Resource != null) {
                    fx.SetBySemantic("SPRITETEXTURE", resource.Resource.ShaderView);
                }

                // Positions are always bound, while the MiscID and Size buffers below are bound
                // only when those attributes exist, matching the chosen technique and variant.
                fx.SetBySemantic("POSITIONBUFFER", particles.Particles.ReaderContext.GetShaderView(ParticleAttribute.Position));

                if (ct.HasSelection) {
                    ct.Selection.BindSelection(fx);
                }

                if (ct.HasAttribute(ParticleAttribute.MiscID)) {
                    fx.SetBySemantic("MISCIDBUFFER", ct.GetShaderView(ParticleAttribute.MiscID));
                }

                if (ct.HasAttribute(ParticleAttribute.Size)) {
                    fx.SetBySemantic("SIZEBUFFER", ct.GetShaderView(ParticleAttribute.Size));
                }


                // Order matters: globals first, then the world matrix is stored (the transform, or
                // identity when none is connected), and only then does ApplyWorld read it.
                bi.ApplyGlobals(settings);
                settings.ApplyWorldMatrix(transform.HasInterface ? transform.Interface.Matrix : SharpDX.Matrix.Identity);
                bi.ApplyWorld(settings);
                // The pass is applied after every variable is set, so the draw sees this frame's
                // values.
                fx.ApplyPass(RenderContext);
                particles.Particles.ReaderContext.NullDrawer.Draw(RenderContext);




            }
        }

        protected override void OnUpdate(IRenderObject parent, SceneGraphSettings settings) {

            // The resource and particles are updated in that order before rendering, and each only
            // when connected.
            if (resource != null) {
                resource.Update(this, settings);
            }
            if (particles != null) {
                particles.Update(this, settings);
            }

        }





    }
}
