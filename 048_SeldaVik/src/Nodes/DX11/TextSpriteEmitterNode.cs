/*
 * Wires a TextSpriteEmitter into the scene graph. InitializeBehaviour creates and initializes the
 * emitter, sets up a handler for an optional transform input and registers the emitter's
 * properties. It then installs an UpdateProperties callback that copies the connected transform,
 * or identity when none is connected, into the emitter and reports whether it is enabled.
 */
using EvveTo;
using EvveTo.Particles;
using SeldaVik.API;
using SeldaVik.API.DX11;
using SeldaVik.DX11.Nodes;
using SharpDX;
using SeldaVik.DX11.Interfaces;
using SeldaVik.Core.DX11;
using FeralTic.DX11;


namespace SeldaVik.Nodes.DX11
{
    [SceneGraphNode(Name = "TextEmitter", Category = "Particles", SubCategory = "Emitters", SystemName = "flt.dx11.sg.particles.emit.text")]
    public class TextSpriteEmitterNode : AbstractParticleEmitterNode<TextSpriteEmitter>
    {
        GenericHandler<ITransformObject> transform;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Emitter = new TextSpriteEmitter();
            Emitter.Initialize(device, (IEffectManager)SeldaVik.DX11.EffectManager.Instance);

            transform = new GenericHandler<ITransformObject>(Container, null);

            Container.RegisterProperties<TextSpriteEmitter.Props>(Emitter.Properties);
            Emitter.UpdateProperties =
                () =>
                {
                    // Setting Transform does not raise PropertyChanged, so updating it on every
                    // call never causes a text layout rebuild.
                    Emitter.Properties.Transform = transform.HasInterface ? transform.Interface.Matrix : Matrix.Identity;
                    return Emitter.Properties.Enabled;
                };
           
        }
    }
}
