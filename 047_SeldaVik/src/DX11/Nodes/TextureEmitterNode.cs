/*
 * Connects a TextureEmitter to a texture resource and an optional transform. Connect and
 * disconnect events keep the last resource object. UpdateProperties refreshes that object and
 * copies its texture, and the transform matrix when one is present, into the emitter properties. A
 * bang parameter switches the color weighting to luminance.
 */
using EvveTo.Particles;
using FeralTic.DX11;
using SharpDX;
using SharpDX.Direct3D11;
using SeldaVik.DX11.SceneGraph;
using System;
using SeldaVik.DX11.Interfaces;
using SeldaVik.API;

namespace SeldaVik.DX11.Nodes
{
    [SeldaVik.API.DX11.SceneGraphNodeAttribute(SystemName = "flt.dx11.sg.particles.emit.texture", Category = "Particles", SubCategory = "Emitters", Name = "TextureEmitter")]
    public class TextureEmitterNode : AbstractParticleEmitterNode<TextureEmitter>
    {
        private IResourceObject resource;
        private SeldaVik.API.INodeParameter<bool> setAsGrayScale;

        private SeldaVik.Core.DX11.GenericHandler<ITransformObject> transform;

        protected override void InitializeBehaviour(FeralTic.DX11.RenderDevice device)
        {
            Emitter = new TextureEmitter();
            Emitter.Initialize(device, EffectManager.Instance);

            Container.AddHandler<IResourceObject>(false);
            transform = new Core.DX11.GenericHandler<ITransformObject>(Container,null);

            Container.Sink.SubObjectConnected += Sink_SubObjectConnected;
            Container.Sink.SubObjectDisconnected += Sink_SubObjectDisconnected; 

            Container.RegisterProperties<TextureEmitter.TextureEmitterProperties>(Emitter.Properties);

            // The handler ignores the parameter value, so any change event writes the same
            // weights.
            setAsGrayScale = Container.CreateParameter<bool>("Weight As Luminance", false).SetBoolBehaviour(SeldaVik.Runtime.BoolBehaviour.Bang);
            setAsGrayScale.ValueChanged += SetAsGrayScale_ValueChanged;
            Emitter.UpdateProperties = () =>
            {
                // Without a resource, the emit is skipped before anything is updated.
                if (resource == null)
                    return false;

                resource.Update(null, null);
                Emitter.Properties.Texture = (IDxTexture2D)resource.Resource;

                // Without a transform, the last matrix stays in place.
                if (transform.HasInterface)
                {
                    Emitter.Properties.Transform = transform.Interface.Matrix;
                }

                return Emitter.Properties.Enabled;
            };
        }

        private void SetAsGrayScale_ValueChanged(object sender, EventArgs e)
        {
            // The red, green and blue weights sum to 0.2125 + 0.7154 + 0.0721 = 1.0, and alpha is
            // weighted 0.
            Emitter.Properties.ColorWeight = new Color4(0.2125f, 0.7154f, 0.0721f, 0f);
        }

        private void Sink_SubObjectDisconnected(object instance)
        {
            // Only resource objects clear the field, so disconnecting another kind of sub-object
            // leaves the texture in place.
            if (instance is IResourceObject)
                resource = null;
        }

        private void Sink_SubObjectConnected(object instance)
        {
            if (instance is IResourceObject)
                resource = (IResourceObject)instance;
        }
    }
}
